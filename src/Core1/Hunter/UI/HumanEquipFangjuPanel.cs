/*
 * Menu panel for choosing which item of one ItemType goes into one equip slot of an actor. Open
 * stores the actor, the type and the slot index derived from it, and registers the panel as the
 * menu's active UI. RefreshAll then loads a page of up to five matching items from the save, draws
 * row Equip1 as the "unequip" option and rows Equip2 to Equip6 as items, and redraws the cursor.
 * Update turns joystick input into cursor moves, paging, cancel, confirm and a detail view;
 * confirm swaps the slot contents with the inventory. Cancel, and every completed change, closes
 * the panel after 0.1 s and reopens HumanEquipPanel. Displayed totals come from GetValue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HumanEquipFangjuPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, which also hides the panel, so GetInstance returns null until a panel has
    /// awakened.
    /// </summary>
    private static HumanEquipFangjuPanel instance;

    public static HumanEquipFangjuPanel GetInstance()
    {
        return instance;
    }

    List<ItemInstance> list = new List<ItemInstance>();
    public Sprite[] arrowArr;

    /// <summary>
    /// Index 0 is the unequip row; index k &gt; 0 maps to list[k - 1].
    /// </summary>
    int cursorIndex = 0;
    int equipIndex = 0;
    int pageIndex = 0;
    /// <summary>
    /// Rows on the current page including the unequip row, i.e. list.Count + 1.
    /// </summary>
    int curPageMaxCount = 0;
    int pageMax = 0;
    ActorStat actorStat;
    ItemType itemType;

    ItemInstance nowEquipItem;

    /// <summary>
    /// Total value with the currently equipped item, used as the baseline that the highlighted row
    /// is compared against.
    /// </summary>
    int valueCur = 0;

    public BtnAnim left;
    public BtnAnim right;

    void Awake()
    {
        instance = this;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reuses the stored actor, type, cursor and page, so Open must have run before.
    /// </summary>
    public void ReOpen() {
        Open(actorStat, itemType, cursorIndex, pageIndex);
    }

    public void Open(ActorStat actorStat, ItemType itemType, int cursorIndex = 0, int pageIndex = 0)
    {
        this.itemType = itemType;
        this.actorStat = actorStat;
        // Slot in actorStat.equiped that this item type occupies.
        this.equipIndex = DataUtil.GetEquipFangjuIndex(itemType);
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        // Registered before refreshing, because RefreshCursor draws the highlight only when
        // MenuPanel.IsUIEnable accepts this panel.
        MenuPanel.GetInstance().activeUI = this.gameObject;
        EquipmentWideLayout.Apply(this);
        RefreshAll();

        this.gameObject.SetActive(true);
    }

    public void RefreshNowItem() {
        nowEquipItem = actorStat.equiped[equipIndex];
        valueCur = 0;
        if (nowEquipItem != null)
        {
            ItemData itemDataTE = DataUtil.itemDataDic[nowEquipItem.id];
            valueCur = GetValue(itemDataTE.value);
        }
    }

    void RefreshAll()
    {
        (List<ItemInstance> list, int pageMax) = (null, 0);
        (list, pageMax) = SaveManager.GetSavePlayer().GetItemByTypesByPage(pageIndex, 5, new[] { itemType });
        this.list = list;
        this.pageMax = pageMax;
        // If the stored page is past the last one, for example after items were removed, the query
        // is repeated for page 0.
        if (pageIndex >= pageMax)
        {
            pageIndex = 0;
            (list, pageMax) = SaveManager.GetSavePlayer().GetItemByTypesByPage(pageIndex, 5, new[] { itemType });
            this.list = list;
            this.pageMax = pageMax;
        }

        // +1 for the fixed unequip row at cursor index 0.
        curPageMaxCount = list.Count + 1;
        RefreshNowItem();
        RefreshTop();
        transform.Find("Center").Find("Equip1").Find("Name").GetComponent<Text>().text = "不装备";
        // i is the list row (1 to 5) and Equip(i+1) is its object; child 0 of each row is the
        // cursor highlight, which is cleared here and set again in RefreshCursor.
        for (int i = 1; i < 6; i++)
        {
            int n = i + 1;
            Transform parentTrans = transform.Find("Center").Find("Equip" + n);
            parentTrans.GetChild(0).gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                parentTrans.gameObject.SetActive(true);
                RenderListItem(parentTrans, i);
            }
            else
            {
                parentTrans.gameObject.SetActive(false);
            }
        }

        // Clamps the cursor when the new page is shorter: cursor 5 on a page holding 2 items
        // becomes 2.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }

        transform.Find("Page").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1) + "/" + pageMax);

        RefreshCursor();
    }

    void RefreshTop()
    {
        if (nowEquipItem != null)
        {
            ItemData itemDataTE = DataUtil.itemDataDic[nowEquipItem.id];
            transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>().text = nowEquipItem.GetShowName();
            EquipmentDevourPresentation.Row(transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>(), nowEquipItem);
            // Shows the total from GetValue, not the item's own value.
            transform.Find("Center").Find("CurEquip").Find("Atk").GetComponent<Text>().text = GetValue(itemDataTE.value).ToString();
        }
        else
        {
            transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>().text = "";
            EquipmentDevourPresentation.Row(transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>(), null);
            // With nothing equipped, shows the base total with 0 added for this slot.
            transform.Find("Center").Find("CurEquip").Find("Atk").GetComponent<Text>().text = GetValue(0).ToString();
        }
        int imgIndex = DataUtil.GetImageFangjuIndex(this.itemType);
        transform.Find("Center").Find("CurEquip").Find("Icon").GetComponent<SpriteHelper>().SetImage(imgIndex);
    }

    void RenderListItem(Transform parentTrans, int i)
    {
        ItemInstance itemInstance = list[i - 1];
        if (itemInstance != null)
        {
            parentTrans.Find("Name").gameObject.SetActive(true);
            parentTrans.Find("Name").GetComponent<Text>().text = itemInstance.GetShowName();
            EquipmentDevourPresentation.Row(parentTrans.Find("Name").GetComponent<Text>(), itemInstance);
            ItemData itemDataTE = DataUtil.itemDataDic[itemInstance.id];
            ActorConfig actorConfig = DataUtil.actorConfigDic[this.actorStat.id];
            // Rows whose item the actor's profession cannot use are drawn at 10% alpha but stay
            // selectable; OnPressEnter rejects them.
            parentTrans.Find("Name").GetComponent<Text>().color = itemDataTE.IsPropMeet(actorConfig.prof) ? Color.white : new Color(1, 1, 1, 0.1f);
        }
        else
        {
            parentTrans.Find("Name").gameObject.SetActive(false);
        }
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    void Update()
    {
        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject))
        {
            return;
        }
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            ItemDetailPanel.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            if (cursorIndex < 0)
            {
                // Moving up from the unequip row wraps to the last row of the page.
                cursorIndex = curPageMaxCount - 1;
            }
            RefreshCursor();

        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            ItemDetailPanel.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= curPageMaxCount)
            {
                cursorIndex = 0;
            }
            RefreshCursor();

        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            ItemDetailPanel.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorMove();
            left.Active();
            // Paging wraps both ways, and RefreshAll then clamps the cursor to the new page's
            // rows.
            pageIndex--;
            if (pageIndex < 0)
            {
                pageIndex = pageMax - 1;
            }
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            ItemDetailPanel.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorMove();
            right.Active();
            pageIndex++;
            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            // B is ignored while the detail panel is open.
            if (ItemDetailPanel.GetInstance().gameObject.activeInHierarchy)
            {
                return;
            }
            AudioSEManager.GetInstance().OnCursorCancel();
            StartCoroutine(OnFinishUI());

        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            this.OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            // X opens details only for item rows, never for the unequip row.
            if (cursorIndex > 0)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                ItemInstance itemInstance = GetCurItemInstance();
                if (itemInstance != null)
                {
                    ItemDetailPanel.GetInstance().Open(itemInstance, ItemDetailPanelOpenType.HumanToEquipFangju);
                }
            }

        }
    }

    IEnumerator OnFinishUI()
    {
        // Closes after a 0.1 s wait, then hands control back through HumanEquipPanel.ReOpen.
        yield return new WaitForSeconds(0.1f);
        Close();
        ItemDetailPanel.GetInstance().Close();
        HumanEquipPanel.GetInstance().ReOpen();
    }

    void OnPressEnter()
    {
        ItemDetailPanel.GetInstance().Close();

        if (cursorIndex == 0)
        {
            // Unequipping returns the old item to the inventory with num forced to 1 before the
            // slot is cleared.
            if (actorStat.equiped[equipIndex] != null)
            {
                ItemInstance itemInstance = actorStat.equiped[equipIndex];
                itemInstance.num = 1;
                ItemUtil.AddItemInstanceToPlayer(itemInstance);
            }
            actorStat.equiped[equipIndex] = null;

            StartCoroutine(OnFinishUI());
        }
        else
        {
        ItemInstance itemInstance = GetCurItemInstance();
        ItemData itemDataTE = DataUtil.itemDataDic[itemInstance.id];
        ActorConfig actorConfig = DataUtil.actorConfigDic[this.actorStat.id];
        if (!itemDataTE.IsPropMeet(actorConfig.prof))
        {
            // Clearing the active UI pauses this panel's input while the message shows; the close
            // callback restores it and redraws the cursor.
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            AsidePanel.GetInstance().Open(string.Format("{0}不能装备{1}", StringUtil.GetPropName(actorConfig.prof), itemInstance.GetShowName()),
            delegate ()
            {
            }
            , delegate ()
            {
                AsidePanel.GetInstance().Close();
                MenuPanel.GetInstance().activeUI = this.gameObject;
                RefreshCursor();
            }
            , true);
            return;
        }
            // Returns without changes when the item is refused here; nothing has been modified
            // yet.
            if (!ItemUtil.CanEquipWithoutSplitting(itemInstance)) return;
            // The previously equipped item goes back to the inventory first, as a single unit.
            if (actorStat.equiped[equipIndex] != null)
            {
                ItemInstance itemInstanceOld = actorStat.equiped[equipIndex];
                itemInstanceOld.num = 1;
                ItemUtil.AddItemInstanceToPlayer(itemInstanceOld);
            }

            // A single item moves from the inventory list into the slot; from a stack, a copy with
            // num 1 is equipped and the stack keeps the rest, e.g. 3 becomes 2.
            if (itemInstance.num <= 1)
            {
                actorStat.equiped[equipIndex] = itemInstance;
                SaveManager.GetSavePlayer().items.Remove(itemInstance);
            }
            else
            {
                ItemInstance itemInstanceSplit = itemInstance.Copy();
                itemInstanceSplit.num = 1;
                actorStat.equiped[equipIndex] = itemInstanceSplit;
                itemInstance.num--;
                SaveManager.GetSavePlayer().AfterUseItem(itemInstance);
            }

            StartCoroutine(OnFinishUI());
        }
    }

    ItemInstance GetCurItemInstance()
    {
        if (cursorIndex == 0)
        {
            return null;
        }
        return this.list[cursorIndex - 1];
    }


    void RefreshCursor()
    {
        // Only rows of the current page are touched; the highlighted row also updates the ToEquip
        // value and the Bottom resistance rows.
        for (int i = 0; i < curPageMaxCount; i++)
        {
            int n = i + 1;
            Transform parentTrans = transform.Find("Center").Find("Equip" + n);
            if (i == cursorIndex)
            {
                if (MenuPanel.GetInstance().IsUIEnable(this.gameObject))
                {
                    parentTrans.GetChild(0).gameObject.SetActive(true);

                    ItemInstance itemInstance = GetCurItemInstance();
                    ItemData itemData = null;
                    int value = 0;
                    if (itemInstance != null)
                    {
                        itemData = DataUtil.itemDataDic[itemInstance.id];
                        value = GetValue(itemData.value);
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().text = value.ToString();
                    }
                    else
                    {
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().text = GetValue(0).ToString();
                    }

                    // Green when the candidate total beats valueCur, red when lower, white when
                    // equal.
                    if (value > valueCur)
                    {
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.green;
                    }
                    else if (value < valueCur)
                    {
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.red;
                    }
                    else
                    {
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.white;
                    }
                    // On the unequip row itemData is null, so every new resistance reads 0.
                    RefreshPropertyDef(itemData);
                }
                else
                {
                    parentTrans.GetChild(0).gameObject.SetActive(false);
                }
            }
            else
            {
                parentTrans.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    void RefreshPropertyDef(ItemData itemDataTE)
    {
        ItemData itemDataNow = null;
        if (nowEquipItem != null)
        {
            itemDataNow = DataUtil.itemDataDic[nowEquipItem.id];
        }
        // The six Bottom children follow GetPropertyDefByIndex order (fire, ice, electricity,
        // sound, gas, laser); arrowArr[0] marks an increase, arrowArr[1] a decrease, and equal
        // values hide the arrow.
        for (int i = 0; i < 6; i++)
        {
            int defNew = GetPropertyDefByIndex(itemDataTE, i);
            int defNow = GetPropertyDefByIndex(itemDataNow, i);
            transform.Find("Bottom").GetChild(i).Find("Name").GetComponent<Text>().text = defNew.ToString();
            Transform arrowTrans = transform.Find("Bottom").GetChild(i).Find("Arrow");
            arrowTrans.gameObject.SetActive(false);
            if (defNew > defNow)
            {
                arrowTrans.gameObject.SetActive(true);
                arrowTrans.GetComponent<Image>().sprite = arrowArr[0];
            }
            else if (defNew < defNow)
            {
                arrowTrans.gameObject.SetActive(true);
                arrowTrans.GetComponent<Image>().sprite = arrowArr[1];
            }
        }
    }

    int GetPropertyDefByIndex(ItemData itemDataTE, int index)
    {
        if (itemDataTE == null)
        {
            return 0;
        }
        switch (index)
        {
            case 0: return itemDataTE.defFire;
            case 1: return itemDataTE.defIce;
            case 2: return itemDataTE.defElectricity;
            case 3: return itemDataTE.defSound;
            case 4: return itemDataTE.defGas;
            case 5: return itemDataTE.defLaser;
        }
        return 0;
    }

    /// <summary>
    /// Total = stamina + values of equipped items at slot 3 and above, except this panel's slot, +
    /// the given value; e.g. stamina 10, one other slot item worth 5, candidate worth 8 gives 23.
    /// </summary>
    int GetValue(int value)
    {
        int val = 0;
        val += actorStat.GetStamina(); //体力相当于攻击

        // Slots below index 3 are never counted, and this panel's own slot is skipped so the
        // candidate replaces it rather than adding to it.
        for (int i = 3; i < actorStat.equiped.Length; i++)
        {
            ItemInstance itemInstance = actorStat.equiped[i];
            if (itemInstance != null && this.equipIndex != i)
            {
                ItemData itemDataTE = DataUtil.itemDataDic[itemInstance.id];
                val += itemDataTE.value;
            }
        }

        val += value;

        return val;
    }
}
