/*
 * Runs a paged panel for selling items: it lists either warehouse items or one tank's equipment,
 * seven per page. The player toggles rows into a selection whose price is summed in totalMoney,
 * then confirms to send the selection as one sell batch. Open loads state and takes input focus
 * through MenuPanel.activeUI; Update handles one button per frame and only while the panel holds
 * focus. RefreshPage fetches a page, RenderList draws the rows and RefreshCursor draws the
 * highlight and the cursor row's price. The confirm coroutines hold focus away from the panel
 * until a result message has been shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TankItemSellPanel:MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so GetInstance returns null until this component has awoken.
    /// </summary>
    private static TankItemSellPanel instance;

    public BtnAnim pageleft;
    public BtnAnim pageright;
    /// <summary>
    /// Row on the current page, 0 to 6; -1 means no row is highlighted.
    /// </summary>
    private int cursorIndex;    
    private int pageIndex;

    private int curPageMaxCount;//当前页元素数量
    private int pageMax;//总页数
    /// <summary>
    /// Items on the current page in row order; cursorIndex indexes into it.
    /// </summary>
    List<ItemInstance> lsit = new List<ItemInstance>();
    /// <summary>
    /// Items marked for sale, matched by reference with Contains and Remove; they can span several
    /// pages.
    /// </summary>
    List<ItemInstance> selectedList = new List<ItemInstance>();

    private TankItemSellType shopSellType;
    /// <summary>
    /// Last page result from the save data: Item1 is the page's items, Item2 is the total page
    /// count.
    /// </summary>
    private (List<ItemInstance>, int) pageRes;

    private string tankId;
    private TankStat tankStat;

    /// <summary>
    /// Sum of sell gold times stack count over selectedList, kept in step by OnPressEnter and reset
    /// to 0 whenever the selection is cleared.
    /// </summary>
    private int totalMoney;
    public static TankItemSellPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }
    // Start is called before the first frame update
    void Start()
    {

    }


    /// <summary>
    /// Reloads with the current mode, cursor, page and tank; passing false keeps the current
    /// selection and its total.
    /// </summary>
    public void ReOpen(bool clear = true)
    {
        Open(shopSellType, cursorIndex, pageIndex, tankId,clear);
    }
    /// <summary>
    /// tankId is stored before RefreshPageTip, which reads it; with no tank id the name label is
    /// set to an empty string. The bottom bar is first reset to 0G, then RefreshPage and
    /// RefreshCursor overwrite it with the price of the row under the cursor.
    /// </summary>
    public void Open(TankItemSellType shopSellType, int cursorIndex = 0, int pageIndex = 0, string tankId = null,bool clear=true)
    {
        this.tankId = tankId;
        RefreshPageTip();
        this.shopSellType = shopSellType;
        GameManager.GetInstance().isPause = true;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        if (clear)
        {
            selectedList = new List<ItemInstance>();
            totalMoney = 0;
        }
        RenderBottom(0);
        RefreshPage();
        RefreshMoney();
    }


    private void RefreshMoney()
    {
        transform.Find("Money").GetChild(0).GetComponent<Text>().text = SaveManager.GetSavePlayer().gold.ToString() + "";
    }

    private void RefreshPageTip()
    {
        string tankName = "";
        if (!string.IsNullOrEmpty(tankId))
        {
           tankName =  StringUtil.GetTankName(tankId);
        }

        transform.Find("Main").Find("P").Find("Name").GetComponent<Text>().text = tankName;
    }
    /// <summary>
    /// Shows the price box and hides the message box; nowMoney is the cursor row's price and
    /// totalMoney the selection total, each shown with a "G" suffix.
    /// </summary>
    public void RenderBottom(int nowMoney)
    {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(true);
        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(false);
        transform.Find("Bottom").GetChild(0).GetChild(0).GetChild(3).GetComponent<Text>().text = nowMoney.ToString()+"G";
        transform.Find("Bottom").GetChild(0).GetChild(0).GetChild(4).GetComponent<Text>().text = totalMoney.ToString() + "G";
    }
    /// <summary>
    /// Swaps the bottom price box for the message box; a null or empty text falls back to the
    /// default success message.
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

    /// <summary>
    /// After unpausing and hiding the panel, asks the game manager to update the tank move limit.
    /// </summary>
    public void Close()
    {
        GameManager.GetInstance().isPause = false;
        gameObject.SetActive(false);
        GameManager.GetInstance().UpdateTankMoveLimit();
    }


    /// <summary>
    /// Both page queries use 7 rows per page to match the seven row nodes. In TankItem mode
    /// tankStat is reloaded from the save data, and the success callback later removes sold items
    /// from it.
    /// </summary>
    private void RefreshPage()
    {
        pageRes = (null, 0);
        if(shopSellType== TankItemSellType.Warehouse)
        {
            pageRes = SaveManager.GetSavePlayer().GetWarehouseListByPage(pageIndex, 7);
        }
        else if (shopSellType == TankItemSellType.TankItem)
        {
            tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
            ItemType[] itemTypes = GetItemTypes();
            pageRes = tankStat.GetItemByTypesByPage(pageIndex, 7,itemTypes);
        }
  

        lsit = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = pageRes.Item1.Count;
        // Puts the cursor back on the first row after a confirm left it at -1 and the page has
        // items.
        if (curPageMaxCount > 0 && cursorIndex < 0)
        {
            cursorIndex = 0;
        }
        RenderList();
    }

    /// <summary>
    /// Each row node's children are used as 0 highlight, 1 name, 2 weight, 4 sold marker; child 3
    /// is always hidden. Weight uses two decimals, so 1.5 is shown as "1.50t".
    /// </summary>
    private void RenderList()
    {
        for (int i = 0; i < 7; i++)
        {
            var node = transform.Find("Main").Find(i+"");
            node.GetChild(0).gameObject.SetActive(false);
            node.GetChild(1).gameObject.SetActive(true);
            node.GetChild(2).gameObject.SetActive(true);
            node.GetChild(3).gameObject.SetActive(false);
            node.GetChild(4).gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                node.gameObject.SetActive(true);

                node.GetChild(1).GetComponent<Text>().text = pageRes.Item1[i].GetShowName();
                var data = DataUtil.itemDataDic[pageRes.Item1[i].id];
                node.GetChild(2).GetComponent<Text>().text = data.GetWeight(pageRes.Item1[i]).ToString("0.00")+"t";

                if (selectedList.Contains(pageRes.Item1[i]))
                {
                    node.GetChild(4).gameObject.SetActive(true);
                }
            }
            else
            {
                node.gameObject.SetActive(false);
            }
        }

        // Clamps the cursor when a page has fewer rows, for example cursor 5 on a page of 3
        // becomes 2; an empty page gives -1.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1) + "/" + pageMax);
        RefreshCursor();
    }

    /// <summary>
    /// Restricts TankItem mode to these seven tank equipment types.
    /// </summary>
    private ItemType[] GetItemTypes()
    {

        return new ItemType[]
{ ItemType.TankArmor, ItemType.TankTool,
ItemType.TankMain, ItemType.TankSecond, ItemType.TankSpecial, ItemType.TankComputer, ItemType.TankEngine };
    }

    /// <summary>
    /// While the panel has focus, the cursor row shows its highlight and the bottom bar shows its
    /// price, for example sell gold 50 times a stack of 3 is 150G. Without focus the highlight is
    /// hidden and the cursor row's name turns red, so the row stays marked while another panel has
    /// input.
    /// </summary>
    private void RefreshCursor()
    {
        for (int i = 0; i < 7; i++)
        {
            var node = transform.Find("Main").Find(i + "");
            node.GetChild(1).GetComponent<Text>().color = Color.white;
            if (cursorIndex == i)
            {
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    node.GetChild(0).gameObject.SetActive(true);
                    node.GetChild(1).GetComponent<Text>().color = Color.white;

                    int nowSellGold = 0;
                    // Guards against an empty page; the cursor row's price is only looked up when
                    // the page has items.
                    if (lsit.Count > 0 )
                    {
                        var selectItemData = lsit[cursorIndex];
                        var item = DataUtil.itemDataDic[selectItemData.id];
                        nowSellGold = item.GetSellGold()*selectItemData.num;
                    }

                    RenderBottom(nowSellGold);
                }
                else
                {
                    node.GetChild(0).gameObject.SetActive(false);
                    node.GetChild(1).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                node.GetChild(0).gameObject.SetActive(false);

            }
        }
    }


    void Update()
    {
        // The two early returns ignore input while the panel is hidden or another UI owns focus,
        // such as the detail panel or a confirm coroutine.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }



        if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            if (cursorIndex >= 0 && cursorIndex < lsit.Count)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                // Gives up focus before opening the detail panel, so this Update stops handling
                // input until focus is given back.
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                ItemDetailPanel.GetInstance().Open(lsit[cursorIndex], ItemDetailPanelOpenType.TankItemSellPanel);
            }
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.yBtn.IsClick())
        {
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
            // Cursor wraps: Up on row 0 of a 5-row page moves to row 4, and Down on row 4 moves to
            // row 0.
            cursorIndex -= 1;
            if (cursorIndex < 0)
            {
                cursorIndex = curPageMaxCount - 1;
            }
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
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
            AudioSEManager.GetInstance().OnCursorMove();
            pageleft.Active();
            // Page wraps: Left on page 0 of 3 goes to page 2, and Right on page 2 goes to page 0.
            pageIndex -= 1;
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
            pageIndex += 1;
            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            RefreshPage();
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            if (shopSellType == TankItemSellType.TankItem)
            {
                AudioSEManager.GetInstance().OnCursorMove();
                ItemDetailPanel.GetInstance().Close();
                // L and R only act in TankItem mode: they step to the previous or next tank id and
                // reopen with a cleared selection, after closing any open detail panel.
                tankId = SaveManager.GetSavePlayer().GetNextTankId(tankId, -1);
                ReOpen(true);
            }
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            if (shopSellType == TankItemSellType.TankItem)
            {
                AudioSEManager.GetInstance().OnCursorMove();
                ItemDetailPanel.GetInstance().Close();
                tankId = SaveManager.GetSavePlayer().GetNextTankId(tankId, 1);
                ReOpen(true);
            }
        }
    }

    private void OnPressConfirm()
    {
        StartCoroutine(HandleResultCoroutine());
    }

    /// <summary>
    /// Setting cursorIndex to -1 and nulling activeUI hides the highlight and blocks input while a
    /// result is shown.
    /// </summary>
    IEnumerator HandleResultCoroutine()
    {
        cursorIndex = -1;

        if (selectedList.Count <= 0)
        {
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            RenderResult("没有选中任何东西");
            yield return new WaitForSeconds(1f);
            RenderBottom(0);
            cursorIndex = curPageMaxCount > 0 ? 0 : -1;
            MenuPanel.GetInstance().activeUI = gameObject;
            RefreshCursor();
        }
        else
        {
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();

            // Each selected item goes into the batch as one entry with 1 as its second argument.
            List<NpcSellEntry> batch = new List<NpcSellEntry>();
            foreach (var item in selectedList)
            {
                batch.Add(new NpcSellEntry(item, 1));
            }

            bool done = false;
            NpcSellCommit.Submit(
                batch,
                (NpcTradeClient.TradeResp resp) =>
                {
                    // Success path: each non-null batch item is removed from the warehouse list or
                    // from the tank's item list, depending on mode. removed counts these entries,
                    // and the selection and total are then reset.
                    int removed = 0;
                    foreach (var e in batch)
                    {
                        if (e == null || e.Item == null) continue;
                        if (shopSellType == TankItemSellType.Warehouse)
                        {
                            SaveManager.GetSavePlayer().warehouseList.Remove(e.Item);
                        }
                        else if (TankItemSellType.TankItem == shopSellType)
                        {
                            tankStat.items.Remove(e.Item);
                        }
                        removed++;
                    }
                    selectedList = new List<ItemInstance>();
                    totalMoney = 0;
                    done = true;

                    StartCoroutine(SuccessRoutine(removed, resp.gold));
                },
                (string why) =>
                {
                    // Either callback sets done, which ends the wait loop below; the result
                    // display runs in its own coroutine.
                    done = true;
                    StartCoroutine(RejectRoutine(why));
                }
            );

            while (!done) yield return null;
        }
    }

    /// <summary>
    /// Shows the composed success text for 2 seconds, then reopens on the first page with a cleared
    /// selection. ReOpen gives focus back, and RefreshMoney shows the new gold.
    /// </summary>
    IEnumerator SuccessRoutine(int removed, long gold)
    {
        RenderResult(NpcSellCommit.ComposeSuccessText(removed, gold, 0L, true));
        yield return new WaitForSeconds(2);
        cursorIndex = 0;
        pageIndex = 0;
        ReOpen(true);
        RefreshMoney();
    }

    /// <summary>
    /// Shows the rejection reason, or a fixed failure text when it is empty, for 2 seconds, then
    /// restores focus with the cursor on row 0. The selection and its total are left in place.
    /// </summary>
    IEnumerator RejectRoutine(string why)
    {
        RenderResult(string.IsNullOrEmpty(why) ? "操作失败" : why);
        yield return new WaitForSeconds(2);
        RenderBottom(0);
        cursorIndex = 0;
        MenuPanel.GetInstance().activeUI = gameObject;
        RefreshCursor();
    }

    /// <summary>
    /// Toggles the cursor row in or out of the selection and adds or subtracts its price, so
    /// pressing A twice on a 150G row leaves totalMoney unchanged.
    /// </summary>
    private void OnPressEnter()
    {
        if (lsit.Count == 0)
        {
            return;
        }
        var item = lsit[cursorIndex];
        var dataItem = DataUtil.itemDataDic[item.id];
        int sellGold = dataItem.GetSellGold()*item.num;
        if (selectedList.Contains(item))
        {
          
            totalMoney -= sellGold;

            selectedList.Remove(item);
        }
        else
        {
            totalMoney += sellGold;
            selectedList.Add(item);
        }
        RenderList();
    }
  
}
