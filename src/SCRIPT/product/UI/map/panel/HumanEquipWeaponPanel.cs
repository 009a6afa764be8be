/*
 * Lists the player's human weapons five per page so one can be placed in weapon slot equipIndex of
 * an actor. It compares the highlighted choice's attack with the current weapon and applies the
 * swap. Row "Equip1" is always the empty "不装备" entry, and rows Equip2–Equip6 show list[0..4], so
 * cursor value i picks list[i-1]. Open stores actor, slot, cursor and page, then RefreshAll
 * fetches the page, clamps page and cursor, fills rows and current-weapon info, and RefreshCursor
 * draws the highlight and candidate stats. Confirming or cancelling both end in OnFinishUI, which
 * returns to HumanEquipPanel after 0.1 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HumanEquipWeaponPanel : MonoBehaviour
{
    private static HumanEquipWeaponPanel instance;
    /// <summary>
    /// Indexed by equipIndex for the current-slot icon, so it needs an entry for each weapon slot
    /// used.
    /// </summary>
    public Sprite[] iconArr;
    /// <summary>
    /// Button animations played when paging left or right.
    /// </summary>
    public BtnAnim left;
    public BtnAnim right;
    private int cursorIndex;
    private int equipIndex;
    private int pageIndex;
    /// <summary>
    /// Rows on the current page: item count plus one for the empty row, e.g. 3 weapons give 4.
    /// </summary>
    private int curPageMaxCount;
    /// <summary>
    /// Page count reported by the save query, used for wrapping and the page label.
    /// </summary>
    private int pageMax;
    private ActorStat actorStat;
    List<ItemInstance> list = new List<ItemInstance>();
    private ItemInstance nowEquipItem;
    /// <summary>
    /// Attack of the weapon now in the slot, or 0 when empty; RefreshCursor colours candidates
    /// against it.
    /// </summary>
    private int valueCur;
    public static HumanEquipWeaponPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void ReOpen()
    {
        // Reopens on the same slot, row and page; RefreshAll clamps page and cursor if the list
        // has shrunk.
        Open(actorStat, equipIndex, cursorIndex, pageIndex);
    }

    public void Open(ActorStat actorStat, int equipIndex, int cursorIndex = 0, int pageIndex = 0)
    {
        this.equipIndex = equipIndex;
        this.actorStat = actorStat;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        MenuPanel.GetInstance().activeUI = gameObject;
        EquipmentWideLayout.Apply(this);
        RefreshAll();
        gameObject.SetActive(true);
    }

    public void RefreshNowItem()
    {
        // Reads the slot fresh from actorStat each refresh, so a swap made in OnPressEnter shows
        // on the next refresh.
        nowEquipItem = actorStat.equiped[equipIndex];
        valueCur = 0;
        if (nowEquipItem != null)
        {
            ItemData nowItemData = DataUtil.itemDataDic[nowEquipItem.id];
            valueCur = actorStat.GetAtkByItem(nowItemData, nowEquipItem);
        }
    }

    private void RefreshAll()
    {
        // 按武器类型获取
        var rs = SaveManager.GetSavePlayer().GetItemByTypesByPage(pageIndex, 5, ItemType.HumanWeapon);
        // The tuple holds this page's items and the total page count. If the stored page is past
        // the end, e.g. page 2 when only 2 pages remain, it falls back to page 0 and fetches
        // again.
        list = rs.Item1;
        pageMax = rs.Item2;
        if (pageIndex >= rs.Item2)
        {
            pageIndex = 0;
            // 按武器类型获取
            rs = SaveManager.GetSavePlayer().GetItemByTypesByPage(pageIndex, 5, ItemType.HumanWeapon);
            list = rs.Item1;
            pageMax = rs.Item2;
        }

        curPageMaxCount = rs.Item1.Count + 1;

        // 当前武器的详情
        RefreshNowItem();

        RefreshTop();

        // 空武器
        transform.Find("Center").Find("Equip1").Find("Name").GetComponent<Text>().text = ("不装备");

        // Fills Equip2–Equip6 for i = 1..5, hiding each highlight first and hiding rows past the
        // page's items; Equip1 is never hidden.
        for (int i = 1; i < 6; i++)
        {
            Transform nowEquip = transform.Find("Center").Find("Equip" + (i + 1));
            nowEquip.GetChild(0).gameObject.SetActive(false);
            // 如果不超过
            if (i < curPageMaxCount)
            {
                nowEquip.gameObject.SetActive(true);
                RenderListItem(nowEquip, i);
            }
            else
            {
                nowEquip.gameObject.SetActive(false);
            }
        }
        // 如果 当前游标不合法
        if (cursorIndex >= curPageMaxCount)
        {
            // Clamps the cursor to the last row, e.g. cursor 5 on a page with 2 weapons becomes 2.
            cursorIndex = curPageMaxCount - 1;
        }

        // Shows the page 1-based, e.g. index 0 of 3 pages reads "1/3".
        transform.Find("Page").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage(pageIndex + 1 + "/" + pageMax);
        RefreshCursor();
    }

    private void RefreshTop()
    {
        if (nowEquipItem != null)
        {
            ItemData nowItemData = DataUtil.itemDataDic[nowEquipItem.id];
            Transform nowEquip = transform.Find("Center").Find("CurEquip");
            nowEquip.Find("Name").GetComponent<Text>().text = nowEquipItem.GetShowName();
            EquipmentDevourPresentation.Row(nowEquip.Find("Name").GetComponent<Text>(), nowEquipItem);
            nowEquip.Find("Atk").GetComponent<Text>().text = actorStat.GetAtkByItem(nowItemData, nowEquipItem) + "";
            nowEquip.Find("Range").GetComponent<Text>().text = StringUtil.GetAttackRange(nowItemData.attackRange, nowItemData.attackTimes) + "";
            nowEquip.Find("Shuxing").GetComponent<Image>().sprite = SpriteUtil.GetShuxingSprite(nowItemData.attackProperty);
        }
        else
        {
            Transform nowEquip = transform.Find("Center").Find("CurEquip");
            nowEquip.Find("Name").GetComponent<Text>().text = "徒手";
            EquipmentDevourPresentation.Row(nowEquip.Find("Name").GetComponent<Text>(), null);
            nowEquip.Find("Atk").GetComponent<Text>().text = (actorStat.GetStrength() + "");
            nowEquip.Find("Range").GetComponent<Text>().text = StringUtil.GetAttackRange(AttackRange.SingleEnemy, 1) + "";
            nowEquip.Find("Shuxing").GetComponent<Image>().sprite = SpriteUtil.GetShuxingSprite(AttackProperty.Normal);
        }

        // The slot icon is set whether or not a weapon is equipped.
        transform.Find("Center").Find("CurEquip").Find("Icon").GetComponent<Image>().sprite = iconArr[equipIndex];
    }

    private void RenderListItem(Transform parentTrans, int i)
    {
        // Row i shows list[i-1]; RefreshAll only calls this for i below curPageMaxCount, which
        // keeps the index in range.
        ItemInstance itemInstance = list[i - 1];
        if (itemInstance != null)
        {
            parentTrans.Find("Name").gameObject.SetActive(true);
            parentTrans.Find("Name").GetComponent<Text>().text = itemInstance.GetShowName();
            EquipmentDevourPresentation.Row(parentTrans.Find("Name").GetComponent<Text>(), itemInstance);
            ItemData itemData = DataUtil.itemDataDic[itemInstance.id];
            ActorConfig actorConfig = DataUtil.actorConfigDic[actorStat.id];
            
            // 属性不满足
            if (!itemData.IsPropMeet(actorConfig.prof))
            {
                // A weapon whose property requirement fails for the actor's class is dimmed to 10%
                // alpha but stays selectable; OnPressEnter rejects it.
                parentTrans.Find("Name").GetComponent<Text>().color = new Color(1, 1, 1, 0.1f);
            }
            else
            {
                parentTrans.Find("Name").GetComponent<Text>().color = Color.white;
            }
        }
        else
        {
            parentTrans.Find("Name").gameObject.SetActive(false);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            // Any open detail panel is closed on each cursor move, since it would describe the old
            // row.
            ItemDetailPanel.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex -= 1;
            if (cursorIndex < 0)
            {
                // Wraps within the visible rows, including the empty row: up from 0 with 4 rows
                // goes to 3.
                cursorIndex = curPageMaxCount - 1;
            }
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            ItemDetailPanel.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex += 1;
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
            pageIndex -= 1;
            if (pageIndex < 0)
            {
                // Wraps pages: left from page 0 goes to the last page. RefreshAll then clamps the
                // cursor to the new page's rows.
                pageIndex = pageMax - 1;
            }
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            ItemDetailPanel.GetInstance().Close();
            AudioSEManager.GetInstance().OnCursorMove();
            right.Active();
            pageIndex += 1;
            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            // B is ignored while the item detail panel is visible.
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
            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            // X does nothing on the empty row.
            if (cursorIndex > 0)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                // 道具详情界面出现
                ItemInstance itemInstance = GetCurItemInstance();
                if (itemInstance != null)
                {
                    ItemDetailPanel.GetInstance().Open(itemInstance, ItemDetailPanelOpenType.HumanToEquipWeapon);
                }
            }
        }
    }

    /// <summary>
    /// Waits 0.1 seconds, then closes this panel and its details and reopens HumanEquipPanel. That
    /// panel re-reads equiped and so shows the result.
    /// </summary>
    IEnumerator OnFinishUI()
    {
        yield return new WaitForSeconds(0.1f);
        Close();
        ItemDetailPanel.GetInstance().Close();
        HumanEquipPanel.GetInstance().ReOpen();
    }

    private void OnPressEnter()
    {
        ItemDetailPanel.GetInstance().Close();
        // The empty row unequips: any current weapon goes back to the player with num forced to 1,
        // and the slot becomes null.
        if (cursorIndex == 0)
        {
            // 如果不为null，取消装备
            if (actorStat.equiped[equipIndex] != null)
            {
                ItemInstance deleteItem = actorStat.equiped[equipIndex];
                deleteItem.num = 1;
                ItemUtil.AddItemInstanceToPlayer(deleteItem);
            }
            actorStat.equiped[equipIndex] = null;
            StartCoroutine(OnFinishUI());
        }
        else
        {
            ItemInstance itemInstance = GetCurItemInstance();
            ItemData itemData = DataUtil.itemDataDic[itemInstance.id];
            ActorConfig actorConfig = DataUtil.actorConfigDic[actorStat.id];
            // 属性不满足
            if (!itemData.IsPropMeet(actorConfig.prof))
            {
                // Clearing activeUI before RefreshCursor hides the highlight while the message
                // shows. The second callback closes the message, reclaims activeUI and redraws the
                // highlight.
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                AsidePanel.GetInstance().Open(StringUtil.GetPropName(actorConfig.prof) + "不能装备" + itemInstance.GetShowName(), delegate
                {
                }, delegate
                {
                    AsidePanel.GetInstance().Close();
                    MenuPanel.GetInstance().activeUI = this.gameObject;
                    RefreshCursor();
                }, true);
                return;
            }

            // Checked before the old weapon is returned, so a refused choice leaves the slot and
            // inventory unchanged and the panel open.
            if (!ItemUtil.CanEquipWithoutSplitting(itemInstance))
                return;

            // 如果不为null，取消装备
            if (actorStat.equiped[equipIndex] != null)
            {
                // The old weapon is returned before the new one is placed, so the slot never holds
                // two.
                ItemInstance deleteItem = actorStat.equiped[equipIndex];
                deleteItem.num = 1;
                ItemUtil.AddItemInstanceToPlayer(deleteItem);
            }

            // 如果数量不多于1
            if (itemInstance.num <= 1)
            {
                // A single item moves whole from the inventory into the slot.
                actorStat.equiped[equipIndex] = itemInstance;
                SaveManager.GetSavePlayer().items.Remove(itemInstance);
            }
            else
            {
                // A stack is split: e.g. a stack of 3 puts a copy with num 1 in the slot and
                // leaves 2 in the inventory.
                ItemInstance equipItem = itemInstance.Copy();
                equipItem.num = 1;
                actorStat.equiped[equipIndex] = equipItem;
                itemInstance.num -= 1;
                SaveManager.GetSavePlayer().AfterUseItem(itemInstance);
            }
            StartCoroutine(OnFinishUI());
        }
    }

    private ItemInstance GetCurItemInstance()
    {
        // The empty row has no item, so callers must handle null.
        if (cursorIndex == 0)
        {
            return null;
        }
        else
        {
            return list[cursorIndex - 1];
        }
    }

    /// <summary>
    /// Loops only over the rows visible on this page. For the cursor row it fills the ToEquip stats
    /// and colours the attack against valueCur: green if higher, red if lower, white if equal.
    /// </summary>
    private void RefreshCursor()
    {
        for (int i = 0; i < curPageMaxCount; i++)
        {
            Transform nowEquip = transform.Find("Center").Find("Equip" + (i + 1));
            if (i == cursorIndex)
            {
                // 开关
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    nowEquip.GetChild(0).gameObject.SetActive(true);
                    ItemInstance nowItemInstance = GetCurItemInstance();
                    ItemData nowItemData = null;
                    // Stays 0 for the empty row even though strength is displayed. With a current
                    // weapon of attack 12, the "不装备" row therefore shows strength in red.
                    int nowAtk = 0;
                    // 不是空
                    if (nowItemInstance != null)
                    {
                        nowItemData = DataUtil.itemDataDic[nowItemInstance.id];
                        nowAtk = actorStat.GetAtkByItem(nowItemData, nowItemInstance);
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().text = nowAtk + "";
                        transform.Find("Center").Find("ToEquip").Find("Range").GetComponent<Text>().text = StringUtil.GetAttackRange(nowItemData.attackRange, nowItemData.attackTimes) + "";
                        transform.Find("Center").Find("ToEquip").Find("Shuxing").GetComponent<Image>().sprite = SpriteUtil.GetShuxingSprite(nowItemData.attackProperty);
                    }
                    // 是空
                    else
                    {
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().text = (actorStat.GetStrength() + "");
                        transform.Find("Center").Find("ToEquip").Find("Range").GetComponent<Text>().text = StringUtil.GetAttackRange(AttackRange.SingleEnemy, 1) + "";
                        transform.Find("Center").Find("ToEquip").Find("Shuxing").GetComponent<Image>().sprite = SpriteUtil.GetShuxingSprite(AttackProperty.Normal);
                    }
                    // 颜色
                    if (nowAtk > valueCur)
                    {
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.green;
                    }
                    else if (nowAtk < valueCur)
                    {
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.red;
                    }
                    else
                    {
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.white;
                    }
                }
                else
                {
                    nowEquip.GetChild(0).gameObject.SetActive(false);
                }
            }
            else
            {
                nowEquip.GetChild(0).gameObject.SetActive(false);
            }
        }
    }
}
