/*
 * Spawns investigable shadow markers on the current map from data supplied by the online service,
 * and turns a player's interaction into either a dialogue or a one-enemy battle whose result is
 * reported back to that service. Static state holds the spawned markers keyed by shadow key, the
 * current battle's overridden rule values and callbacks, and a message queued for a later Tick
 * once the game is idle. Tick has to be called repeatedly: it first finishes a battle cleanup,
 * then shows queued text, then reconciles markers with the expected set. The same file defines the
 * shadow enemy's attack action and an epilogue client that polls server state, mirrors letter and
 * task progress into the save, and drives the letter, agent talk and gift chest steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using Newtonsoft.Json;

namespace TorsaVia.WorldBoss {
    public sealed class WorldBossEnergyScene : MonoBehaviour, I_Event {
        /// <summary>
        /// Reloads and deserializes the text asset on every access, so callers should read it once
        /// per use; yields null when the asset is absent.
        /// </summary>
        public static WbEnergyContent Content {
            get { var asset=Resources.Load<TextAsset>("WorldBoss/EnergyContent"); return asset==null?null:JsonConvert.DeserializeObject<WbEnergyContent>(asset.text); }
        }
        /// <summary>
        /// Enemy id shared by Build, AttachAppearance and CleanupBattle to register, recognize and
        /// unregister the runtime enemy config.
        /// </summary>
        const string RuntimeId="WB_ENERGY_SHADOW";
        static string mapId;
        static string pendingText;
        static WorldBossOnlineServices pendingOwner;
        static GameObject config;
        static GameObject group;
        /// <summary>
        /// battling stays true from a successful StartBattle until CleanupBattle; the prior fields
        /// keep the rule values the battle overwrites so cleanup can restore them.
        /// </summary>
        static bool battling,priorNoDrop,priorBanEscape;
        /// <summary>
        /// Frame before which spawning waits after a map change.
        /// </summary>
        static int mapReadyFrame;
        static string priorTag;
        /// <summary>
        /// Maps shadow key to its spawned marker; an entry may point at an object Unity has already
        /// destroyed, which Tick then drops.
        /// </summary>
        static readonly Dictionary<string,GameObject> visible=new Dictionary<string,GameObject>();
        /// <summary>
        /// Kept so CleanupBattle clears a BattleParam slot only when it still holds these exact
        /// delegates, leaving any other flow's callbacks in place.
        /// </summary>
        static UnityAction won,lost,returned;
        /// <summary>
        /// Instance fields are filled in on the component attached to each spawned marker.
        /// </summary>
        WbEnergyShadow shadow;
        WorldBossOnlineServices owner;
        bool entering;

        /// <summary>
        /// While a battle is running, each call returns until the battle scene is no longer busy,
        /// then cleans up and continues. A queued message is shown only if its owner is still live
        /// and the game is neither paused nor in battle, and it takes the whole call.
        /// </summary>
        public static void Tick(WorldBossOnlineServices service){
            GameManager gm=GameManager.GetInstance();
            if(battling){if(gm!=null&&!gm.BattleSceneBusy())CleanupBattle();else return;}
            if(!string.IsNullOrEmpty(pendingText)&&pendingOwner!=null&&pendingOwner.Live&&gm!=null&&!gm.isPause&&!gm.BattleSceneBusy()){
                string text=pendingText;
                pendingText=null;
                pendingOwner=null;
                WorldBossPreludeScene.Message(text);
                return;
            }
            // Any missing precondition removes every marker and forgets the map, so markers are
            // rebuilt from scratch once conditions hold again.
            if(service==null||!service.Live||gm==null||gm.player==null||service.Energy==null||service.Shadows==null||gm.activeGameSceneId=="琉球村"||service.Energy.open!=1||!service.InteractionsReady){ClearObjects();return;}
            // A scene change clears markers and delays spawning; a change seen at frame 100 lets
            // spawning resume at frame 102.
            if(gm.activeGameSceneId!=mapId){
                ClearObjects();
                mapId=gm.activeGameSceneId;
                mapReadyFrame=Time.frameCount+2;
            }
            if(Time.frameCount<mapReadyFrame)return;
            if(gm.isPause||gm.BattleSceneBusy())return;
            Transform root=gm.gameSceneRoot.transform.Find(mapId);
            if(root==null)return;
            // Only shadows on this map that the service still allows investigating; a null array
            // counts as empty.
            WbEnergyShadow[] expected=(service.Shadows.shadows??new WbEnergyShadow[0]).Where(s=>s!=null&&s.mapId==mapId&&service.CanInvestigate(s)).ToArray();
            // First pass: drop markers whose key is no longer expected.
            foreach(string key in visible.Keys.ToArray()){
                if(!expected.Any(s=>s.shadowKey==key)){
                    if(visible[key]!=null)UnityEngine.Object.Destroy(visible[key]);
                    visible.Remove(key);
                }
            }
            // Pushes moved transforms into the 2D physics state so the placement checks below see
            // current positions.
            Physics2D.SyncTransforms();
            // Second pass: drop markers whose shadow changed cell or generation, or whose current
            // spot is no longer safe; the spawn loop recreates them if their key is still
            // expected.
            foreach(string key in visible.Keys.ToArray()){
                if(visible[key]==null||!expected.Any(s=>s.shadowKey==key&&s.x==visible[key].GetComponent<WorldBossEnergyScene>().shadow.x&&s.y==visible[key].GetComponent<WorldBossEnergyScene>().shadow.y&&s.generation==visible[key].GetComponent<WorldBossEnergyScene>().shadow.generation)||!WorldBossPlacement.SafeForNpc(root,visible[key].transform.position,visible[key])){
                    if(visible[key]!=null)UnityEngine.Object.Destroy(visible[key]);
                    visible.Remove(key);
                }
            }
            // Keys already shown are skipped, so each key has at most one marker.
            foreach(WbEnergyShadow s in expected){
                if(visible.ContainsKey(s.shadowKey))continue;
                var region=WorldBossEnergyLayout.Load()?.Find(s.mapId,s.x,s.y);
                if(region==null)continue;
                // Adding 0.5 centers the marker in its cell; z of -1 puts it in front of the map.
                Vector3 position=root.TransformPoint(new Vector3(s.x+.5f,s.y+.5f,-1f));
                if(!WorldBossPlacement.SafeForNpc(root,position))continue;
                var marker=new GameObject("林远舟残影");marker.transform.SetParent(root,true);marker.transform.position=position;marker.layer=7;marker.tag="Npc";
                var visual=new GameObject("Image",typeof(SpriteRenderer));
                visual.transform.SetParent(marker.transform,false);
                WorldBossHunterVisual.Map(visual.GetComponent<SpriteRenderer>());
                // Automatic positioning, sprite switching and facing are turned off so the roam
                // component and the hunter visual control the marker.
                var npcControl=marker.AddComponent<NpcControl>();npcControl.enableAutoPos=npcControl.enableAutoChangeSprite=false;npcControl.facePlayerOnTalk=false;npcControl.spriteArr=WorldBossHunterVisual.Movement;npcControl.talkName="调查林远舟残影";WorldBossHunterVisual.Label(marker);
                marker.AddComponent<BoxCollider2D>().size=new Vector2(.65f,.65f);
                var controller=marker.AddComponent<WorldBossEnergyScene>();
                controller.shadow=s;controller.owner=service;visible[s.shadowKey]=marker;
                // Roaming continues only while the service stays live and the shadow remains
                // investigable.
                if(region!=null)marker.AddComponent<WorldBossEnergyRoam>().Configure(region,s.shadowKey,()=>service.Live&&service.CanInvestigate(s));
            }
        }
        /// <summary>
        /// Every early exit calls done so the interaction always completes; entering blocks a
        /// second press while PrepareInvestigation is awaited.
        /// </summary>
        public async void ExcuteEvent(UnityAction done){
            var service=owner;
            var target=shadow;
            GameManager gm=GameManager.GetInstance();
            if(entering||battling||gm==null||gm.BattleSceneBusy()||service==null){done?.Invoke();return;}
            if(service.Working){WorldBossPreludeScene.Message("残影信息正在同步，请稍后再按A调查。");done?.Invoke();return;}
            if(!service.CanInvestigate(target)){WorldBossPreludeScene.Message("这只残影已经消散或刷新，请重新接近后调查。");done?.Invoke();return;}
            if(!service.InteractionsReady){WorldBossPreludeScene.Message("残影调查正在联调，请稍后再来");done?.Invoke();return;}
            // Type 2 shadows, which lead to a battle, are refused while a remote teammate is
            // present.
            if(target.type==2&&TeamBattleClient.HasRemoteMate){WorldBossPreludeScene.Message("请先离队调查这只残影；世界BOSS真身可组队挑战。");done?.Invoke();return;}
            entering=true;
            try{
                await service.PrepareInvestigation(target);
                if(!service.Live){done?.Invoke();return;}
                // A recovered investigation shows the service's message instead of dialogue or
                // battle.
                if(service.InvestigationRecovered){WorldBossPreludeScene.Message(service.Message);done?.Invoke();return;}
            }
            catch(Exception ex){entering=false;WorldBossPreludeScene.Message(ex.GetBaseException().Message);done?.Invoke();return;}
            finally{entering=false;}
            // Type 1 shows a dialogue chosen by the service and, after it closes, submits a win
            // tagged with the node, e.g. "worldboss-energy-dialogue:2"; any other type starts a
            // battle.
            if(target.type==1){
                string[] dialogues=Content?.dialogues;
                if(dialogues==null||dialogues.Length==0){WorldBossPreludeScene.Message("残影对话尚未准备好");done?.Invoke();return;}
                int node=service.ChooseInvestigationDialogue(dialogues.Length);
                WorldBossPreludeScene.Message(dialogues[node],()=>Submit(service,target,true,"worldboss-energy-dialogue:"+node));
            }else if(!StartBattle(service,target)&&service.Live&&!gm.BattleSceneBusy()&&!gm.isPause){
                WorldBossPreludeScene.Message("当前战斗尚未收尾或残影状态已变化，请稍后再按A调查。");
            }
            done?.Invoke();
        }
        /// <summary>
        /// Results are not shown here; the message is stored in pendingText so Tick displays it
        /// once the battle scene has finished.
        /// </summary>
        static async void Submit(WorldBossOnlineServices service,WbEnergyShadow target,bool win,string talkNode=null){
            if(!service.Live)return;
            try{
                if(target.type==1)await service.ConfirmInvestigation(target,talkNode);
                else if(!service.ActivityRulesReady){
                    await service.CompleteEnergyBattle(target,win,Math.Max(1,BattleManager.GetInstance()?.turnNum??1));
                    if(!win){pendingText=service.Message;pendingOwner=service;return;}
                }
                await service.Contribute(target,win);
                if(service.Live){
                    pendingText=service.Message;
                    // held is true only if the save has the detector item with a positive count;
                    // the acquisition hint is added only when it is missing.
                    bool held=SaveManager.GetSavePlayer()?.items?.Any(i=>i!=null&&i.id==WorldBossBagActions.DetectorItem&&i.num>0)==true;
                    // The follow-up guidance is appended only for dialogues and won battles.
                    if(target.type==1||win)pendingText+="\n残念获取：到消散处附近使用残念探测器，站到闪光点上按A调查，残念发到邮箱，领取后可兑换。"+(held?"":"\n未持有探测器：向猎人协会总部提交愤怒之残念后获得。");
                    pendingOwner=service;
                }
            }catch(Exception e){if(service.Live){pendingText=e.Message;pendingOwner=service;}}
        }
        /// <summary>
        /// Acts only on battlers using the runtime enemy id and only when the art is ready; an
        /// existing appearance component is reused.
        /// </summary>
        public static void AttachAppearance(Battler actor){
            if(actor==null||actor.enemyConfig==null||actor.enemyConfig.id!=RuntimeId)return;
            var art=WorldBossArt.Load();
            if(art==null||!art.Ready)return;
            var look=actor.GetComponent<WorldBossAppearance>();if(look==null)look=actor.gameObject.AddComponent<WorldBossAppearance>();
            look.Configure(actor,art);
        }
        /// <summary>
        /// Clones the template inactive and kept across scene loads, overwrites its stats, grants
        /// no gold, experience only in local test, no start buffs or drops, and a single attack
        /// action, then registers it under the runtime id. Throws WbException -3 when resources are
        /// not ready; the clone is kept in config so CleanupBattle destroys it.
        /// </summary>
        public static EnemyConfig Build(){
            WbRemnantNumbers numbers=Content?.monster;
            GameObject template=WorldBossPreludeSettings.Load()?.remnantTemplate;
            if(numbers==null||!numbers.Ready||template==null)throw new WbException(-3,"残影资源尚未准备好");
            var art=WorldBossArt.Load();if(art==null||!art.Ready)throw new WbException(-3,"BOSS战斗外观资源未就绪");
            config=UnityEngine.Object.Instantiate(template);config.SetActive(false);if(Application.isPlaying)UnityEngine.Object.DontDestroyOnLoad(config);
            EnemyConfig enemy=config.GetComponent<EnemyConfig>();
            enemy.id=RuntimeId;enemy.hpMax=numbers.hp;enemy.atk=numbers.atk;enemy.def=numbers.def;numbers.ApplyDetails(enemy);enemy.exp=WorldBossLocalTest.Active?numbers.exp:0;enemy.gold=0;
            enemy.startBuff=new List<StringIntConfig>();
            enemy.getItemList=new List<EnemyGetItem>();
            var attack=new GameObject("EnergyShadowAttack");attack.transform.SetParent(config.transform,false);attack.AddComponent<WorldBossEnergyAttack>();
            enemy.enemyActionObj=new List<GameObject>{attack};
            art.Apply(enemy);
            DataUtil.enemyConfigDic[RuntimeId]=enemy;DataUtil.nameDataDic[RuntimeId]=new NameXmlData(RuntimeId,numbers.displayName);
            return enemy;
        }
        static bool StartBattle(WorldBossOnlineServices service,WbEnergyShadow target){
            GameManager gm=GameManager.GetInstance();
            // Refuses when any BattleParam callback slot is already occupied, so another flow's
            // callbacks are never overwritten.
            if(!service.Live||service.Working||!service.CanInvestigate(target)||battling||gm==null||gm.BattleSceneBusy()||WorldBossBattle.Active||TeamBattleClient.HasRemoteMate||BattleParam.onWinBattleAction!=null||BattleParam.onLoseBattleAction!=null||BattleParam.onWinBattleActionAfterChangeScene!=null)return false;
            try{
                var enemy=Build();
                group=RuntimeEnemyGroup.Build(BattleSpec.New().Add(enemy.id,0));
                if(group==null)throw new WbException(-3,"残影战场无法建立");
                // battling is set before the rules change so the catch block's CleanupBattle
                // restores them if entering the battle throws.
                battling=true;priorNoDrop=BattleRules.NoDrop;priorTag=BattleRules.Tag;priorBanEscape=BattleParam.banEscape;
                BattleRules.NoDrop=!WorldBossLocalTest.Active;
                BattleRules.Tag="worldboss-energy";
                BattleParam.banEscape=true;
                // Captured so a late return callback from an older battle cannot clean up a newer
                // group.
                GameObject ownedGroup=group;
                won=()=>Submit(service,target,true);
                lost=()=>Submit(service,target,false);
                returned=()=>{if(group==ownedGroup)CleanupBattle();};
                BattleParam.onWinBattleAction=won;
                BattleParam.onLoseBattleAction=lost;
                BattleParam.onWinBattleActionAfterChangeScene=returned;
                gm.OnBattleForEnemyGroup(group);
                return true;
            }catch(Exception e){CleanupBattle();if(service.Live)WorldBossPreludeScene.Message(e.Message);return false;}
        }
        /// <summary>
        /// Callable when no battle runs: rules are restored only while battling, then the group and
        /// config clones are destroyed and the runtime id removed.
        /// </summary>
        static void CleanupBattle(){
            if(BattleParam.onWinBattleAction==won)BattleParam.onWinBattleAction=null;
            if(BattleParam.onLoseBattleAction==lost)BattleParam.onLoseBattleAction=null;
            if(BattleParam.onWinBattleActionAfterChangeScene==returned)BattleParam.onWinBattleActionAfterChangeScene=null;
            if(battling){BattleRules.NoDrop=priorNoDrop;BattleRules.Tag=priorTag;BattleParam.banEscape=priorBanEscape;}
            battling=false;returned=lost=won=null;
            foreach(var o in new[]{group,config})if(o!=null)UnityEngine.Object.Destroy(o);
            config=group=null;
            DataUtil.enemyConfigDic.Remove(RuntimeId);
        }
        /// <summary>
        /// Resetting mapId makes the next Tick treat the scene as new and wait two frames.
        /// </summary>
        static void ClearObjects(){foreach(GameObject o in visible.Values)if(o!=null)UnityEngine.Object.Destroy(o);visible.Clear();mapId=null;}
        /// <summary>
        /// Full reset of markers, battle state and any queued message.
        /// </summary>
        public static void Clear(){ClearObjects();CleanupBattle();pendingText=null;pendingOwner=null;}
    }
    public sealed class WorldBossEnergyAttack:MonoBehaviour,I_Action {
        /// <summary>
        /// Runs on BattleManager's coroutine runner, so it does not depend on this component's
        /// object being active.
        /// </summary>
        public void Excute(BattleCommand command,UnityAction done){BattleManager.GetInstance().StartCoroutine(Attack(command,done));}
        IEnumerator Attack(BattleCommand command,UnityAction done){
            // Picks a random living player-side battler; with none, the action finishes at once.
            Battler[] targets=BattleManager.GetInstance().battlers.Where(b=>b.battlerTeam==BattlerTeam.Player&&b.GetHp()>0).ToArray();
            if(targets.Length==0){done?.Invoke();yield break;}
            Battler target=targets[UnityEngine.Random.Range(0,targets.Length)];
            command.atkFix=0;
            bool complete=false;
            yield return WorldBossRemnantVisual.Play(command.user,new[]{target},AttackProperty.Normal);
            ActionUtil.HandleDamageCommon(command.user,target,null,false,new DamageInput(command,target,DamageType.Normal),()=>complete=true);
            while(!complete)yield return null;
            done?.Invoke();
        }
    }
    [Serializable]public sealed class WbEpilogue{
        public bool ok,animationSeen,eligible,letterClaimed,letterRead,agentTalked,giftConfigured,giftClaimed,localPreview;
        public long giftMailId;
        public WbEpilogueResult normal,extra;
    }
    [Serializable]public sealed class WbEpilogueResult{public bool available;public long activityId,damage;public int rank;}
    public sealed class WorldBossEpilogueClient {
        public const string LetterId="wb_association_letter",TaskId="WB_FRIENDS_GIFT",GiftItemId="ea_wb_luminous_pulse";
        /// <summary>
        /// Unix-seconds threshold that CanQuery compares against the caller's now.
        /// </summary>
        public const long StartsAt=1794492000L;
        /// <summary>
        /// Set by each constructor; Dispose clears it only if it still refers to that instance.
        /// </summary>
        public static WorldBossEpilogueClient Current;
        public static bool LocalPreview;
        public static bool ProtectedGift(string id){return id==GiftItemId;}
        public static bool IsIndependentTest=>false;
        public static bool CanQuery(long now){return LocalPreview||IsIndependentTest||now>=StartsAt;}
        /// <summary>
        /// call runs a named server action, live tells whether the same account is still active,
        /// and persist saves the player data.
        /// </summary>
        readonly Func<string,Task<WbEpilogue>> call;
        readonly Func<bool> live;
        readonly SavePlayer save;
        readonly Action persist;
        bool reading;
        float refreshAt;
        public WbEpilogue State{get;private set;}
        public WorldBossEpilogueClient(Func<string,Task<WbEpilogue>> call,Func<bool> live,SavePlayer save,Action persist){
            this.call=call;this.live=live;this.save=save;this.persist=persist;Current=this;RegisterLetter();
        }
        /// <summary>
        /// A result arriving after an account switch throws instead of being applied; otherwise it
        /// becomes State and is mirrored into the save.
        /// </summary>
        public async Task<WbEpilogue> Action(string action){
            var value=await call(action);
            if(!live())throw new InvalidOperationException("账号已经切换");
            State=value;Sync();return value;
        }
        public async void Tick(long now){
            // Polls without overlap, every 2 seconds until animationSeen and every 30 after;
            // failures are only logged and retried at the next interval.
            if(reading||Time.unscaledTime<refreshAt||!live()||!CanQuery(now))return;
            reading=true;refreshAt=Time.unscaledTime+(State?.animationSeen==true?30f:2f);
            try{await Action("epilogue-state");}catch(Exception e){Debug.LogWarning("[Epilogue] "+e.GetBaseException().Message);}
            finally{reading=false;}
        }
        public void Dispose(){ if(Current==this)Current=null; }
        /// <summary>
        /// Only adds or updates: the letter is added once, and the task keeps a single step that
        /// advances agent, then chest, then done from the flags. Saves only when something changed.
        /// </summary>
        void Sync(){
            if(save==null||State==null)return;
            bool changed=false;
            if(State.letterClaimed){
                if(save.items==null)save.items=new List<ItemInstance>();
                if(!save.items.Exists(x=>x.id==LetterId)){save.items.Add(new ItemInstance(LetterId,1,false,0,0));changed=true;}
            }
            if(State.letterRead){
                if(save.tasks==null)save.tasks=new List<TaskInstance>();
                var task=save.tasks.Find(x=>x.id==TaskId);
                if(task==null){task=new TaskInstance{id=TaskId,taskName="朋友的礼物"};save.tasks.Add(task);changed=true;}
                string visible=State.giftClaimed?"done":State.agentTalked?"chest":"agent";
                if(task.taskList==null||task.taskList.Count!=1||task.taskList[0].id!=visible){task.taskList=new List<TaskItemInstance>{new TaskItemInstance{id=visible,isFinished=State.giftClaimed}};task.taskStat=State.giftClaimed?TaskStat.Finished:TaskStat.Normal;changed=true;}
            }
            if(changed)persist?.Invoke();
        }
        /// <summary>
        /// A null task list yields null rather than "chest", so it shows the agent objective.
        /// </summary>
        public static string Objective(TaskInstance task){return task.taskList?[0].id=="chest"?"打开共创者广场宝箱领取礼物":"到共创者广场找代理人";}
        /// <summary>
        /// Names are always rewritten; the letter item object is created only once, inactive and
        /// kept across loads.
        /// </summary>
        public static void RegisterLetter(){
            DataUtil.nameDataDic[GiftItemId]=new NameXmlData(GiftItemId,"流光脉冲炮");
            DataUtil.nameDataDic[LetterId]=new NameXmlData(LetterId,"猎人协会的信件");
            if(DataUtil.itemDataDic.ContainsKey(LetterId))return;
            var letter=new GameObject("AssociationLetter",typeof(SpriteRenderer),typeof(ItemData));
            UnityEngine.Object.DontDestroyOnLoad(letter);
            var item=letter.GetComponent<ItemData>();item.id=LetterId;item.itemType=ItemType.HumanImportant;item.stack=1;
            item.description="尊敬的猎人：\n\n经历了一周的调查，追猎与讨伐，我们终于阻止了断章之影对废土造成严重破坏，大家辛苦了。讨伐已经告一段落，但事情似乎还没结束，在拉多镇外新建的广场上有人正在等你，去和他谈谈给这次事件画上完美句号吧！\n\n猎人协会";
            letter.SetActive(false);
            DataUtil.itemDataDic[LetterId]=item;
        }
        /// <summary>
        /// The letter text is shown only after the server accepts the read; a failure shows its
        /// message and still calls done.
        /// </summary>
        public async void ReadLetter(UnityAction done){
            try{await Action("epilogue-read");WorldBossEpilogueContent.Show("尊敬的猎人：\n\n经历了一周的调查，追猎与讨伐，我们终于阻止了断章之影对废土造成严重破坏，大家辛苦了。讨伐已经告一段落，但事情似乎还没结束，在拉多镇外新建的广场上有人正在等你，去和他谈谈给这次事件画上完美句号吧！\n\n猎人协会",done);}
            catch(Exception e){WorldBossPreludeScene.Message(e.GetBaseException().Message,done);}
        }
        public void Talk(UnityAction done){
            // Before the letter is read or after the gift is claimed the agent gives the general
            // intro; otherwise the story text, then FinishTalk reports the talk.
            if(State==null||!State.letterRead||State.giftClaimed){WorldBossEpilogueContent.Show("这里是共创者广场，是为了表彰那些对废土有杰出贡献的猎人修建的，在旁边的共创者雕像下，你还能看到他们对废土的寄语。\n\n我是共创者代理人，负责帮共创者传递信和打理废土事务。",done);return;}
            WorldBossEpilogueContent.Show("你好猎人，感谢你在这次断章之影讨伐中做出的贡献。\n\n这次断章之影吞噬的负面情绪正是来自于共创者林远舟，但断章之影表现出的并不是故事的全貌。\n\n废土的日子从来不容易，每天都有数不清的困难等"+"我们去面对，谁都会有坏心情，但生活不止有困难和坏情绪，也有人们相互的帮助，胜利的喜悦，以及重要之人的笑容。\n\n所以我的朋友，不要像断章之影一样被困在事物不好的一面中。\n\n就像林远舟说的要“永远保有奔赴未知的勇气。”\n\n"+"旁边的箱子里是共创者林远舟为你准备的礼物，祝你狩猎愉快！",()=>FinishTalk(done));
        }
        /// <summary>
        /// done runs only after the server confirms the talk; on failure the error message calls it
        /// instead.
        /// </summary>
        async void FinishTalk(UnityAction done){
            try{await Action("epilogue-talk");done?.Invoke();}catch(Exception e){WorldBossPreludeScene.Message(e.GetBaseException().Message,done);}
        }
        bool claimingGift;
        /// <summary>
        /// claimingGift blocks re-entry. If unclaimed, it needs a positive mail id and a registered
        /// gift item, asks the mail feature to claim and waits up to 12 seconds; a timeout or false
        /// result throws, otherwise state is refreshed and must report the gift claimed.
        /// </summary>
        public async void Chest(UnityAction done){
            if(claimingGift)return;
            claimingGift=true;
            try{
                var value=await Action("epilogue-gift");
                if(!value.giftClaimed){
                    if(value.giftMailId<=0||!DataUtil.itemDataDic.ContainsKey(GiftItemId))throw new InvalidOperationException("礼物配置尚未同步，领取资格会保留");
                    var claim=new TaskCompletionSource<bool>();
                    HotfixBootstrap.Domain.Invoke("GameHotfix.MailFeature","Claim",null,value.giftMailId,new Action<bool>(ok=>claim.TrySetResult(ok)));
                    if(await Task.WhenAny(claim.Task,Task.Delay(12000))!=claim.Task||!await claim.Task)throw new InvalidOperationException("礼物已保留，请再次打开宝箱领取");
                    if(!live())return;
                    await Action("epilogue-state");
                }
                if(!State.giftClaimed)throw new InvalidOperationException("礼物领取结果待确认，请稍后再试");
                WorldBossPreludeScene.Message("获得流光脉冲炮 ×1",done);
            }catch(Exception e){WorldBossPreludeScene.Message(e.GetBaseException().Message,done);}
            finally{claimingGift=false;}
        }
        /// <summary>
        /// A null result maps to unavailable, zero damage and rank 0.
        /// </summary>
        public static WorldBossSettlementView.Result Result(WbEpilogueResult r){return new WorldBossSettlementView.Result{Available=r?.available??false,Damage=r?.damage??0,Rank=r?.rank??0};}
    }
}
