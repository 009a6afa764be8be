/*
 * Shows up to four party members from the save as a vertical list, moves a cursor through them
 * with up and down, and applies the stored item to the chosen actor when A is pressed. Open stores
 * the item and mode, gives this panel the menu's activeUI, renders the rows, opens a prompt in
 * AsidePanel and resets the cursor. OnPressEnter branches on the item's type and id, changes the
 * save, then shows a result in AsidePanel. That panel's close callback either returns focus here
 * through OnFinishAsidePanel or closes both panels and unpauses through OnCloseAsidePanel. While
 * the result shows, activeUI is null, so Update ignores input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chooses what each row shows in RenderListItem. ShowStatus shows the Stat icons and hides the
/// four HP objects, and UseRecover does the reverse. UseItem matches neither branch, so those
/// objects keep whatever active state they already had.
/// </summary>
public enum ActorSelectPanelOpenType {
    ShowStatus,
    UseRecover,
    UseItem
}

public class ActorSelectPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; GetInstance returns null until that has run.
    /// </summary>
    private static ActorSelectPanel instance;    
    /// <summary>
    /// Index into save.actors of the highlighted row; every Open resets it to 0.
    /// </summary>
    private int cursorIndex = 0;
    /// <summary>
    /// Party size captured in Open; the cursor wraps within 0..maxCount-1.
    /// </summary>
    private int maxCount;
    /// <summary>
    /// Item and mode are kept so that ReOpen can rebuild the panel unchanged.
    /// </summary>
    private ItemInstance item;
    private ActorSelectPanelOpenType openType;


    public static ActorSelectPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        // Starts hidden; the panel only appears through Open.
        gameObject.SetActive(false);
    }

    public void ReOpen(){
        this.Open(item, openType);
    }

    public void Open(ItemInstance item, ActorSelectPanelOpenType openType){
        this.openType = openType;
        this.item = item;
        // Holding activeUI makes IsUIEnable true for this object, and both Update and
        // RefreshCursor check it.
        MenuPanel.GetInstance().activeUI = gameObject;
        RefreshList();
        HandleCommon();

        // Bounds come from the live actor list: with 3 actors the cursor wraps over rows 0..2
        // while row 3 stays hidden.
        maxCount = SaveManager.GetSavePlayer().actors.Count;
        cursorIndex = 0;
        RefreshCursor();
        gameObject.SetActive(true);
    }

    private void RefreshList(){
        // The layout has four row children; rows past the party size are deactivated in
        // RenderListItem.
        for(int i = 0; i < 4; i++){
            RenderListItem(i);
        }
    }

    private void RenderListItem(int i){
        Transform root = this.transform;
        SavePlayer save = SaveManager.GetSavePlayer();
        if(i < save.actors.Count){
            root.GetChild(i).gameObject.SetActive(true);
            ActorStat actorStat = save.actors[i];
            ActorConfig actorConfig = DataUtil.actorConfigDic[actorStat.id];
            // The portrait sprite is looked up in actorConfigDic by the actor's id.
            root.GetChild(i).Find("Actor").GetComponent<Image>().sprite = actorConfig.eyeSprite;
            root.GetChild(i).Find("Name").GetComponent<Text>().text = actorStat.GetActorName();

            if(openType == ActorSelectPanelOpenType.ShowStatus){
                root.GetChild(i).Find("Stat").gameObject.SetActive(true);
                RefreshBuff(root.GetChild(i).Find("Stat"), actorStat);

                root.GetChild(i).Find("HP").gameObject.SetActive(false);
                root.GetChild(i).Find("HP2").gameObject.SetActive(false);
                root.GetChild(i).Find("HP3").gameObject.SetActive(false);
                root.GetChild(i).Find("HP4").gameObject.SetActive(false);
            } else if(openType == ActorSelectPanelOpenType.UseRecover){
                root.GetChild(i).Find("Stat").gameObject.SetActive(false);

                root.GetChild(i).Find("HP").gameObject.SetActive(true);
                root.GetChild(i).Find("HP2").gameObject.SetActive(true);
                root.GetChild(i).Find("HP3").gameObject.SetActive(true);
                root.GetChild(i).Find("HP4").gameObject.SetActive(true);
                // HP2 and HP4 receive current and maximum HP as integer text; HP and HP3 are only
                // toggled here, never written.
                root.GetChild(i).Find("HP2").GetComponent<Text>().text = actorStat.hp + "";
                root.GetChild(i).Find("HP4").GetComponent<Text>().text = actorStat.GetHpMax() + "";
            }
        } else {
            root.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides every status child, then shows "zhongsuan" when that counter is above 0 and "good"
    /// otherwise, so one of the two is visible.
    /// </summary>
    private void RefreshBuff(Transform parentTrans, ActorStat actorStat){
        foreach (Transform t in parentTrans){
            t.gameObject.SetActive(false);
        }

        bool isHealth = true;
        if(actorStat.zhongsuan > 0){
            isHealth = false;
            parentTrans.Find("zhongsuan").gameObject.SetActive(true);
        }

        if(isHealth){
            parentTrans.Find("good").gameObject.SetActive(true);
        }
    }

    private void HandleCommon(){
        // The prompt is built from the item's name and opened without a tip. Both callbacks are
        // empty, so an A or B press reaching AsidePanel only ends its typing, and the prompt stays
        // up while this list handles input.
        AsidePanel.GetInstance().Open("对谁使用" + StringUtil.GetNameById(item.id) + "?", () => {

        }, () => {

        }, false);
    }

    public void Close(){
        gameObject.SetActive(false);
    }

    void Update(){
        // Input is ignored while another UI holds activeUI, as happens while a result text is
        // shown.
        if(!MenuPanel.GetInstance().IsUIEnable(gameObject)){
            return;
        }

        if(!gameObject.activeInHierarchy){
            return;
        }

        if(InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick()){
            AudioSEManager.GetInstance().OnCursorMove();
            // Wraps around: moving up from 0 goes to maxCount-1, for example 3 with four actors.
            cursorIndex--;
            if(cursorIndex < 0){
                cursorIndex = maxCount - 1;
            }
            RefreshCursor();
            return;
        }

        if(InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick()){
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if(cursorIndex >= maxCount){
                cursorIndex = 0;
            }
            RefreshCursor();
            return;
        }

        // B closes the prompt and this list together and clears the game's pause flag.
        if(InputManager.GetInstance().myJoystickController.bBtn.IsClick()){
            AudioSEManager.GetInstance().OnCursorCancel();
            AsidePanel.GetInstance().Close();
            this.Close();
            GameManager.GetInstance().isPause = false;
            return;
        }

        if(InputManager.GetInstance().myJoystickController.aBtn.IsClick()){
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
        }
    }

    private void OnPressEnter(){
        // The item data comes from the stored item's id, and actorStat is the actor on the row
        // under the cursor.
        ItemData itemData = DataUtil.itemDataDic[item.id];
        ActorStat actorStat = SaveManager.GetSavePlayer().actors[cursorIndex];

        if(itemData.itemType == ItemType.HumanNormal || itemData.itemType == ItemType.HumanTool || itemData.itemType == ItemType.HumanImportant){
            // Clearing activeUI before opening the result stops Update here and makes
            // RefreshCursor hide the highlight.
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            if("region_detector".Equals(itemData.id)){
                SavePlayer save = SaveManager.GetSavePlayer();
                string detectorResult;
                // The detector only scans if at least one is held and this instance is still in
                // the save's item list.
                if(item.num <= 0 || !save.items.Contains(item)){
                    detectorResult = "未持有探测仪。";
                } else {
                    detectorResult = HiddenItemDetector.Scan();
                }
                AsidePanel.GetInstance().Open(detectorResult, () => {

                }, () => {
                    StartCoroutine(OnCloseAsidePanel());
                }, true);
            } else if("penwu_bidi".Equals(itemData.id) || "penwu_suodi".Equals(itemData.id)){
                SavePlayer save = SaveManager.GetSavePlayer();
                // Stores the item id and its value in the save's penwuId and penwuNum, consumes
                // one unit, then shows useText formatted with the actor and item names.
                save.penwuId = itemData.id;
                save.penwuNum = itemData.value;
                item.num--;
                save.AfterUseItem(item);
                AsidePanel.GetInstance().Open(string.Format(itemData.useText, actorStat.GetActorName(), StringUtil.GetNameById(item.id)), () => {

                }, () => {
                    StartCoroutine(OnCloseAsidePanel());
                }, true);
            } else if("chusuanruye".Equals(itemData.id)){
                SavePlayer save = SaveManager.GetSavePlayer();
                // The item is consumed only when the actor's zhongsuan counter is positive, and
                // that counter is then reset to 0.
                if(actorStat.zhongsuan > 0){
                    item.num--;
                    save.AfterUseItem(item);
                    actorStat.zhongsuan = 0;
                    AsidePanel.GetInstance().Open(string.Format(itemData.useText, actorStat.GetActorName(), StringUtil.GetNameById(item.id)), () => {

                    }, () => {
                        StartCoroutine(OnCloseAsidePanel());
                    }, true);
                } else {
                    AsidePanel.GetInstance().Open(actorStat.GetActorName() + "没有使用" + StringUtil.GetNameById(item.id) + "的必要！", () => {

                    }, () => {
                        StartCoroutine(OnCloseAsidePanel());
                    }, true);
                }
            } else if("book_jixieshi".Equals(itemData.id)){
                // Only the actor with id main2 consumes the book and gains 10 skillPoint; any
                // other actor just gets useText and keeps the item.
                if(actorStat.id.Equals("main2")){
                    item.num--;
                    SaveManager.GetSavePlayer().AfterUseItem(item);
                    actorStat.skillPoint += 10;
                    AsidePanel.GetInstance().Open(string.Format("{0}翻了翻{1},\n居然读得津津有味，\n{0}的增幅点数增加了", actorStat.GetActorName(), StringUtil.GetNameById(item.id)), () => {

                    }, () => {
                        StartCoroutine(OnCloseAsidePanel());
                    }, true);
                } else {
                    AsidePanel.GetInstance().Open(string.Format(itemData.useText, actorStat.GetActorName(), StringUtil.GetNameById(item.id)), () => {

                    }, () => {
                        StartCoroutine(OnCloseAsidePanel());
                    }, true);
                }
            } else {
                // Other items of these types only show useText, and OnFinishAsidePanel returns to
                // this list instead of closing it.
                AsidePanel.GetInstance().Open(string.Format(itemData.useText, actorStat.GetActorName(), StringUtil.GetNameById(item.id)), () => {

                }, () => {
                    StartCoroutine(OnFinishAsidePanel());
                }, true);
            }
        } else if(itemData.itemType == ItemType.HumanRecover){
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            string text = null;

            // yield_mabin is handed to YierOriginalItems.UseMabin before the count check, and the
            // rows are re-rendered to show any HP change.
            if(item.id == "yier_mabin"){
                text = YierOriginalItems.UseMabin(actorStat, item);
                RefreshList();
            } else if(item.num <= 0){
                text = string.Format("{0}未持有！", StringUtil.GetNameById(item.id));
            } else if(itemData.id.StartsWith("hf_")){
                // An hf_ item is refused, and nothing is consumed, when the actor is at full HP or
                // at 0 HP or below.
                if(actorStat.IsFullHp() || actorStat.hp <= 0){
                    text = string.Format("没有把{0}对{1}使用的必要！", StringUtil.GetNameById(item.id), actorStat.GetActorName());
                } else {
                    item.num--;
                    SaveManager.GetSavePlayer().AfterUseItem(item);
                    // OnAddHp's result picks the message: true gives the full-recovery text, false
                    // reports itemData.value as the amount healed.
                    bool isFull = actorStat.OnAddHp(itemData.value);
                    RefreshList();
                    if(isFull){
                        text = string.Format("{0}的HP完全恢复了！", actorStat.GetActorName());
                    } else {
                        text = string.Format("{0}的HP恢复了{1}！", actorStat.GetActorName(), itemData.value);
                    }
                }
            } else if(itemData.id.Equals("shenbao")){
                text = "肾宝只能在战斗中对自己使用。";
            }

            // Recovery results always return focus to the list, so another actor can be healed
            // next.
            AsidePanel.GetInstance().Open(text, () => {

            }, () => {
                StartCoroutine(OnFinishAsidePanel());
            }, true);
        }
    }

    /// <summary>
    /// After 0.1 s, gives focus back and then redraws the highlight. activeUI must be set before
    /// RefreshCursor runs, because the highlight only shows while IsUIEnable is true.
    /// </summary>
    private IEnumerator OnFinishAsidePanel(){
        yield return new WaitForSeconds(0.1f);
        MenuPanel.GetInstance().activeUI = this.gameObject;
        RefreshCursor();
        HandleCommon();
    }

    /// <summary>
    /// After 0.1 s, does what pressing B does: closes the prompt and this list and unpauses the
    /// game.
    /// </summary>
    private IEnumerator OnCloseAsidePanel(){
        yield return new WaitForSeconds(0.1f);
        AsidePanel.GetInstance().Close();
        this.Close();
        GameManager.GetInstance().isPause = false;
    }

    /// <summary>
    /// Each row's first child is its cursor marker. Only the row at cursorIndex shows it, and only
    /// while this panel holds activeUI.
    /// </summary>
    private void RefreshCursor(){
        for(int i = 0; i < 4; i++){
            Transform root = this.transform.GetChild(i);
            if(i == cursorIndex){
                if(MenuPanel.GetInstance().IsUIEnable(this.gameObject)){
                    root.GetChild(0).gameObject.SetActive(true);
                } else {
                    root.GetChild(0).gameObject.SetActive(false);
                }
            } else {
                root.GetChild(0).gameObject.SetActive(false);
            }
        }
    }
}
