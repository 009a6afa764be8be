/*
 * Lets the player pick items carried by one tank and move them into the player's warehouse. Open
 * fixes the tank, cursor and page and can clear selections. RefreshPage fetches a seven-item page
 * of the tank's equipment-type items, RenderList draws it, and RefreshCursor marks the current
 * row. In Update, A toggles the row in selectedList and Y runs a coroutine that moves every
 * selected item from tank.items to warehouseList. X opens the detail panel, left/right page
 * through three pages, and L/R switch tanks. activeUI on MenuPanel gates all input and is cleared
 * during any message or sub-panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class WarehouseSavePanel : MonoBehaviour
{

    /// <summary>
    /// Items on the current page in display order; cursorIndex indexes into it.
    /// </summary>
    private List<ItemInstance> lsit = new List<ItemInstance>();

    private static WarehouseSavePanel instance;

    /// <summary>
    /// Selections survive page changes and a reopen with clear set to false; they are emptied only
    /// by Open with clear true or by storing them.
    /// </summary>
    private List<ItemInstance> selectedList = new List<ItemInstance>();

    public BtnAnim pageleft;
    public BtnAnim pageright;

    private int cursorIndex = 0;
    private int pageIndex;
    private int curPageMaxCount;
    private int pageMax;
    private string tankId;

    /// <summary>
    /// The page result: the items on the page and an int that this panel never reads.
    /// </summary>
    private (List<ItemInstance>, int) pageRes;
    private TankStat tankStat;

    public static WarehouseSavePanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    void Start()
    {

    }

    /// <summary>
    /// Reuses the stored tank, cursor and page so the panel returns to the same row; pass clear
    /// false to keep selections.
    /// </summary>
    public void ReOpen(bool clear = true)
    {
        Open(tankId, cursorIndex, pageIndex, clear);
    }
    public void Open(string tankId, int cursorIndex = 0, int pageIndex = 0, bool clear = true)
    {
        GameManager.GetInstance().isPause = true;
        this.tankId = tankId;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        // With clear true, all pending selections are dropped.
        if (clear)
        {
            selectedList = new List<ItemInstance>();
        }
        RenderBottom(null);
        RefreshPage();
    }

    public void RenderBottom(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            text = ":要存放哪个？";
        }
        transform.Find("Bottom").GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = text;
    }

    public void Close()
    {
        // Recomputes tank movement limits before unpausing.
        GameManager.GetInstance().UpdateTankMoveLimit();
        GameManager.GetInstance().isPause = false;
        gameObject.SetActive(false);
    }

    private void RefreshPage()
    {

        pageRes = (null, 0);
        var firstTypes = GetItemTypes();
        tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
        // Requests page pageIndex with a size of 7, filtered to the seven tank equipment types
        // from GetItemTypes.
        pageRes = tankStat.GetItemByTypesByPage(pageIndex, 7, firstTypes);
        lsit = pageRes.Item1;
        // The page count is fixed at 3 regardless of item count, so left from the first page wraps
        // to the third.
        pageMax = 3;
        this.curPageMaxCount = pageRes.Item1.Count;
        // Restores a cursor parked at -1 by HandleResultCoroutine once the page has items; on an
        // empty page it stays at -1.
        if (curPageMaxCount > 0 && cursorIndex < 0)
        {
            cursorIndex = 0;
        }
        RenderList();
    }

    private void RenderList()
    {

        for (int i = 0; i < 7; i++)
        {

            // Rows are found by child name "0" to "6", not by sibling order.
            var item = transform.Find("Main").Find(i.ToString());
            item.GetChild(0).gameObject.SetActive(false);
            item.GetChild(1).gameObject.SetActive(true);
            item.GetChild(2).gameObject.SetActive(true);
            item.GetChild(3).gameObject.SetActive(false);
            item.GetChild(4).gameObject.SetActive(false);

            // Rows take one of three states. An item row shows name, weight and a selection mark
            // (child 4). An empty slot within the tank's capacity is hidden. A slot at or beyond
            // itemMax shows only child 3. Example: itemMax 10 on page index 1 hides rows 0–2
            // (slots 7–9) and shows child 3 on rows 3–6 (slots 10–13).
            if (i < curPageMaxCount)
            {
                item.gameObject.SetActive(true);
                item.GetChild(1).GetComponent<Text>().text = pageRes.Item1[i].GetShowName();
                var itemData = DataUtil.itemDataDic[pageRes.Item1[i].id];
                item.GetChild(2).GetComponent<Text>().text = itemData.GetWeight(pageRes.Item1[i]).ToString("0.00") + "t";
                if (selectedList.Contains(pageRes.Item1[i]))
                {
                    item.GetChild(4).gameObject.SetActive(true);
                }
            }
            else if (i + pageIndex * 7 < tankStat.itemMax)
            {
                item.gameObject.SetActive(false);
            }
            else
            {
                item.gameObject.SetActive(true);
                item.GetChild(1).gameObject.SetActive(false);
                item.GetChild(2).gameObject.SetActive(false);
                item.GetChild(3).gameObject.SetActive(true);
                item.GetChild(4).gameObject.SetActive(false);
            }

        }
        // After a page shrinks, the cursor moves to the last item; with no items it becomes -1 and
        // no row is highlighted.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        // The page label is one-based, e.g. pageIndex 0 of 3 shows 1/3.
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage(((pageIndex + 1).ToString() + "/" + pageMax.ToString()));
        transform.Find("Main").Find("P").Find("Name").GetComponent<Text>().text = StringUtil.GetTankName(tankId);
        RefreshCursor();
    }

    /// <summary>
    /// Items of any other type carried by the tank never appear in this list.
    /// </summary>
    private ItemType[] GetItemTypes()
    {
        return new ItemType[] {
            ItemType.TankArmor,ItemType.TankTool,ItemType.TankMain,ItemType.TankSecond,
            ItemType.TankSpecial,ItemType.TankComputer,ItemType.TankEngine,
        };
    }

    private void RefreshCursor()
    {

        for (int i = 0; i < 7; i++)
        {
            var item = transform.Find("Main").Find(i.ToString());
            item.GetChild(1).GetComponent<Text>().color = Color.white;
            if (cursorIndex == i)
            {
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
        if (MenuPanel.GetInstance().IsUIEnable(gameObject) == false)
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            // The range check is needed because cursorIndex can be -1 on an empty page.
            if (cursorIndex >= 0 && cursorIndex < lsit.Count)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                // Clearing activeUI hands input to the detail panel while this panel stays visible
                // beneath it.
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                //x == open detail
                ItemDetailPanel.GetInstance().Open(lsit[cursorIndex], ItemDetailPanelOpenType.WarehouseSavePanel);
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
            cursorIndex--;
            if (cursorIndex < 0)
            {
                // Wraps to the last row of the current page.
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
            // Paging keeps cursorIndex; RenderList clamps it if the new page is shorter.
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
            AudioSEManager.GetInstance().OnCursorOK();
            // Open with default arguments resets cursor and page and clears any selections made on
            // the previous tank.
            string nextId = SaveManager.GetSavePlayer().GetNextTankId(tankId, -1);
            Open(nextId);
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            string nextId = SaveManager.GetSavePlayer().GetNextTankId(tankId, 1);
            Open(nextId);
        }
    }



    private void OnPressConfirm()
    {
        // Runs as a coroutine so the result message can stay on screen for a second.
        StartCoroutine(HandleResultCoroutine());
    }


    System.Collections.IEnumerator HandleResultCoroutine()
    {
        // Parks the cursor so no row is highlighted during the message; RefreshPage sets it back
        // to 0 if items remain.
        cursorIndex = -1;
        if (selectedList.Count <= 0)
        {
            // Input is blocked for the one-second wait and restored before the redraw.
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            RenderBottom("没有选中任何东西");
            yield return new WaitForSeconds(1f);

            RenderBottom(null);
            MenuPanel.GetInstance().activeUI = gameObject;
            RefreshPage();

        }
        else
        {
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            // Each item object is moved, not copied: the same instance is appended to
            // warehouseList and then removed from tank.items.
            while (selectedList.Count > 0)
            {
                var itemInstance = selectedList[0];
                selectedList.RemoveAt(0);
                ItemInstance newItem = itemInstance;
                SaveManager.GetSavePlayer().warehouseList.Add(newItem);
                tankStat.items.Remove(itemInstance);
            }
            RenderBottom("物品已存放！");
            yield return new WaitForSeconds(1f);

            RenderBottom(null);
            MenuPanel.GetInstance().activeUI = gameObject;
            RefreshPage();

        }
    }

    /// <summary>
    /// A toggles the row under the cursor in selectedList, and nothing moves until Y is pressed.
    /// The empty check guards the index on an empty page.
    /// </summary>
    void OnPressEnter()
    {
        if (lsit.Count == 0)
        {
            return;
        }

        var itemData = lsit[cursorIndex];
        if (selectedList.Contains(itemData))
        {
            selectedList.Remove(itemData);
        }
        else
        {
            selectedList.Add(itemData);
        }
        RenderList();
    }
}
