/*
 * Paged picker that lets one actor choose an entry from the call list. Open stores the ActorStat,
 * makes this panel MenuPanel's active UI and resets to the first page. RefreshAll fetches up to
 * nine entries for that page, shows that many of the nine fixed rows under "Main", clamps the
 * cursor and updates the page label. Update polls the joystick once per frame: up and down wrap
 * the cursor within the page, left and right wrap between pages, A writes the selected entry to
 * actorStat.call, and B cancels. Both A and B close the panel and reopen HumanStatPanel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 呼叫列表
/// </summary>
public class CallListPanel : MonoBehaviour
{
    /// <summary>
    /// 实例
    /// </summary>
    private static CallListPanel instance;

    /// <summary>
    /// Button animations played when paging left or right.
    /// </summary>
    public BtnAnim left;
    public BtnAnim right;

    /// <summary>
    /// Not reset by Open, so the previous position carries over and is clamped in RefreshAll.
    /// </summary>
    private int cursorIndex;

    /// <summary>
    /// 当前列表
    /// </summary>
    private List<string> lsit = new List<string>();

    // 分页
    private int pageIndex;
    /// <summary>
    /// Number of entries on the current page, 0 to 9; it bounds cursor movement.
    /// </summary>
    private int curPageMaxCount;
    /// <summary>
    /// Page count reported by the save data, used for page wrapping and the label.
    /// </summary>
    private int pageMax;

    /// <summary>
    /// 调用
    /// </summary>
    public static CallListPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    private ActorStat actorStat;

    /// <summary>
    /// 打开
    /// </summary>
    public void Open(ActorStat actorStat)
    {
        this.actorStat = actorStat;
        gameObject.SetActive(true);
        MenuPanel.GetInstance().activeUI = gameObject;
        pageIndex = 0;

        RefreshAll();
    }

    /// <summary>
    /// 刷新
    /// </summary>
    private void RefreshAll()
    {
        // The page size 9 matches the nine rows read by GetChild(0..8) below.
        var pageRes = SaveManager.GetSavePlayer().GetCallListByPage(pageIndex, 9, actorStat.id);
        lsit = pageRes.list;
        pageMax = pageRes.pageMax;
        curPageMaxCount = pageRes.list.Count;

        for (int i = 0; i < 9; i++)
        {
            Transform item = transform.Find("Main").GetChild(i);
            // Every row's highlight (child 0) is cleared first; RefreshCursor re-enables one of
            // them.
            item.GetChild(0).gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                item.gameObject.SetActive(true);
                RenderListItem(item, pageRes, i);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }

        // For example, a cursor at 7 moving to a page with 3 entries ends at 2; an empty page
        // gives -1, and then no row is highlighted.
        if (cursorIndex >= curPageMaxCount)
            cursorIndex = curPageMaxCount - 1;

        Text text = transform.Find("P").Find("Page").GetComponent<Text>();
        // pageIndex is zero-based, so the first of three pages shows "1/3".
        text.text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1) + "/" + pageMax);

        RefreshCursor();
    }

    /// <summary>
    /// 刷新光标
    /// </summary>
    private void RefreshCursor()
    {
        for (int i = 0; i < 9; i++)
        {
            Transform item = transform.Find("Main").GetChild(i);
            if (cursorIndex == i)
            {
                // The highlight shows only while MenuPanel reports this panel as enabled.
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    item.GetChild(0).gameObject.SetActive(true);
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
    /// 渲染单项
    /// </summary>
    private void RenderListItem(
        Transform item, (List<string> list, int pageMax) pageRes, int i
    )
    {
        Text itemName = item.GetChild(1).GetComponent<Text>();
        // Child 1 of a row is its label; the stored entry id is turned into a display name.
        itemName.text = StringUtil.GetNameById(pageRes.list[i]);
    }

    /// <summary>
    /// 关闭
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// update
    /// </summary>
    private void Update()
    {
        // Each branch below returns, so at most one button is handled per frame.
        if (!gameObject.activeInHierarchy) return;
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject)) return;

        if (InputManager.GetInstance().
            myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // The bounds check leaves call unchanged when the page is empty, yet the panel still
            // closes.
            if (cursorIndex >= 0 && cursorIndex < lsit.Count)
                actorStat.call = lsit[cursorIndex];
            Close();
            HumanStatPanel.GetInstance().ReOpen();
            return;
        }

        if (InputManager.GetInstance().
            myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            HumanStatPanel.GetInstance().ReOpen();
            return;
        }

        if (InputManager.GetInstance().
            myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            // Wraps from the top entry to the last one on the page.
            if (cursorIndex < 0) cursorIndex = curPageMaxCount - 1;
            RefreshCursor();
            return;
        }

        if (InputManager.GetInstance().
            myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().
            OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= curPageMaxCount) cursorIndex = 0;
            RefreshCursor();
            return;
        }

        if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            left.Active();
            pageIndex--;
            // Wraps around, e.g. with pageMax 3, moving left from page 0 goes to page 2.
            if (pageIndex < 0) pageIndex = pageMax - 1;
            RefreshAll();
            return;
        }

        if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            right.Active();
            pageIndex++;
            // Moving right from the last page returns to page 0.
            if (pageIndex >= pageMax) pageIndex = 0;
            RefreshAll();
            return;
        }
    }
}
