/*
 * Shows game statistics as paged lists in two tabs, eleven rows per page, driven by joystick
 * input. Open records the cursor and calls RefreshAll. RefreshAll highlights the current tab in
 * RefreshTop, then RefreshPage fetches one page from the save data and renders it. arrowIndex
 * picks the tab, pageIndex the page and cursorIndex the row, and all three keep their values
 * between openings. Left and right change page, L and R change tab and restart at page 0, and B
 * closes the panel and reopens SettingPanel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 游戏数据统计面板
/// </summary>
public class GameStatPanel : MonoBehaviour
{
    private static GameStatPanel instance;
    public static GameStatPanel GetInstance()
    {
        return instance;
    }
    void Awake()
    {
        instance = this;
        // Hidden right after registering; shown again only through Open.
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Rows of the current page as three text columns; refilled by every RefreshPage.
    /// </summary>
    List<(string, string, string)> lsit = new List<(string, string, string)>();
    int arrowIndex = 0;
    int cursorIndex = 0;
    int pageIndex = 0;
    /// <summary>
    /// Number of rows on the current page (0 to 11), used to wrap the cursor.
    /// </summary>
    int curPageMaxCount = 0;
    /// <summary>
    /// Page count reported by the save data for the current tab.
    /// </summary>
    int pageMax = 0;

    //打开统计页，设定光标位置
    public void Open(int cursorIndex = 0)
    {
        this.cursorIndex = cursorIndex;
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        RefreshAll();
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy) { return; }
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject)) { return; }
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            SettingPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Wraps within the rows of the current page, e.g. from 0 to curPageMaxCount - 1;
            // nothing is redrawn by up or down.
            cursorIndex--;
            if (cursorIndex < 0)
            {
                cursorIndex = curPageMaxCount-1;
            }
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= curPageMaxCount)
            {
                cursorIndex = 0;
            }
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            pageLeftbtn.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            pageIndex--;
            // Wraps at both ends, e.g. with pageMax 3, left from page 0 goes to page 2.
            if (pageIndex < 0) { pageIndex = pageMax - 1; }
            //刷新多项和光标
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            pageRightbtn.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            pageIndex++;
            if (pageIndex >= pageMax) { pageIndex = 0; }
            //刷新多项和光标
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            leftbtn.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            arrowIndex--;
            // With two tabs, L and R both toggle arrowIndex between 0 and 1, and paging restarts
            // at 0 because each tab has its own page count.
            if (arrowIndex < 0) { arrowIndex = 1; }
            pageIndex = 0;
            //刷新多项和光标
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            rightbtn.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            arrowIndex++;
            if (arrowIndex >= 2) { arrowIndex = 0; }
            pageIndex = 0;
            //刷新多项和光标
            RefreshAll();
        }
    }

    void Close()
    {
        gameObject.SetActive(false);
    }

    void RefreshAll() {
        RefreshTop();
        RefreshPage();
    }

    (List<(string, string, string)>,int) pageRes;
    private void RefreshPage() {
        // The local transform is the List container, not this component's own transform.
        Transform transform = this.transform.Find("Main").Find("List");
        //全部隐藏
        for (int i = 0; i < 11; i++) {
            // All eleven rows are hidden before the new page is fetched.
            transform.GetChild(i).gameObject.SetActive(false);
        }
        //获取数据重置光标，显示可显示范围物体
        pageRes = new();
        // Each call returns the rows of one page of size 11 plus the total page count; tab 0 uses
        // GetGameStatPage and tab 1 GetGameStatPage2.
        if (arrowIndex == 0) { pageRes = SaveManager.GetSavePlayer().GetGameStatPage(pageIndex, 11); }
        else { pageRes = SaveManager.GetSavePlayer().GetGameStatPage2(pageIndex, 11); }
        lsit = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = pageRes.Item1.Count;
        // Puts the cursor back on row 0 when an earlier empty page left it at -1 through the clamp
        // in RenderList.
        if (curPageMaxCount > 0 && cursorIndex < 0) {
            cursorIndex = 0;
        }
        // RenderList reads pageRes and curPageMaxCount, so it must run after they are set here.
        RenderList();
    }

    private void RenderList() {
        //先显示各列，第二列只在第二个页签显示
        for (int i = 0; i < 11; i++) {
            Transform itemTrans = transform.Find("Main").Find("List").GetChild(i);
            itemTrans.GetChild(0).gameObject.SetActive(true);
            // Child 1 is the middle column, shown and filled only on tab 1; tab 0 lists two
            // columns.
            itemTrans.GetChild(1).gameObject.SetActive(arrowIndex == 1);
            itemTrans.GetChild(2).gameObject.SetActive(true);
            if (i < curPageMaxCount)
            {
                itemTrans.gameObject.SetActive(true);
                //第一列
                itemTrans.GetChild(0).GetComponent<Text>().text = pageRes.Item1[i].Item1;
                //第二列，只在第二个页签填写
                if (arrowIndex == 1)
                {
                    itemTrans.GetChild(1).GetComponent<Text>().text = pageRes.Item1[i].Item2;
                }
                //第三列
                itemTrans.GetChild(2).GetComponent<Text>().text = pageRes.Item1[i].Item3;
            }
            else
            {
                itemTrans.gameObject.SetActive(false);
            }
        }
        //最后刷新光标状态
        if (cursorIndex >= curPageMaxCount) { cursorIndex = curPageMaxCount - 1; }
        // The page label is one-based, e.g. pageIndex 1 of 5 reads "2/5".
        transform.Find("Main").Find("List").Find("Page").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex+1).ToString() + "/" + pageMax.ToString());
    }

    private void RefreshTop() {
        for (int i = 0; i < 2; i++) {
            if (arrowIndex == i)
            {
                // Top children 0 and 1 are the tab highlights and children 2 and 3 their labels,
                // so child i + 2 is the label of tab i.
                this.transform.Find("Main").Find("Top").GetChild(i).gameObject.SetActive(true);
                this.transform.Find("Main").Find("Top").GetChild(i+2).GetComponent<Text>().color = ConstantSet.selectedRed;
            }
            else
            {
                this.transform.Find("Main").Find("Top").GetChild(i).gameObject.SetActive(false);
                this.transform.Find("Main").Find("Top").GetChild(i + 2).GetComponent<Text>().color = Color.black;
            }
        }
    }


    /// <summary>
    /// Button animations played from Update for the L, R, left and right inputs; assigned outside
    /// this code.
    /// </summary>
    public BtnAnim leftbtn;
    public BtnAnim rightbtn;
    public BtnAnim pageLeftbtn;
    public BtnAnim pageRightbtn;
}
