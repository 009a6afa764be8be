/*
 * Shows a paged list of destinations the player has reached and reports the chosen one to a
 * caller-supplied callback. Open resets the cursor and page, makes the panel MenuPanel's active UI
 * and calls RefreshAll. RefreshAll fetches one page from the save player, with page size equal to
 * the number of rows under Main, and fills the rows. Update polls the joystick each frame while
 * the panel is enabled. A passes the selected tuple to onSelect without closing, B closes and
 * cancels, up/down wrap the cursor within the page, and left/right wrap the page and refetch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 传送目的地列表：战车传真（R 键，DataUtil.teleportDic）和传送电脑/传送屋（DataUtil.teleportDic2）。
/// 只列出到过的城镇（SavePlayer.GetArrivedTownListByPage），选中回调 (城镇id, 地图id, 落点id)。
/// 子节点：Main 下每个子物体是一行（GetChild(0) 光标，GetChild(1) 名字 Text），P/Page 页码 Text。
/// </summary>
public class TeleportPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so GetInstance returns null until some panel has woken, and the last one to
    /// wake wins.
    /// </summary>
    private static TeleportPanel instance;

    private bool isTankTp;
    private UnityAction<(string, string, string)> onSelect;
    private UnityAction onCancel;

    /// <summary>
    /// Holds only the current page's entries and is replaced on every RefreshAll; Item1 is looked
    /// up for the row name.
    /// </summary>
    private List<(string, string, string)> list = new List<(string, string, string)>();
    private int cursorIndex;
    private int pageIndex;
    private int pageMax;
    /// <summary>
    /// Number of entries on the current page: fewer than the row count on a short page, and 0 when
    /// there are none.
    /// </summary>
    private int curPageMaxCount;

    public static TeleportPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 打开
    /// </summary>
    /// <param name="isTankTp">true=战车传真，false=传送电脑</param>
    /// <param name="onSelect">选中目的地（面板不自己关，调用方 Close(false)）</param>
    /// <param name="onCancel">B 取消（面板先关再回调）</param>
    public void Open(bool isTankTp, UnityAction<(string, string, string)> onSelect, UnityAction onCancel)
    {
        this.isTankTp = isTankTp;
        this.onSelect = onSelect;
        this.onCancel = onCancel;
        cursorIndex = 0;
        pageIndex = 0;
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        RefreshAll();
    }

    /// <summary>
    /// 关闭；cancel=true 时再回调取消
    /// </summary>
    public void Close(bool cancel)
    {
        gameObject.SetActive(false);
        // The callbacks are cleared before the cancel handler runs, so a handler that calls Open
        // again keeps the new callbacks.
        UnityAction cancelled = onCancel;
        onSelect = null;
        onCancel = null;
        if (cancel && cancelled != null)
        {
            cancelled();
        }
    }

    private Transform Main
    {
        get { return transform.Find("Main"); }
    }

    private void RefreshAll()
    {
        int pageCount = Main.childCount;
        var pageRes = SaveManager.GetSavePlayer().GetArrivedTownListByPage(pageIndex, pageCount, isTankTp);
        list = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = list.Count;

        for (int i = 0; i < pageCount; i++)
        {
            Transform item = Main.GetChild(i);
            item.GetChild(0).gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                item.gameObject.SetActive(true);
                item.GetChild(1).GetComponent<Text>().text = StringUtil.GetNameById(list[i].Item1);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }

        // Clamps the cursor after a page change: cursor 4 on a page with 2 entries becomes 1, and
        // on an empty page it goes to -1 and then to 0.
        if (cursorIndex >= curPageMaxCount)
            cursorIndex = curPageMaxCount - 1;
        if (cursorIndex < 0)
            cursorIndex = 0;

        // One-based page label, e.g. pageIndex 0 with pageMax 3 shows "1/3".
        transform.Find("P").Find("Page").GetComponent<Text>().text =
            StringUtil.GetColorTextGreenNamePage((pageIndex + 1) + "/" + pageMax);

        RefreshCursor();
    }

    private void RefreshCursor()
    {
        for (int i = 0; i < Main.childCount; i++)
        {
            // A row's marker shows only when it is the selected, filled row and MenuPanel reports
            // the panel as enabled.
            Main.GetChild(i).GetChild(0).gameObject.SetActive(
                i == cursorIndex && i < curPageMaxCount && MenuPanel.GetInstance().IsUIEnable(gameObject));
        }
    }

    private void Update()
    {
        if (!gameObject.activeInHierarchy) return;
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject)) return;

        MyJoystickController joystick = InputManager.GetInstance().myJoystickController;
        if (joystick.aBtn.IsClick())
        {
            // Guards the empty page, where cursorIndex is 0 but no entry exists.
            if (cursorIndex < 0 || cursorIndex >= curPageMaxCount) return;
            AudioSEManager.GetInstance().OnCursorOK();
            onSelect?.Invoke(list[cursorIndex]);
            return;
        }

        if (joystick.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close(true);
            return;
        }

        // With no entries the arrows are ignored, so the wrap arithmetic below never runs on a
        // count of zero.
        if (curPageMaxCount == 0) return;

        if (joystick.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            // Wraps upward, e.g. with 3 entries, up from 0 goes to 2.
            if (cursorIndex < 0) cursorIndex = curPageMaxCount - 1;
            RefreshCursor();
            return;
        }

        if (joystick.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= curPageMaxCount) cursorIndex = 0;
            RefreshCursor();
            return;
        }

        if (joystick.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageIndex--;
            // Wraps left from page 0 to pageMax - 1; the cursor is kept and clamped to the new
            // page inside RefreshAll.
            if (pageIndex < 0) pageIndex = pageMax - 1;
            RefreshAll();
            return;
        }

        if (joystick.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageIndex++;
            if (pageIndex >= pageMax) pageIndex = 0;
            RefreshAll();
            return;
        }
    }
}
