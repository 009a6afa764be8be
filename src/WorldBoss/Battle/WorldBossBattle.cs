/*
 * Runs a single world boss session inside the normal battle system, with all state held in static
 * fields. Accept validates the server's start data, clones and registers a boss enemy config,
 * opens a ledger and hit pump for reporting damage, and swaps in battle rules; Clear undoes all of
 * this. The reporting client computes hits through the mechanics, queues damage and confirms each
 * round with the server, while other team members only mirror the broadcast frames and hits. The
 * ledger object works as a generation token: every async step stops once Ledger no longer refers
 * to the instance it started with, so late callbacks from a replaced or cleared session do
 * nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;

namespace TorsaVia.WorldBoss
{
public static class WorldBossBattle
{
    /// <summary>
    /// Id given to the cloned enemy config and its key in the enemy config dictionary; IsFixed
    /// recognises the boss battler by this id.
    /// </summary>
    const string RuntimeId = "WORLD_BOSS_RUNTIME";
    static GameObject configObject;
    static GameObject group;
    /// <summary>
    /// The prior values are saved by Accept and restored by Clear; suspended is set by Suspend and
    /// cleared by Resume; finishing stops Finish from starting FinishRoutine a second time.
    /// </summary>
    static bool priorNoDrop,priorBanEscape,suspended,finishing;
    static string priorTag;
    /// <summary>
    /// Resume callback held back by ReportRound while the battle is suspended; Resume invokes it
    /// and then clears it.
    /// </summary>
    static UnityAction pendingResume;
    static WorldBossHitPump hits;
    /// <summary>
    /// A session counts as active exactly while a ledger exists, so Clear nulling the ledger ends
    /// it.
    /// </summary>
    public static bool Active=>Ledger!=null;
    public static bool IsFixed(Battler b)=>Active&&b!=null&&b.id==RuntimeId;
    public static string DisplayName { get {
            // Falls back to the fixed name when the server name is blank or just repeats the
            // runtime id.
            if(!string.IsNullOrWhiteSpace(StartData?.bossData?.name)&&StartData.bossData.name!=RuntimeId)return StartData.bossData.name;
            return "陆青鱼";
        }}
    /// <summary>
    /// For the reporter, damage not yet sent is already subtracted, so the display leads the
    /// server: curHp 5000 with 1200 pending shows 3800. Other clients show 5000. The result is
    /// clamped to the int range and is 0 before start data exists.
    /// </summary>
    internal static int PresentedBossHp{get{
            if(StartData?.bossData==null)return 0;
            return(int)Math.Max(0,Math.Min(int.MaxValue,
                StartData.bossData.curHp-(Ledger?.Reporter==true?Ledger.PendingDamage:0)));
    }}
    public static WbBattleLedger Ledger{get;private set;}
    public static WbStart StartData{get;private set;}
    public static WorldBossClient Client{get;private set;}
    public static bool Completing{get;private set;}
    public static bool Busy{get;private set;}
    public static bool BossKilled{get;private set;}
    static GameObject[] actionObjects;
    /// <summary>
    /// Escape is allowed only in local test mode or when the start data uses rules version 2.
    /// </summary>
    public static bool CanEscape => Active
        && (WorldBossLocalTest.Active || TestRules(StartData));
    static bool TestRules(WbStart data) => data?.rulesVersion == 2;
    /// <summary>
    /// Returns false and changes nothing when the same session is accepted again, and throws when a
    /// different session is still active. Each failed validation throws before any state is
    /// touched, except a failed group build, which clears what was set up so far.
    /// </summary>
    public static bool Accept(WorldBossClient client,WbStart data,bool team,bool reporter)
    {
        if(data==null||string.IsNullOrEmpty(data.sessionId))throw new WbException(-3,"挑战会话缺失");
        if(Active){if(Ledger.SessionId==data.sessionId)return false;throw new WbException(-3,"已有挑战尚未结束");}
        var b=data.bossData;
        // Team fights must allow 20 rounds and solo fights 25. The scale must be 1 within 0.0001,
        // and curHp must lie in (0, maxHp]. maxHp must fit an int because it is cast for the
        // config.
        if(b==null||!b.isWorldBoss||!b.isFixedAttribute||Math.Abs(b.scaleMultiplier-1)>.0001f||b.maxRounds!=(team?20:25)||b.curHp<=0||b.maxHp<b.curHp||b.maxHp>int.MaxValue||b.atk<0||b.def<0)throw new WbException(-3,"BOSS参数与客户端协议不符，请联系管理员");
        var src=HotRes.LoadEnemyConfig(b.modelId);
        if(src==null)throw new WbException(-3,"BOSS模型资源缺失，请更新客户端");
        var art=WorldBossArt.Load();
        if(art==null||!art.Ready)throw new WbException(-3,"世界BOSS外观资源缺失，请更新客户端");
        // The clone stays inactive and, in play mode, survives scene loads so the config outlives
        // the scene that built the battle.
        configObject=UnityEngine.Object.Instantiate(src.gameObject);configObject.name=RuntimeId;configObject.SetActive(false);if(Application.isPlaying)UnityEngine.Object.DontDestroyOnLoad(configObject);
        var cfg=configObject.GetComponent<EnemyConfig>();cfg.id=RuntimeId;cfg.hpMax=(int)b.maxHp;cfg.atk=b.atk;cfg.def=b.def;
        cfg.exp=0;cfg.gold=0;cfg.isBoss=true;cfg.getItemList=new List<EnemyGetItem>();art.Apply(cfg);
        InitMechanics(data,cfg);
        // Set after InitMechanics, so a miss rate from the configured boss numbers is overridden
        // to zero.
        cfg.missRate=0;
        DataUtil.enemyConfigDic[RuntimeId]=cfg;
        Client=client;StartData=data;
        Ledger=new WbBattleLedger(data.sessionId,team,reporter,b.maxRounds);
        // The pump keeps working only while Ledger is still this instance, so a promotion or Clear
        // silences it.
        var acceptedLedger=Ledger;
        hits=new WorldBossHitPump(client,Ledger,()=>Ledger==acceptedLedger,r=>{
            // BossKilled is only ever ORed here, so a later report cannot revive the boss; curHp
            // takes the server's value.
            BossKilled|=r.isKilled||r.curHp<=0;StartData.bossData.curHp=r.curHp;
        });
        // Saved so Clear can restore the player's normal battle rules.
        priorNoDrop=BattleRules.NoDrop;priorTag=BattleRules.Tag;priorBanEscape=BattleParam.banEscape;
        BattleRules.NoDrop=true;BattleRules.Tag="world-boss";BattleParam.banEscape=!CanEscape;
        BattleParam.isAllLegend=false;LastResult="";finishing=suspended=BossKilled=Busy=Completing=false;
        var spec=BattleSpec.New().Add(RuntimeId,0,0f,0f);
        group=RuntimeEnemyGroup.Build(spec);
        // Ledger is already set at this point, so Clear passes its Active check and undoes the
        // registration and rule changes.
        if(group==null){Clear();throw new WbException(-3,"无法创建BOSS战场");}
        group.name="WorldBoss_"+data.sessionId;group.GetComponent<EnemyGroupConfig>().isBoss=true;
        // Cosmetic, ammo, title and vehicle skin rights come from the start data and are forwarded
        // before the fight begins.
        WorldBossRewards.BattleRightsFromServer(data.cosmeticRights,client.Now);
        WorldBossPoyingWallet.AcceptBattle(data.ammoWallets);
        WorldBossActivityRewards.BattleRights(data.cosmeticRights,data.titleRights);
        WorldBossVehicleSkins.BattleRights(data.vehicleSkinRights);
        return true;
    }
    /// <summary>
    /// 组队战斗中由本机接管伤害上报的入口：先与服务端对齐权威状态并校验，
    /// 通过后重建账本与伤害上报。迁移过程中战斗暂停；
    /// 成功时继续本地流程，失败时结束本场。
    /// </summary>
    public static async void PromoteReporter(UnityEngine.Events.UnityAction beginLocalLoop)
    {
        // Already reporting, or not a team fight, means there is nothing to take over, so the
        // local loop just continues.
        if(!Active||!Ledger.Team||Ledger.Reporter){beginLocalLoop?.Invoke();return;}
        var previous=Ledger;var bm=BattleManager.GetInstance();
        Busy=true;if(bm!=null)bm.isPause=true;
        try
        {
            var recovered=await Client.Reconnect(previous.SessionId);
            // Bails out silently if the session was cleared or replaced while awaiting.
            if(!ReferenceEquals(Ledger,previous))return;
            // The takeover is accepted only if the server names this account as reporter and is
            // not settled. Every entry must be non-null with a positive account id and
            // non-negative damage, and no account may repeat. The damage must sum to
            // confirmedDamage: 300 and 700 with confirmed 1000 pass, but a total of 1200 fails.
            if(recovered.reporterAccountId!=NetSession.AccountId||recovered.settled
                    ||recovered.damageByAccount==null
                    ||recovered.damageByAccount.Any(x=>x==null||x.accountId<=0||x.damage<0)
                    ||recovered.damageByAccount.GroupBy(x=>x.accountId).Any(g=>g.Count()>1)
                    ||recovered.damageByAccount.Sum(x=>x.damage)!=recovered.confirmedDamage)
                throw new WbException(-3,"服务端尚未确认本场接管，未继续伤害上报");
            // 接管后逐个账号补发子弹状态。
            var onlineServices=WorldBossOnlineServices.Current;
            // Requests are awaited one account at a time, so a slow reply delays the takeover.
            if(onlineServices!=null&&onlineServices.Live)
                foreach(long accountId in recovered.damageByAccount.Select(x=>x.accountId))
                    await onlineServices.Poying("ammo-state","",1,previous.SessionId,accountId,null);
            if(!ReferenceEquals(Ledger,previous))return;
            hits?.Stop();
            // The new ledger is built from the recovered state as a team reporter with a 20-round
            // limit, and it becomes the new generation token.
            Ledger=new WbBattleLedger(previous.SessionId,true,true,20,recovered);
            var book=Ledger;
            hits=new WorldBossHitPump(Client,book,()=>Ledger==book,r=>{
                // The new pump continues from the server's acknowledged sequence so confirmed hits
                // are not sent again.
                BossKilled|=r.isKilled||r.curHp<=0;StartData.bossData.curHp=r.curHp;},recovered.ackedSeq);
            // The tally is rebuilt from the server's confirmed figures, one entry per account
            // keyed "<accountId>:confirmed".
            BattleDamageTally.Reset();
            foreach(var a in recovered.damageByAccount)
                BattleDamageTally.Correct(a.accountId+":confirmed",a.damage);
            StartData.bossData.curHp=recovered.bossCurHp;BossKilled=recovered.bossCurHp<=0;
            if(bm!=null)
            {
                bm.turnNum=recovered.rounds;
                // Boss hp on the battler is clamped to int because the server value is wider.
                foreach(var c in bm.battlers)if(IsFixed(c))c.enemyHp=(int)Math.Min(int.MaxValue,recovered.bossCurHp);
            }
            Busy=false;if(bm!=null)bm.isPause=false;
            // A boss already dead or a 20-round limit already reached ends the fight instead of
            // resuming the loop.
            if(BossKilled&&bm!=null){Finish(bm,true,true,"BOSS已被击败！");return;}
            if(recovered.rounds>=20&&bm!=null){Finish(bm,true,false,"已完成20回合挑战");return;}
            beginLocalLoop?.Invoke();
        }
        catch(Exception e)
        {
            // 只有当前账本代次可以结束本次接管；账本失效后的迟滞回调
            // 不打开面板也不发送结算。
            if(ReferenceEquals(Ledger,previous))
            {
                Busy=false;Fail(e);
                if(bm!=null){bm.isPause=false;Finish(bm,true,false,"接管未确认，本场停止补报，请查询累计记录");}
            }
        }
    }
    public static GameObject EnemyGroup=>group;
    /// <summary>
    /// The energy appearance is attached to every battler passed in; everything after the IsFixed
    /// check applies only to the boss.
    /// </summary>
    public static void ApplyFixed(Battler b)
    {
        WorldBossEnergyScene.AttachAppearance(b);
        if(!IsFixed(b))return;
        if(Ledger.Team&&b.GetComponent<WorldBossTeamPresence>()==null)
            b.gameObject.AddComponent<WorldBossTeamPresence>();
        // Level, affix and cycle modifiers are cleared so the boss keeps exactly the server's
        // stats.
        b.legendLevel=0;b.legendAffixId=null;b.zhoumuNum=0;
        b.enemyHpMax=(int)StartData.bossData.maxHp;b.enemyHp=(int)StartData.bossData.curHp;
        b.battlerName=DisplayName;
        var ap=b.GetComponent<WorldBossAppearance>();if(ap==null)ap=b.gameObject.AddComponent<WorldBossAppearance>();
        ap.Configure(b,WorldBossArt.Load());
    }
    /// <summary>
    /// Damage is attributed to the account that owns the acting unit. If no owner is registered,
    /// the damage is dropped and the ledger is marked uncertain, which stops later round and end
    /// reports.
    /// </summary>
    static void QueueBodyDamage(int amount,Battler actor)
    {
        var bm=BattleManager.GetInstance();
        // 本地测试没有真实队伍登记，为伤害单位登记固定测试账号。
        if(WorldBossLocalTest.Active&&!SaveManager.OnlineMode&&actor!=null)
            TeamBattleClient.RegisterUnit(actor,999000001L);
        long owner;
        if(!TeamBattleClient.TryOwnerOf(actor,out owner))
        {
            Debug.LogWarning("[WorldBoss] 伤害单位缺少owner登记："+(actor==null?"null":actor.id));
            Ledger.MarkUncertain();
            return;
        }
        // Tally key is owner plus actor id, e.g. owner 42 with actor "tankA" gives "42:tankA".
        string actorId=owner+":"+(actor.actorStat?.id??actor.id);
        BattleDamageTally.Add(actorId,amount);
        // Round numbers below 1 are raised to 1, and round 1 is used when no battle manager
        // exists.
        hits?.Add(bm==null?1:Math.Max(1,bm.turnNum),amount,actorId);
    }
    public static void NoteDamage(Battler target,Battler attacker,int damage)
    {
        if(!IsFixed(target)||(attacker!=null&&attacker.battlerTeam==target.battlerTeam))return;
    }
    /// <summary>
    /// Pushes for other activities, or arriving with no session, are ignored.
    /// </summary>
    public static void NoteState(WbStatePush state,long activityId)
    {
        if(!Active||state==null||state.activityId!=activityId)return;
        // Status 4 aborts the session before combat and cancels any kill.
        if(state.status==4)
        {
            Ledger.AbortBeforeCombat();BossKilled=false;
            return;
        }
        // Status 2 or a server hp at or below zero marks the boss as killed.
        if(state.status==2||state.curHp<=0)BossKilled=true;
        if(StartData?.bossData!=null)
        {
            // 有待上报伤害的队长保留本机血量展示；否则以服务端血量为上限。
            if(!Ledger.Reporter||Ledger.PendingDamage==0)
            {
            // Hp only moves down: local 5000 with server 4200 becomes 4200, but server 6000 leaves
            // it at 5000.
            StartData.bossData.curHp=Math.Max(0,Math.Min(StartData.bossData.curHp,state.curHp));
            var bm=BattleManager.GetInstance();
            // The battler keeps at least 1 hp here so the display never kills the boss; death is
            // applied by BeforeCheckDeath.
            if(bm!=null)foreach(var b in bm.battlers.Where(IsFixed))b.enemyHp=(int)Math.Max(1,Math.Min(int.MaxValue,StartData.bossData.curHp));
        }
        }
    }
    /// <summary>
    /// Only the reporter zeroes the boss hp, and only after a confirmed kill, so the following
    /// death check ends the battle for it.
    /// </summary>
    public static void BeforeCheckDeath(BattleManager bm)
    {
        if(!Active)return;
        if(Ledger.Aborted){Finish(bm,true,false,"活动已中止，本次挑战结束");return;}
        if(!BossKilled||!Ledger.Reporter)return;
        foreach(var b in bm.battlers)if(IsFixed(b))b.enemyHp=0;
    }
    /// <summary>
    /// Non-reporters just resume, except a team member in host mode whose leader has stopped
    /// reporting, which ends the fight.
    /// </summary>
    public static void RoundEnd(BattleManager bm,int round,UnityEngine.Events.UnityAction resume)
    {
        if(!Active){resume();return;}
        if(Ledger.Aborted){Finish(bm,true,false,"活动已中止，本次挑战结束");return;}
        if(!Ledger.Reporter)
        {
            if(Ledger.Team&&TeamBattleClient.IsHostMode)
                Finish(bm,true,false,"队长已离线，本次挑战结束，请查询累计记录");
            else resume();
            return;
        }
        // Mechanics advance and are broadcast before the round is reported, so teammates see the
        // new round state.
        Mechanics.EndRound();BroadcastMechanics(bm);
        bm.StartCoroutine(ReportRound(bm,round,resume));
    }
    /// <summary>
    /// Flushes queued hits and confirms the round with the server, then decides whether to end,
    /// wait or resume. The battle stays paused throughout, and any change of ledger abandons the
    /// coroutine.
    /// </summary>
    static System.Collections.IEnumerator ReportRound(
        BattleManager bm,int round,UnityEngine.Events.UnityAction resume)
    {
        // A report already running, or a finish in progress, makes this call a no-op.
        if(Busy||finishing)yield break;
        Busy=true;bm.isPause=true;var ledger=Ledger;
        var drain=hits?.Drain()??Task.CompletedTask;
        while(!drain.IsCompleted){if(!ReferenceEquals(Ledger,ledger))yield break;yield return null;}
        if(!ReferenceEquals(Ledger,ledger))yield break;
        while(ReferenceEquals(Ledger,ledger)&&suspended&&Ledger.Uncertain&&!finishing)yield return null;
        if(finishing){Busy=false;yield break;}
        if(!ReferenceEquals(Ledger,ledger))yield break;
        // An uncertain ledger skips the round confirmation entirely, so nothing is replayed.
        if(!Ledger.Uncertain&&!Ledger.Aborted&&Ledger.Reporter)
        {
            var task=Client.CompleteRound(Ledger.SessionId,round);
            while(!task.IsCompleted){
                if(!ReferenceEquals(Ledger,ledger))yield break;
                yield return null;
            }
            if(task.IsFaulted||task.IsCanceled)Fail(task.Exception);
            else try{
                    // The server's session damage must equal the local total, otherwise the ledger
                    // becomes uncertain through Fail.
                    if(task.Result.sessionDamage!=Ledger.TotalDamage)
                        throw new WbException(-3,"回合伤害尚未核对");
                    Ledger.CompleteBoundary(round);
                }catch(Exception e){Fail(e);}
        }
        Busy=false;
        // Uncertainty is checked before the kill and the round limit, so an unconfirmed report
        // ends the fight even if the boss fell.
        if(Ledger.Uncertain)
        {Finish(bm,true,false,"伤害提交未确认，本次不重复提交，请查询个人记录");yield break;}
        if(BossKilled){bm.CheckDeath(()=>Finish(bm,true,true,"BOSS已被击败！"));yield break;}
        if(Ledger.ReachedRoundLimit(round)){Finish(bm,true,false,"已完成挑战回合");yield break;}
        // When suspended, the resume callback is stored for Resume instead of running now.
        bm.isPause=suspended;if(!suspended)resume();else pendingResume=resume;
    }
    /// <summary>
    /// Marks the ledger uncertain so nothing is resent; it only logs and does not retry.
    /// </summary>
    static void Fail(Exception e){Ledger?.MarkUncertain();Debug.LogWarning("[WorldBoss] 上报失败，禁止重放："+(e?.Message??"连接中断"));}
    /// <summary>
    /// Returns false only when inactive or already completing; a repeat call during finishing
    /// returns true without starting another routine.
    /// </summary>
    public static bool Finish(BattleManager bm,bool alive,bool win,string reason)
    {if(!Active||Completing)return false;if(!finishing){finishing=true;bm.StartCoroutine(FinishRoutine(bm,alive,win,reason));}return true;}
    /// <summary>
    /// True if any member of the saved team order has hp above zero; a missing save or team counts
    /// as dead.
    /// </summary>
    internal static bool LocalPartyAlive()
    {
        var data=SaveManager.GetSavePlayer();
        var team=data?.GetTeamOrderList();
        if(team==null)return false;
        foreach(var a in team)if(a!=null&&a.hp>0)return true;
        return false;
    }
    /// <summary>
    /// The alive argument is replaced by the local party check. The routine waits for any running
    /// report and drains the pump before the one end request is attempted.
    /// </summary>
    static System.Collections.IEnumerator FinishRoutine(BattleManager bm,bool alive,bool win,string reason)
    {
        bm.isPause=true;
        bm.EndCommandPhase();
        alive=LocalPartyAlive();
        var ledger=Ledger;
        while(Busy){if(!ReferenceEquals(Ledger,ledger))yield break;yield return null;}
        if(!ReferenceEquals(Ledger,ledger))yield break;
        var drain=hits?.Drain()??Task.CompletedTask;
        while(!drain.IsCompleted){if(!ReferenceEquals(Ledger,ledger))yield break;yield return null;}
        if(!ReferenceEquals(Ledger,ledger))yield break;
        LastResult=reason+"\n本场有效伤害："+Ledger.TotalDamage.ToString("N0");
        // The end request is sent only when BeginEnd on the ledger agrees; the damage is the local
        // total up to the last reported round.
        if(Ledger.BeginEnd())
        {
            var task=Client.EndWithRecovery(Ledger.SessionId,Ledger.ReportedRound,Ledger.TotalDamage,0);
            while(!task.IsCompleted){if(!ReferenceEquals(Ledger,ledger))yield break;yield return null;}
            if(!ReferenceEquals(Ledger,ledger))yield break;
            // A failed end call is not retried; the ledger is marked uncertain and the player is
            // told to check records.
            if(task.IsFaulted||task.IsCanceled){Ledger.MarkUncertain();LastResult+="\n结算未确认，请查询个人记录和邮件，勿重复领取。";}
            else{var end=task.Result;BossKilled|=end.isBossKilled;
                LastResult+="\n本次宝箱："+end.chestGranted+"\n累计单人："+end.soloDamage.ToString("N0")+"\u3000组队："+end.teamDamage.ToString("N0");
            }
        }
        else if(Ledger.Team&&!Ledger.Reporter&&!Ledger.Aborted)
            LastResult=reason;
        if(Ledger.Uncertain&&!string.IsNullOrEmpty(hits?.Error))LastResult+="\n"+hits.Error;
        if(Ledger.Uncertain)LastResult+="\n网络结果未确认，未重发伤害或结算。";
        // An abort overrides every other outcome and message.
        if(Ledger.Aborted){BossKilled=false;win=false;LastResult="活动已中止，本次挑战结束\n已提交伤害可在个人记录查询。";}
        if(Ledger.Reporter&&Ledger.Team)TeamBattleClient.BroadcastEnd(BossKilled||win,alive);
        // Completing is set before the battle end callback, so any later Finish call returns
        // false.
        BattleMsgPanel.GetInstance().Open(LastResult,true,()=>{Completing=true;bm.OnBattleEnd(alive,BossKilled||win);},true);
    }
    /// <summary>
    /// Pauses the battle; ReportRound holds its resume callback until Resume runs.
    /// </summary>
    public static void Suspend(){if(!Active)return;suspended=true;var bm=BattleManager.GetInstance();if(bm!=null)bm.isPause=true;}
    /// <summary>
    /// 暂停后恢复：只在重连回执仍与当前账本处于同一sessionId代次、
    /// 且canResume明确为true（或回执没有该字段而battleState为InBattle）时才恢复输入；
    /// 其他情况结束当前挑战。
    /// </summary>
    public static async Task Resume()
    {
        if(!Active)return;
        var ledger=Ledger;
        // 先排空已发出的伤害上报；账本失效后不恢复输入。
        if(hits!=null)await hits.Drain();
        if(!ReferenceEquals(Ledger,ledger))return;
        var state=await Client.Reconnect(ledger.SessionId);
        if(!ReferenceEquals(Ledger,ledger))return;
        // A reply for another session means this one ended elsewhere, so the ledger is marked
        // uncertain and the fight finishes.
        if(state.sessionId!=ledger.SessionId)
        {ledger.MarkUncertain();var endBm=BattleManager.GetInstance();if(endBm!=null)Finish(endBm,true,BossKilled,"挑战已结束，请查询累计记录");return;}
        BossKilled|=state.bossCurHp<=0;
        // The pump is recovered only when the reply carries canResume; a recovery failure marks
        // the ledger uncertain.
        if(state.canResume.HasValue&&hits!=null)
        {
            try{hits.Recover(state);await hits.Drain();}
            catch(Exception e){Fail(e);}
            if(!ReferenceEquals(Ledger,ledger))return;
        }
        var bm=BattleManager.GetInstance();if(bm==null)return;
        if(ledger.Uncertain||(!(state.canResume==true||(state.canResume is null&&state.battleState=="InBattle"))))
        {Finish(bm,true,BossKilled,"挑战已结束，请查询累计记录");return;}
        suspended=false;bm.isPause=false;var resume=pendingResume;pendingResume=null;resume?.Invoke();
    }
    public static void ForgetResult()
        => LastResult="";
    /// <summary>
    /// Does nothing when no session is active. Otherwise it stops the pump, restores the saved
    /// rules and destroys the cloned config and group, immediately when not in play mode.
    /// </summary>
    public static void Clear()
    {
        if(!Active)return;
        hits?.Stop();hits=null;BattleRules.NoDrop=priorNoDrop;BattleRules.Tag=priorTag;BattleParam.banEscape=priorBanEscape;
        DataUtil.enemyConfigDic.Remove(RuntimeId);
        if(configObject!=null)if(Application.isPlaying)UnityEngine.Object.Destroy(configObject);else UnityEngine.Object.DestroyImmediate(configObject);
        if(group!=null)if(Application.isPlaying)UnityEngine.Object.Destroy(group);else UnityEngine.Object.DestroyImmediate(group);
        WorldBossBreakBenefits.Clear();
        Mechanics=null;actionObjects=null;HitText="";
        group=null;configObject=null;Ledger=null;StartData=null;Client=null;
        BossKilled=finishing=suspended=Completing=Busy=false;pendingResume=null;
    }
    /// <summary>
    /// Deals fixed body damage of at most 1000, limited by the hp not yet covered by pending
    /// damage: curHp 1500 with 800 pending deals 700, and curHp 5000 with nothing pending deals
    /// 1000.
    /// </summary>
    internal static void ApplyBreakShock(Battler target,Battler actor)
    {
        int cap=(int)Math.Min(1000L,Math.Max(0,StartData.bossData.curHp-Ledger.PendingDamage));
        if(cap<=0)return;
        QueueBodyDamage(cap,actor);
        actor.causeDamageThisBigTurn+=cap;
        BattleFloatEvent.Emit(target,cap,3,false);
        // Broadcast as kind 3, the body damage kind, with the current shield and property.
        TeamBattleClient.BroadcastWorldBossHit(target,actor,cap,3,Mechanics.Shield,(int)Mechanics.Property);
    }
    public static WorldBossMechanics Mechanics{get;private set;}
    /// <summary>
    /// Slot keys take the form "&lt;who&gt;/&lt;hole&gt;" and are matched against the mechanics'
    /// disabled slots.
    /// </summary>
    static string SlotKey(Battler actor,int hole)=>TeamBattleClient.WhoOf(actor)+"/"+hole;
    /// <summary>
    /// Negative statuses cannot be applied to the boss.
    /// </summary>
    public static bool BlocksStatus(Battler target,string id)
    {
        return IsFixed(target)
            &&WorldBossMechanics.IsNegative(id);
    }
    public static bool IsActorFrozen(Battler actor)
        => Active&&Mechanics!=null&&Mechanics.IsFrozen(TeamBattleClient.WhoOf(actor));
    /// <summary>
    /// Shows the freeze visual on player battlers that are frozen and lack it, and ends it on those
    /// no longer frozen.
    /// </summary>
    static void UpdateFreezeVisuals(BattleManager bm)
    {
        if(bm==null)return;
        foreach(Battler actor in bm.battlers.Where(b=>b!=null&&b.battlerTeam==BattlerTeam.Player))
        {
            var visual=actor.GetComponent<WorldBossFreezeVisual>();
            if(IsActorFrozen(actor))
            {
                if(visual==null)WorldBossFreezeVisual.Show(actor);
            }
            else if(visual!=null)
                visual.End();
        }
    }
    /// <summary>
    /// A tank weapon is checked by its hole index and tank ammo by hole 0; other commands, and
    /// actors without a tank, are never disabled.
    /// </summary>
    public static bool IsWeaponDisabled(BattleCommand command)
    {
        if(!Active||Mechanics==null||command?.user?.tankStat==null)return false;
        int hole;
        if(command.originType==BattleCommanType.TankWeapon)hole=command.holeIndex;
        else if(command.originType==BattleCommanType.TankAmmo)hole=0;
        else return false;
        return Mechanics.IsDisabled(SlotKey(command.user,hole));
    }
    /// <summary>
    /// Mechanics are seeded from the server's battle seed so each client derives the same sequence.
    /// Resistances and start buffs are zeroed before configured numbers may override them.
    /// </summary>
    static void InitMechanics(WbStart data,EnemyConfig cfg)
    {
        Mechanics=new WorldBossMechanics(data.battleSeed,data.bossData.maxRounds);
        HitText="";
        cfg.commandTimers=4;cfg.shiled=0;cfg.defFire=cfg.defIce=cfg.defElectricity=cfg.defSound=cfg.defGas=cfg.defLaser=0;cfg.startBuff=new List<StringIntConfig>();
        var numbers=WorldBossPreludeSettings.Load()?.boss;
        if(numbers!=null&&numbers.configured)numbers.ApplyDetails(cfg);
        actionObjects=new GameObject[4];cfg.enemyActionObj=new List<GameObject>();
        // Four action objects are created, indexed 0 to 3 to match the action numbers handled by
        // ExecuteBossAction.
        for(int i=0;i<4;++i)
        {
            var go=new GameObject("WorldBossAction_"+i);go.transform.SetParent(cfg.transform);
            var marker=go.AddComponent<WorldBossBossAction>();marker.action=i;
            actionObjects[i]=go;cfg.enemyActionObj.Add(go);
        }
    }
    /// <summary>
    /// Every client gets the HUD, but only the reporter advances the mechanics and broadcasts the
    /// new round.
    /// </summary>
    public static void BeginRound(BattleManager bm,int round)
    {
        if(!Active||Mechanics==null)return;
        if(bm.GetComponent<WorldBossBattleHud>()==null)bm.gameObject.AddComponent<WorldBossBattleHud>();
        if(!Ledger.Reporter||!Mechanics.BeginRound(round))return;
        WorldBossBreakBenefits.BeginRound(round);
        UpdateFreezeVisuals(bm);
        HitText="本回合需要"+StringUtil.GetAttackProperty(Mechanics.Property)+"属性破盾";
        BroadcastMechanics(bm);
    }
    /// <summary>
    /// Reads the action list from the end: index 0 returns the object for Actions[3].
    /// </summary>
    internal static GameObject QueuedAction(int index)=>actionObjects[Mechanics.Actions[3-index]];
    /// <summary>
    /// Snapshots the reporter's shield, property, disabled and frozen slots and break benefits into
    /// one frame that teammates apply through ReceiveMechanics.
    /// </summary>
    internal static void BroadcastMechanics(BattleManager bm)
    {
        if(!Active||!Ledger.Reporter)return;
        if(bm==null)return;
        Battler boss=bm.battlers.FirstOrDefault(IsFixed);
        var frame=new WbMechanicFrame{sessionId=Ledger.SessionId,round=Mechanics.Round,
            shield=Mechanics.Shield,property=(int)Mechanics.Property,
            slots=Mechanics.Disabled.Keys.ToArray(),until=Mechanics.Disabled.Values.ToArray(),
            frozen=Mechanics.Frozen.Keys.ToArray(),
            freezeUntil=Mechanics.Frozen.Values.ToArray()};
        var benefit=Mechanics.Benefits;frame.benefitKind=(int)benefit.Kind;
        frame.benefitPhase=benefit.CommandPhase;frame.benefitRevision=benefit.Revision;
        frame.benefitBreaker=benefit.Breaker;frame.benefitExtraActor=benefit.ExtraActor;
        frame.benefitBarrage=benefit.BarragePending;
        WorldBossBreakBenefits.PutRecovery(frame);
        TeamBattleClient.BroadcastAct(boss,"worldBossState",
            UnityEngine.JsonUtility.ToJson(frame),null,1,0);
    }
    public static void ReceiveMechanics(string json)
    {
        if(!Active||Ledger.Reporter)return;
        var f=UnityEngine.JsonUtility.FromJson<WbMechanicFrame>(json);
        // The frame is dropped if it is for another session or an older round, or outside the
        // ledger's rounds. It is also dropped if its property is outside 1-6, its shield is not 0
        // or 1, or its slot arrays are missing or mismatched.
        if(f==null||f.sessionId!=Ledger.SessionId||f.round<Mechanics.Round||f.round<1||!Ledger.AllowsRound(f.round)||f.property<1||f.property>6
            ||f.shield<0||f.shield>1||f.slots==null||f.until==null
            ||f.slots.Length!=f.until.Length)return;
        // Break benefits must restore first; if they refuse, the rest of the frame is not applied.
        if(!Mechanics.Benefits.Restore(f.round,f.benefitKind,f.benefitBreaker,f.benefitExtraActor,
            f.benefitPhase,f.benefitRevision,f.benefitBarrage))return;
        Mechanics.Restore(f.round,f.shield,(AttackProperty)f.property);
        Mechanics.Disabled.Clear();
        var bm=BattleManager.GetInstance();
        if(bm!=null&&bm.GetComponent<WorldBossBattleHud>()==null)bm.gameObject.AddComponent<WorldBossBattleHud>();
        for(int i=0;i<f.slots.Length;++i)Mechanics.Disabled[f.slots[i]]=f.until[i];
        Mechanics.Frozen.Clear();
        // A freeze is kept only if it lasts until the next round, so stale or malformed entries
        // are discarded.
        if(f.frozen!=null&&f.freezeUntil!=null&&f.frozen.Length==f.freezeUntil.Length)
            for(int i=0;i<f.frozen.Length;++i)
                if(!string.IsNullOrEmpty(f.frozen[i])&&f.freezeUntil[i]==f.round+1)
                    Mechanics.Frozen[f.frozen[i]]=f.freezeUntil[i];
        UpdateFreezeVisuals(bm);WorldBossBreakBenefits.ReceiveRecovery(f);
    }
    /// <summary>
    /// Mirrors a reporter's hit on a teammate and returns the hit text, or an empty string for
    /// invalid payloads.
    /// </summary>
    public static string ReceiveHit(DamagePayload p)
    {
        if(!Active||Ledger.Reporter||p.wbKind<1||p.wbKind>6||p.wbProperty<1||p.wbProperty>6
            ||p.wbShieldHp<0||p.wbShieldHp>1)return "";
        Mechanics.Restore(Mechanics.Round,p.wbShieldHp,(AttackProperty)p.wbProperty);
        if(p.wbKind==3)
        {
            // Only kind 3 carries boss hp. It is applied when within [0, maxHp] and only lowers
            // the local value, leaving the battler at least 1 hp.
            if(StartData?.bossData!=null&&p.hp>=0&&p.hp<=StartData.bossData.maxHp)
            {
                StartData.bossData.curHp=Math.Min(StartData.bossData.curHp,p.hp);
                var bm=BattleManager.GetInstance();var boss=bm?.battlers.FirstOrDefault(IsFixed);
                if(boss!=null)boss.enemyHp=Math.Max(1,(int)Math.Min(int.MaxValue,StartData.bossData.curHp));
            }
        }
        if(p.wbKind<=3)
        {
            var bm=BattleManager.GetInstance();
            var boss=bm?.battlers.FirstOrDefault(IsFixed);
            // Impact is played for kinds 1 to 3, flagged true for anything but body damage.
            boss?.GetComponent<WorldBossAppearance>()?.Impact(p.wbKind!=3);
        }
        HitText=HitMessage(p.wbKind,p.dmg,p.wbShieldHp);
        return HitText;
    }
    public static string LastResult{get;private set;}="";
    public static string HitText{get;private set;}="";
    /// <summary>
    /// Kinds: 6 breaks the shield only, 5 misses, 3 is body damage, 2 is a wrong property, 1 breaks
    /// the shield; anything else is immune or limited to weapon attacks.
    /// </summary>
    static string HitMessage(int kind,int damage,int shield)
    {
        switch(kind)
        {case 6:return "本次攻击仅破盾";
         case 5:return "攻击未命中";
         case 3:return "本体伤害 "+damage;
         case 2:return "属性不符";
         case 1:return "护盾击破！";
         default:return "免疫异常／仅限武器攻击";}
    }
    /// <summary>
    /// Eligible means a player's attack with a known item: a human weapon for actors without a
    /// tank, otherwise a tank main, second, special or ammo item.
    /// </summary>
    public static bool EligibleWeaponAttack(BattleCommand command)
    {
        var user=command?.user;
        ItemData item;
        if(user==null||user.battlerTeam!=BattlerTeam.Player||command.itemInstance==null
            ||!DataUtil.TryGetItemData(command.itemInstance.id,out item))return false;
        return user.tankStat==null?item.itemType==ItemType.HumanWeapon
            :item.itemType==ItemType.TankMain||item.itemType==ItemType.TankSecond
                ||item.itemType==ItemType.TankSpecial||item.itemType==ItemType.TankAmmo;
    }
    /// <summary>
    /// Returns false for non-boss targets so normal damage handling runs. When aborted or not
    /// reporting, the hit is absorbed and done is called. Otherwise the reporter computes the hit
    /// kind, queues the damage and broadcasts it.
    /// </summary>
    public static bool HandleHit(DamageInput hit,System.Action done)
    {
        if(!IsFixed(hit.defer))return false;
        if(Ledger.Aborted){done?.Invoke();return true;}
        if(!Ledger.Reporter){done?.Invoke();return true;}
        var command=hit.bc;
        bool eligible=EligibleWeaponAttack(command);
        int kind;var property=DataUtil.GetAttackTypeByDamageType(hit.type);
        var numbers=WorldBossPreludeSettings.Load()?.boss;
        int raw=numbers!=null&&numbers.configured?numbers.ElementDamage(hit.damage,property):hit.damage;
        var services=WorldBossOnlineServices.Current;
        if(services?.Live==true&&services.ActivityRulesReady&&services.Energy!=null)
        {   // 按服务端能量里程碑提升伤害。
            int milestone=WorldBossPhaseTwoRules.Milestone(services.Energy.energy,services.Energy.fullEnergy);
            // The milestone adds percent damage in long arithmetic: raw 1000 with milestone 20
            // becomes 1200, capped at int max.
            raw=(int)Math.Min(int.MaxValue,(long)raw*(100+milestone)/100);
        }
        int final=Mechanics.Hit(raw,property,eligible,command,out kind,hit.isMiss);
        if(kind==3)
        {
            // Body damage is capped at the hp left after pending damage: curHp 3000 with 2500
            // pending turns 800 into 500.
            final=(int)Math.Min((long)final,Math.Max(0,StartData.bossData.curHp-Ledger.PendingDamage));
            if(final>0)BattleHitReaction.Commit(hit);
            QueueBodyDamage(final,hit.atker);
            if(hit.atker!=null)hit.atker.causeDamageThisBigTurn+=final;
            BattleFloatEvent.Emit(hit.defer,final,3,hit.isBaoji,hit.isSuperCritical);
        }
        HitText=kind==5?"攻击未命中":HitMessage(kind,final,Mechanics.Shield);
        if(kind<=3)hit.defer.GetComponent<WorldBossAppearance>()?.Impact(kind!=3);
        TeamBattleClient.BroadcastWorldBossHit(hit.defer,hit.atker,final,kind,
            Mechanics.Shield,(int)Mechanics.Property,hit.isBaoji,hit.isSuperCritical);
        if(kind==2||kind==4)WorldBossBattleHud.FloatText(hit.defer,
            kind==2?"属性不符":"免疫异常");
        else if(kind==1)WorldBossBattleHud.FloatText(hit.defer,"破盾");
        if(kind==1)
        {
            string bonus=WorldBossBreakBenefits.OnBreak(BattleManager.GetInstance(),hit.atker,hit.defer);
            if(!string.IsNullOrEmpty(bonus))HitText+="\n"+bonus;
        }
        var panel=BattleMsgPanel.GetInstance();
        // Without a panel, done runs at once; otherwise it runs when the panel closes.
        if(panel==null){done?.Invoke();}
        else panel.Open(HitText,false,()=>done?.Invoke(),false);
        return true;
    }
    /// <summary>
    /// Action 0 ends the player phase and announces the shield, action 1 freezes a random actor,
    /// action 2 is a single strong hit, and any other value is a group attack. done runs after the
    /// chosen branch.
    /// </summary>
    internal static System.Collections.IEnumerator ExecuteBossAction(BattleCommand command,int action,UnityAction done)
    {
        var bm=BattleManager.GetInstance();
        if(action==0)
        {
            Mechanics.EndPlayerPhase();BroadcastMechanics(bm);
            bool ready=false;
            BattleMsgPanel.GetInstance().Open(Mechanics.Shield==0?"本回合属性护盾已被击破":
                "属性护盾已展开（"+StringUtil.GetAttackProperty(Mechanics.Property)+"）",true,()=>ready=true,false);
            while(!ready)yield return null;
        }
        else if(action==1)
        {
            // Only living, unfrozen player actors can be frozen.
            var living=bm.battlers.Where(b=>b.battlerTeam==BattlerTeam.Player
                &&b.actorStat!=null&&b.GetHp()>0&&!IsActorFrozen(b)).ToArray();
            string status="没有可冻结的角色";
            if(living.Length>0)
            {
                var target=living[UnityEngine.Random.Range(0,living.Length)];
                command.targets=new List<Battler>{target};
                TeamBattleClient.BroadcastAct(command.user,"worldBossCast","2",
                    command.targets,1,0);
                // The skill visual plays before the freeze is recorded and shown.
                yield return WorldBossSkillVisual.Play(command.user,new[]{target},2);
                Mechanics.Freeze(TeamBattleClient.WhoOf(target));
                WorldBossFreezeVisual.Show(target);
                status=target.GetBattlerName()+"被冻结，下回合开始时自动解除";
            }
            BroadcastMechanics(bm);
            bool ready=false;
            BattleMsgPanel.GetInstance().Open(status,true,()=>ready=true,false);
            while(!ready)yield return null;
        }
        else
        {
            var targets=bm.battlers.Where(b=>b.battlerTeam==BattlerTeam.Player&&b.GetHp()>0).ToList();
            if(action==2&&targets.Count>0)
                targets=new List<Battler>{targets[UnityEngine.Random.Range(0,targets.Count)]};
            command.targets=targets;command.atkFix=command.user.GetEnemyAtk();
            bool ready=false;
            BattleMsgPanel.GetInstance().Open(action==2?"BOSS发动强力单体攻击！":"BOSS发动群体攻击！",true,()=>ready=true,false);
            while(!ready)yield return null;
            // 强力单体用技能0；群体攻击按回合奇偶在技能3与1之间切换。
            int skill=action==2?0:(Mechanics.Round%2==1?3:1);
            TeamBattleClient.BroadcastAct(command.user,"worldBossCast",skill.ToString(),
                targets,1,0);
            yield return WorldBossSkillVisual.Play(command.user,targets,skill);
            foreach(var t in targets)
            {
                bool hitDone=false;var di=new DamageInput(command,t,DamageType.Normal);
                // The strong single attack triples the computed damage.
                if(action==2)di.damage*=3;
                // Targets are resolved one at a time, waiting for each hit to finish before the
                // next.
                ActionUtil.HandleDamageCommon(command.user,t,null,false,di,()=>hitDone=true);
                while(!hitDone)yield return null;
            }
        }
        done();
    }
}
}
