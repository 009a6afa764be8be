/*
 * Shows a two-column grid menu opened from MenuPanel. Column 0 opens HumanItemListPanel in one of
 * four modes, and column 1 lists tanks from the save and opens TankItemListPanel for the one
 * picked. Open sets the cursor, makes the panel MenuPanel's active UI, fills the tank cells from
 * the save through RefreshItemList and then redraws the cursor. Update reads joystick input only
 * while the panel is enabled: arrows move the cursor with wrap-around past inactive cells, A
 * confirms and B closes. Every lookup finds a cell as a child object named by its column digit
 * followed by its row digit.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaoguoPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; GetInstance returns null until then.
    /// </summary>
    private static BaoguoPanel instance;
    public static BaoguoPanel GetInstance()
    {
        return instance;
    }
    private void Awake()
    {
        // Awake also hides the panel, so it appears only when Open reactivates it.
        instance = this;
        gameObject.SetActive(false);
    }
    void Start()
    {
    }
    /// <summary>
    /// Cursor cell as (column, row). The matching child is named by the two digits, so (1,2) is
    /// child "12". It starts on (0,3).
    /// </summary>
    Vector2Int cursorPos = new Vector2Int(0, 3);
    /// <summary>
    /// The grid is 2 columns by 4 rows, and arrow movement wraps within these bounds.
    /// </summary>
    Vector2Int mapSize = new Vector2Int(2, 4);
    private void OnEnter()
    {
        AudioSEManager.GetInstance().OnCursorOK();
        // Builds the same two-digit name the child cells use, e.g. (0,2) gives "02".
        string pos = cursorPos.x.ToString() + cursorPos.y.ToString();
        if ("00".Equals(pos))
        {
            MenuPanel.GetInstance().activeUI = HumanItemListPanel.GetInstance().gameObject;
            HumanItemListPanel.GetInstance().Open(ItemLsitOpenType.BaoguoEquip, 0);
        }
        else if ("01".Equals(pos))
        {
            MenuPanel.GetInstance().activeUI = HumanItemListPanel.GetInstance().gameObject;
            HumanItemListPanel.GetInstance().Open(ItemLsitOpenType.BaoguoBattle, 0);
        }
        else if ("02".Equals(pos))
        {
            MenuPanel.GetInstance().activeUI = HumanItemListPanel.GetInstance().gameObject;
            HumanItemListPanel.GetInstance().Open(ItemLsitOpenType.BaoguoRecover, 0);
        }
        else if ("03".Equals(pos))
        {
            MenuPanel.GetInstance().activeUI = HumanItemListPanel.GetInstance().gameObject;
            HumanItemListPanel.GetInstance().Open(ItemLsitOpenType.BaoguoItem, 0);
        }
        else if ("10".Equals(pos))
        {
            // Column 1 rows map to tanks: row 0 is qianyinTankId and rows 1 to 3 are actors[2],
            // actors[1] and actors[0], matching the cells RefreshItemList fills.
            OnClickTank(SaveManager.GetSavePlayer().qianyinTankId);
        }
        else if ("11".Equals(pos))
        {
            OnClickTank(SaveManager.GetSavePlayer().actors[2].tankId);
        }
        else if ("12".Equals(pos))
        {
            OnClickTank(SaveManager.GetSavePlayer().actors[1].tankId);
        }
        else if ("13".Equals(pos))
        {
            OnClickTank(SaveManager.GetSavePlayer().actors[0].tankId);
        }
        // Runs after a sub-panel may have become MenuPanel's active UI. When IsUIEnable then
        // reports this panel disabled, the chosen cell drops its cursor marker and its label turns
        // selectedRed.
        RefreshCursor();
    }
    private void OnClickTank(string tankId)
    {
        // An empty slot opens nothing and leaves MenuPanel's active UI unchanged.
        if (string.IsNullOrEmpty(tankId))
        {
            return;
        }
        MenuPanel.GetInstance().activeUI = TankItemListPanel.GetInstance().gameObject;
        TankItemListPanel.GetInstance().Open(tankId, 0);
    }
    private void Update()
    {
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            // B hides this panel and hands control back to MenuPanel.
            Close();
            MenuPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            // Up raises y and down lowers it. Each press steps and wraps at the grid edge until
            // IsEmpty finds an active cell. Example: up from (1,3) gives y 4, which wraps to
            // (1,0); if "10" is hidden, the loop goes on to (1,1).
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do
            {
                newpos.y++;

                if (newpos.y >= mapSize.y)
                {
                    newpos.y = 0;
                }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do
            {
                newpos.y--;

                if (newpos.y < 0)
                {
                    newpos.y = mapSize.y - 1;
                }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            // Left and right wrap the same way over two columns, so a step lands on the other
            // column when that cell is active.
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do
            {
                newpos.x--;

                if (newpos.x < 0)
                {
                    newpos.x = mapSize.x - 1;
                }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do
            {
                newpos.x++;

                if (newpos.x >= mapSize.x)
                {
                    newpos.x = 0;
                }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            OnEnter();
        }
    }
    private bool IsEmpty(Vector2Int newpos)
    {
        // A cell counts as empty when its child is not active in the hierarchy; RefreshItemList
        // hides column 1 cells that have no tank.
        if (transform.Find(newpos.x.ToString() + newpos.y.ToString()).gameObject.activeInHierarchy)
        {
            return false;
        }
        return true;
    }
    private void OnMoveCursor(Vector2Int newpos)
    {
        AudioSEManager.GetInstance().OnCursorMove();
        cursorPos = newpos;
        RefreshCursor();
    }
    private void RefreshCursor()
    {
        // Every child is treated as a grid cell, with child 0 holding the label Text and child 1
        // the cursor marker.
        foreach (Transform child in transform)
        {
            if (child.name.Equals(cursorPos.x.ToString() + cursorPos.y.ToString()))
            {
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    child.GetChild(1).gameObject.SetActive(true);
                    child.GetChild(0).GetComponent<Text>().color = Color.white;
                }
                else
                {
                    child.GetChild(1).gameObject.SetActive(false);
                    child.GetChild(0).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                child.GetChild(1).gameObject.SetActive(false);
                child.GetChild(0).GetComponent<Text>().color = Color.white;
            }
        }
    }
    public void Open(Vector2Int pos)
    {
        // The position is taken as given; Open does not check whether that cell is active.
        cursorPos = pos;
        gameObject.SetActive(true);
        MenuPanel.GetInstance().activeUI = gameObject;
        // Cells are refreshed before the cursor so that the cursor is drawn over the current set
        // of visible cells.
        RefreshItemList();
        RefreshCursor();
    }

    private void RefreshItemList()
    {
        SavePlayer save = SaveManager.GetSavePlayer();
        // All four column 1 cells are hidden first and only slots with a tank are shown again, so
        // a removed tank leaves no stale cell.
        for (int i = 0; i < 4; i++)
        {
            transform.Find("1" + i.ToString()).gameObject.SetActive(false);
        }
        for (int i = 0; i < save.actors.Count; i++)
        {
            if (!string.IsNullOrEmpty(save.actors[i].tankId))
            {
                // Actor i lands in row 3 - i: actor 0 in "13", actor 1 in "12" and actor 2 in
                // "11".
                transform.Find("1" + (3 - i).ToString()).gameObject.SetActive(true);
                transform.Find("1" + (3 - i).ToString()).Find("Text").GetComponent<Text>().text = StringUtil.GetTankName(save.actors[i].tankId);
            }
        }
        if (!string.IsNullOrEmpty(save.qianyinTankId))
        {
            // qianyinTankId takes row 0, cell "10".
            transform.Find("10").gameObject.SetActive(true);
            transform.Find("10").Find("Text").GetComponent<Text>().text = StringUtil.GetTankName(save.qianyinTankId);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    internal void ReOpen()
    {
        // Reopens at the last cursor position and rebuilds the tank cells from the save.
        Open(cursorPos);
    }
}
