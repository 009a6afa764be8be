/*
 * Actor picker for the skill menu. Four slots named "00" to "03" (column digit, then row digit)
 * stand for the team, and actor i is shown in slot "0" + (3 - i), so the first actor sits in "03",
 * where the cursor starts. Open shows one slot per team member, claims MenuPanel's activeUI and
 * draws the cursor. Up and down move through the visible slots with wraparound, A opens
 * SkillListPanel for the actor under the cursor, and B closes this panel and reopens MenuPanel.
 * SkillListPanel returns here through ReOpen, which keeps the last cursor position.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class SkillPanel: MonoBehaviour{
    private static SkillPanel instance;
    public static SkillPanel GetInstance(){
        return instance;
    }

    void Awake(){
        instance = this;
        gameObject.SetActive(false);
    }


    void Start(){

    }


    /**
        当选中角色时打开技能列表
    */
    private void OnEnter(){
        AudioSEManager.GetInstance().OnCursorOK();
        // The slot key is the x digit then the y digit. The mapping below mirrors
        // RefreshItemList's 3 - i placement, so "03" means actor 0 and "00" means actor 3.
        string locStr = cursorPos.x.ToString() + cursorPos.y.ToString();
        if ("00".Equals(locStr))
        {
            this.OnClickActor(3);
        }
        else if ("01".Equals(locStr))
        {
            this.OnClickActor(2);
        }
        else if ("02".Equals(locStr))
        {
            this.OnClickActor(1);
        }
        else if ("03".Equals(locStr))
        {
            this.OnClickActor(0);
        }
        // Redrawn after SkillListPanel.Open has taken activeUI, so this panel's selection is drawn
        // against the new owner.
        RefreshCursor();
    }


    private void OnClickActor(int actorIndex){
        ActorStat actorStat = SaveManager.GetSavePlayer().actors[actorIndex];
        SkillListPanel.GetInstance().Open(actorStat);
    }


    void Update(){

        if(!MenuPanel.GetInstance().IsUIEnable(this.gameObject)){
            return;
        }

        if (!gameObject.activeInHierarchy){
            return;
        }


        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick()){
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            MenuPanel.GetInstance().ReOpen();
            return;
        }


        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick()){
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            // Up increases y, wrapping from 3 to 0 and skipping hidden slots. The loop stops only
            // on an active slot, so at least one slot must be shown.
            do{
                newpos.y += 1;
                if (newpos.y >= mapSize.y){
                    newpos.y = 0;
                }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
            return;
        }

        if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick()){
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            // Down decreases y, wrapping from 0 to mapSize.y - 1.
            do{
                newpos.y -= 1;
                if (newpos.y < 0){
                    newpos.y = mapSize.y - 1;
                }
            } while (IsEmpty(newpos));
            OnMoveCursor(newpos);
            return;
        }

        if (InputManager.GetInstance().myJoystickController.aBtn.IsClick()){
            OnEnter();
        }
    }


    /// <summary>
    /// A slot counts as empty when its child object, found by the x and y digits, is inactive,
    /// which RefreshItemList does for slots beyond the team size.
    /// </summary>
    private bool IsEmpty(Vector2Int newpos){
        if (transform.Find(newpos.x.ToString() + newpos.y.ToString()).gameObject.activeInHierarchy){
            return false;
        }
        return true;
    }


    void OnMoveCursor(Vector2Int newpos){
        AudioSEManager.GetInstance().OnCursorMove();
        cursorPos = newpos;
        RefreshCursor();
    }

    /// <summary>
    /// Child 1 of each slot is the highlight and child 0 is its name text. The cursor slot shows
    /// the highlight while this panel owns input; otherwise the highlight is hidden and the name
    /// turns red.
    /// </summary>
    private void RefreshCursor(){
        foreach (Transform item in transform){
            if (item.name.Equals(cursorPos.x.ToString() + cursorPos.y.ToString())){
                if(MenuPanel.GetInstance().IsUIEnable(this.gameObject)){
                    item.GetChild(1).gameObject.SetActive(true);
                    item.GetChild(0).GetComponent<Text>().color = Color.white;
                }else{
                    item.GetChild(1).gameObject.SetActive(false);
                    item.GetChild(0).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }
            else{
                item.GetChild(1).gameObject.SetActive(false);
                item.GetChild(0).GetComponent<Text>().color = Color.white;
            }
        }
    }

    public void Open(Vector2Int pos){
        this.cursorPos = pos;
        gameObject.SetActive(true);
        MenuPanel.GetInstance().activeUI = this.gameObject;
        RefreshItemList();
        RefreshCursor();
    }

    /// <summary>
    /// All four slots are hidden first so slots of actors no longer in the team do not stay
    /// visible; then actor i fills slot "0" + (3 - i) with its name.
    /// </summary>
    private void RefreshItemList()
    {
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        // 先隐藏
        for (int i = 0; i < 4; i++)
        {
            transform.Find("0" + i.ToString()).gameObject.SetActive(false);
        }

        // 再显示
        for (int i = 0; i < savePlayer.actors.Count; i++)
        {
            transform.Find("0" + (3 - i).ToString()).gameObject.SetActive(true);

            // 渲染角色名 0前
            transform.Find("0" + (3 - i).ToString()).Find("Text").GetComponent<Text>().text = ActorNameLookup.Of(savePlayer.actors[i].id);

        }


        
    }

    public void Close(){
        gameObject.SetActive(false);
    }

    internal void ReOpen(){
        this.Open(this.cursorPos);
    }


    /// <summary>
    /// 光标位置
    /// </summary>
    private Vector2Int cursorPos = new Vector2Int(0, 3);

    /// <summary>
    /// 地图大小：宽度，高度可以使用的最大位置
    /// </summary>
    private Vector2Int mapSize = new Vector2Int(1, 4);

}
