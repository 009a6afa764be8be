/*
 * Lets the player browse held items of one category seven rows per page, mark items and quantities
 * into a sell list with a running total, and sell that list as one batch. Open stores the
 * category, cursor and page, optionally clears the selection, then RefreshPage pulls the page from
 * the save and RenderList and RefreshCursor redraw the rows and the price footer. Update acts on
 * input only while MenuPanel reports this panel enabled. Steps that hand control to another panel
 * or to a result message set activeUI to null first and restore it afterwards. Confirm turns the
 * selection into NpcSellEntry records, submits them through NpcSellCommit, and only on success
 * takes the sold counts out of the save inventory.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Object = UnityEngine.Object;


/*
物品持有列表打开 查看 选择物品加入出售列表
*/
public class HumanItemSellPanel : MonoBehaviour
{
    // 外部数据
    static HumanItemSellPanel instance;

    // 翻页按钮触发器
    public BtnAnim pageleft, pageright;

    // 光标序号
    int cursorIndex;

    // 页码
    int pageIndex;

    // 当前页最大数目
    int curPageMaxCount;

    // 最大页码
    int pageMax;

    // 当前页数据
    (List<ItemInstance>, int) pageRes;

    /// <summary>
    /// Category being browsed. It picks the item types in GetItemTypes and the title in
    /// RefreshPageTip, and L/R cycle it through ChangeOpenType.
    /// </summary>
    HumanItemSellType openType;

    // 总共获得的钱
    int totalMoney;

    /// <summary>
    /// Returns the panel registered in Awake; it is null before any Awake has run.
    /// </summary>
    public static HumanItemSellPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        // Registers the singleton before hiding, so GetInstance works even though the panel starts
        // inactive until Open.
        instance = this;

        gameObject.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Reopens with the stored category, cursor and page. With the default clear=true the selection
    /// and running total are discarded.
    /// </summary>
    public void ReOpen(bool clear = true)
    {
        Open(openType,cursorIndex, pageIndex,clear);
    }

    /// <summary>
    /// The cursor and page default to the first row of the first page. Pass clear=false to keep the
    /// current selection.
    /// </summary>
    public void Open(HumanItemSellType openType,int cursorIndex = 0, int pageIndex = 0,bool clear = true)
    {
        this.openType = openType;

        RefreshPageTip();

        // The game stays paused while the panel is open; Close clears the flag again.
        GameManager.GetInstance().isPause = true;
        // 初始化光标/页码
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        // Makes this panel the active UI, which Update and RefreshCursor test through IsUIEnable.
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        // 初始化选择列表
        if (clear)
        {
            // A fresh list is assigned rather than emptied, so a callback that already holds the
            // old list cannot change the new selection.
            selectedList = new List<(ItemInstance, int)>();
            totalMoney = 0;
        }
        // 刷新总金额
        RenderBottom(0);
        // 刷新当前页
        RefreshPage();
        // 刷新金钱
        RefreshMoney();
    }

    /// <summary>
    /// Sets the header label to the category name. A category not handled by the switch leaves the
    /// label empty.
    /// </summary>
    private void RefreshPageTip()
    {
        string name = "";

        switch (openType)
        {
            case HumanItemSellType.Normal:
                name = "道具";
                break;
            case HumanItemSellType.Recover:
                name = "回复";
                break;
            case HumanItemSellType.Battle:
                name = "战具";
                break;
            case HumanItemSellType.Equip:
                name = "装备";
                break;
        }

        transform.Find("Main").Find("P").Find("Name").GetComponent<Text>().text = name;
    }

    /// <summary>
    /// Shows the price view (child 0) and hides the message view (child 1). Child 3 shows the unit
    /// price passed in, and child 4 shows the running total, each with a "G" suffix.
    /// </summary>
    public void RenderBottom(int nowMoney)
    {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(true);

        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(false);

        transform.Find("Bottom").GetChild(0).GetChild(0).GetChild(3).GetComponent<Text>().text = nowMoney.ToString() + "G";
        transform.Find("Bottom").GetChild(0).GetChild(0).GetChild(4).GetComponent<Text>().text = totalMoney.ToString() + "G";

    }

    /// <summary>
    /// Swaps the footer to the message view. Null or empty text falls back to a default success
    /// message.
    /// </summary>
    public void RenderResult(string text)
    {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(false);

        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(true);

        if (string.IsNullOrEmpty(text))
        {
            text = "交易成功！\n还想再卖点什么？";
        }

        transform.Find("Bottom").GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = text;
    }

    public void Close()
    {
        GameManager.GetInstance().isPause = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Fetches page pageIndex with at most 7 items of the current category's types. Item2 of the
    /// result is used as the page count for wrapping and the "n/m" label.
    /// </summary>
    private void RefreshPage()
    {
        pageRes = (null, 0);

        ItemType[] itemTypes = GetItemTypes();

        pageRes = SaveManager.GetSavePlayer().GetItemByTypesByPage(pageIndex, 7, itemTypes);

        // lsit keeps the same page list so the input handlers can index it by cursor.
        lsit = pageRes.Item1;

        pageMax = pageRes.Item2;

        curPageMaxCount = pageRes.Item1.Count;

        // Restores a cursor parked at -1 by HandleResultCoroutine whenever the page has items.
        if (curPageMaxCount > 0 && cursorIndex < 0)
        {
            cursorIndex = 0;
        }

        RenderList();
    }

    /// <summary>
    /// Fills the 7 row slots, which are children i+1 of Main. Row children are: 0 the cursor icon,
    /// 1 the name, 3 the count, and 4 the selected mark. Slots past the page's item count are
    /// hidden.
    /// </summary>
    private void RenderList()
    {
        for (int i = 0; i < 7; i++)
        {
            Transform listItem = transform.Find("Main").GetChild(i + 1);
            // 光标图标
            listItem.GetChild(0).gameObject.SetActive(false);
            listItem.GetChild(1).gameObject.SetActive(true);
            listItem.GetChild(2).gameObject.SetActive(true);

            listItem.GetChild(3).gameObject.SetActive(true);
            listItem.GetChild(4).gameObject.SetActive(false);

            if (i < curPageMaxCount)
            {
                listItem.gameObject.SetActive(true);
                listItem.GetChild(1).GetComponent<Text>().text = pageRes.Item1[i].GetShowName();
                listItem.GetChild(3).GetComponent<Text>().text = pageRes.Item1[i].num.ToString() ?? "";
                // The selected mark shows when this exact instance is in selectedList, so marks
                // survive page changes.
                if (SelectItemContains(pageRes.Item1[i]))
                {
                    listItem.GetChild(4).gameObject.SetActive(true);
                }
            }
            else
            {
                listItem.gameObject.SetActive(false);
            }
        }

        // Clamps the cursor to the last row. For example, cursor 5 on a 3-item page becomes 2, and
        // an empty page gives -1, which leaves every row without a cursor.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }

        // The page shown is 1-based; for example, pageIndex 0 with pageMax 4 shows "1/4".
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());

        RefreshCursor();
    }

    /// <summary>
    /// Linear scan of the selection that compares each entry's instance with ==.
    /// </summary>
    private bool SelectItemContains(ItemInstance itemInstance)
    {
        foreach ((ItemInstance, int) c in selectedList)
        {
            if (c.Item1 == itemInstance)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first entry for the item with its chosen count, or (null, 0) when the item is
    /// not selected.
    /// </summary>
    private (ItemInstance, int) SelectItemGet(ItemInstance itemInstance)
    {
        foreach ((ItemInstance, int) s in selectedList)
        {
            if (s.Item1 == itemInstance)
            {
                return s;
            }
        }
        return (null, 0);
    }

    /// <summary>
    /// Maps the category to the save's item types. Normal covers two types and Equip covers seven;
    /// any other value falls back to the Normal pair.
    /// </summary>
    private ItemType[] GetItemTypes()
    {
        switch (openType)
        {
            case HumanItemSellType.Normal:
                return new ItemType[] { ItemType.HumanNormal, ItemType.HumanTool };
            case HumanItemSellType.Recover:
                return new ItemType[] { ItemType.HumanRecover };
            case HumanItemSellType.Battle:
                return new ItemType[] { ItemType.HumanBattle };
            case HumanItemSellType.Equip:
                return new ItemType[] { ItemType.HumanWeapon, ItemType.HumanHelmet, ItemType.HumanArmor, ItemType.HumanCloth, ItemType.HumanGlove,ItemType.HumanShoe,ItemType.HumanJewelry };
        }

        return new ItemType[] { ItemType.HumanNormal, ItemType.HumanTool };
    }

    /// <summary>
    /// Resets all names to white, then styles the cursor row. While this panel has focus, that row
    /// shows the icon and the footer shows that item's unit sell price. While another panel has
    /// focus, the icon is hidden and the name is tinted red to mark the row.
    /// </summary>
    private void RefreshCursor()
    {
        for (int i = 0; i < 7; i++)
        {
            Transform listItem = transform.Find("Main").GetChild(i + 1);

            listItem.GetChild(1).GetComponent<Text>().color = Color.white;

            if (cursorIndex == i)
            {
                if (MenuPanel.GetInstance().IsUIEnable(this.gameObject))
                {
                    listItem.GetChild(0).gameObject.SetActive(true);
                    listItem.GetChild(1).GetComponent<Text>().color = Color.white;
                    int sell = 0;
                    // Guards the empty page, where the footer shows 0.
                    if (lsit.Count > 0)
                    {
                        ItemInstance itemInstance9 = lsit[cursorIndex];
                        sell = DataUtil.itemDataDic[itemInstance9.id].GetSellGold();
                    }
                    RenderBottom(sell);
                }
                else
                {
                    listItem.GetChild(0).gameObject.SetActive(false);
                    listItem.GetChild(1).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                listItem.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject))
        {
            return;
        }

        if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            // X opens the item detail only for a valid cursor. Focus is cleared before
            // RefreshCursor so the row is drawn in the red, unfocused style.
            if (cursorIndex >= 0 && cursorIndex < lsit.Count)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                ItemDetailPanel.GetInstance().Open(lsit[cursorIndex], ItemDetailPanelOpenType.HumanItemSellPanel);
            }
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // A toggles the item under the cursor in or out of the selection.
            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.yBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // Y submits the whole selection.
            OnPressConfirm();
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Wraps upward. For example, cursor 0 on a 5-item page moves to 4.
            cursorIndex--;

            if (cursorIndex < 0)
            {
                cursorIndex = curPageMaxCount - 1;
            }

            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Wraps downward from the last row back to 0.
            cursorIndex++;

            if (cursorIndex >= curPageMaxCount)
            {
                cursorIndex = 0;
            }

            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageleft.Active();
            // Wraps the page. For example, left from page 0 with pageMax 3 goes to page 2.
            // RefreshPage then re-clamps the cursor to the new page's size.
            pageIndex--;

            if (pageIndex < 0)
            {
                pageIndex = pageMax - 1;
            }

            RefreshPage();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageright.Active();
            // Wraps forward from the last page back to page 0.
            pageIndex++;


            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            RefreshPage();
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Closes the detail panel, moves to the previous category and reopens with clear=true,
            // so the selection and total are dropped.
            ItemDetailPanel.GetInstance().Close();
            ChangeOpenType(-1);
            ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Same as L but moves to the next category.
            ItemDetailPanel.GetInstance().Close();
            ChangeOpenType(1);
            ReOpen();
        }
    }

    /// <summary>
    /// Treats category values 0 to 3 as a ring. For example, Normal (0) with -1 gives 3, and 3 with
    /// +1 gives Normal.
    /// </summary>
    private void ChangeOpenType(int value)
    {
        int openTypeInt = (int)openType;

        openTypeInt += value;

        if (openTypeInt < 0)
        {
            openTypeInt = 3;
        }
        else if (openTypeInt > 3)
        {
            openTypeInt = (int)HumanItemSellType.Normal;
        }

        openType = (HumanItemSellType)openTypeInt;
    }

    /// <summary>
    /// Shows the gold currently held in the save.
    /// </summary>
    private void RefreshMoney()
    {
        transform.Find("Money").GetChild(0).GetComponent<Text>().text = SaveManager.GetSavePlayer().gold.ToString() ?? "";
    }

    void OnPressConfirm()
    {
        // Runs as a coroutine so the sell request and result messages can wait across frames.
        StartCoroutine(HandleResultCoroutine());
    }

    IEnumerator HandleResultCoroutine()
    {
        // -1 matches no row, so RefreshCursor draws no cursor while the result is pending.
        cursorIndex = -1;
        // With an empty selection, shows a message for 1 second, then restores the footer, cursor
        // and focus without contacting the trade side.
        if (selectedList.Count <= 0)
        {
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            RenderResult("没有选中任何东西");
            yield return new WaitForSeconds(1f);
            RenderBottom(0);
            // Puts the cursor back on row 0, or -1 when the page is empty.
            cursorIndex = curPageMaxCount > 0 ? 0 : -1;
            MenuPanel.GetInstance().activeUI = gameObject;
            RefreshCursor();
            yield break;
        }

        // 冻结 UI，进入确认阶段。
        MenuPanel.GetInstance().activeUI = null;
        // With focus cleared, input is ignored until one of the result routines restores it.
        RefreshCursor();

        // 一批出售的条目。
        var batch = new List<NpcSellEntry>();
        // Copies each selected (item, count) pair into a sell entry.
        foreach ((ItemInstance, int) s in selectedList)
        {
            batch.Add(new NpcSellEntry(s.Item1, s.Item2));
        }

        bool done = false;

        // On success, each entry's count is taken from its instance, an instance at zero or below
        // is removed from the save's items, and the sold units are summed. For example, selling 3
        // of a stack of 3 removes that item and adds 3 to removed. The selection and total are
        // then cleared before the result is shown.
        NpcSellCommit.Submit(batch, (NpcTradeClient.TradeResp resp) => {
            int removed = 0;
            foreach (NpcSellEntry e in batch)
            {
                if (e != null && e.Item != null && e.Num > 0)
                {
                    e.Item.num -= e.Num;
                    if (e.Item.num <= 0)
                    {
                        SaveManager.GetSavePlayer().items.Remove(e.Item);
                    }
                    removed += e.Num;
                }
            }

            selectedList = new List<(ItemInstance, int)>();
            totalMoney = 0;

            done = true;
            // Hands the units removed and the gold from the response to the success display.
            StartCoroutine(SuccessRoutine(removed, resp.gold));
        }, (string why) => {
            done = true;
            // A rejection leaves the inventory and the selection untouched.
            StartCoroutine(RejectRoutine(why));
        });

        // Waits frame by frame until either callback sets done; if Submit calls back at once, the
        // loop ends immediately.
        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Shows the success text built from the units sold and gold for 2 seconds, then reopens on the
    /// first row of the first page. That reopen clears the selection and takes focus back, and the
    /// gold label is redrawn.
    /// </summary>
    IEnumerator SuccessRoutine(int removed, long gold)
    {
        this.RenderResult(NpcSellCommit.ComposeSuccessText(removed, gold, 0, true));

        yield return new WaitForSeconds(2f);

        // 重开刷新背包。
        cursorIndex = 0;
        pageIndex = 0;
        ReOpen();
        RefreshMoney();
        yield break;
    }

    /// <summary>
    /// Shows the rejection reason, or a default failure text, for 2 seconds. It then returns focus
    /// with the selection kept, so the player can retry.
    /// </summary>
    IEnumerator RejectRoutine(string why)
    {
        this.RenderResult(string.IsNullOrEmpty(why) ? "操作失败" : why);

        yield return new WaitForSeconds(2f);

        RenderBottom(0);
        cursorIndex = 0;
        MenuPanel.GetInstance().activeUI = gameObject;
        RefreshCursor();
    }

    // 用户按下确认的充数
    void OnPressEnter()
    {
        // On an empty page there is nothing to toggle.
        if (lsit.Count == 0)
        {
            return;
        }

        var itemInstance = lsit[cursorIndex];

        // 活动道具两端都拦截出售。
        if (WorldBossEpilogueClient.ProtectedGift(itemInstance.id)
            || WorldBossPhaseTwoBag.IsBagItem(itemInstance.id))
        {
            // Blocks items flagged by either event check and leaves the selection unchanged.
            RenderResult("活动道具不能出售");
            return;
        }
        var itemData = DataUtil.itemDataDic[itemInstance.id];
        // A count of 1 or less toggles directly, with price = unit price × count and a stored
        // quantity of 1. For example, one item at 40G adds or subtracts 40.
        if (itemInstance.num <= 1)
        {
            int price = itemData.GetSellGold() * itemInstance.num;
            if (SelectItemContains(itemInstance))
            {
                this.totalMoney -= price;
                SelectItemRemove(itemInstance);
            }
            else
            {
                this.totalMoney += price;
                selectedList.Add((itemInstance, 1));
            }

            // Redraws the rows so the selected mark follows the toggle; the footer total is
            // redrawn through RefreshCursor.
            RenderList();
            return;
        }
        else
        {
            // For a stack, price is the unit price. An already selected stack is deselected,
            // subtracting unit price × chosen count; for example, 4 chosen at 30G subtracts 120.
            int price = itemData.GetSellGold();

            if (SelectItemContains(itemInstance))
            {
                var c = SelectItemGet(itemInstance);

                this.totalMoney -= price * c.Item2;

                SelectItemRemove(itemInstance);

                RenderList();
            }
            else
            {
                // Focus is handed to the quantity picker, whose limit is the held count.
                // Confirming adds unit price × chosen count, for example 3 × 30G = 90, and stores
                // that count. Either answer gives focus back.
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                SelectNumPanel.GetInstance().Open("卖" + itemInstance.GetShowName(), price, itemInstance.num, delegate (bool isOk, int okNum)
                {
                    if (isOk)
                    {
                        int p = price * okNum;

                        this.totalMoney += p;

                        selectedList.Add((itemInstance, okNum));

                        MenuPanel.GetInstance().activeUI = gameObject;
                        RefreshCursor();
                        RenderList();
                    }
                    else
                    {
                        MenuPanel.GetInstance().activeUI = gameObject;
                        RefreshCursor();
                    }
                });
            }
        }
    }

    /// <summary>
    /// Removes the first entry for the item. Callers check SelectItemContains first, so a match
    /// exists.
    /// </summary>
    private void SelectItemRemove(ItemInstance item)
    {
        int i = 0;
        foreach ((ItemInstance, int) s in selectedList)
        {
            if (s.Item1 == item)
            {
                break;
            }
            i++;
        }

        selectedList.RemoveAt(i);
    }

    /// <summary>
    /// Items of the current page, the same list as pageRes.Item1. The cursor indexes into it.
    /// </summary>
    private List<ItemInstance> lsit = new List<ItemInstance>();

    /// <summary>
    /// Item and count pairs to sell. OnPressEnter removes an entry before it can add that item
    /// again, so each instance appears at most once.
    /// </summary>
    private List<(ItemInstance, int)> selectedList = new List<(ItemInstance, int)>();
}
