/*
 * Drives a joystick-controlled settings grid whose entries are child objects named by column digit
 * then row digit, such as "03" for column 0, row 3. Open enables the optional entries, sets the
 * cursor, makes the panel MenuPanel's active UI and redraws. Update then handles at most one
 * button per frame: arrows move a wrapping cursor over a 2x4 grid that skips inactive cells, A
 * runs OnEnter, and B closes the panel and reopens MenuPanel. OnEnter maps the cursor's two-digit
 * key to a sub-panel or action, and several of these get ReOpen as a callback so the panel comes
 * back at the same cell.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingPanel :MonoBehaviour {

    
    /// <summary>
    /// The cursor starts at column 0, row 3, the entry that opens the joystick settings.
    /// </summary>
    Vector2Int cursorPos = new Vector2Int(0, 3);
    /// <summary>
    /// Grid bounds are 2 columns by 4 rows, and every cursor move wraps inside them.
    /// </summary>
    Vector2Int mapSize = new Vector2Int(2, 4);

    /// <summary>
    /// Set in Awake, so GetInstance returns null until this component has awoken.
    /// </summary>
    private static SettingPanel instance;

    public static SettingPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        // The panel starts hidden and only appears through Open.
        this.gameObject.SetActive(false);
    }

    void Start()
    {
    }

    void OnEnter()
    {
        AudioSEManager.GetInstance().OnCursorOK();
        // The key concatenates the two digits, so (1,2) becomes "12"; keys stay unique only
        // because mapSize keeps both coordinates to one digit.
        string str = cursorPos.x.ToString() + cursorPos.y.ToString();
        if ("03".Equals(str))
        {
            JoystickSetPanel.GetInstance().Open();
        }
        else if ("02".Equals(str))
        {
            GameStatPanel.GetInstance().Open(0);
        }
        else if ("01".Equals(str))
        {
            GameTujianPanel.GetInstance().Open();
        }
        else if ("00".Equals(str))
        {
            RenownPanel.GetInstance().Open(0);
        }
        else if ("13".Equals(str))
        {
            // 世界BOSS：从设置打开皮肤选择
            TorsaVia.WorldBoss.WorldBossCosmeticMenu.OpenSkins(ReOpen);
        }
        else if ("12".Equals(str))
        {
            TorsaVia.WorldBoss.WorldBossCosmeticMenu.OpenTitles(ReOpen);
        }
        else if ("10".Equals(str) && EquipmentDevourWindow.Available)
        {
            EquipmentDevourWindow.Open(ReOpen);
        }
        else if ("11".Equals(str))
        {
            SaveManager.GetSavePlayer().ChangeGameVolume();
            // ReOpen goes through Open, which rewrites the volume label on "11" with the new
            // value.
            ReOpen();
        }

        // This redraw runs after every choice, so the chosen cell is highlighted if MenuPanel
        // still reports this panel as enabled, and otherwise shows red text with its highlight
        // hidden.
        RefreshCursor();
    }

    void Update()
    {
        // Input is read only while MenuPanel reports this panel as the enabled UI and it is active
        // in the hierarchy.
        if(!MenuPanel.GetInstance().IsUIEnable(this.gameObject))
        {
            return;
        }
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            MenuPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x,cursorPos.y);
            // Up increases y and wraps past the top, so up from (0,3) lands on (0,0); the do-while
            // steps over any cell whose child is inactive.
            do
            {
                newpos.y += 1;
                if (newpos.y >= mapSize.y)
                {
                    newpos.y = 0;
                }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x,cursorPos.y);
            do
            {
                // Down decreases y and wraps below 0 to row 3.
                newpos.y -= 1;
                if (newpos.y < 0)
                {
                    newpos.y = mapSize.y - 1;
                }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do
            {
                // With only 2 columns, left and right from either column both land on the other
                // column unless that cell is inactive.
                newpos.x -= 1;
                if (newpos.x < 0)
                {
                    newpos.x = mapSize.x - 1;
                }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x,cursorPos.y);
            do
            {
                newpos.x += 1;
                if (newpos.x >= mapSize.x)
                {
                    newpos.x = 0;
                }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if(InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            OnEnter();
        }
    }

    private bool IsEmpty(Vector2Int newpos)
    {
        // Every grid coordinate needs a child with that name, because the result of Find is used
        // without a null check.
        if (this.transform.Find(newpos.x.ToString()+newpos.y.ToString()).gameObject.activeInHierarchy)
            return false;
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
        // Every direct child is treated as a cell: child 0 must carry a Text label and child 1 is
        // the highlight marker.
        foreach (Transform child in this.transform)
        {
            if(child.name.Equals(cursorPos.x.ToString() + cursorPos.y.ToString()))
            {
                if(MenuPanel.GetInstance().IsUIEnable(this.gameObject))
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



    /// <summary>
    /// Reopens at the current cursor and is passed to sub-windows as their return callback.
    /// </summary>
    public void ReOpen()
    {
        Open(cursorPos);
    }

    public void Open(Vector2Int startpos)
    {
        {
            // The "13" and "12" entries are activated and relabelled on every open, while "10" is
            // only activated when the devour window is available.
            Transform sk = this.transform.Find("13");
            sk.gameObject.SetActive(true);
            sk.GetChild(0).GetComponent<Text>().text = "皮肤";
        }
        {
            Transform sk = this.transform.Find("12");
            sk.gameObject.SetActive(true);
            sk.GetChild(0).GetComponent<Text>().text = "称号";
        }
        if (EquipmentDevourWindow.Available)
        {
            Transform dev = this.transform.Find("10");
            dev.gameObject.SetActive(true);
            dev.GetChild(0).GetComponent<Text>().text = "\u541e\u566c\u5f3a\u5316";
        }
        cursorPos = startpos;
        this.gameObject.SetActive(true);
        // RefreshCursor runs after activeUI is assigned, because its highlight choice depends on
        // MenuPanel's IsUIEnable.
        MenuPanel.GetInstance().activeUI = this.gameObject;
        // The volume label is rebuilt from the saved volume on every open.
        this.transform.Find("11").GetChild(0).GetComponent<Text>().text = 
            "音量:" + StringUtil.GetGameVolume(SaveManager.GetSavePlayer().gameVolume);
        RefreshCursor();
    }

    public void Close()
    {
        // Only hides the panel; cursorPos is kept for the next ReOpen.
        this.gameObject.SetActive(false);
    }

}
