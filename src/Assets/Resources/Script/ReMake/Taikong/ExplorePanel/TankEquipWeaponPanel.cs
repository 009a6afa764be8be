/*
 * Lets the player choose which item of one equipment type goes into one slot of a tank. Candidates
 * are listed five per page, under a fixed top row that empties the slot. Open stores the tank,
 * type, slot, cursor and page. RefreshAll then loads the page from the save data and fills the
 * rows, and RefreshCursor shows the selected row's attack value against the equipped one. Update
 * reads joystick clicks only while this panel is the menu's active UI. A confirms through
 * OnPressEnter, and both A and B end in OnFinishUI, which closes this panel and reopens
 * TankEquipPanel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using YooAsset;

public class TankEquipWeaponPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so GetInstance returns the most recently awoken panel, or null before any
    /// Awake has run.
    /// </summary>
    static TankEquipWeaponPanel instance;

    public BtnAnim left;
    public BtnAnim right;

    /// <summary>
    /// Row 0 is the fixed unequip row; row n (n &gt;= 1) maps to list[n - 1].
    /// </summary>
    int cursorIndex = 0;
    ItemType itemType;
    int equipIndex;
    /// <summary>
    /// Zero-based page number; the label adds one when it is shown.
    /// </summary>
    int pageIndex;
    /// <summary>
    /// Number of selectable rows on this page: the entries on the page plus the unequip row.
    /// </summary>
    int curPageMaxCount;
    int pageMax;
    TankStat tankStat;
    ItemInstance nowEquipItem;
    /// <summary>
    /// Value of the item now in the slot, or 0 when the slot is empty; RefreshCursor compares each
    /// candidate against it to pick the text colour.
    /// </summary>
    int valueCur;


    public static TankEquipWeaponPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        // The instance is stored before the object is deactivated, so the panel can still be
        // reached and opened while it is hidden.
        instance = this;

        this.gameObject.SetActive(false);
    }

    public void ReOpen()
    {
        // Reuses the last Open arguments, so the same slot, cursor and page come back.
        Open(this.tankStat, this.itemType, this.equipIndex, this.cursorIndex, this.pageIndex);
    }

    public void Open(TankStat tankStat, ItemType itemType, int equipIndex, int cursorIndex = 0, int pageIndex = 0)
    {
        this.equipIndex = equipIndex;
        this.tankStat = tankStat;
        this.itemType = itemType;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;

        // Update returns early unless this object is the active UI, so this line is what lets the
        // panel take input.
        MenuPanel.GetInstance().activeUI = gameObject;

        EquipmentWideLayout.Apply(this);
        RefreshAll();

        this.gameObject.SetActive(true);
    }

    public void RefreshNowItem()
    {
        // equipIndex indexes tankStat.holes; a null entry means nothing is equipped in that slot.
        nowEquipItem = tankStat.holes[equipIndex];
        valueCur = 0;
        if (nowEquipItem != null)
        {
            var itemData = DataUtil.itemDataDic[nowEquipItem.id];
            valueCur = GetValue(itemData.value);
        }
    }


    List<(ItemInstance,string)> list = new List<(ItemInstance,string)>();

    private void RefreshAll()
    {
        (List<(ItemInstance,string)>, int) ret1 = (null, 0);

        // Requests page pageIndex with five entries per page. The result pairs each item with the
        // id of the tank holding it and also gives the page count.
        ret1 = SaveManager.GetSavePlayer().GetTankEquipByTypesByPage(pageIndex, 5, itemType, tankStat.id);
        list = ret1.Item1;
        pageMax = ret1.Item2;

        // If the stored page is now past the end (for example pageIndex 2 when only 2 pages
        // exist), the query is redone for page 0.
        if (this.pageIndex >= ret1.Item2)
        {
            pageIndex = 0;
            ret1 = SaveManager.GetSavePlayer().GetTankEquipByTypesByPage(pageIndex, 5, itemType, tankStat.id);
            list = ret1.Item1;
            pageMax = ret1.Item2;
        }

        // Example: 3 items on the page gives 4 rows, Equip1 to Equip4, where Equip1 is the unequip
        // row.
        curPageMaxCount = ret1.Item1.Count + 1;
        RefreshNowItem();
        RefreshTop();

        {
            // Equip1 always holds the unequip option, with fixed text meaning "no equipment".
            Transform item = transform.Find("Center").Find("Equip1");
            item.Find("Name").GetComponent<Text>().text = "不装备";
        }


        // Loop index i runs from 1 to 5, filling Equip2 to Equip6 from list[i - 1]. Each cursor
        // marker (child 0) is cleared first, and rows past the page's count are hidden.
        for (int i = 1; i < 6; i++)
        {
            Transform item = transform.Find("Center").Find("Equip" + (i + 1).ToString());

            item.GetChild(0).gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                item.gameObject.SetActive(true);
                RenderListItem(item, i);
            }
            else
            {
                item.gameObject.SetActive(false);
            }

        }


        // Keeps the cursor on a visible row. Example: cursor 5 on a page with 2 items becomes 2.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        // Shows the page as one-based "current/max", for example "1/3".
        transform.Find("Page").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());


        RefreshCursor();
    }

    /// <summary>
    /// Fills the CurEquip block with the slot item's name, attack value, range and attribute icon.
    /// An empty slot shows attack 0, no range and no attribute icon. The type icon at the end is
    /// set in both cases.
    /// </summary>
    private void RefreshTop()
    {
        if (nowEquipItem != null)
        {
            ItemData nowEquipItemData = DataUtil.itemDataDic[nowEquipItem.id];
            transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>().text = nowEquipItem.GetEquipmentRowName();
            EquipmentDevourPresentation.Row(transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>(), nowEquipItem);
            transform.Find("Center").Find("CurEquip").Find("Atk").GetComponent<Text>().text = GetValue(nowEquipItemData.value) + "";
            transform.Find("Center").Find("CurEquip").Find("Range").GetComponent<Text>().text = StringUtil.GetAttackRange(nowEquipItemData.attackRange, nowEquipItemData.attackTimes) + "";
            transform.Find("Center").Find("CurEquip").Find("Shuxing").gameObject.SetActive(true);
            transform.Find("Center").Find("CurEquip").Find("Shuxing").GetComponent<Image>().sprite = SpriteUtil.GetShuxingSprite(nowEquipItemData.attackProperty);
        }
        else
        {
            transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>().text = "";
            EquipmentDevourPresentation.Row(transform.Find("Center").Find("CurEquip").Find("Name").GetComponent<Text>(), null);
            transform.Find("Center").Find("CurEquip").Find("Atk").GetComponent<Text>().text = "0";
            transform.Find("Center").Find("CurEquip").Find("Range").GetComponent<Text>().text = "";
            transform.Find("Center").Find("CurEquip").Find("Shuxing").gameObject.SetActive(false);
        }

        transform.Find("Center").Find("CurEquip").Find("Icon").GetComponent<Image>().sprite = SpriteUtil.GetTankEquipIcon(itemType);



    }

    /// <summary>
    /// i is the one-based row, so the entry is list[i - 1]. Its second element is the id of the
    /// tank whose hold has the item.
    /// </summary>
    private void RenderListItem(Transform parentTrans, int i)
    {
        //列表初始化
        ItemInstance nowItem = list[i - 1].Item1;

        if (nowItem != null)
        {
            parentTrans.Find("Name").gameObject.SetActive(true);
            parentTrans.Find("Name").GetComponent<Text>().text = nowItem.GetEquipmentRowName();
            EquipmentDevourPresentation.Row(parentTrans.Find("Name").GetComponent<Text>(), nowItem);
            string tankId = list[i - 1].Item2;

            // The Atk text is used here as a location label: it is hidden for items in this tank's
            // own hold, and otherwise names the tank whose hold has the item.
            if (tankStat.id.Equals(tankId))
            {
                parentTrans.Find("Atk").gameObject.SetActive(false);
            }
            else
            {
                parentTrans.Find("Atk").gameObject.SetActive(true);
                parentTrans.Find("Atk").GetComponent<Text>().text = string.Format("在{0}货仓",StringUtil.GetTankName(tankId));
            }

        }
        else
        {
            parentTrans.Find("Name").gameObject.SetActive(false);
            parentTrans.Find("Atk").gameObject.SetActive(false);

        }


    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }


    // Update is called once per frame
    void Update()
    {

        // Input is ignored while another UI has focus or the panel is inactive.
        if (MenuPanel.GetInstance().IsUIEnable(gameObject) == false) return;
        if (!this.gameObject.activeInHierarchy) return;

        // Only one button is handled per frame, in the order of these branches.
        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {


            // Closing the detail panel on any move keeps it from describing a row that is no
            // longer selected.
            ItemDetailPanel.GetInstance().Close();

            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            // Wraps around: moving up from the unequip row lands on the last row.
            if (cursorIndex < 0)
            {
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

            pageIndex--;
            // Page wraps in both directions; RefreshAll then reloads the list and clamps the
            // cursor.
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
            // B does nothing while the detail panel is showing.
            if (ItemDetailPanel.GetInstance().gameObject.activeInHierarchy == true) return;

            AudioSEManager.GetInstance().OnCursorCancel();


            // Cancelling leaves the slot unchanged and returns to the equipment panel after a
            // short delay.
            StartCoroutine(OnFinishUI());


        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.xBtn.IsClick() && cursorIndex > 0)
        {
            //详情界面
            AudioSEManager.GetInstance().OnCursorOK();

            (ItemInstance, string) item = GetCurItemInstance();

            // Details are only opened for a real item; the condition on cursorIndex already
            // excludes the unequip row.
            if (item.Item1 != null)
            {
                ItemDetailPanel.GetInstance().Open(item.Item1, ItemDetailPanelOpenType.TankToEquipWeapon);
            }
        }


    }

    IEnumerator OnFinishUI()
    {
        // The delay uses scaled game time, so a zero time scale would hold the panel open.
        yield return new WaitForSeconds(0.1f);

        Close();
        ItemDetailPanel.GetInstance().Close();
        // Restores the panel this one was opened from, which then redraws the changed slot.
        TankEquipPanel.GetInstance().ReOpen();


    }


    private void OnPressEnter()
    {
        ItemDetailPanel.GetInstance().Close();

        // Row 0 removes the equipped item and tries to put it back into this tank's hold as a
        // single unit.
        if (cursorIndex == 0)
        {
            if (tankStat.holes[equipIndex] != null)
            {

                var tankInstance = tankStat.holes[equipIndex];
                tankInstance.num = 1;
                var re = ItemUtil.AddItemInstanceToTankId(tankInstance, tankStat.id,false);

                // When the hold has no room, the slot is kept as it is. The active UI is cleared
                // so Update ignores input while the notice is up, and closing the notice gives
                // focus back to this panel.
                if (re == false)
                {

                    MenuPanel.GetInstance().activeUI = null;
                    AsidePanel.GetInstance().Open("货仓已满\n无法卸下装备", () =>
                    {
                    }, () =>
                    {
                        MenuPanel.GetInstance().activeUI = gameObject;

                        AsidePanel.GetInstance().Close();

                    });


                    return;
                }

            }


            // Reached either when the slot was already empty or when the old item was stored.
            tankStat.holes[equipIndex] = null;
            StartCoroutine(OnFinishUI());
        }
        else
        {

            (ItemInstance, string) item = GetCurItemInstance();

            // Before the swap, the currently equipped item goes to the hold of the tank that owns
            // the chosen item.
            if (tankStat.holes[equipIndex] != null)
            {

                var tankInstance = tankStat.holes[equipIndex];
                tankInstance.num = 1;
                var re = ItemUtil.AddItemInstanceToTankId(tankInstance, item.Item2,true);

            }



            // The chosen instance itself is placed in the slot with num forced to 1, then removed
            // from its owner tank's item list.
            ItemInstance aItemInstance = item.Item1;
            aItemInstance.num = 1;
            tankStat.holes[equipIndex] = aItemInstance;
            SaveManager.GetSavePlayer().GetTankStatById(item.Item2).items.Remove(item.Item1);


            StartCoroutine(OnFinishUI());
        }

    }


    (ItemInstance,string) GetCurItemInstance()
    {
        // Row 0 has no item, so callers get (null, null) and must check Item1.
        if (cursorIndex == 0) return (null, null); 

        return list[cursorIndex - 1];
    }


    /// <summary>
    /// Only the cursor row shows its marker, and only while this panel has focus. The ToEquip block
    /// shows the candidate's stats, and the attack text is green above valueCur, red below it and
    /// white when equal. Example: equipped 30 and candidate 45 gives green; the unequip row (0)
    /// against 30 gives red.
    /// </summary>
    void RefreshCursor()
    {
        for (int i = 0; i < curPageMaxCount; i++)
        {
            Transform item = transform.Find("Center").Find("Equip" + (i + 1).ToString());

            if (i == cursorIndex)
            {
                if (MenuPanel.GetInstance().IsUIEnable(this.gameObject))
                {
                    item.GetChild(0).gameObject.SetActive(true);

                    var vb = GetCurItemInstance();
                    ItemData nowItemData = null;
                    int value = 0;
                    if (vb.Item1 != null)
                    {
                        nowItemData = DataUtil.itemDataDic[vb.Item1.id];
                        value = GetValue(nowItemData.value);
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().text = value + "";
                        transform.Find("Center").Find("ToEquip").Find("Range").GetComponent<Text>().text = StringUtil.GetAttackRange(nowItemData.attackRange, nowItemData.attackTimes) + "";
                        transform.Find("Center").Find("ToEquip").Find("Shuxing").gameObject.SetActive(true);
                        transform.Find("Center").Find("ToEquip").Find("Shuxing").GetComponent<Image>().sprite = SpriteUtil.GetShuxingSprite(nowItemData.attackProperty);
                    }
                    else
                    {
                        transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().text = "0";
                        transform.Find("Center").Find("ToEquip").Find("Range").GetComponent<Text>().text = "";
                        transform.Find("Center").Find("ToEquip").Find("Shuxing").gameObject.SetActive(false);
                    }
                    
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


                  

                }
                else
                {
                    item.GetChild(0).gameObject.SetActive(false);
                }
            }
            else
            {
                item.GetChild(0).gameObject.SetActive(false);

            }
        }
    }


    /// <summary>
    /// Returns the value unchanged.
    /// </summary>
    int GetValue(int value)
    {
        return 0 + value;
    }




}
