/*
 * Shows the same paged legend-item list as the decompose panel, with each slot showing the cost to
 * raise that item's legend level or a cap label. Pressing A on an item checks the cap and the
 * player's resources, then asks through YesNoPanel. On yes it takes the cost from both the legend
 * and gold balances and raises affixStar by one. Open, RefreshPage, RenderList and RefreshCursor
 * follow the same flow as in the decompose panel. Input is locked by clearing MenuPanel.activeUI
 * while a message or dialog shows, and a StoryHelper.Wait callback or a choice callback gives it
 * back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 传说锻造
/// </summary>
public class LegendSmithPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; GetInstance returns null before then.
    /// </summary>
    private static LegendSmithPanel instance;
    public static LegendSmithPanel GetInstance()
    {
        return instance;
    }
    public BtnAnim pageleft;
    public BtnAnim pageright;
    /// <summary>
    /// Items on the current page, each paired with the source tag from GetLegendItemByPage; this
    /// panel only shows the tag.
    /// </summary>
    List<(ItemInstance, string)> lsit = new List<(ItemInstance, string)>();
    int cursorIndex = 0;
    int pageIndex = 0;
    int curPageMaxCount;
    int pageMax;
    (List<(ItemInstance, string)>, int) pageRes;

    void Awake()
    {
        instance = this;
        // Starts hidden until Open.
        this.gameObject.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Reopens at the same cursor and page, used after a smith and by L/R.
    /// </summary>
    public void ReOpen()
    {
        Open(cursorIndex, pageIndex);
    }

    /// <summary>
    /// Pauses the game and makes this panel the active UI so Update reads input. Then it resets the
    /// bottom and draws the page and balance.
    /// </summary>
    public void Open(int cursorIndex = 0, int pageIndex = 0)
    {
        GameManager.GetInstance().isPause = true;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        RenderBottom();
        RefreshPage();
        RefreshMoney();
    }

    /// <summary>
    /// Shows the default bottom view and hides the message view.
    /// </summary>
    public void RenderBottom()
    {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(true);
        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(false);
    }

    public void RenderResult(string text)
    {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(false);
        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(true);
        if (string.IsNullOrEmpty(text))
        {
            // Used when the text is null or empty, the case after a successful smith.
            text = "锻造成功！\n还想再锻造什么？";
        }
        transform.Find("Bottom").GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = text;
    }


    public void Close()
    {
        GameManager.GetInstance().isPause = false;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Loads up to 7 items of page pageIndex and the total page count. A negative cursor is raised
    /// to 0 only when the page has items.
    /// </summary>
    private void RefreshPage()
    {
        pageRes = (null, 0);
        pageRes = SaveManager.GetSavePlayer().GetLegendItemByPage(pageIndex, 7, true);
        lsit = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = pageRes.Item1.Count;
        if (curPageMaxCount > 0)
        {
            if (cursorIndex < 0)
            {
                cursorIndex = 0;
            }

        }
        RenderList();
    }

    /// <summary>
    /// Slot layout is child i + 1 of Main: child 0 highlight, 1 name, 2 origin, 3 cost or cap text.
    /// Child 3 shows GetLegendNumForLevelUp only while CanLevelUpLegend holds.
    /// </summary>
    private void RenderList()
    {
        for (int i = 0; i < 7; i++)
        {
            var target = transform.Find("Main").GetChild(i + 1);
            target.GetChild(0).gameObject.SetActive(false);
            target.GetChild(1).gameObject.SetActive(true);
            target.GetChild(2).gameObject.SetActive(true);
            target.GetChild(3).gameObject.SetActive(true);

            if (i < curPageMaxCount)
            {
                target.gameObject.SetActive(true);
                var item = pageRes.Item1[i].Item1;
                target.GetChild(1).GetComponent<Text>().text = item.GetShowName();
                target.GetChild(2).GetComponent<Text>().text = StringUtil.GetEquipOriginText(pageRes.Item1[i].Item2);
                if (item.CanLevelUpLegend())
                {
                    target.GetChild(3).GetComponent<Text>().text = item.GetLegendNumForLevelUp().ToString();
                }
                else
                {
                    target.GetChild(3).GetComponent<Text>().text = "已达上限";
                }
            }
            else
            {
                target.gameObject.SetActive(false);
            }
        }
        // Clamps to the last item; an empty page leaves the cursor at -1.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1) + "/" + pageMax);
        RefreshCursor();
    }
    /// <summary>
    /// Draws the highlight only while the panel has input; otherwise it tints the cursor row
    /// selectedRed. Unlike the decompose panel, it does not redraw the bottom.
    /// </summary>
    private void RefreshCursor()
    {
        for (int i = 0; i < 7; i++)
        {
            var target = transform.Find("Main").GetChild(i + 1);
            target.GetChild(1).GetComponent<Text>().color = Color.white;
            if (this.cursorIndex == i)
            {
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    target.GetChild(0).gameObject.SetActive(true);
                    target.GetChild(1).GetComponent<Text>().color = Color.white;
                }
                else
                {
                    target.GetChild(0).gameObject.SetActive(false);
                    target.GetChild(1).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                target.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Handles one button per frame, and only while the panel is active and enabled. This panel has
    /// no Y action.
    /// </summary>
    void Update()
    {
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
                // Releases input so the detail panel can take it, and redraws the cursor in red.
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                ItemDetailPanel.GetInstance().Open(lsit[cursorIndex].Item1, ItemDetailPanelOpenType.LegendSmithPanel);
            }
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // The cursor wraps within the current page's item count.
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
            // Pages wrap at both ends; RenderList clamps the kept cursor to the new page.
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
            ItemDetailPanel.GetInstance().Close();
            ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            ItemDetailPanel.GetInstance().Close();
            ReOpen();
        }

    }

    void RefreshMoney()
    {
        // Shows the player's legend balance.
        transform.Find("Money").GetChild(0).GetComponent<Text>().text = SaveManager.GetSavePlayer().legend.ToString();
    }

    /// <summary>
    /// The smith flow locks input first, so each branch must give it back. The cap branch and the
    /// shortfall branch do this after a one-second wait, and the dialog branch does it in its
    /// choice callbacks.
    /// </summary>
    void OnPressEnter()
    {
        if (lsit.Count == 0)
        {
            return;
        }
        var item = lsit[cursorIndex].Item1;
        MenuPanel.GetInstance().activeUI = null;
        RefreshCursor();
        if (!item.CanLevelUpLegend())
        {
            RenderResult("该装备传说等级已达上限！");
            StoryHelper.Wait(1f, () =>
            {
                MenuPanel.GetInstance().activeUI = gameObject;
                RefreshCursor();
                RenderBottom();
            });
            return;
        }
        int needMoney = item.GetLegendNumForLevelUp();
        // Both balances must cover the cost. For example, a cost of 40 with 100 legend but 30 gold
        // takes the shortfall branch.
        if (SaveManager.GetSavePlayer().legend >= needMoney && SaveManager.GetSavePlayer().gold >= needMoney)
        {
            RenderResult("锻造会使装备星级+1,\n需要消耗" + needMoney + "传说因子和金币,\n确定要锻造吗？");
            List<ChoiceItem> list = new List<ChoiceItem>();
            list.Add(new ChoiceItem("确定", () =>
            {
                // Checks the cap again when confirmed, closing the dialog with the cap message if
                // the item reached it in the meantime.
                if (!item.CanLevelUpLegend())
                {
                    YesNoPanel.GetInstance().Close();
                    RenderResult("该装备传说等级已达上限！");
                    MenuPanel.GetInstance().activeUI = gameObject;
                    RefreshCursor();
                    return;
                }
                // If Ready fails, the callback returns before any change, leaving the dialog open.
                if (!TorsaVia.EquipmentOperationReporter.Ready(item))
                {
                    return;
                }
                // Begin and Complete bracket the change; the same cost is passed for both the
                // legend and gold amounts.
                var scope = TorsaVia.EquipmentOperationReporter.Begin("smith",
                    item);
                SaveManager.GetSavePlayer().legend -= needMoney;
                SaveManager.GetSavePlayer().gold -= needMoney;
                item.affixStar += 1;
                TorsaVia.EquipmentOperationReporter.Complete(scope,
                    item,
                    needMoney,
                    needMoney);
                SaveManager.GetSavePlayer().legendSmithNum++;
                YesNoPanel.GetInstance().Close();
                RenderResult(null);
                MenuPanel.GetInstance().activeUI = gameObject;
                RefreshCursor();
                // Reopens to refresh each slot's cost and the balance, keeping the cursor and
                // page.
                ReOpen();
            }));
            // Cancel closes the dialog, restores the bottom view and gives input back.
            list.Add(new ChoiceItem("算了", () =>
            {
                YesNoPanel.GetInstance().Close();
                RenderBottom();
                MenuPanel.GetInstance().activeUI = gameObject;
                RefreshCursor();
            }));
            YesNoPanel.GetInstance().Open(list, 1, -160f);

        }
        else
        {
            // Shows the cost and the shortfall message, then restores input after one second.
            RenderResult("锻造会使装备星级+1,\n需要消耗" + needMoney + "传说因子和金币,\n您好像没带够资源哦！");
            StoryHelper.Wait(1f, () =>
            {
                MenuPanel.GetInstance().activeUI = gameObject;
                RefreshCursor();
                RenderBottom();
            });
        }

    }
}
