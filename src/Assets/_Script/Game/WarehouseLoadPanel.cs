/*
 * Shows the warehouse contents seven items per page and lets the player inspect an item or pick
 * one to send on to TankSelectPanel. Open pauses the game and RefreshPage fetches a page through
 * GetWarehouseListByPage; RenderList fills the seven named slots and keeps cursorIndex inside the
 * page. Update moves the cursor within the page and turns pages with wraparound; X opens
 * ItemDetailPanel, A calls OnPressEnter, and B closes, which unpauses and calls
 * UpdateTankMoveLimit. Before a subpanel opens, activeUI is cleared so the selected row is marked
 * in red.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class WarehouseLoadPanel : MonoBehaviour
{
    static WarehouseLoadPanel instance;

    public BtnAnim pageleft;
    public BtnAnim pageright;

    private int cursorIndex = 0;

    private int pageIndex = 0;
    private int curPageMaxCount = 0;
    private int pageMax = 0;

    /// <summary>
    /// Items of the current page and the total page count from the save; lsit and curPageMaxCount
    /// mirror this page.
    /// </summary>
    private (List<ItemInstance>, int) pageRes = (null, 0);

    List<ItemInstance> lsit = new List<ItemInstance>();

    public static WarehouseLoadPanel GetInstance()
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

    public void ReOpen()
    {
        // Reopens at the remembered cursor and page instead of the first item.
        this.Open(cursorIndex, pageIndex);
    }

    public void Open(int cursorIndex = 0, int pageIndex = 0)
    {
        // Sets the pause flag that Close clears.
        GameManager.GetInstance().isPause = true;

        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;

        MenuPanel.GetInstance().activeUI = gameObject;

        gameObject.SetActive(true);

        RenderBottom(null);
        RefreshPage();
    }

    public void RenderBottom(string text)
    {
        // Null or empty text restores the default prompt.
        if (string.IsNullOrEmpty(text))
        {
            text = ":要取出哪个呢？";
        }

        transform.Find("Bottom").GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = text;
    }

    public void Close()
    {
        GameManager.GetInstance().UpdateTankMoveLimit();

        GameManager.GetInstance().isPause = false;

        gameObject.SetActive(false);
    }

    private void RefreshPage()
    {
        pageRes = (null, 0);

        var typeArr = GetItemTypes();

        // Seven items per page, matching the seven slots; a cursor left at -1 by an empty page
        // moves back to 0 once items exist.
        pageRes = SaveManager.GetSavePlayer().GetWarehouseListByPage(pageIndex, 7);
        lsit = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = pageRes.Item1.Count;
        if (curPageMaxCount > 0 && cursorIndex < 0)
        {
            cursorIndex = 0;
        }
        RenderList();
    }

    private void RenderList()
    {
        for (var i = 0; i < 7; i++)
        {
            var item = transform.Find("Main").Find(i.ToString());
            item.GetChild(0).gameObject.SetActive(false);
            item.GetChild(1).gameObject.SetActive(true);
            item.GetChild(2).gameObject.SetActive(true);
            item.GetChild(3).gameObject.SetActive(false);
            item.GetChild(4).gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                item.gameObject.SetActive(true);
                item.GetChild(1).GetComponent<Text>().text = pageRes.Item1[i].GetShowName();
                var data = DataUtil.itemDataDic[pageRes.Item1[i].id];
                // Weight is shown with two decimals and a t suffix, so 1.5 reads "1.50t".
                item.GetChild(2).GetComponent<Text>().text = data.GetWeight(pageRes.Item1[i]).ToString("0.00") + "t";
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }
        // Pulls the cursor onto the last item of a shorter page; on an empty page it becomes -1,
        // which the X and A paths treat as no selection.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        // The page label is one-based: pageIndex 0 of 3 pages reads "1/3".
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());

        RefreshCursor();
    }

    private ItemType[] GetItemTypes()
    {
        return new ItemType[] { ItemType.TankArmor, ItemType.TankTool, ItemType.TankMain, ItemType.TankSecond, ItemType.TankSpecial, ItemType.TankComputer, ItemType.TankEngine };
    }

    private void RefreshCursor()
    {
        for (var i = 0; i < 7; i++)
        {
            var item = transform.Find("Main").Find(i.ToString());
            item.GetChild(1).GetComponent<Text>().color = Color.white;
            if (cursorIndex == i)
            {
                // While another panel holds focus, the selected row hides its marker and shows its
                // name in red instead.
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    item.GetChild(0).gameObject.SetActive(true);
                    item.GetChild(1).GetComponent<Text>().color = Color.white;
                }
                else
                {
                    item.GetChild(0).gameObject.SetActive(false);
                    item.GetChild(1).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                item.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))//ui未激活
        {
            return;
        }

        if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            if (cursorIndex >= 0 && cursorIndex < lsit.Count)
            {
                AudioSEManager.GetInstance().OnCursorOK();

                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();

                ItemDetailPanel.GetInstance().Open(lsit[cursorIndex], ItemDetailPanelOpenType.WarehouseLoadPanel);
            }
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();

            // Focus is cleared before OnPressEnter, which gives it back if no item is selected.
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();

            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            this.Close();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();

            // Up and down wrap within the items of this page only.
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
            // Left and right wrap across pages and reload; the cursor index is kept and clamped by
            // RenderList.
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
    }

    private void OnPressEnter()
    {
        if (cursorIndex >= 0 && cursorIndex < lsit.Count)
        {
            var item = lsit[cursorIndex];
            // Passes the item to TankSelectPanel with WarehouseLoadPanel as the open type.
            TankSelectPanel.GetInstance().Open(item, TankSelectPanelOpenType.WarehouseLoadPanel, null, -680);
        }
        else
        {
            MenuPanel.GetInstance().activeUI = gameObject;
            RefreshCursor();
        }
    }
}
