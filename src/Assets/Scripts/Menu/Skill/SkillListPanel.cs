/*
 * Shows one team member's skills six to a page. The player can move a cursor, flip pages, switch
 * actors with the shoulder buttons, use a skill with A, or raise its level with Y. Open records
 * the actor and its team index, claims MenuPanel's activeUI and calls RefreshAll, which rebuilds
 * the header, the current page held in list, and the description. Update reads at most one button
 * per frame. Actions that show a popup set activeUI to null so this panel stops taking input, and
 * each popup's closing callback sets activeUI back to this gameObject and redraws the cursor. The
 * skill ids hunter_0001, hunter_0005 and mechanic_0001 hand off to EnemyListPanel or
 * RepairListPanel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillListPanel: MonoBehaviour{
    /// <summary>
    /// Set in Awake, so GetInstance returns null until this scene object has awoken.
    /// </summary>
    private static SkillListPanel instance;
    /// <summary>
    /// These four only have Active called on them in Update, as feedback for paging left or right
    /// and for switching actor with the L and R buttons.
    /// </summary>
    public BtnAnim pageleft;
    public BtnAnim pageright;
    public BtnAnim L;
    public BtnAnim R;
    /// <summary>
    /// Holds entries for the current page only, each a skill paired with how it should be drawn;
    /// rebuilt by RefreshList and indexed by cursorIndex.
    /// </summary>
    private List<(SkillInstance, SkillRenderType)> list = new List<(SkillInstance, SkillRenderType)>();
    /// <summary>
    /// The actor being shown; replaced by RefreshActorStat when L or R changes curActorIndex.
    /// </summary>
    private ActorStat actorStat;

    /// <summary>
    /// Row of the cursor within the current page, kept between 0 and curPageMaxCount - 1 by the
    /// wrap and clamp logic.
    /// </summary>
    int cursorIndex = 0;
    int pageIndex = 0;
    /// <summary>
    /// Rows on the current page (0 to 6) and the total page count from GetActorSkillList; both are
    /// set in RefreshList.
    /// </summary>
    int curPageMaxCount = 0;
    int pageMax = 0;

    int curActorIndex = 0;// 当前角色索引
    int teamCount = 0;  // 队伍中的人数

    internal SkillAsidePanel skillAsidePanel; //点击技能使用时的侧边面板

    EnemyListPanel enemyListPanel;

    RepairListPanel repairListPanel;


    public static SkillListPanel GetInstance(){
        return instance;
    }


    /// <summary>
    /// The object is deactivated right after the singleton is registered, so the panel stays hidden
    /// until Open. The three child panels are looked up by name under this transform.
    /// </summary>
    void Awake(){
        instance = this;
        gameObject.SetActive(false);

        skillAsidePanel = transform.Find("SkillAsidePanel").GetComponent<SkillAsidePanel>();

        enemyListPanel = transform.Find("EnemyListPanel").GetComponent<EnemyListPanel>();

        repairListPanel = transform.Find("RepairListPanel").GetComponent<RepairListPanel>();
    }

    /// <summary>
    /// 重新打开界面
    /// </summary>
    public void ReOpen(){
        // Re-runs Open with the stored actor, so the page and cursor kept in the fields survive
        // the return from another panel.
        Open(this.actorStat);
    }


    /// <summary>
    /// Finds the actor's position in the saved team by comparing with ==; if it is not found,
    /// curActorIndex keeps its old value. pageIndex and cursorIndex are not reset here, and
    /// RefreshList clamps the cursor to the rows of the page.
    /// </summary>
    public void Open(ActorStat actorStat){
        this.teamCount = SaveManager.GetSavePlayer().actors.Count;
        for(int i = 0; i < this.teamCount; i++){
            if(actorStat == SaveManager.GetSavePlayer().actors[i]){
                this.curActorIndex = i;
                break;
            }
        }

        this.actorStat = actorStat;

        MenuPanel.GetInstance().activeUI = this.gameObject;
        gameObject.SetActive(true);

        RefreshAll();
    }


    void Test(){
        TankEquipSituation tankEquipSituation = TankEquipSituation.Injure;
        SaveManager.GetSavePlayer().tanks[0].tankSituation = tankEquipSituation;
    }


    void RefreshActorStat(){
        // Reloads the actor from the save by index, so L or R must have wrapped curActorIndex into
        // 0..teamCount-1 first.
        this.actorStat = SaveManager.GetSavePlayer().actors[this.curActorIndex];
    }

    /**
        刷新所有快捷菜单
    */
    void RefreshAll(){
        // RefreshList must run before RefreshBottom, because the description reads
        // list[cursorIndex], which RefreshList has just rebuilt and clamped.
        RefreshTop();
        RefreshList();
        RefreshBottom();
    }


    void Update(){
        if(!gameObject.activeInHierarchy){
            return;
        }

        // Input is also skipped while another UI owns activeUI, such as a popup opened from this
        // panel.
        if(!MenuPanel.GetInstance().IsUIEnable(this.gameObject)){
            return;
        }

        // 下键按下
        if(InputManager.GetInstance().myJoystickController.aBtn.IsClick()){
            // Nothing happens on an empty page. activeUI is cleared before RefreshCursor so the
            // selected row is redrawn against the new owner while HandleUseSkill's popups take
            // over.
            if(list.Count > 0){
                AudioSEManager.GetInstance().OnCursorOK();
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
                HandleUseSkill();
            }
            return;
        }

        // 取消键按下
        if(InputManager.GetInstance().myJoystickController.bBtn.IsClick()){
            AudioSEManager.GetInstance().OnCursorCancel();
            // Closing returns to the actor picker, which reopens at its previous cursor position.
            Close();
            SkillPanel.GetInstance().ReOpen();
            return;
        }

        // 上箭头
        if(InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick()){
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            // Rows wrap: with 4 rows, moving up from row 0 goes to row 3, and moving down from row
            // 3 goes back to 0.
            if(cursorIndex < 0){
                cursorIndex = curPageMaxCount - 1;
            }
            RefreshCursor();
            // The description follows the cursor, so it is refreshed together with the highlight.
            RefreshBottom();
            return;
        }
        // 下箭头
        if(InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick()){
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if(cursorIndex >= curPageMaxCount){
                cursorIndex = 0;
            }
            RefreshCursor();
            RefreshBottom();
            return;
        }
        // 左箭头
        if(InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick()){
            AudioSEManager.GetInstance().OnCursorMove();
            pageleft.Active();
            pageIndex--;
            // Pages wrap: with pageMax 3, left from page 0 goes to page 2. RefreshAll is needed
            // because the rows themselves change.
            if(pageIndex < 0){
                pageIndex = pageMax - 1;
            }

            RefreshAll();
            return;
        }
        // 右箭头
        if(InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick()){
            AudioSEManager.GetInstance().OnCursorMove();
            pageright.Active();
            pageIndex++;
            if(pageIndex >= pageMax){
                pageIndex = 0;
            }

            RefreshAll();
            return;
        }
        // 左肩R1
        if(InputManager.GetInstance().myJoystickController.lBtn.IsClick()){
            this.L.Active();
            AudioSEManager.GetInstance().OnCursorOK();
            // Actors wrap around the team. RefreshActorStat must run before RefreshAll so the
            // header and list use the new actor.
            curActorIndex--;
            if(curActorIndex < 0){
                curActorIndex = teamCount - 1;
            }

            RefreshActorStat();
            RefreshAll();
            return;
        }
        // 右肩R2
        if(InputManager.GetInstance().myJoystickController.rBtn.IsClick()){
            this.R.Active();
            AudioSEManager.GetInstance().OnCursorOK();
            curActorIndex++;
            if(curActorIndex >= teamCount){
                curActorIndex = 0;
            }
            RefreshActorStat();
            RefreshAll();
            return;
        }
        // 增幅： Y
        if(InputManager.GetInstance().myJoystickController.yBtn.IsClick()){
            // Raises the selected skill's level by spending the actor's skillPoint.
            if(list.Count > 0){
                AudioSEManager.GetInstance().OnCursorOK();
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();

                //当前选择的技能
                var (now, _) = list[cursorIndex];
                SkillConfig skillConfig = DataUtil.skillConfigDic[now.id];

                // A skill whose config forbids levelling, or one already at level 5, only gets a
                // message whose confirm callback hands input back to this panel.
                if(!skillConfig.canLevelUp || now.skillLevel >= 5){
                    String content = "此特技无法再增幅了";
                    skillAsidePanel.Open(content, ()=>{},() =>{
                        skillAsidePanel.Close();
                        MenuPanel.GetInstance().activeUI = gameObject;
                        RefreshCursor();
                    });
                    return;
                }
                
                // levelupExp is indexed by the current level minus one: a level 2 skill costs
                // levelupExp[1] to reach level 3.
                int pointNeed = skillConfig.levelupExp[now.skillLevel-1];
                int point = actorStat.skillPoint;
                
                String content_d = $"增幅 {skillConfig.GetSkillName(now.skillLevel)} 需要 {pointNeed} 增幅点数，\n目前仅有 {point} 增幅点数，\n无法进行增幅！";

                // With too few points only an information popup appears. Otherwise a YesNoPanel
                // with the two choices opens next to the aside panel, which shows the question.
                if (point < pointNeed){
                    skillAsidePanel.Open(content_d, () => {}, () => {
                        skillAsidePanel.Close();
                        MenuPanel.GetInstance().activeUI = gameObject;
                        RefreshCursor();
                    });
                }else{
                    content_d = $"增幅 {skillConfig.GetSkillName(now.skillLevel)} 需要 {pointNeed} 增幅点数，\n目前还有 {point} 增幅点数，\n是要进行增幅吗？";
                    List<ChoiceItem> itemList = new List<ChoiceItem>();
                    itemList.Add(new ChoiceItem("是", ()=>{
                        YesNoPanel.GetInstance().Close();
                        

                        // Points are deducted and now.skillLevel raised before the success
                        // message. RefreshAll runs only once that message is confirmed, so the row
                        // and description then show the new level.
                        actorStat.skillPoint -= pointNeed ;
                        now.skillLevel += 1;
                        
                        String content = "增幅成功！";
                        skillAsidePanel.Open(content, () => {}, () => {
                            skillAsidePanel.Close();
                            MenuPanel.GetInstance().activeUI = gameObject;
                            RefreshAll();
                        });
                    }));

                    // The no branch closes both popups and gives input back without changing
                    // anything.
                    itemList.Add(new ChoiceItem("不是", ()=>{
                        skillAsidePanel.Close();
                        YesNoPanel.GetInstance().Close();
                        MenuPanel.GetInstance().activeUI = gameObject;
                        RefreshCursor();
                    }));

                    YesNoPanel.GetInstance().Open(itemList, 1, -240);

                    // The aside panel's own callbacks are empty here; the YesNoPanel choices
                    // decide what happens next.
                    skillAsidePanel.Open(content_d, () => {}, () => {}, true);
                }
            }
            return;
        }
    }


    /// <summary>
    /// Skills that RefreshList marked NotNow or TimesOut are turned away before the id is looked
    /// at. The rest are dispatched by skill id, and any other id gets a generic message that hands
    /// input back.
    /// </summary>
    private void HandleUseSkill(){

        var (skillInstance, renderType) = list[cursorIndex];

        SkillConfig skillConfig = DataUtil.skillConfigDic[skillInstance.id];

        if(renderType == SkillRenderType.NotNow){
            skillAsidePanel.Open("现在不能使用此特技", ()=>{}, ()=>{
                skillAsidePanel.Close();
                MenuPanel.GetInstance().activeUI = this.gameObject;
                RefreshCursor();
            });
            return;
        }

        if(renderType == SkillRenderType.TimesOut){
            skillAsidePanel.Open("使用次数耗尽，无法使用此特技", ()=>{}, ()=>{
                skillAsidePanel.Close();
                MenuPanel.GetInstance().activeUI = this.gameObject;
                RefreshCursor();
            });
            return;
        }

        if("hunter_0001".Equals(skillConfig.id)){
            this.HandleSkill_hunter_0001();
            return;
        }

        if("hunter_0005".Equals(skillConfig.id)){
            this.HandleSkill_hunter_0005();
            return;
        }

        if("mechanic_0001".Equals(skillConfig.id)){
            this.HandleSkill_mechanic_0001();
            return;
        }

        skillAsidePanel.Open("开发中...", ()=>{}, ()=>{
            skillAsidePanel.Close();
            MenuPanel.GetInstance().activeUI = this.gameObject;
            RefreshCursor();
        });
    }


    /// <summary>
    /// 处理推动修理技能
    /// </summary>
    private void HandleSkill_mechanic_0001(){
        var (now, _) = list[cursorIndex];

        if(now.useTimesLeft <= 0){
            this.skillAsidePanel.Open("技能次数不足", ()=>{}, ()=>{
                this.skillAsidePanel.Close();
                MenuPanel.GetInstance().activeUI = gameObject;
                RefreshCursor();
            });
            return;
        }

        // 判断玩家是否有修理工具
        if(SaveManager.GetSavePlayer().GetRepairItem() == null){
            this.skillAsidePanel.Open("修理工具不足", ()=>{}, ()=>{
                this.skillAsidePanel.Close();
                MenuPanel.GetInstance().activeUI = gameObject;
                RefreshCursor();
            });
            return;
        }

        (List<RepairListItem> repairList,int cur,int total) = SaveManager.GetSavePlayer().GetRepairListPage(0, 8);

        if(repairList.Count == 0){
            this.skillAsidePanel.Open("没有修理的必要", ()=>{}, ()=>{
                this.skillAsidePanel.Close();
                MenuPanel.GetInstance().activeUI = gameObject;
                RefreshCursor();
            });
            return;
        }

        this.repairListPanel.Open(RepairListOpenType.Posunxiuli, (repairList, cur, total), now, 0, 0);
    }


    /// <summary>
    /// 诱敌气味
    /// </summary>
    private void HandleSkill_hunter_0005(){
        if (!TeamRules.CanUseLure)
        {
            this.skillAsidePanel.Open("组队时只有队长可以使用【诱敌】，队友请跟随队长行动。", () => { }, () =>
            {
                this.skillAsidePanel.Close();
                MenuPanel.GetInstance().activeUI = this.gameObject;
                this.RefreshCursor();
            });
            return;
        }

        AreaConfig areaConfig = GameManager.GetInstance().GetAreaConfigNow();

        // An area counts as having enemies only if it exists and its enemyGroupList is non-null
        // and non-empty.
        bool has = true;

        if(areaConfig == null){
            has = false;
        }else if(areaConfig.enemyGroupList == null || areaConfig.enemyGroupList.Count == 0){
            has = false;
        }

        string skillUser = ActorNameLookup.Of(this.actorStat.id);

        if(has){
            (List<EnemyListItem> enemyList, int cur, int total) = areaConfig.GetEnemyListPage(0, 8);

            // The message reports total from the first 8-entry page. Confirming it opens
            // EnemyListPanel without closing the aside panel or restoring activeUI in this method.
            this.skillAsidePanel.Open($"{skillUser}嗅到了怪物的味道，\n有 {total} 种怪物的味道。", () => { }, () =>
            {
                this.enemyListPanel.Open(EnemyLsitOpenType.Youdi, (enemyList, cur, total), areaConfig, this.actorStat, 0, 0);
            }, false);
        }else{
            this.skillAsidePanel.Open($"{skillUser}嗅寻了怪物的味道，\n但是，没有怪物的味道。", () => { }, () =>
            {
                this.skillAsidePanel.Close();
                MenuPanel.GetInstance().activeUI = this.gameObject;
                this.RefreshCursor();
            });
        }
    }


    /// <summary>
    /// 猎物的气息
    /// </summary>
    private void HandleSkill_hunter_0001(){
        AreaConfig areaConfig = GameManager.GetInstance().GetAreaConfigNow();

        bool has = true;

        if(areaConfig == null){
            has = false;
        }else if(areaConfig.enemyGroupList == null || areaConfig.enemyGroupList.Count == 0){
            has = false;
        }

        string skillUser = ActorNameLookup.Of(this.actorStat.id);

        if(has){
            (List<EnemyListItem> enemyList, int cur, int total) = areaConfig.GetEnemyListPage(0, 8);

            this.skillAsidePanel.Open($"{skillUser}嗅到了怪物的味道，\n有 {total} 种怪物的味道。", () => { }, () =>
            {
                this.enemyListPanel.Open(EnemyLsitOpenType.Liewudeqixi, (enemyList, cur, total), areaConfig, this.actorStat, 0, 0);
            }, false);
        }else{
            this.skillAsidePanel.Open($"{skillUser}嗅寻了怪物的味道，\n但是，没有怪物的味道。", () => { }, () =>
            {
                this.skillAsidePanel.Close();
                MenuPanel.GetInstance().activeUI = this.gameObject;
                this.RefreshCursor();
            });
        }
    }

    /**
        刷新下方描述
    */
    void RefreshBottom(){
        if(list.Count > 0){
            var (now, _) = list[cursorIndex];

            I_Description description = DataUtil.skillConfigDic[now.id].gameObject.GetComponent<I_Description>();
            if(description != null){
                string res = description.GetDescription(now.skillLevel);
                transform.Find("Main").Find("Bottom").GetComponent<Text>().text = res;
            }else{
                transform.Find("Main").Find("Bottom").GetComponent<Text>().text = "";
            }
        }else{
            transform.Find("Main").Find("Bottom").GetComponent<Text>().text = "";
        }
  
    }

    /**
        渲染技能列表
    */
    void RefreshList(){
        var (itemList, pageMax) = GetActorSkillList(pageIndex, 6);
        this.list = itemList;
        this.pageMax = pageMax;

        this.curPageMaxCount = itemList.Count;

        for(int i = 0; i < 6; ++ i){
            Transform itemT = transform.Find("Main").Find("List").GetChild(i);
            // Child 0 of each row is the highlight; all are hidden first and RefreshCursor shows
            // the one under the cursor.
            itemT.GetChild(0).gameObject.SetActive(false);
            if(i < curPageMaxCount){
                itemT.gameObject.SetActive(true);
                RenderListItem(itemT, (itemList, pageMax), i);
            }else{
                itemT.gameObject.SetActive(false);
            }
        }

        // The cursor is clamped to the new page: moving from a full page to a last page of 2 rows
        // moves a cursor at row 5 to row 1.
        if(cursorIndex < 0){
            cursorIndex = 0;
        }

        if(cursorIndex >= curPageMaxCount){
            cursorIndex = curPageMaxCount - 1;
        }

        // The page label is 1-based, e.g. "2/3" for pageIndex 1 of 3.
        transform.Find("Main").Find("List").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1) + "/" + pageMax);

        RefreshCursor();
    }


    /**
        刷新光标
    */
    private void RefreshCursor(){
        for(int i = 0; i < 6; i++){
            Transform itemT = transform.Find("Main").Find("List").GetChild(i);

            // 不可用了
            Color textColor = Color.white;
            if(i < curPageMaxCount){
                if(this.list[i].Item2 != SkillRenderType.Normal){
                    textColor = new Color(1, 1, 1, 0.25f);
                }
            }
           

            if(cursorIndex == i){
                if(MenuPanel.GetInstance().IsUIEnable(this.gameObject)){
                    itemT.GetChild(0).gameObject.SetActive(true);
                    itemT.GetChild(2).GetComponent<Text>().color = textColor;
                }else{
                    itemT.GetChild(0).gameObject.SetActive(false);
                    itemT.GetChild(2).GetComponent<Text>().color = ConstantSet.selectedRed;
                }
            }else{
                itemT.GetChild(0).gameObject.SetActive(false);
            }
        }
    }


    /// <summary>
    /// 渲染技能
    /// </summary>
    /// <param name="item"></param>
    /// <param name="pageRes"></param>
    /// <param name="i"></param>
    private void RenderListItem(Transform item, (List<(SkillInstance, SkillRenderType)>, int) pageRes, int i){
        var (now, renderType) = list[i];

        SkillConfig skillConfig = DataUtil.skillConfigDic[now.id];

        item.GetChild(1).GetComponent<Image>().sprite = SpriteUtil.GetSkillIcon(skillConfig.type);
        item.GetChild(2).GetComponent<Text>().text = skillConfig.GetSkillName(now.skillLevel);

        // 不可用
        item.GetChild(2).GetComponent<Text>().color = new Color(1, 1, 1, 0.25f);
        item.GetChild(3).GetComponent<Text>().color = new Color(1, 1, 1, 0.25f);

        // Per-level arrays are indexed by level minus one. A negative maximum leaves the counter
        // blank; otherwise it reads like "2/5".
        int skillUseTimesMax = skillConfig.useTimesMax[now.skillLevel - 1];

        if(skillUseTimesMax < 0){
            item.GetChild(3).GetComponent<Text>().text = "";
        }else{
            item.GetChild(3).GetComponent<Text>().text = $"{now.useTimesLeft}/{skillUseTimesMax}";
        }

        if(renderType != SkillRenderType.NotNow && renderType != SkillRenderType.TimesOut){
            item.GetChild(2).GetComponent<Text>().color = Color.white;
            item.GetChild(3).GetComponent<Text>().color = Color.white;
        }
    }


    /**
        让id数量映射到显示列表
        @param 页码，每页数目

        @return (技能列表，最大页码)
    */
    private (List<(SkillInstance, SkillRenderType)>, int) GetActorSkillList(int pageNum,int pageCount){
        if(this.actorStat.skills.Count == 0){
            return (new List<(SkillInstance, SkillRenderType)>(), 1);
        }

        int startIndex = pageNum * pageCount;
        int endIndex = Mathf.Min(this.actorStat.skills.Count, (pageNum + 1) * pageCount);

        List<(SkillInstance, SkillRenderType)> res = new List<(SkillInstance, SkillRenderType)>();

        for(int i = startIndex; i < endIndex; i++){
            SkillRenderType skillRenderType = GetSkillRenderType(this.actorStat.skills[i]);
            res.Add((this.actorStat.skills[i], skillRenderType));
        }

        int totPage =  (int)Math.Ceiling(actorStat.skills.Count * 1f / pageCount);


        return (res, totPage);  
    }


    /// <summary>
    /// Only skills whose use limit is Any or Move count as usable from this menu; all others are
    /// NotNow. A usable skill is TimesOut when its level has a non-negative maximum and no uses
    /// left. A maximum of -1 with 0 left is still Normal.
    /// </summary>
    private SkillRenderType GetSkillRenderType(SkillInstance skillInstance){

        SkillConfig skillConfig = DataUtil.skillConfigDic[skillInstance.id];

        SkillUseLimit skillUseLimit = skillConfig.GetSkillUseLimit();

        if(skillUseLimit == SkillUseLimit.Any || skillUseLimit == SkillUseLimit.Move){

            int skillUseTimesMax = skillConfig.useTimesMax[skillInstance.skillLevel - 1];

            if(skillUseTimesMax >= 0 && skillInstance.useTimesLeft <= 0){
                return SkillRenderType.TimesOut;
            }

            return SkillRenderType.Normal;
        }
        
        return SkillRenderType.NotNow;
    }


    /**
        刷新头部信息
    */
    void RefreshTop(){
        // 渲染头部角色信息
        ActorConfig actorConfig = DataUtil.actorConfigDic[this.actorStat.id];
        // The header shows the actor config's eyeSprite, the actor's name and the prop name from
        // the config.
        transform.Find("Main").Find("Top").Find("Actor").GetComponent<Image>().sprite = actorConfig.eyeSprite;
        transform.Find("Main").Find("Top").Find("Name").GetComponent<Text>().text = actorStat.GetActorName();
        transform.Find("Main").Find("Top").Find("Prop").GetComponent<Text>().text = actorConfig.GetPropName();
    }

    /// <summary>
    /// Only hides the panel; setting activeUI is left to the caller, as Update's B branch does
    /// through SkillPanel.ReOpen.
    /// </summary>
    public void Close(){
        gameObject.SetActive(false);
    }
}
