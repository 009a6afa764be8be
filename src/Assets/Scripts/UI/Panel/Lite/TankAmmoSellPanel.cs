/*
 * Lists one tank's ammo seven stacks per page, lets the player mark stacks for sale, and sends the
 * marked batch to NpcSellCommit. Open resets the pending sale and calls RefreshPage, which loads a
 * page from TankStat.GetAmmoByPage. RenderList then draws the rows and clamps the cursor, and
 * RefreshCursor highlights the row under it and shows that row's price. Update acts on buttons
 * only while MenuPanel reports this panel as the enabled UI. Child panels (details, number entry)
 * and result messages take focus by setting activeUI to null and give it back afterwards.
 * selectedList and totalMoney hold the pending sale; they are cleared on every Open and after a
 * successful sale, which lowers stack counts and drops emptied stacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 坦克弹药出售
/// </summary>
public class TankAmmoSellPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; GetInstance returns this, so it is null until Awake has run.
    /// </summary>
    private static TankAmmoSellPanel instance;

    //进入时光标的坐标
    private int cursorIndex = 0;

    /// <summary>
    /// Played when the left or right arrow turns the page.
    /// </summary>
    public BtnAnim pageleft;
    public BtnAnim pageright;
    //当前页数
    private int pageIndex = 0;
    //列表当前页面最大数量
    private int curPageMaxCount = 0;
    //总页数
    private int pageMax = 0;
    //列表数据
    private List<ItemInstance> lsit = new List<ItemInstance>();
    /// <summary>
    /// Last page result; RenderList reads rows from Item1, while lsit holds the same list for
    /// RefreshCursor, OnPressEnter and the detail panel.
    /// </summary>
    private (List<ItemInstance>, int) pageRes;

    //打开的坦克
    private string tankId = "";
    private TankStat tankStat;

    /// <summary>
    /// Each entry pairs a stack with the count chosen to sell. Stacks are matched by reference in
    /// the SelectItem helpers, and OnPressEnter only adds a stack that is not already present, so
    /// each stack has at most one entry.
    /// </summary>
    private List<(ItemInstance, int)> selectedList = new List<(ItemInstance, int)>();
    /// <summary>
    /// Sum of sell gold times chosen count over selectedList; RenderBottom shows it as the second
    /// figure.
    /// </summary>
    private int totalMoney = 0; //当前选中物品的总金额


    public static TankAmmoSellPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        // Registers the singleton and hides the panel until Open is called.
        instance = this;
        this.gameObject.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    public void ReOpen()
    {
        // Reuses the stored tank, cursor and page; because Open clears selectedList, any pending
        // picks are discarded.
        Open(tankId, cursorIndex, pageIndex);
    }

    public void Open(string tankId, int cursorIndex = 0, int pageIndex = 0)
    {
        this.tankId = tankId;

        //刷新tip
        RefreshPageTip();

        // Pauses the game while the panel is open; Close lifts the pause.
        GameManager.GetInstance().isPause = true;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        // Focus is given before rendering so that RefreshCursor's IsUIEnable check passes and the
        // bottom price is filled in.
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);

        // A new list, not Clear, so the batch built from an earlier selection is left untouched.
        selectedList = new List<(ItemInstance, int)>();
        totalMoney = 0;
        RenderBottom(0);

        RefreshPage();
        RefreshMoney();
    }

    private void RefreshMoney()
    {
        // Child 0 of Money shows the player's current gold from the save.
        transform.Find("Money").GetChild(0).GetComponent<Text>().text = SaveManager.GetSavePlayer().gold.ToString();
    }

    private void RefreshPageTip()
    {
        string name = "";
        if (!string.IsNullOrEmpty(tankId))
        {
            // Left as an empty name when no tank id is set.
            name = StringUtil.GetTankName(tankId); ;
        }
        transform.Find("Main").Find("P").Find("Name").GetComponent<Text>().text = name;
    }

    /// <summary>
    /// Shows the price view (child 0) and hides the result view (child 1). Child 3 gets nowMoney,
    /// the price of the row under the cursor; child 4 gets totalMoney for the whole selection.
    /// </summary>
    public void RenderBottom(int nowMoney)
    {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(true);
        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(false);
        transform.Find("Bottom").GetChild(0).GetChild(0).GetChild(3).GetComponent<Text>().text = nowMoney.ToString() + "G";//需花费的钱
        transform.Find("Bottom").GetChild(0).GetChild(0).GetChild(4).GetComponent<Text>().text = (this.totalMoney).ToString() + "G";//旧的钱
    }
    public void RenderResult(string text)
    {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(false);
        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(true);
        if (string.IsNullOrEmpty(text))
        {
            // An empty text falls back to the default success message.
            text = "交易成功！\n还想再卖点什么？";
        }
        transform.Find("Bottom").GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = text;
    }

    public void Close()
    {
        GameManager.GetInstance().isPause = false;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// 刷新页面
    /// </summary>
    private void RefreshPage()
    {
        pageRes = (null, 0);
        // The tank is looked up again on each refresh; the sale callback removes emptied stacks
        // from this reference.
        tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
        // A page size of 7 matches the row objects "0" to "6" under Main; Item2 is used as the
        // total page count.
        pageRes = tankStat.GetAmmoByPage(pageIndex, 7);
        this.lsit = pageRes.Item1;
        pageMax = pageRes.Item2;

        curPageMaxCount = pageRes.Item1.Count;

        // Brings back a cursor of -1 (set during settlement) to the first row when the page has
        // rows.
        if (curPageMaxCount > 0 && cursorIndex < 0)
        {
            this.cursorIndex = 0;
        }
        RenderList();
    }

    private void RenderList()
    {
        for (int i = 0; i < 7; i++)
        {
            Transform trans = transform.Find("Main").Find(i.ToString());
            // Each row is reset first: child 0 is the cursor highlight, 1 the name, 2 the count, 4
            // the "selected" mark, and 3 stays hidden.
            trans.GetChild(0).gameObject.SetActive(false);
            trans.GetChild(1).gameObject.SetActive(true);
            trans.GetChild(2).gameObject.SetActive(true);
            trans.GetChild(3).gameObject.SetActive(false);
            trans.GetChild(4).gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                trans.gameObject.SetActive(true);
                var itemInstance = pageRes.Item1[i];
                var itemData = DataUtil.itemDataDic[itemInstance.id];
                trans.GetChild(1).GetComponent<Text>().text = itemInstance.GetShowName();
                trans.GetChild(2).GetComponent<Text>().text = itemInstance.num.ToString();
                // The mark comes from selectedList, so selections stay marked when the player
                // pages away and back.
                if (SelectItemContains(itemInstance))
                {
                    trans.GetChild(4).gameObject.SetActive(true);
                }
            }
            else
            {
                trans.gameObject.SetActive(false);
            }
        }
        // Keeps the cursor on an existing row, e.g. cursor 5 on a new page of 3 rows becomes 2. An
        // empty page gives -1, so no row is highlighted.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        // Shows a one-based page number, e.g. pageIndex 1 of 3 pages reads "2/3".
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1) + "/" + pageMax);
        RefreshCursor();
    }

    private ItemType[] GetItemTypes()
    {
        return new ItemType[] { ItemType.TankArmor, ItemType.TankTool, ItemType.TankMain, ItemType.TankSecond, ItemType.TankSpecial, ItemType.TankComputer, ItemType.TankEngine };
    }

    /// <summary>
    /// 刷新光标
    /// </summary>
    private void RefreshCursor()
    {
        for (int i = 0; i < 7; i++)
        {
            Transform trans = transform.Find("Main").Find(i.ToString());
            //初始化颜色
            trans.GetChild(1).GetComponent<Text>().color = Color.white;
            if (cursorIndex == i)
            {
                // When another UI has focus, the cursor row is shown in red without the highlight
                // and the bottom price is not updated.
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    trans.GetChild(0).gameObject.SetActive(true);
                    trans.GetChild(1).GetComponent<Text>().color = Color.white;
                    int itemTradingPrice = 0;
                    if (this.lsit.Count > 0)
                    {
                        var itemInstance = this.lsit[this.cursorIndex];
                        // The price is for the whole stack, e.g. sell gold 30 and 4 items gives
                        // 120, whatever count is selected.
                        itemTradingPrice = DataUtil.itemDataDic[itemInstance.id].GetSellGold() * itemInstance.num;
                    }
                    RenderBottom(itemTradingPrice);
                }
                else
                {
                    trans.GetChild(0).gameObject.SetActive(false);
                    trans.GetChild(1).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                trans.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    private void Update()
    {
        // Input is ignored while the panel is hidden or while another UI owns focus.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }

        if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {//详情
            // On an empty page the cursor is -1, so no detail panel opens.
            if (cursorIndex >= 0)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                // Focus is given up before the detail panel opens, and RefreshCursor then paints
                // the row red.
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                ItemDetailPanel.GetInstance().Open(this.lsit[cursorIndex], ItemDetailPanelOpenType.TankAmmoSellPanel);
                return;
            }
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {//确认
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.yBtn.IsClick())
        {//结算
            AudioSEManager.GetInstance().OnCursorOK();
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
            cursorIndex--;
            if (cursorIndex < 0)
            {
                // Up from the first row wraps to the last one; on an empty page this gives -1.
                cursorIndex = this.curPageMaxCount - 1;
            }
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= this.curPageMaxCount)
            {
                // Down past the last row wraps to row 0, or to -1 when the page is empty.
                cursorIndex = this.curPageMaxCount > 0 ? 0 : -1;
            }
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageleft.Active();
            pageIndex--;
            if (pageIndex < 0)
            {
                // Left from the first page wraps to the last one. The cursor is kept and then
                // clamped by RenderList.
                pageIndex = this.pageMax - 1;
            }
            RefreshPage();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageright.Active();
            pageIndex++;
            if (pageIndex >= this.pageMax)
            {
                pageIndex = 0;
            }
            RefreshPage();
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            ItemDetailPanel.GetInstance().Close();
            // L and R move to the previous or next tank via GetNextTankId; ReOpen keeps the cursor
            // and page but drops the selection.
            tankId = SaveManager.GetSavePlayer().GetNextTankId(tankId, -1);
            this.ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            ItemDetailPanel.GetInstance().Close();
            tankId = SaveManager.GetSavePlayer().GetNextTankId(tankId, 1);
            this.ReOpen();
        }
    }



    /// <summary>
    /// 确定后
    /// </summary>
    private void OnPressConfirm()
    {
        // Runs as a coroutine so it can wait out message delays and the asynchronous submit.
        StartCoroutine(HandleResultCoroutine());
    }
    /// <summary>
    /// 出售结算流程
    /// </summary>
    IEnumerator HandleResultCoroutine()
    {
        // With -1, no row is highlighted while a message is shown.
        cursorIndex = -1;

        if (selectedList.Count <= 0)
        {
            // With nothing selected, focus is held for one second while the message shows, then
            // the price view and focus are restored.
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            RenderResult("没有选中任何东西");
            yield return new WaitForSeconds(1);
            RenderBottom(0);
            cursorIndex = curPageMaxCount > 0 ? 0 : -1;
            MenuPanel.GetInstance().activeUI = this.gameObject;
            RefreshCursor();
            yield break;
        }

        // Focus stays away until SuccessRoutine reopens the panel or RejectRoutine hands it back.
        MenuPanel.GetInstance().activeUI = null;
        RefreshCursor();

        // 镜像 selectedList 为出售批次
        List<NpcSellEntry> batch = new List<NpcSellEntry>();
        // The batch copies the selection, and the callbacks work from the batch; the success
        // callback then replaces selectedList.
        foreach (var e in selectedList)
            batch.Add(new NpcSellEntry(e.Item1, e.Item2));

        bool done = false;
        // 成功后: 删除 / 更新 ammo
        NpcSellCommit.Submit(batch,
            resp =>
            {
                // On success, each sold count is subtracted from its stack. A stack that reaches
                // zero is removed from tankStat.ammos, e.g. 10 with 4 sold leaves 6, and 1 with 1
                // sold is removed. removed counts items, not stacks.
                int removed = 0;
                foreach (var e in batch)
                {
                    // Null entries and entries with a count of zero or less are skipped.
                    if (e == null || e.Item == null || e.Num <= 0) continue;
                    e.Item.num -= e.Num;
                    if (e.Item.num <= 0)
                        tankStat.ammos.Remove(e.Item);
                    removed += e.Num;
                }
                selectedList = new List<(ItemInstance, int)>();
                totalMoney = 0;
                // Ends the wait loop below.
                done = true;
                // 复用 SuccessRoutine, 并将删除数量 / 返回金币写入成功文案
                StartCoroutine(SuccessRoutine(removed, resp.gold));
            },
            why =>
            {
                // 拒绝: 仅提示并恢复交互
                done = true;
                // On rejection, selectedList and totalMoney are kept, so the player can retry.
                StartCoroutine(RejectRoutine(why));
            });
        // Polls once per frame until one of the two callbacks sets done.
        while (!done)
            yield return null;
    }
    IEnumerator SuccessRoutine(int removed, long gold)
    {
        // The message is built from the item count and the gold returned by the response.
        RenderResult(NpcSellCommit.ComposeSuccessText(removed, gold, 0, true));
        yield return new WaitForSeconds(2);
        // After two seconds the panel returns to the first page and row; ReOpen reloads the ammo,
        // clears the selection and restores focus.
        cursorIndex = 0;
        pageIndex = 0;
        ReOpen();
        this.RefreshMoney();
    }

    /// <summary>
    /// 拒绝流程: 失败提示 + 交互恢复。
    /// </summary>
    IEnumerator RejectRoutine(string why)
    {
        // An empty reason falls back to a generic failure text.
        RenderResult(string.IsNullOrEmpty(why) ? "操作失败" : why);
        yield return new WaitForSeconds(2);
        RenderBottom(0);
        // The price view and focus are restored after two seconds, with the cursor on the first
        // row.
        cursorIndex = 0;
        MenuPanel.GetInstance().activeUI = this.gameObject;
        RefreshCursor();
    }

    /// <summary>
    /// 当按下确定键时 加入to列表
    /// </summary>
    private void OnPressEnter()
    {
        // An empty page has nothing to select.
        if(lsit.Count == 0)
        {
            return;
        }
        var itemInstance = lsit[cursorIndex];
        var itemData = DataUtil.itemDataDic[itemInstance.id];
        // A stack of one toggles at once with a count of 1, with no number entry; its price is
        // added to or taken from totalMoney.
        if (itemInstance.num <= 1)
        {//数量小于1 直接转移
            var itemTradingPrice = itemData.GetSellGold() * itemInstance.num;//价格
            if (SelectItemContains(itemInstance))
            {
                this.totalMoney -= itemTradingPrice;
                this.SelectItemRemove(itemInstance);
            }
            else
            {
                this.totalMoney += itemTradingPrice;
                this.selectedList.Add((itemInstance, 1));
            }
            this.RenderList();
        }
        else
        {//数量大于1 要输入数量
            // For larger stacks the unit price is used, because the count is chosen in
            // SelectNumPanel.
            var itemTradingPrice = itemData.GetSellGold();
            if (SelectItemContains(itemInstance))
            {//取消选择
                var item = this.SelectItemGet(itemInstance);
                // Deselecting subtracts the unit price times the stored count, e.g. 25 × 3 = 75.
                this.totalMoney -= itemTradingPrice * item.Item2;
                this.SelectItemRemove(itemInstance);
                this.RenderList();
            }
            else
            {//选中
                // Focus goes to SelectNumPanel; the callback returns it whether the player
                // confirms or cancels.
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                // The number panel gets a title, the unit price, and the stack size as the maximum
                // count.
                SelectNumPanel.GetInstance().Open("卖" + itemInstance.GetShowName(), itemTradingPrice, itemInstance.num, (isOk, okNum) =>
                {
                    if (isOk)
                    {//okNum : 确定的数量
                        // E.g. unit price 25 and okNum 3 adds 75 to totalMoney.
                        var more = itemTradingPrice * okNum;
                        this.totalMoney += more;
                        this.selectedList.Add((itemInstance, okNum));
                        MenuPanel.GetInstance().activeUI = this.gameObject;
                        RefreshCursor();
                        this.RenderList();
                    }
                    else
                    {
                        MenuPanel.GetInstance().activeUI = this.gameObject;
                        RefreshCursor();
                    }
                });
            }
        }
    }

    /// <summary>
    /// Matches by reference, not by item id.
    /// </summary>
    private bool SelectItemContains(ItemInstance itemInstance)
    {
        foreach (var item in this.selectedList)
        {
            if (item.Item1 == itemInstance)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns (null, 0) when the stack is not selected; the only caller checks SelectItemContains
    /// first.
    /// </summary>
    private (ItemInstance, int) SelectItemGet(ItemInstance itemInstance)
    {
        foreach (var item in this.selectedList)
        {
            if (item.Item1 == itemInstance)
            {
                return item;
            }
        }
        return (null, 0);
    }

    /// <summary>
    /// Called only after SelectItemContains returned true; it removes the first entry that holds
    /// the stack.
    /// </summary>
    private void SelectItemRemove(ItemInstance item)
    {
        var index = 0;
        foreach (var item2 in this.selectedList)
        {
            if (item2.Item1 == item)
            {
                break;
            }
            index++;
        }
        this.selectedList.RemoveAt(index);
    }
}
