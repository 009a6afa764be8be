/*
 * Lists the tanks of the first three actors and the save's qianyinTankId as a one-column grid of
 * children named by column then row, "00" to "03", and opens TankAmmoPanel for the tank chosen
 * with A. Row 3 shows actors[0]'s tank, row 2 actors[1], row 1 actors[2] and row 0 the qianyin
 * tank. Slots without a tank are hidden. The arrows move through active slots with wraparound, and
 * B closes this panel and reopens MenuPanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmmoPanel : MonoBehaviour
{
    private static AmmoPanel instance;    
    /// <summary>
    /// Cursor as (column, row); the default (0,3) is the actors[0] slot.
    /// </summary>
    private Vector2Int cursorPos = new Vector2Int(0, 3);
    /// <summary>
    /// The grid is 1 column by 4 rows, and the arrow loops wrap within these bounds.
    /// </summary>
    private Vector2Int mapSize = new Vector2Int(1, 4);

    public static AmmoPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnEnter(){
        AudioSEManager.GetInstance().OnCursorOK();
        // The key is the column digit followed by the row digit, matching the child names; for
        // example (0,2) gives "02", which is actors[1]'s tank.
        string key = cursorPos.x.ToString() + cursorPos.y.ToString();
        if("00".Equals(key)){
            OnClickTank(SaveManager.GetSavePlayer().qianyinTankId);
        } else if("01".Equals(key)){
            OnClickTank(SaveManager.GetSavePlayer().actors[2].tankId);
        } else if("02".Equals(key)){
            OnClickTank(SaveManager.GetSavePlayer().actors[1].tankId);
        } else if("03".Equals(key)){
            OnClickTank(SaveManager.GetSavePlayer().actors[0].tankId);
        }

        RefreshCursor();
    }

    private void OnClickTank(string tankId){
        // An unset slot has a null or empty id, and nothing is opened for it.
        if(string.IsNullOrEmpty(tankId)){
            return;
        }
        TankAmmoPanel.GetInstance().Open(tankId);
    }

    // Update is called once per frame
    void Update()
    {   
        if(!MenuPanel.GetInstance().IsUIEnable(this.gameObject)){
            return;
        }
        if(!gameObject.activeInHierarchy){
            return;
        }
        // B hands control back to MenuPanel.
        if(InputManager.GetInstance().myJoystickController.bBtn.IsClick()){
            AudioSEManager.GetInstance().OnCursorCancel();
            this.Close();
            MenuPanel.GetInstance().ReOpen();
            return;
        }
        // Up increases y and keeps stepping until it lands on an active slot. For example, from
        // (0,3), y wraps to 0, and if "00" is hidden it moves on to 1. If only the current slot is
        // active, the loop comes back to it.
        if(InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick()){
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do{
                newpos.y++;
                if(newpos.y >= mapSize.y){
                    newpos.y = 0;
                }
            }while(IsEmpty(newpos));
            OnMoveCursor(newpos);
            return;
        }
        if(InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick()){
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do{
                newpos.y--;
                if(newpos.y < 0){
                    newpos.y = mapSize.y - 1;
                }
            }while(IsEmpty(newpos));
            OnMoveCursor(newpos);
            return;
        }
        // With a single column, left and right always wrap back to x = 0, so they reselect the
        // same slot.
        if(InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick()){
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do{
                newpos.x--;
                if(newpos.x < 0){
                    newpos.x = mapSize.x - 1;
                }
            }while(IsEmpty(newpos));
            OnMoveCursor(newpos);
            return;
        }
        if(InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick()){
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            do{
                newpos.x++;
                if(newpos.x >= mapSize.x){
                    newpos.x = 0;
                }
            }while(IsEmpty(newpos));
            OnMoveCursor(newpos);
            return;
        }
        if(InputManager.GetInstance().myJoystickController.aBtn.IsClick()){
            this.OnEnter();
            return;
        }
    }

    private bool IsEmpty(Vector2Int newpos){
        // Finds the child named by the position, such as "01"; the slot counts as empty when that
        // child is inactive.
        if(transform.Find(newpos.x.ToString() + newpos.y.ToString()).gameObject.activeInHierarchy){
            return false;
        }
        return true;
    }

    private void OnMoveCursor(Vector2Int newpos){
        AudioSEManager.GetInstance().OnCursorMove();
        this.cursorPos = newpos;
        RefreshCursor();
    }

    /// <summary>
    /// The selected slot shows its marker (child 1) with white text while this panel has focus.
    /// When focus is elsewhere it shows no marker and selectedRed text, and every other slot shows
    /// white text without a marker.
    /// </summary>
    private void RefreshCursor(){
        foreach(Transform child in transform){
            if(child.name.Equals(cursorPos.x.ToString() + cursorPos.y.ToString())){
                bool activeUIEnable = MenuPanel.GetInstance().IsUIEnable(this.gameObject);
                if(activeUIEnable){
                    child.GetChild(1).gameObject.SetActive(true);
                    child.GetChild(0).GetComponent<Text>().color = Color.white;
                } else {
                    child.GetChild(1).gameObject.SetActive(false);
                    child.GetChild(0).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            } else {
                child.GetChild(1).gameObject.SetActive(false);
                child.GetChild(0).GetComponent<Text>().color = Color.white;
            }
        }
    }

    public void ReOpen(){
        // Reopens at the last cursor position.
        this.Open(cursorPos);
    }

    public void Open(Vector2Int startpos){
        cursorPos = startpos;
        gameObject.SetActive(true);
        // Taking activeUI enables Update and the focused cursor style.
        MenuPanel.GetInstance().activeUI = gameObject;
        RefreshItemList();
        RefreshCursor();
    }

    private void RefreshItemList(){
        SavePlayer save = SaveManager.GetSavePlayer();
        // All four slots are hidden first, so tanks that are gone no longer show, and then shown
        // again per actor.
        for(int i = 0; i < 4; i++){
            transform.Find("0" + i.ToString()).gameObject.SetActive(false);
        }

        for(int i = 0; i < save.actors.Count; i++){
            if(string.IsNullOrEmpty(save.actors[i].tankId)){
                continue;
            }
            // Actor i goes to row 3-i, so actors[0] uses "03". With a fourth actor, actors[3]
            // would map to "00", whose text the qianyin tank below replaces when one is set.
            transform.Find("0" + (3 - i).ToString()).gameObject.SetActive(true);
            transform.Find("0" + (3 - i).ToString()).Find("Text").GetComponent<Text>().text = StringUtil.GetTankName(save.actors[i].tankId);
        }

        if(!string.IsNullOrEmpty(save.qianyinTankId)){
            transform.Find("00").gameObject.SetActive(true);
            transform.Find("00").Find("Text").GetComponent<Text>().text = StringUtil.GetTankName(save.qianyinTankId);
        }
    }

    public void Close(){
        gameObject.SetActive(false);
    }
}
