/*
 * Shows a two-column, four-row grid of party members and their tanks, moves a joystick cursor over
 * it and opens an equipment panel for the chosen cell. Each cell is a child object named by its
 * column digit and row digit, such as "03". RefreshItemList turns cells on and fills their text
 * from the save data, and cursor moves stop only on active cells. Open must run first so the grid
 * is filled. Then Update moves the cursor, OnEnter maps the cell to an actor or tank and hands off
 * to HumanEquipPanel or TankEquipPanel, and B returns to MenuPanel.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 角色与坦克装备选择面板
/// </summary>
public class EquipPanel : MonoBehaviour
{
    /// <summary>
    /// Column then row; the start (0,3) is the actor cell that RefreshItemList fills from
    /// actors[0].
    /// </summary>
    Vector2Int cursorPos = new Vector2Int(0, 3);
    /// <summary>
    /// Grid bounds used to wrap cursor moves: x runs 0..1 and y runs 0..3.
    /// </summary>
    Vector2Int mapSize = new Vector2Int(2, 4);
    private static EquipPanel instance;
    public static EquipPanel GetInstance()
    {
        return instance;
    }
    void Awake()
    {
        // The instance is stored before the object hides itself, so GetInstance works while the
        // panel is closed.
        instance = this;
        gameObject.SetActive(false);
    }

    void Start()
    {

    }

    //执行，区分坦克编号和使用者
    void OnEnter()
    {
        AudioSEManager.GetInstance().OnCursorOK();
        // The cell name is rebuilt from the cursor, e.g. (1,2) gives "12", which opens the tank of
        // actors[1]. Rows run in reverse: row 3 is actors[0] and row 0 is actors[3], while row 0
        // of the tank column uses qianyinTankId.
        string cursor = cursorPos.x.ToString() + cursorPos.y.ToString();
        if ("00".Equals(cursor))
        { OnClickActor(3); }
        else if ("01".Equals(cursor))
        { OnClickActor(2); }
        else if ("02".Equals(cursor))
        { OnClickActor(1); }
		else if ("03".Equals(cursor))
		{ OnClickActor(0); }
		else if ("10".Equals(cursor))
		{ OnClickTank(SaveManager.GetSavePlayer().qianyinTankId); }
		else if ("11".Equals(cursor))
		{ OnClickTank(SaveManager.GetSavePlayer().actors[2].tankId); }
		else if ("12".Equals(cursor))
		{ OnClickTank(SaveManager.GetSavePlayer().actors[1].tankId); }
		else if ("13".Equals(cursor))
		{ OnClickTank(SaveManager.GetSavePlayer().actors[0].tankId); }
        // Redrawn after the sub-panel opens, so the cell reflects whether IsUIEnable still holds
        // for this panel.
        RefreshCursor();
    }

    void OnClickActor(int actorIndex)
    {
        ActorStat actorStat = SaveManager.GetSavePlayer().actors[actorIndex];
        HumanEquipPanel.GetInstance().Open(actorStat);
    }
    void OnClickTank(string tankId)
    {
        // An empty tank id opens nothing, so A on such a cell only plays the confirm sound.
        if (string.IsNullOrEmpty(tankId)) { return; }
        TankEquipPanel.GetInstance().Open(tankId);
    }
    void Update()
    {
        // When IsUIEnable is false for this panel, for example while another panel holds focus,
        // all input here is ignored.
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject)) { return; }
        if (!gameObject.activeInHierarchy) { return; }
        //操作，方向键按方向遍历找非空格子，操作后存储光标位置，真正执行是find到子物体为某个特定字符串后执行
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            // Hidden before MenuPanel.ReOpen, so the menu takes over once this panel is closed.
            Close();
            MenuPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            // Steps one row at a time, wrapping from 3 to 0, until an active cell is reached. The
            // loop ends only on an active cell, so the column must contain one. Starting on an
            // active cell, it at worst returns to that cell after four steps.
            do{
                newpos.y = newpos.y + 1;
                if(newpos.y >= mapSize.y) { newpos.y = 0; }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do{
                newpos.y = newpos.y - 1;
                if(newpos.y < 0) { newpos.y = mapSize.y-1; }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do{
                // With two columns, a move left or right lands on the other cell of the row or, if
                // that cell is hidden, wraps back to the current one.
                newpos.x = newpos.x - 1;
                if(newpos.x < 0) { newpos.x = mapSize.x-1; }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do{
                newpos.x = newpos.x + 1;
                if(newpos.x >= mapSize.x) { newpos.x = 0; }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            OnEnter();
        }
    }

    bool IsEmpty(Vector2Int newpos) {
        // A cell counts as empty when its object is inactive; Find expects every name from "00" to
        // "13" to exist under this transform.
        if (transform.Find(newpos.x.ToString() + newpos.y.ToString()).gameObject.activeInHierarchy) {
            return false;
        }
        return true;
    }

    void OnMoveCursor(Vector2Int newpos)
    {
        AudioSEManager.GetInstance().OnCursorMove();
        cursorPos = newpos;
        RefreshCursor();
    }

    void RefreshCursor()
    {
        // Each child is treated as a cell whose child 0 holds the label Text and child 1 is the
        // cursor marker.
        foreach (Transform tank in transform)
        {
            if (tank.name.Equals(cursorPos.x.ToString() + cursorPos.y.ToString()))
            {
                // The selected cell shows the marker with white text while this panel is enabled,
                // and hides the marker with red text otherwise.
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    tank.GetChild(1).gameObject.SetActive(true);
                    tank.GetChild(0).GetComponent<Text>().color = Color.white;
                }
                else
                {
                    tank.GetChild(1).gameObject.SetActive(false);
                    tank.GetChild(0).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                tank.GetChild(1).gameObject.SetActive(false);
                tank.GetChild(0).GetComponent<Text>().color = Color.white;
            }
        }
    }

    //重置列表，载入角色和坦克，光标定位到 pos
    public void Open(Vector2Int pos)
    {
        cursorPos = pos;
        gameObject.SetActive(true);
        // activeUI is set before the refreshes, so the IsUIEnable check in RefreshCursor already
        // sees this panel.
        MenuPanel.GetInstance().activeUI = gameObject;
        RefreshItemList();        
        RefreshCursor();        
    }
    void RefreshItemList() {
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        // All eight cells are hidden first so cells from an earlier save state do not stay
        // visible.
        for (int i = 0; i < 4; i++) {
            transform.Find("1" + i.ToString()).gameObject.SetActive(false);
            transform.Find("0" + i.ToString()).gameObject.SetActive(false);
        }
        for (int i = 0; i < savePlayer.actors.Count; i++) {
            // Actor i goes to row 3 - i, so a party of two fills "03" and "02" and leaves rows 1
            // and 0 of the actor column hidden.
            transform.Find("0" + (3 - i).ToString()).gameObject.SetActive(true);
            transform.Find("0" + (3 - i).ToString()).Find("Text").GetComponent<Text>().text = ActorNameLookup.Of(savePlayer.actors[i].id);
        }
        for (int i = 0; i < savePlayer.actors.Count; i++) {
            // A tank cell is shown only when that actor has a tank id.
            if (!string.IsNullOrEmpty(savePlayer.actors[i].tankId)) {
                transform.Find("1" + (3 - i).ToString()).gameObject.SetActive(true);
                transform.Find("1" + (3 - i).ToString()).Find("Text").GetComponent<Text>().text = StringUtil.GetTankName(savePlayer.actors[i].tankId);
            }
        }
        // Runs after the actor loop, so a set qianyinTankId replaces whatever label row 0 of the
        // tank column had.
        if (!string.IsNullOrEmpty(savePlayer.qianyinTankId))
        {
            transform.Find("10").gameObject.SetActive(true);
            transform.Find("10").Find("Text").GetComponent<Text>().text = StringUtil.GetTankName(savePlayer.qianyinTankId);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    //重新打开，保持当前光标位置
    internal void ReOpen()
    {
        // Reuses the stored cursor, so coming back from a sub-panel or the menu keeps the same
        // cell selected.
        Open(cursorPos);
    }
}
