/*
 * Shows the player's legend items seven to a page, lets them mark items for decomposition across
 * pages, and on confirm removes every marked item from where it is stored and adds the summed
 * legend value to the player's legend balance. Open pauses the game and makes this panel the
 * menu's active UI, which lets Update read the joystick. RefreshPage fetches a page, RenderList
 * fills the slots, and RefreshCursor draws the highlight and the cursor item's value. The fields
 * selectedList and totalMoney live across page changes and survive ReOpen(false), and any Open
 * with clear left true resets them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 传说分解
/// </summary>
public class LegendDecomposePanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so GetInstance returns null until this component has awoken.
    /// </summary>
    private static LegendDecomposePanel instance;
    public static LegendDecomposePanel GetInstance()
    {
        return instance;
    }
    public BtnAnim pageleft;
    public BtnAnim pageright;
    /// <summary>
    /// Items on the current page, each paired with a source tag. HandleResultCoroutine reads an
    /// empty tag as the inventory, "warehouse" as the warehouse, and anything else as a tank id.
    /// </summary>
    List<(ItemInstance, string)> lsit = new List<(ItemInstance, string)>();
    /// <summary>
    /// Marked items collected from any page; the helpers below match entries by reference to the
    /// ItemInstance.
    /// </summary>
    List<(ItemInstance, string)> selectedList = new List<(ItemInstance, string)>();
    /// <summary>
    /// Slot index within the current page, 0 to 6. It is -1 when the page is empty or while a
    /// confirm is running, and then no slot is highlighted.
    /// </summary>
    int cursorIndex = 0;
    int pageIndex = 0;
    int curPageMaxCount;
    int pageMax;
    (List<(ItemInstance, string)>, int) pageRes;
    /// <summary>
    /// Running sum of GetLegendNum over selectedList, adjusted on every toggle in OnPressEnter and
    /// paid out on confirm.
    /// </summary>
    int totalMoney = 0;

    void Awake()
    {
        instance = this;
        // Starts hidden; only Open shows the panel.
        this.gameObject.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Reopens at the same cursor and page; pass false to keep the current selection and total.
    /// </summary>
    public void ReOpen(bool clear = true)
    {
        Open(cursorIndex, pageIndex, clear);
    }

    public void Open(int cursorIndex = 0, int pageIndex = 0, bool clear = true)
    {
        GameManager.GetInstance().isPause = true;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        if (clear)
        {
            selectedList = new List<(ItemInstance, string)>();
            totalMoney = 0;
        }
        // Draws the bottom with 0 first; RefreshPage then reaches RefreshCursor, which overwrites
        // it with the cursor item's value when the panel has input.
        RenderBottom(0);
        RefreshPage();
        RefreshMoney();
    }

    /// <summary>
    /// Shows the summary view and hides the result view. Child 3 gets the given value of one item
    /// and child 4 the selection total.
    /// </summary>
    public void RenderBottom(int nowMoney)
    {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(true);
        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(false);
        transform.Find("Bottom").GetChild(0).GetChild(0).GetChild(3).GetComponent<Text>().text = nowMoney.ToString();
        transform.Find("Bottom").GetChild(0).GetChild(0).GetChild(4).GetComponent<Text>().text = totalMoney.ToString();
    }

    /// <summary>
    /// Swaps the summary view for the message view; a null or empty text falls back to the default
    /// success message.
    /// </summary>
    public void RenderResult(string text)
    {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(false);
        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(true);
        if (string.IsNullOrEmpty(text))
        {
            text = "分解成功！\n还想再分解什么？";
        }
        transform.Find("Bottom").GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = text;
    }


    /// <summary>
    /// Unpauses and hides the panel; the selection stays until the next Open with clear set.
    /// </summary>
    public void Close()
    {
        GameManager.GetInstance().isPause = false;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Loads page pageIndex with up to 7 entries plus the total page count. A negative cursor, such
    /// as the -1 left by a confirm, is raised to 0 only if the page has items.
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
    /// Each of the 7 slots is child i + 1 of Main. Its children are 0 highlight, 1 name, 2 origin
    /// text, 3 legend value and 4 selected mark. Slots past the item count are hidden.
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
            target.GetChild(4).gameObject.SetActive(false);

            if (i < curPageMaxCount)
            {
                target.gameObject.SetActive(true);
                var item = pageRes.Item1[i].Item1;
                target.GetChild(1).GetComponent<Text>().text = item.GetShowName();
                target.GetChild(2).GetComponent<Text>().text = StringUtil.GetEquipOriginText(pageRes.Item1[i].Item2);
                target.GetChild(3).GetComponent<Text>().text = item.GetLegendNum().ToString();

                if (SelectItemContains(item))
                {
                    target.GetChild(4).gameObject.SetActive(true);
                }
            }
            else
            {
                target.gameObject.SetActive(false);
            }
        }
        // Keeps the cursor on a real item after a page change. For example, cursor 6 on a page of
        // 3 becomes 2, and an empty page gives -1.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        // For example, pageIndex 1 of 5 pages shows "2/5".
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1) + "/" + pageMax);
        RefreshCursor();
    }

    bool SelectItemContains(ItemInstance itemInstance)
    {
        foreach (var i in selectedList)
        {
            if (i.Item1 == itemInstance)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// With the panel holding input, the cursor slot shows its highlight and the bottom shows that
    /// item's value. While another panel holds input, the highlight is hidden and the name is
    /// tinted selectedRed to mark where the cursor was.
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

                    int nowMoney = 0;
                    if (lsit.Count > 0)
                    {
                        // The cursor index is valid here because RenderList has already clamped it
                        // to the page size.
                        nowMoney = lsit[cursorIndex].Item1.GetLegendNum();
                    }
                    RenderBottom(nowMoney);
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
    /// The else-if chain handles at most one button per frame. Nothing runs unless this panel is
    /// active and the menu reports it as enabled.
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
                // Releasing activeUI stops this Update and makes RefreshCursor draw the red marker
                // while the detail panel is open.
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                ItemDetailPanel.GetInstance().Open(lsit[cursorIndex].Item1, ItemDetailPanelOpenType.LegendDecomposePanel);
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
            // Wraps around: Up on the first item goes to the last, and Down on the last goes to
            // the first.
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
            // Page 0 wraps to pageMax - 1. The cursor index is kept, and RenderList clamps it if
            // the new page is shorter.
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
            // L and R both close the detail panel and reopen with clear set, dropping the
            // selection and its total.
            ItemDetailPanel.GetInstance().Close();
            ReOpen(true);
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            ItemDetailPanel.GetInstance().Close();
            ReOpen(true);
        }

    }

    void RefreshMoney()
    {
        transform.Find("Money").GetChild(0).GetComponent<Text>().text = SaveManager.GetSavePlayer().legend.ToString();
    }

    void OnPressConfirm()
    {
        // Runs as a coroutine so the one-second message pauses do not block the frame.
        StartCoroutine(HandleResultCoroutine());
    }

    IEnumerator HandleResultCoroutine()
    {
        // Hides the highlight for the length of the operation.
        cursorIndex = -1;
        if (selectedList.Count <= 0)
        {
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            RenderResult("没有选中任何东西");
            yield return new WaitForSeconds(1f);
            RenderBottom(0);
            MenuPanel.GetInstance().activeUI = gameObject;
            RefreshCursor();
            yield break;
        }
        // Every selected item must pass Ready before any is removed; if one fails, nothing changes
        // and the selection stays.
        foreach (var selected in selectedList)
        {
            if (!TorsaVia.EquipmentOperationReporter.Ready(selected.Item1))
            {
                cursorIndex = 0;
                RefreshCursor();
                yield break;
            }
        }
        // Input stays released until ReOpen reclaims it after the result pause.
        MenuPanel.GetInstance().activeUI = null;
        RefreshCursor();
        // Takes entries from the front until the list is empty. Begin is called before the item
        // leaves its container and Complete after, with zero for both amounts.
        while (selectedList.Count > 0)
        {
            var item = selectedList[0].Item1;
            var source = selectedList[0].Item2;
            var audit = TorsaVia.EquipmentOperationReporter.Begin("decompose",
                item);
            selectedList.RemoveAt(0);
            SaveManager.GetSavePlayer().legendDecomposeNum++;
            if (string.IsNullOrEmpty(source))
            {
                SaveManager.GetSavePlayer().items.Remove(item);
            }
            else if (source.Equals("warehouse"))
            {
                SaveManager.GetSavePlayer().warehouseList.Remove(item);
            }
            else
            {
                SaveManager.GetSavePlayer().GetTankStatById(source).items.Remove(item);
            }
            TorsaVia.EquipmentOperationReporter.Complete(audit, item, 0, 0);
        }
        // The total is credited once, after all removals, and reported as income.
        SaveManager.GetSavePlayer().legend += totalMoney;
        IncomeReportClient.Report("decompose", 0, totalMoney, "原版手动分解");
        RenderResult(null);
        yield return new WaitForSeconds(1f);
        // Returns to the first page, and ReOpen(true) clears the now empty selection and zeroes
        // totalMoney.
        cursorIndex = 0;
        pageIndex = 0;
        ReOpen(true);
    }

    (ItemInstance, string) SelectItemGet(ItemInstance itemInstance)
    {
        // Returns the selected pair holding this exact instance, or (null, null) when it is not
        // selected.
        foreach (var i in selectedList)
        {
            if (i.Item1 == itemInstance)
            {
                return i;
            }
        }
        return (null, null);
    }

    void OnPressEnter()
    {
        // Does nothing on an empty page or while the cursor is hidden.
        if (lsit.Count == 0 || cursorIndex < 0)
        {
            return;
        }
        var item = lsit[cursorIndex].Item1;
        // Items whose id is protected show a message and are never added to the selection.
        if (TorsaVia.WorldBoss.WorldBossEpilogueClient.ProtectedGift(item.id))
        {
            RenderResult("流光脉冲炮不可分解。");
            return;
        }
        var itemNum = item.GetLegendNum();
        // Toggles the item. For example, marking items worth 30 and 50 gives 80, and unmarking the
        // 30 leaves 50.
        if (SelectItemContains(item))
        {
            totalMoney -= itemNum;
            SelectItemRemove(item);
        }
        else
        {
            totalMoney += itemNum;
            selectedList.Add(lsit[cursorIndex]);
        }
        RenderList();
    }
    void SelectItemRemove(ItemInstance item)
    {
        // Removes the first entry with this instance; it is called only after SelectItemContains
        // has confirmed a match.
        int index = 0;
        foreach (var i in selectedList)
        {
            if (i.Item1 == item)
            {
                break;
            }
            index++;
        }
        selectedList.RemoveAt(index);
    }
}
