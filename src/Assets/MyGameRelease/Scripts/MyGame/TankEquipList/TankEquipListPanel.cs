/*
 * Shows the player's saved tank equipment of one category in a paged list of seven rows, where the
 * joystick moves a cursor and flips pages, and passes the selected item to a detail panel or to
 * the engine upgrade panel. Open stores the category, pauses the game, makes this panel the
 * MenuPanel's active UI, and then renders the bottom hint, the page and the money. RefreshPage
 * pulls one page from the save data, RenderList fills the rows and clamps the cursor, and
 * RefreshCursor draws the highlight. These steps share the cursor, page and fetched-list fields.
 * Handing off to another panel clears the active UI so Update stops reading input here, and ReOpen
 * restores the saved cursor and page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 通用坦克装备选择改造界面
/// </summary>
public class TankEquipListPanel : MonoBehaviour
{
    //单例实例对象
    private static TankEquipListPanel instance;


    //私有----------------------
    private (List<(ItemInstance, string)>, int) pageRes;
    /// <summary>
    /// Row on the current page, 0 to 6, or -1 when the page is empty after RenderList clamps it.
    /// </summary>
    private int cursorIndex = 0;
    private int pageIndex = 0;
    private int curPageMaxCount = 0;
    /// <summary>
    /// Total page count taken from the save query; the page label shows pageIndex + 1 over this
    /// value.
    /// </summary>
    private int pageMax = 0;

    /// <summary>
    /// Rows of the current page: the item and a string that is passed to
    /// StringUtil.GetEquipOriginText for the third column.
    /// </summary>
    private List<(ItemInstance, string)> lsit = new List<(ItemInstance, string)>();

    public BtnAnim pageleft;
    public BtnAnim pageright;

    private TankEquipListPanelOpenType openType;


    //私有函数和方法-----------------

    public static TankEquipListPanel GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Registers the singleton and hides the panel at load, so GetInstance returns null until this
    /// object's Awake has run.
    /// </summary>
    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    void Start()
    {

    }

    /// <summary>
    /// Reopens with the stored category, cursor and page, so the list comes back on the same row
    /// after a detail panel closes.
    /// </summary>
    public void ReOpen()
    {
        Open(openType, this.cursorIndex, this.pageIndex);
    }
    
    // 打开装备列表
    public void Open(TankEquipListPanelOpenType openType, int cursorIndex = 0, int pageIndex = 0)
    {
        this.openType = openType;
        GameManager.GetInstance().isPause = true;

        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;

        // Making this panel the active UI is what lets Update accept input and lets RefreshCursor
        // draw the normal arrow highlight.
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);

        RenderBottom();
        RefreshPage(false);
        RefreshMoney();
    }

    public void RenderBottom() {
        // Bottom child 0 is the default hint and child 1 is the result box; RenderResult swaps
        // them.
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(true);
        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(false);
    }

    public void RenderResult(string text) {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(false);
        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(true);
        // A null or empty text falls back to the default success message.
        if (string.IsNullOrEmpty(text)) {
            text = "改造成功！\n" + "还想再改造什么？";
        }
        transform.Find("Bottom").GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = text;
    }

    public void Close()
    {
        GameManager.GetInstance().isPause = false;
        GameManager.GetInstance().UpdateTankMoveLimit();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the Engine category maps to item types; any other open type yields null for the page
    /// query.
    /// </summary>
    private ItemType[] GetItemTypes() {
        switch(openType) {
            case TankEquipListPanelOpenType.Engine:
                return new ItemType[]{ItemType.TankEngine};
        }
        return null;
    }

    private void RefreshPage(bool resetPageIndex=false){
        if(resetPageIndex){
            pageIndex = 0;
        }

        pageRes = (new List<(ItemInstance, string)>(), 0);

        ItemType[] itemTypes = GetItemTypes();

        // 这是给改造系统使用的，第一个是道具实例，第二个是有强化值特殊显示
        pageRes = SaveManager.GetSavePlayer().GetTankEquipListPage(pageIndex, 7, itemTypes);

        lsit = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = pageRes.Item1.Count;
        if(curPageMaxCount > 0){
            if(cursorIndex < 0){
                cursorIndex = 0;
            }
        }

        RenderList();
    }

    private void RenderList(){
        // Row objects are Main's children 1 to 7, because child 0 is not a row; each row resets
        // its arrow (child 0) off and its three text columns on before filling.
        for (int i=0;i<7;i++){
            Transform t;
            t = transform.Find("Main").GetChild(i+1);
            t.GetChild(0).gameObject.SetActive(false);
            t.GetChild(1).gameObject.SetActive(true);
            t.GetChild(2).gameObject.SetActive(true);
            t.GetChild(3).gameObject.SetActive(true);
            if(i < curPageMaxCount){
                t.gameObject.SetActive(true);

                ItemInstance ii = pageRes.Item1[i].Item1;
                t.GetChild(1).GetComponent<Text>().text = ii.GetShowName();
                t.GetChild(2).GetComponent<Text>().text = StringUtil.GetSiduationWithColor(ii.tankSituation);
                t.GetChild(3).GetComponent<Text>().text = StringUtil.GetEquipOriginText(pageRes.Item1[i].Item2);


            }else{
                t.gameObject.SetActive(false);
            }
        }

        // Keeps the cursor on a row that exists: for example, a cursor of 6 on a new page of 3
        // rows becomes 2, and an empty page gives -1, so no row is highlighted.
        if(cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());

        RefreshCursor();
    }

    //刷新游标
    private void RefreshCursor()
    {
        for (int i = 0; i < 7; i++)
        {
            Transform t;
            t = transform.Find("Main").GetChild(i + 1);
            t.GetChild(1).GetComponent<Text>().color = Color.white;

            if (cursorIndex == i)
            {
                // While another panel holds the input, the selected row loses its arrow and its
                // name turns red to mark the item being worked on.
                if(MenuPanel.GetInstance().IsUIEnable(gameObject)){
                    t.GetChild(0).gameObject.SetActive(true);
                    t.GetChild(1).GetComponent<Text>().color = Color.white;
                }else{
                    t.GetChild(0).gameObject.SetActive(false);
                    t.GetChild(1).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                t.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if(!MenuPanel.GetInstance().IsUIEnable(gameObject)){
            return;
        }

        // Button names differ from the variable names: X opens the detail view and A opens the
        // upgrade.
        bool input_enter = InputManager.GetInstance().myJoystickController.xBtn.IsClick();
        bool input_space = InputManager.GetInstance().myJoystickController.aBtn.IsClick();
        bool input_escape = InputManager.GetInstance().myJoystickController.bBtn.IsClick();
        bool input_up = InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick();
        bool input_down = InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick();
        bool input_left = InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick();
        bool input_right = InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick();
        bool input_q = InputManager.GetInstance().myJoystickController.lBtn.IsClick();
        bool input_e = InputManager.GetInstance().myJoystickController.rBtn.IsClick();

        if(input_enter)
        {
            // A cursor of -1 means an empty page, so there is no row to open.
            if(cursorIndex < 0){
                return;
            }
            AudioSEManager.GetInstance().OnCursorOK();
            // Clearing the active UI before opening the detail panel hands input over to it and
            // redraws this row in red.
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();

            ItemDetailPanel.GetInstance().Open(lsit[cursorIndex].Item1, ItemDetailPanelOpenType.TankEquipListPanel);

        }
        else if(input_space)
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
        }
        else if(input_escape)
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
        }
        else if(input_up)
        {
            AudioSEManager.GetInstance().OnCursorMove();

            // Wraps around: with 5 rows, pressing up on row 0 moves to row 4.
            cursorIndex--;
            if (cursorIndex < 0)
                cursorIndex = curPageMaxCount - 1;
            RefreshCursor();
        }
        else if(input_down)
        {
            AudioSEManager.GetInstance().OnCursorMove();

            cursorIndex++;
            if (cursorIndex >= curPageMaxCount)
                cursorIndex = 0;
            RefreshCursor();
        }
        else if(input_left)
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageleft.Active();

            // Wraps around: with 3 pages, pressing left on page 0 goes to page 2; the cursor index
            // is kept and clamped by RenderList.
            pageIndex--;
            if (pageIndex < 0)
                pageIndex = pageMax - 1;

            RefreshPage(false);
        }
        else if(input_right)
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageright.Active();

            pageIndex++;
            if (pageIndex >= pageMax)
                pageIndex = 0;

            RefreshPage(false);
        }
        else if(input_q)
        {
            // Both shoulder buttons close the detail panel and reopen this list at the saved
            // position.
            AudioSEManager.GetInstance().OnCursorMove();
            ItemDetailPanel.GetInstance().Close();
            ReOpen();

        }
        else if(input_e)
        {
            AudioSEManager.GetInstance().OnCursorMove();
            ItemDetailPanel.GetInstance().Close();
            ReOpen();
        }
    }

    //更新金钱
    private void RefreshMoney()
    {
        SavePlayer xm = SaveManager.GetSavePlayer();
        // Shows the save's legend value as the player's money.
        transform.Find("Money").GetChild(0).GetComponent<Text>().text = xm.legend + "";
    }

    //---------------------------------------
    //进入改造界面处理
    private void OnPressEnter()
    {
        // An empty list has nothing to upgrade, so input stays with this panel.
        if (lsit.Count == 0) {
            return;
        }

        MenuPanel.GetInstance().activeUI = null;
        RefreshCursor();

        // The cursor is valid here because RenderList clamped it to the current page's row count.
        var item = lsit[cursorIndex].Item1;
        
        
        if(openType == TankEquipListPanelOpenType.Engine) { // 引擎强化
            // Only the engine category has an upgrade panel; for other categories this leaves the
            // active UI cleared with no panel opened.
            UpgradeEnginePanel.GetInstance().Open(item, 0);
        }


    }

}
