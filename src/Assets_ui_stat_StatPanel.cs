/*
 * Lists party members and their tanks in a 2×4 grid of child objects named by column digit, then
 * row digit, from "00" to "13". Column 0 holds actors and column 1 tanks, with actor index 0 on
 * row 3 and index 3 on row 0. RefreshItemList shows only the cells that have content, and
 * RefreshCursor draws the selection. Update moves the cursor with the arrows, wrapping at the
 * edges and skipping hidden cells. A opens HumanStatPanel or TankStatPanel for the selected cell,
 * and B closes this panel and reopens MenuPanel.
 */
using UnityEngine;
using UnityEngine.UI;
public class StatPanel : MonoBehaviour
{
    /// <summary>
    /// Column and row of the selection; (0,3) is the first actor's cell. mapSize gives 2 columns
    /// and 4 rows for wrapping.
    /// </summary>
    private Vector2Int cursorPos = new Vector2Int(0, 3);
    private Vector2Int mapSize = new Vector2Int(2, 4);

    static private StatPanel instance;
    static public StatPanel GetInstance()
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
    private void OnEnter()
    {
        AudioSEManager.GetInstance().OnCursorOK();
        // The position becomes the same two-digit key as the cell names, so (1,2) gives "12",
        // which opens the tank of actors[1].
        string str = cursorPos.x.ToString() + cursorPos.y.ToString();
        if ("00".Equals(str))
        {
            OnClickActor(3);
        }
        else if ("01".Equals(str))
        {
            OnClickActor(2);
        }
        else if ("02".Equals(str))
        {
            OnClickActor(1);
        }
        else if ("03".Equals(str))
        {
            OnClickActor(0);
        }
        else if ("10".Equals(str))
        {
            // Cell "10" opens qianyinTankId rather than an actor's tank.
            OnClickTank(SaveManager.GetSavePlayer().qianyinTankId);
        }
        else if ("11".Equals(str))
        {
            OnClickTank(SaveManager.GetSavePlayer().actors[2].tankId);
        }
        else if ("12".Equals(str))
        {
            OnClickTank(SaveManager.GetSavePlayer().actors[1].tankId);
        }
        else if ("13".Equals(str))
        {
            OnClickTank(SaveManager.GetSavePlayer().actors[0].tankId);
        }
        // The cursor is redrawn after the sub-panel opens, so its look follows whatever IsUIEnable
        // reports at that moment.
        RefreshCursor();
    }

    private void OnClickActor(int actorIndex)
    {
        ActorStat actorStat = SaveManager.GetSavePlayer().actors[actorIndex];
        HumanStatPanel.GetInstance().Open(actorStat);
    }
    private void OnClickTank(string tankId)
    {
        // A tank cell without a tank id does nothing beyond the OK sound already played.
        if (string.IsNullOrEmpty(tankId))
        {
            return;
        }
        TankStatPanel.GetInstance().Open(tankId);
    }

    // Update is called once per frame
    void Update()
    {
        // Input is ignored whenever MenuPanel does not report this panel as enabled.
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
            Close();
            MenuPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            // Steps one row at a time with wraparound until it reaches a visible cell. From (0,3),
            // row 4 wraps to 0, and if "00" is hidden the cursor moves on to (0,1).
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do
            {
                newpos.y++;
                if (newpos.y >= mapSize.y)
                {
                    newpos.y = 0;
                }
            }
            while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            // Same search downward: going below row 0 wraps to row 3.
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);

            do
            {
                newpos.y--;
                if (newpos.y < 0)
                {
                    newpos.y = mapSize.y - 1;
                }
            }
            while (IsEmpty(newpos));
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            // Horizontal moves keep the row, so from an actor whose tank cell is hidden the loop
            // wraps back onto that same actor cell, and the move sound still plays.
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do
            {
                newpos.x--;
                if (newpos.x < 0)
                {
                    newpos.x = mapSize.x - 1;
                }
            }
            while (IsEmpty(newpos));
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
            }
            while (IsEmpty(newpos));

            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            OnEnter();
        }
    }
    /// <summary>
    /// A cell counts as empty when its child is not active in the hierarchy, which is how
    /// RefreshItemList hides unused slots.
    /// </summary>
    private bool IsEmpty(Vector2Int newpos)
    {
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
        // The loop variable hides the component's transform property, so the panel itself is
        // reached through this.transform. Each cell needs a Text at child 0 and a highlight object
        // at child 1.
        foreach (Transform transform in this.transform)
        {
            if (transform.name.Equals(cursorPos.x.ToString() + cursorPos.y.ToString()))
            {
                // While the panel has focus, the selected cell shows its highlight with white
                // text. Otherwise it loses the highlight and its text turns
                // ConstantSet.selectedRed. Unselected cells always have white text and no
                // highlight.
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    transform.GetChild(1).gameObject.SetActive(true);
                    transform.GetChild(0).GetComponent<Text>().color = Color.white;
                }
                else
                {
                    transform.GetChild(1).gameObject.SetActive(false);
                    transform.GetChild(0).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else
            {
                transform.GetChild(1).gameObject.SetActive(false);
                transform.GetChild(0).GetComponent<Text>().color = Color.white;
            }
        }
    }
    public void Open(Vector2Int pos)
    {
        // ReOpen passes the stored cursorPos back in, so returning here restores the previous
        // selection.
        cursorPos = pos;
        gameObject.SetActive(true);
        MenuPanel.GetInstance().activeUI = gameObject;
        RefreshItemList();
        RefreshCursor();
    }

    private void RefreshItemList()
    {
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        // All eight cells start hidden and only filled ones are shown again. With two actors, "03"
        // and "02" appear in column 0, while "01" and "00" stay hidden for the cursor to skip.
        for (int i = 0; i < 4; i++)
        {
            transform.Find("1" + i.ToString()).gameObject.SetActive(false);
            transform.Find("0" + i.ToString()).gameObject.SetActive(false);
        }
        for (int i = 0; i < savePlayer.actors.Count; i++)
        {
            // Actor i goes to row 3-i, which names an existing cell only for the first four
            // actors.
            transform.Find("0" + (3 - i).ToString()).gameObject.SetActive(true);
            transform
            .Find("0" + (3 - i).ToString())
            .Find("Text")
            .GetComponent<Text>()
            .text = ActorNameLookup.Of(savePlayer.actors[i].id);
        }
        for (int i = 0; i < savePlayer.actors.Count; i++)
        {
            // A tank cell appears only for actors with a tank id. Cell "10" then shows
            // qianyinTankId's name whenever that id is set, replacing any text written for
            // actors[3].
            if (!string.IsNullOrEmpty(savePlayer.actors[i].tankId))
            {
                transform.Find("1" + (3 - i).ToString()).gameObject.SetActive(true);
                transform
                .Find("1" + (3 - i).ToString())
                .Find("Text")
                .GetComponent<Text>()
                .text = StringUtil.GetTankName(savePlayer.actors[i].tankId);
            }
        }
        if (!string.IsNullOrEmpty(savePlayer.qianyinTankId))
        {
            transform.Find("10").gameObject.SetActive(true);
            transform
            .Find("10")
            .Find("Text")
            .GetComponent<Text>()
            .text = StringUtil.GetTankName(savePlayer.qianyinTankId);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    internal void ReOpen()
    {
        Open(cursorPos);
    }
}
