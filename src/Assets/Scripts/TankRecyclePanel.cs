/*
 * Runs a paged panel where the player selects tanks and pays a per-tank price, scaled by the
 * active town's consume rate, to have them repaired and moved. Confirming sets each selected
 * tank's location to the current scene and the player's position, repairs it, and takes the total
 * from the player's gold unless the panel was opened as free. Open, Update, RefreshPage,
 * RenderList and RefreshCursor split the work as in the sell panel, with focus held through
 * MenuPanel.activeUI. Selection is by tank id, and totalMoney is the sum of the selected rows'
 * prices.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TankRecyclePanel : MonoBehaviour
{
    private static TankRecyclePanel instance;

    public BtnAnim pageleft;
    public BtnAnim pageright;
    private int cursorIndex;    
    private int pageIndex;

    private int curPageMaxCount;//当前页元素数量
    private int pageMax;//总页数
    // Town-scaled price per tank in the currently-rendered page (parallel
    // to the rows; each Item.Item1 is the tankId,
    // Item.Item2 is the price).
    List<(string, int)> lsit = new List<(string, int)>();
    /// <summary>
    /// Tank ids marked for recycling, matched by string and possibly from several pages.
    /// </summary>
    List<string> selectedList = new List<string>();

    private (List<(string, int)>, int) pageRes;

    private int totalMoney;

    /// <summary>
    /// When true, the gold check and the gold deduction are skipped at confirm time.
    /// </summary>
    private bool isFree;
    /// <summary>
    /// Multiplier passed to the page query to scale each tank's price; it is re-read from the game
    /// manager on every Open.
    /// </summary>
    private float consumeRate = 1f;
    public static TankRecyclePanel GetInstance()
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
    /// Goes back to the first page and row with a cleared selection, keeping the current isFree
    /// setting.
    /// </summary>
    private void ReOpen()
    {
        Open(0, 0,isFree);
    }

    /// <summary>
    /// Every Open clears the selection and total, unlike the sell panel's optional clear.
    /// </summary>
    public void Open(int cursorIndex = 0, int pageIndex = 0,bool isFree = false)
    {
        consumeRate = GameManager.GetInstance().GetActiveTownConsumeRate();
        GameManager.GetInstance().isPause = true;
        this.isFree = isFree;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        selectedList = new List<string>();
        totalMoney = 0;
        RenderBottom();
        RefreshPage();
        RefreshMoney();
    }
  
    private void RefreshMoney()
    {
        transform.Find("Money").GetChild(0).GetComponent<Text>().text = SaveManager.GetSavePlayer().gold.ToString() + "";
    }
    /// <summary>
    /// Shows only the selection total; this panel has no per-row price line in the bottom bar.
    /// </summary>
    public void RenderBottom()
    {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(true);
        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(false);
        transform.Find("Bottom").GetChild(0).GetChild(0).GetChild(4).GetComponent<Text>().text = totalMoney.ToString() + "G";
    }
    public void RenderResult(string text)
    {
        transform.Find("Bottom").GetChild(0).GetChild(0).gameObject.SetActive(false);
        transform.Find("Bottom").GetChild(0).GetChild(1).gameObject.SetActive(true);
     
        if (string.IsNullOrEmpty(text))
        {
            text = "回收成功！\n还有什么可以帮忙的？";
        }
        transform.Find("Bottom").GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = text;
    }

    public void Close()
    {
        GameManager.GetInstance().isPause = false;
        gameObject.SetActive(false);
    }


    /// <summary>
    /// Asks the save data for seven tanks of the active scene, priced with consumeRate.
    /// </summary>
    private void RefreshPage()
    {
        pageRes = default((List<(string, int)>, int));
        pageRes = SaveManager.GetSavePlayer().GetRecycleTankListPage(
            GameManager.GetInstance().activeGameSceneId,
            pageIndex, 7, consumeRate);


        lsit = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = pageRes.Item1.Count;
        if (curPageMaxCount > 0 && cursorIndex < 0)
        {
            cursorIndex = 0;
        }
        RenderList();
    }

    /// <summary>
    /// Row nodes start at child index 1 of Main, so row i is child i+1. Row children: 0 highlight,
    /// 1 chassis image (first left-facing sprite of the chassis config), 2 name, 4 price, 5
    /// selected marker; child 3 is always shown.
    /// </summary>
    private void RenderList()
    {
        for (int i = 0; i < 7; i++)
        {
            var node = transform.Find("Main").GetChild(i + 1);
            node.GetChild(0).gameObject.SetActive(false);
            node.GetChild(1).gameObject.SetActive(true);
            node.GetChild(2).gameObject.SetActive(true);
            node.GetChild(3).gameObject.SetActive(true);
            node.GetChild(4).gameObject.SetActive(true);
            node.GetChild(5).gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                node.gameObject.SetActive(true);

                var tankId = lsit[i].Item1;
                var tankConfig = DataUtil.tankConfigDic[StringUtil.GetDipanIdByTankId(tankId)];
                node.GetChild(1).GetComponent<Image>().sprite = tankConfig.spriteArrLeft[0];
                node.GetChild(2).GetComponent<Text>().text = StringUtil.GetTankName(tankId);
                node.GetChild(4).GetComponent<Text>().text = lsit[i].Item2+"G";

                if (selectedList.Contains(tankId))
                {
                    node.GetChild(5).gameObject.SetActive(true);
                }
            }
            else
            {
                node.gameObject.SetActive(false);
            }
        }

        // Clamps the cursor to the last row when the page shrinks; an empty page gives -1.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1) + "/" + pageMax);
        RefreshCursor();
    }

    /// <summary>
    /// Highlights the cursor row while the panel has focus; without focus the highlight is hidden
    /// and the row's name is tinted red.
    /// </summary>
    private void RefreshCursor()
    {
        for (int i = 0; i < 7; i++)
        {
            var node = transform.Find("Main").GetChild(i + 1);
             node.GetChild(2).GetComponent<Text>().color = Color.white;
            if (cursorIndex == i)
            {
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    node.GetChild(0).gameObject.SetActive(true);
                    node.GetChild(2).GetComponent<Text>().color = Color.white;
                }
                else
                {
                    node.GetChild(0).gameObject.SetActive(false);
                    node.GetChild(2).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                node.GetChild(0).gameObject.SetActive(false);

            }
        }
    }
    /// <summary>
    /// Handles one button per frame. There is no detail view and no tank switching here: only
    /// select, confirm, cancel, cursor and page moves.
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

        
        
       

         if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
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
            // Cursor and page indices wrap the same way as in the sell panel, for example Up on
            // row 0 of 4 rows goes to row 3.
            cursorIndex -= 1;
            if (cursorIndex < 0)
            {
                cursorIndex = curPageMaxCount-1;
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
    }

    private void OnPressConfirm()
    {
        StartCoroutine(HandleResultCoroutine());

    }

    /// <summary>
    /// Three outcomes: an empty selection and too little gold each show a message for 1 second and
    /// restore focus. Otherwise every selected tank is processed.
    /// </summary>
    IEnumerator HandleResultCoroutine()
    {
        cursorIndex = -1;

        if (selectedList.Count <= 0)
        {
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            RenderResult("没有选择任何选项");
            yield return new WaitForSeconds(1);
            RenderBottom();
            MenuPanel.GetInstance().activeUI = gameObject;
            cursorIndex = 0;
            RefreshCursor();
        }
        else  if (!isFree&&SaveManager.GetSavePlayer().gold < totalMoney)
        {
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            RenderResult("所持金币不足");
            yield return new WaitForSeconds(1);
            RenderBottom();
            MenuPanel.GetInstance().activeUI = gameObject;
            cursorIndex = 0;
            RefreshCursor();
        }
        else
        {
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            // Drains selectedList from the front, so it ends empty. Each tank is placed at the
            // current scene and the player's position and then repaired.
            while (selectedList.Count > 0)
            {
                string tankId = selectedList[0];
                selectedList.RemoveAt(0);

                var tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
                tankStat.locId = GameManager.GetInstance().activeGameSceneId;
                tankStat.locX = GameManager.GetInstance().player.transform.position.x;
                tankStat.locY = GameManager.GetInstance().player.transform.position.y;
               
                tankStat.HandleRepairAll();
            }
            if (!isFree)
            {
                // The same total is taken from gold and added to repairRecycleMoney; for example
                // two tanks at 300G and 200G move 500.
                SaveManager.GetSavePlayer().gold -= totalMoney;
                SaveManager.GetSavePlayer().repairRecycleMoney += totalMoney;


            }
            // Calls the game manager's scene-change hooks so the world objects are rebuilt with
            // the tanks' new locations.
            GameManager.GetInstance().OnChangeGameSceneDeleteTempObj();
            GameManager.GetInstance().OnChangeGameSceneCreateStopTank();
            RenderResult(null);
            yield return new WaitForSeconds(1);
            cursorIndex = 0;
            pageIndex = 0;
            ReOpen();
        }
    }

    /// <summary>
    /// Toggles the cursor row's tank id in the selection and adjusts totalMoney by that row's
    /// scaled price.
    /// </summary>
    private void OnPressEnter()
    {
        if (lsit.Count == 0)
        {
            return;
        }
        var tankId = lsit[cursorIndex].Item1;
        int money = lsit[cursorIndex].Item2;
        if (selectedList.Contains(tankId))
        {
          
            totalMoney -= money;

            selectedList.Remove(tankId);
        }
        else
        {
            totalMoney += money;
            selectedList.Add(tankId);
        }
        RenderList();
    }
}
