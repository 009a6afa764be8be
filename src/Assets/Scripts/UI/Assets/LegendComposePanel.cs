/*
 * Runs a two-step compose screen. The player first picks an item from a paged list, then picks a
 * second item whose list depends on the first. Confirming copies the second item's affix onto the
 * first, deducts legend points and gold, and removes the second item from the store it came from.
 * Open pauses the game, takes menu focus, and draws the prompt area, page and legend balance.
 * RefreshPage fetches up to seven entries per page from the save, and RenderList and RefreshCursor
 * draw them. selectedItem holds the first pick across refreshes and decides which list is
 * requested.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LegendComposePanel : MonoBehaviour
{
    private static LegendComposePanel instance;

    /// <summary>
    /// Row index on the current page. It becomes -1 when the page is empty, and the guards in
    /// Update and RefreshPage treat that as no selection.
    /// </summary>
    int cursorIndex = 0;
    int pageIndex = 0;
    int curPageMaxCount = 0;
    int pageMax = 0;
    (List<(ItemInstance, String)>, int) pageRes;
    /// <summary>
    /// Entries of the current page. The origin string tells OnPressEnter where to remove a consumed
    /// item from: empty means the bag, "warehouse" means the warehouse, and anything else is a tank
    /// id.
    /// </summary>
    List<(ItemInstance, String)> lsit = new List<(ItemInstance, String)>();

    /// <summary>
    /// First pick of the compose. Null means the screen is in step one.
    /// </summary>
    ItemInstance selectedItem;

    public BtnAnim pageleft;
    public BtnAnim pageright;

    void Awake()
    {
        instance = this;
        this.gameObject.SetActive(false);
    }

    public static LegendComposePanel GetInstance()
    {
        return instance;
    }

    // Start is called before the first frame update
    void Start()
    {


    }

    /// <summary>
    /// Reopens on the same cursor and page. With clear left true, the first pick is dropped and the
    /// screen goes back to step one.
    /// </summary>
    public void ReOpen(bool clear = true)
    {
        Open(cursorIndex, pageIndex, clear);
    }

    /// <summary>
    /// Pauses the game until Close clears isPause again.
    /// </summary>
    public void Open(int cursorIndex = 0, int pageIndex = 0, bool clear = true)
    {
        GameManager.GetInstance().isPause = true;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        if (clear)
        {
            selectedItem = null;
        }
        MenuPanel.GetInstance().activeUI = this.gameObject;
        this.gameObject.SetActive(true);
        RenderBottom();
        RefreshPage();
        RefreshMoney();
    }

    /// <summary>
    /// The bottom area has two children: RenderBottom shows the first, and RenderResult shows the
    /// second with a message.
    /// </summary>
    public void RenderBottom()
    {
        this.transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(true);
        this.transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(false);
    }

    public void RenderResult(string text)
    {
        this.transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(false);
        this.transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(true);
        // A null or empty text falls back to the success message shown after composing.
        if (string.IsNullOrEmpty(text))
        {
            text = "合成成功！\n还想再合成什么？";
        }
        this.transform.Find("Bottom").GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = text;
    }

    public void Close()
    {
        GameManager.GetInstance().isPause = false;
        this.gameObject.SetActive(false);
    }

    void RefreshPage(bool resetPageIndex = false)
    {
        if (resetPageIndex)
        {
            pageIndex = 0;
        }

        // The step decides both the prompt and the request. Step one asks for a page with the flag
        // false, while step two passes true along with the first pick so the list is built against
        // it.
        pageRes = (null, 0);
        if (selectedItem == null)
        {
            RenderResult("先选择一件非传说装备");
            pageRes = SaveManager.GetSavePlayer().GetLegendItemByPage(pageIndex, 7, false);
        }
        else
        {
            string text = StringUtil.GetItemTypeText(selectedItem.itemType);
            RenderResult("再选择一件装备类型为 " + text + "\n的传说装备");
            pageRes = SaveManager.GetSavePlayer().GetLegendItemByPage(pageIndex, 7, true, selectedItem);
        }

        lsit = pageRes.Item1;
        pageMax = pageRes.Item2;

        curPageMaxCount = pageRes.Item1.Count;
        // A cursor left at -1 by an empty page is moved back to row 0 once the new page has
        // entries.
        if (curPageMaxCount > 0 && cursorIndex < 0)
        {
            cursorIndex = 0;
        }
        RenderList();
    }

    void RenderList()
    {
        for (int tempCount = 0; tempCount < 7; tempCount++)
        {
            // Row tempCount is child tempCount + 1 of Main.
            Transform root = this.transform.Find("Main").GetChild(tempCount + 1);
            root.GetChild(0).gameObject.SetActive(false);
            root.GetChild(1).gameObject.SetActive(true);
            root.GetChild(2).gameObject.SetActive(true);
            root.GetChild(3).gameObject.SetActive(true);
            if (tempCount < curPageMaxCount)
            {
                root.gameObject.SetActive(true);
                ItemInstance item = pageRes.Item1[tempCount].Item1;
                root.GetChild(1).GetComponent<Text>().text = item.GetShowName();
                root.GetChild(2).GetComponent<Text>().text = StringUtil.GetEquipOriginText(pageRes.Item1[tempCount].Item2);

                if (selectedItem == null)
                {
                    // In step one, the last column shows each item's GetLegendCompuseNum, the same
                    // number OnPressEnter charges when that item is the first pick. In step two
                    // the column is blank.
                    root.GetChild(3).GetComponent<Text>().text = item.GetLegendCompuseNum().ToString();
                }
                else
                {
                    root.GetChild(3).GetComponent<Text>().text = "";
                }
            }
            else
            {
                root.gameObject.SetActive(false);
            }

        }

        // Clamps the cursor to the last row: with 3 entries and a cursor of 5 it becomes 2, and
        // with 0 entries it becomes -1.
        if (cursorIndex >= curPageMaxCount)
            cursorIndex = curPageMaxCount - 1;
        // The page label is 1-based, so pageIndex 1 of 5 pages reads "2/5".
        this.transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());
        RefreshCursor();
    }

    void RefreshCursor()
    {
        for (int tempCount = 0; tempCount < 7; tempCount++)
        {
            Transform root = this.transform.Find("Main").GetChild(tempCount + 1);

            root.GetChild(1).GetComponent<Text>().color = Color.white;
            if (cursorIndex == tempCount)
            {
                if (MenuPanel.GetInstance().IsUIEnable(this.gameObject))
                {
                    root.GetChild(0).gameObject.SetActive(true);
                    root.GetChild(1).GetComponent<Text>().color = Color.white;
                }
                else
                {
                    root.GetChild(0).gameObject.SetActive(false);
                    root.GetChild(1).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                root.GetChild(0).gameObject.SetActive(false);
            }
        }

    }


    // Update is called once per frame
    void Update()
    {
        if (!this.gameObject.activeInHierarchy)
            return;
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
            return;
        if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            // The bounds check covers the -1 cursor on an empty page. Focus is cleared so the
            // detail panel receives input while it is open.
            if (cursorIndex >= 0 && cursorIndex < lsit.Count)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                ItemDetailPanel.GetInstance().Open(lsit[cursorIndex].Item1, ItemDetailPanelOpenType.LegendComposePanel);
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
            this.cursorIndex--;
            if (cursorIndex < 0)
                cursorIndex = curPageMaxCount - 1;
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            this.cursorIndex++;
            if (cursorIndex >= curPageMaxCount)
                cursorIndex = 0;
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageleft.Active();
            pageIndex--;
            if (pageIndex < 0)
                pageIndex = pageMax - 1;
            RefreshPage();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageright.Active();
            pageIndex++;
            if (pageIndex >= pageMax)
                pageIndex = 0;
            RefreshPage();
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            // L and R both close the detail panel and call ReOpen, which clears the first pick and
            // returns to step one on the same page and cursor.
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
        this.transform.Find("Money").GetChild(0).GetComponent<Text>().text = SaveManager.GetSavePlayer().legend.ToString();
    }

    /// <summary>
    /// In step one, Enter stores the highlighted item as the first pick and jumps back to page 0 of
    /// the second list. In step two it validates the second item and asks for confirmation before
    /// composing.
    /// </summary>
    void OnPressEnter()
    {
        if (lsit.Count == 0)
        {
            return;
        }

        if (selectedItem == null)
        {
            ItemInstance item = lsit[cursorIndex].Item1;
            selectedItem = item;
            RefreshPage(true);
        }
        else
        {
            ItemInstance item = lsit[cursorIndex].Item1;

            // Items rejected by ProtectedGift leave the screen in step two with a message, and
            // nothing is changed.
            if (TorsaVia.WorldBoss.WorldBossEpilogueClient.ProtectedGift(item.id))
            {
                RenderResult("流光脉冲炮不可作为合成材料。");
                return;
            }
            string originId = lsit[cursorIndex].Item2;
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            // The cost comes from the first pick, and both the legend and gold balances must cover
            // it. For example, a cost of 50 with 60 legend and 40 gold takes the not-enough
            // branch.
            int value = selectedItem.GetLegendCompuseNum();
            if (SaveManager.GetSavePlayer().legend >= value && SaveManager.GetSavePlayer().gold >= value)
            {
                RenderResult("合成只转移词缀，不包含传说等级,\n并且第二件装备会消失,\n需要消耗" + value.ToString() + "传说因子和金币,\n确定要合成吗？");
                List<ChoiceItem> choiceItems = new List<ChoiceItem>();
                choiceItems.Add(new ChoiceItem("确定", () =>
                {
                    // If the reporter says either item is not Ready, the dialog closes, the prompt
                    // area resets and focus returns, with no balance or item touched.
                    if (!TorsaVia.EquipmentOperationReporter.Ready(selectedItem) ||
                        !TorsaVia.EquipmentOperationReporter.Ready(item))
                    {
                        YesNoPanel.GetInstance().Close();
                        RenderBottom();
                        MenuPanel.GetInstance().activeUI = this.gameObject;
                        RefreshCursor();
                        return;
                    }
                    // The report is begun before anything changes and completed afterwards with
                    // both costs and the consumed item's instanceId.
                    TorsaVia.EquipmentOperationReport report = TorsaVia.EquipmentOperationReporter.Begin("compose", selectedItem);
                    SaveManager.GetSavePlayer().legend -= value;
                    SaveManager.GetSavePlayer().gold -= value;
                    // Only the affix id moves across; the first item's affixStar restarts at 1.
                    selectedItem.affixId = item.affixId;
                    selectedItem.affixStar = 1;
                    TorsaVia.EquipmentOperationReporter.Complete(report, selectedItem, value, value,
                        new[] { item.instanceId });
                    SaveManager.GetSavePlayer().legendComposeNum++;
                    // The second item is removed from the list its origin names, so it leaves
                    // exactly one store.
                    if (string.IsNullOrEmpty(originId))
                    {
                        SaveManager.GetSavePlayer().items.Remove(item);
                    }
                    else if (originId.Equals("warehouse"))
                    {
                        SaveManager.GetSavePlayer().warehouseList.Remove(item);
                    }
                    else
                    {
                        SaveManager.GetSavePlayer().GetTankStatById(originId).items.Remove(item);
                    }
                    YesNoPanel.GetInstance().Close();
                    RenderResult(null);
                    // After one second, focus is restored and ReOpen clears the first pick, so the
                    // player starts a new compose from step one.
                    StoryHelper.Wait(1f, () =>
                    {
                        MenuPanel.GetInstance().activeUI = this.gameObject;
                        RefreshCursor();
                        ReOpen();
                    });

                }));
                choiceItems.Add(new ChoiceItem("算了", () =>
                {
                    YesNoPanel.GetInstance().Close();
                    RenderBottom();
                    MenuPanel.GetInstance().activeUI = this.gameObject;
                    RefreshCursor();
                }));
                // Shows the confirm and cancel choices. The cancel choice only restores the prompt
                // area and focus.
                YesNoPanel.GetInstance().Open(choiceItems, 1, -160f);
            }
            else
            {
                RenderResult("合成只转移词缀，不包含传说等级,\n并且第二件装备会消失,\n需要消耗" + value.ToString() + "传说因子和金币,\n您好像没带够资源哦！");
                // When resources are short, the message stays for one second, then focus and the
                // prompt area are restored while the first pick is kept.
                StoryHelper.Wait(1f, () =>
                {
                    MenuPanel.GetInstance().activeUI = this.gameObject;
                    RefreshCursor();
                    RenderBottom();
                });
            }

        }
    }

}
