/*
 * Drives one battle scene from a single MonoBehaviour instance. Start resets per-battle tallies
 * and places local and teammate player units. It then builds enemies from one of three sources:
 * the host's roster on a participant, the PvP opponent's saved team, or the enemy-group prefab.
 * The host or solo side plays the intro and opens command windows; a participant hides the roster
 * enemies, reveals them in groups and waits for the host; a viewer only waits for server
 * broadcasts. Each command window has a countdown that auto-commands idle units on timeout. Each
 * defeated enemy feeds experience, gold, drops and proof records once per death.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 战斗的主干：单例、开场布阵、出招阶段（点名 / 读秒 / 托管）、远端镜像敌人的逐个入场、击倒结算。
/// 指令派发、回合尾、胜负结算等分在其余几个 partial 里。
/// </summary>
public partial class BattleManager : MonoBehaviour
{
    // ───────────── 场景里挂好的引用 ─────────────
    public Camera battleCamera;
    public RawImage battleCanvas;          // 战斗相机画到 RenderTexture，再由这张 RawImage 显示
    public GameObject battlerParent;       // 下挂 PlayerGroup（4 个玩家位）与 EnemyGroup（开场时由敌群预制体生成）
    public Material[] whiteMatArr;         // 受击闪白：[0]=还原 [1]=闪白
    public Material deadBossMat;           // BOSS 熔化材质（_CutoffHeight）
    public Action_PlayerEmpty playerEmptyAction;  // 空手攻击的演出

    // ───────────── 回合 / 状态 ─────────────
    public int turnNum;
    public bool isPause;                   // 暂停输入与读秒（世界 BOSS 上报 / 挂起时）
    internal int playerInitCount;

    /// <summary>观众端：本场交给战斗服推演，本机只演服务端播报。</summary>
    internal static bool ViewerMode => HunterMirrorBattle.MirrorBattleGate.Active && !HunterMirrorBattle.MirrorBattleGate.Settled;

    /// <summary>本场胜负由别处决定（战斗服 / 组队主机），本机不自行加波、不自行判终局。</summary>
    internal static bool ServerDrivenMode => ViewerMode || (TeamBattleClient.RemoteSyncMode && !TeamBattleClient.IsHostMode);

    /// <summary>上一场是否友好对战（回世界后 GameManager 据此决定要不要走全灭复活）。</summary>
    internal static bool LastBattleFriendly;

    private const float DefaultIdleTimeoutSec = 20f;      // 每个出招窗的默认时长（RuntimeTuning 未开时）
    private const float RemoteJoinGateWaitSec = 10f;      // 走位动画的步数（GoToPosCouroutine）
    private const float MatePlaybackAbortAfterSec = 75f;  // 等队友播完的总时限
    private const float FlowGuardSec = 20f;               // 组队时演出链多久没动静就放行卡住的确认框

    private static bool _replayOnly;                      // 只演演出、不碰账（看战端复播）
    private static GameObject _pickDecidedGroup;           // 本场敌群（DecideEnemyPick 定下的那一组）
    private static List<GameObject> _defaultEnemyActions;  // 敌群缺动作配置时的兜底招式

    private BattleCommand _executingCommand;
    private int _flowCmdSeq;
    private bool _roundExecuting;
    private bool _roundTailPending;
    private bool _settleStarted;
    private bool _battleEndStarted;
    private bool _endBroadcastToMates;
    private List<(Battler, List<BattleCommand>)> wbHeldEnemyCommands;
    private Battler _lastProbedTargets;
    private float _tokenMismatchSec;

    // 出招读秒
    private bool _phaseTimerActive;
    /// <summary>
    /// Seconds left in the current window, counted down with unscaled time in TickIdleTimer; at
    /// zero or below OnPhaseTimeout runs.
    /// </summary>
    private float _phaseRemain;
    private bool _phaseRemoteTurn;
    private Battler _idleBattler;
    private bool _idleTimedOut;
    private float _serverDeadlineAt;

    // 右上角提示
    private TMPro.TextMeshProUGUI _idleTip;
    private float _idleTipTimer;
    private bool _tipOn;
    private bool _tipExecuting;
    private float _tipExecElapsed;
    private bool _tipWaitRemote;
    private string _waitMateTipText;
    private float _waitMateTipTimer;

    // 组队：出招进度、队友完播
    private int _cmdMineDone, _cmdMineTotal, _cmdMateDone, _cmdMateTotal;
    private string _lastProgressSent;
    private bool _matePlaybackWaiting;
    private bool _matePlaybackWaitWarned;
    private bool _mateGateDiagnosed;

    // 演出链看门狗
    private float _flowStuckSec;
    private int _flowGuardFired;

    private Coroutine _mirrorAppearCo;
    /// <summary>
    /// Starts at -1, so the round-start traits fire on the first window of turn 0.
    /// </summary>
    private int _traitShownTurn = -1;
    /// <summary>
    /// Units whose fall was already scored. Entries drop out in TickIdleTimer once destroyed or
    /// back above 0 HP, so each death is rewarded once.
    /// </summary>
    private readonly HashSet<Battler> _deathNoted = new HashSet<Battler>();

    public static BattleManager GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        // Static flags are reset here because static fields outlive the previous battle scene.
        instance = this;
        _replayOnly = false;
        BigTurnEndClearFlag = false;
    }

    private void OnDestroy()
    {
        // The static instance is cleared only if it still points here, so this battle's teardown
        // can't wipe a newer battle's instance.
        if (instance == this) instance = null;
        if (_idleTip != null)
        {
            // 提示画布是开场时另建的根物体，随战斗一起收掉
            Destroy(_idleTip.transform.parent != null ? _idleTip.transform.parent.gameObject : _idleTip.gameObject);
            _idleTip = null;
        }
    }

    private void Start()
    {
        turnNum = 0;
        BattleParam.exp = 0;
        BattleParam.gold = 0;
        BattleParam.getItems = new Dictionary<string, BattleParamGetItem>();
        BattleResult.MarkStart(BattleRules.Tag);
        BattleCommandWindow.Reset();
        // A world-boss battle keeps its damage tally instead of starting from zero.
        if (!WorldBossBattle.Active) BattleDamageTally.Reset();
        // A non-host team member takes the host's enemy roster and waits for the host to open
        // windows.
        bool participant = TeamBattleClient.RemoteSyncMode && !TeamBattleClient.IsHostMode;

        InitBattlerPlayer();
        PlaceMateTeams();
        if (participant && !string.IsNullOrEmpty(TeamBattleRemote.EnemiesList))
        {
            // 参战端：敌人一律按主机发来的名单（id@变异@血上限@名字）搭，保证两端单位一一对上
            ConsumeDecidedEnemyPick(BattleParam.enemyGroupPrefab);
            RebuildEnemies(TeamBattleRemote.EnemiesList);
        }
        else if (BattleRules.PvpMode && !string.IsNullOrEmpty(BattleRules.PvpOppTeamJson))
        {
            InitBattlerPvpOpponent();
        }
        else
        {
            // Only a side that is neither participant nor viewer rolls legend enemies and opens a
            // server run. A participant with an empty roster also lands here, with local false.
            InitBattlerEnemy(!participant && !ViewerMode);
        }
        // Armed after enemies exist, so only the enemy battlers present at opening are passed in.
        hippoRageWave.Arm(battlers.Where(b => b != null && b.battlerTeam == BattlerTeam.Enemy));

        var menu = BattleMenuPanel.GetInstance();
        if (menu != null) menu.Init();
        TeamBattleRemote.EnsureSubscribe();
        if (TeamBattleClient.HasRemoteMate) BattleMateTag.Refresh(this);
        RecordSnapshotAtBattleStart();
        Debug.Log("[Battle] 开场：我方 " + battlers.Count(b => b.battlerTeam == BattlerTeam.Player) + " 人，敌方 "
            + battlers.Count(b => b.battlerTeam == BattlerTeam.Enemy) + " 只"
            + (participant ? "（参战端：等主机开窗）" : ViewerMode ? "（观众端：等战斗服播报）" : ""));

        // A participant stops here: enemies are hidden for the staged entrance and the
        // wait-for-host countdown starts; no intro coroutine runs.
        if (participant)
        {
            StageMirrorEnemyAppear();
            TeamBattleRemote.StartQueue(this);
            BeginWaitRemotePhase();
            return;
        }
        // A viewer starts nothing more locally.
        if (ViewerMode) return;
        StartCoroutine(BattleIntroCoroutine());
    }

    // ───────────── 开场布阵 ─────────────

    /// <summary>
    /// 遭遇时先定下本场出场的敌人只数：随机敌群（isRandom）在 1..N 只里掷一次，其余全员出场。
    /// 预掷放在加载战斗场景之前，让队伍里各端按同一个数编队。发起方已强制指定只数时不再重掷。
    /// </summary>
    internal static void DecideEnemyPick(GameObject enemyGroup)
    {
        // The (object) cast makes this a plain reference check that bypasses Unity's
        // destroyed-object null. A count set while no group is recorded came from the initiator
        // and is kept.
        if ((object)_pickDecidedGroup == null && _pickDecidedCount > 0)
        {
            Debug.Log("[Battle] 本场只数已由发起方指定为 " + _pickDecidedCount + " 只 → 不再重掷");
            return;
        }
        _pickDecidedGroup = enemyGroup;
        if (enemyGroup == null)
        {
            _pickDecidedCount = -1;
            return;
        }
        int n = 0;
        foreach (Transform child in enemyGroup.transform)
        {
            Battler b = child.GetComponent<Battler>();
            if (b != null && !b.isSummon) n++;
        }
        EnemyGroupConfig config = enemyGroup.GetComponent<EnemyGroupConfig>();
        // Random.Range(int,int) excludes its max, so 4 eligible members roll 1..4; a non-random
        // group or a single member uses all n. Summon slots are never counted. A null group stores
        // -1, which InitBattlerEnemy reads as no cap.
        _pickDecidedCount = (config != null && config.isRandom && n > 1) ? UnityEngine.Random.Range(1, n + 1) : n;
    }

    private void InitBattlerEnemy(bool local)
    {
        GameObject prefab = BattleParam.enemyGroupPrefab;
        // Called before the null checks, so it runs even when the battle ends up with no enemies.
        int pick = ConsumeDecidedEnemyPick(prefab);
        if (prefab == null || battlerParent == null)
        {
            Debug.LogWarning("[Battle] 开场缺敌群对象或 battlerParent → 本场没有敌人");
            return;
        }
        Transform old = battlerParent.transform.Find("EnemyGroup");
        if (old != null) Destroy(old.gameObject);
        GameObject group = Instantiate(prefab, battlerParent.transform);
        group.name = "EnemyGroup";
        group.transform.localPosition = enemyGroupPos;
        group.SetActive(true);

        var opening = new List<Battler>();
        int taken = 0;
        // Iterates a copied child list because children are deactivated and destroyed inside the
        // loop.
        foreach (Transform child in group.transform.Cast<Transform>().ToList())
        {
            Battler b = child.GetComponent<Battler>();
            if (b == null) continue;
            if (b.isSummon)
            {
                // 召唤位：先收起，等 GetToSummon 取用
                b.enemyHp = 0;
                child.gameObject.SetActive(false);
                continue;
            }
            // A pick of -1 keeps every member. Otherwise members after the first pick kept ones
            // are destroyed: pick 2 of three keeps the first two in hierarchy order.
            if (pick >= 0 && taken >= pick)
            {
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
                continue;
            }
            child.gameObject.SetActive(true);
            b.battlerTeam = BattlerTeam.Enemy;
            // Sequence numbers run 0,1,2… over kept enemies. taken is bumped before the activeSelf
            // check, so an enemy hidden by InitForEnemy still uses up a number and counts toward
            // pick.
            b.battleSeq = taken++;
            b.InitForEnemy();
            if (!b.gameObject.activeSelf) continue;    // 缺配置的怪 InitForEnemy 已把它收起
            GoldBattleFacts.NewLife(b.GetInstanceID());
            opening.Add(b);
        }
        // Legend rolls happen before naming and HP setup, and only for enemies that made it into
        // opening.
        if (local) RollLegendEnemies(opening);

        // 同名敌人加序号（A、B、C…）
        var total = opening.GroupBy(b => b.id).ToDictionary(g => g.Key, g => g.Count());
        foreach (Battler b in opening)
        {
            if (total[b.id] > 1)
            {
                enemyNameDic[b.id] = enemyNameDic.TryGetValue(b.id, out int seen) ? seen + 1 : 1;
                b.battlerName = b.battlerName + StringUtil.GetSortName(enemyNameDic[b.id] - 1);
            }
            else if (!enemyNameDic.ContainsKey(b.id))
            {
                enemyNameDic[b.id] = 1;
            }
            // World-boss fixed units keep their HP as is; every other enemy starts at its full
            // computed max.
            if (!WorldBossBattle.IsFixed(b))
            {
                b.enemyHpMax = b.GetEnemyHpMax();
                b.enemyHp = b.enemyHpMax;
            }
            battlers.Add(b);
        }
        // Runs after battlers.Add, so the opening roster sent to the server lists these enemies
        // with their final legend level and max HP.
        if (local) OpenServerRun(prefab);
    }

    /// <summary>
    /// 对战（竞技场）：敌方是对手登记阵容（BattleRules.PvpOppTeamJson，队伍快照）里的队员，照我方队员位克隆出单位，
    /// 按远程玩家上场（InitForRemotePlayer：战车取对手快照里的），排在敌方一列。
    /// </summary>
    private void InitBattlerPvpOpponent()
    {
        SavePlayer opponent = TorsaVia.CloudSaveManager.DeserializeSave(BattleRules.PvpOppTeamJson);
        Transform playerGroup = battlerParent.transform.Find("PlayerGroup");
        Transform group = battlerParent.transform.Find("EnemyGroup");
        if (group == null)
        {
            group = new GameObject("EnemyGroup").transform;
            group.SetParent(battlerParent.transform, false);
        }
        // At most four non-null actors are used; a null actors list yields none.
        List<ActorStat> actors = (opponent.actors ?? new List<ActorStat>()).Where(a => a != null).Take(4).ToList();
        for (int i = 0; i < actors.Count; i++)
        {
            // Each opponent unit is a clone of the first PlayerGroup child, placed under
            // EnemyGroup and positioned by its index out of the total.
            GameObject go = Instantiate(playerGroup.GetChild(0).gameObject, group);
            go.name = actors[i].id;
            go.transform.position = GetRemoteEnemyInitPos(i, actors.Count);
            go.SetActive(true);
            Battler b = go.GetComponent<Battler>();
            b.battlerTeam = BattlerTeam.Enemy;
            b.battleSeq = i;
            b.InitForRemotePlayer(actors[i], i, opponent);
            // A knocked-out actor is still instanced and shown but is not added to battlers.
            if (actors[i].hp > 0) battlers.Add(b);
        }
    }

    /// <summary>
    /// 组队：队友的队伍照远程玩家上场（InitForRemotePlayer），排在我方第二列，登记归属（FindByWho 的 who = 账号:角色id），
    /// 出招归各自的玩家。参战端放主机 setup 带来的队伍；主机放队友 hello/ready 带来的（入场后才到的随到随放）。
    /// </summary>
    internal void PlaceMateTeams()
    {
        if (TeamBattleClient.RemoteSyncMode && !TeamBattleClient.IsHostMode)
        {
            // A participant only knows the host's team, carried in the setup JSON; the host places
            // every mate's stored team.
            SetupPayload setup = string.IsNullOrEmpty(TeamBattleClient.RemoteSetupJson) ? null : JsonUtility.FromJson<SetupPayload>(TeamBattleClient.RemoteSetupJson);
            if (setup != null) PlaceMateTeam(setup.accountId, setup.team);
        }
        else
        {
            foreach (var mate in TeamBattleClient.MateTeams) PlaceMateTeam(mate.Key, mate.Value);
        }
    }

    private void PlaceMateTeam(long accountId, string teamJson)
    {
        // Skips an invalid or own account id, an empty team, and an account that already has
        // remote units on the field, so a repeated hello/ready doesn't place the team twice.
        if (accountId <= 0 || accountId == TorsaVia.NetSession.AccountId || string.IsNullOrEmpty(teamJson) || battlerParent == null
            || battlers.Any(b => b != null && b.remoteSpOwner != null && TeamBattleClient.OwnerOf(b) == accountId)) return;
        SavePlayer mate = TorsaVia.CloudSaveManager.DeserializeSave(teamJson);
        Transform playerGroup = battlerParent.transform.Find("PlayerGroup");
        // placed counts remote player units already on the field, and Take(4 - placed) caps them
        // at four in total. With 3 placed only one more joins; at 4 or more none do, since Take of
        // zero or less yields nothing. placed is also the slot index for position and
        // InitForRemotePlayer.
        int placed = battlers.Count(b => b != null && b.battlerTeam == BattlerTeam.Player && b.remoteSpOwner != null);
        foreach (ActorStat actor in (mate.actors ?? new List<ActorStat>()).Where(a => a != null && a.hp > 0).Take(4 - placed))
        {
            GameObject go = Instantiate(playerGroup.GetChild(0).gameObject, playerGroup);
            go.name = accountId + ":" + actor.id;
            go.transform.position = GetRemotePlayerInitPos(placed, 4);
            go.SetActive(true);
            Battler b = go.GetComponent<Battler>();
            b.battlerTeam = BattlerTeam.Player;
            b.InitForRemotePlayer(actor, placed++, mate);
            TeamBattleClient.RegisterUnit(b, accountId);
            battlers.Add(b);
        }
        BattleMateTag.Refresh(this);
        Debug.Log("[TeamBattle] 队友 " + accountId + " 的队伍已上场：我方共 " + battlers.Count(b => b != null && b.battlerTeam == BattlerTeam.Player) + " 人");
    }

    /// <summary>传说敌人：全传说战全员 1 星；否则按存档的传说关注度掷一次，中了就挑一只升 1 星并带一条传说词条。</summary>
    private void RollLegendEnemies(List<Battler> opening)
    {
        // No legend rolls happen in world-boss, local arena, friendly or PvP battles, nor in
        // chapter encounters matched by IsSoluEncounter.
        if (opening.Count == 0 || WorldBossBattle.Active || BattleRules.LocalArena || BattleRules.Friendly || BattleRules.PvpMode) return;
        if (SoluChapterContent.IsSoluEncounter(BattleParam.locId, BattleParam.enemyGroupPrefab != null ? BattleParam.enemyGroupPrefab.name : null)) return;
        SavePlayer sp = SaveManager.GetSavePlayer();
        var chosen = new List<Battler>();
        // An all-legend battle marks every opening enemy. Otherwise one chance roll, forced by
        // MUST_MEET_LEGEND, picks one random enemy; legendAttention 0.25 succeeds about a quarter
        // of the time. With no save and no forcing, nothing is chosen.
        if (BattleParam.isAllLegend) chosen.AddRange(opening);
        else if (GameSetting.MUST_MEET_LEGEND || (sp != null && UnityEngine.Random.Range(0f, 1f) < sp.legendAttention))
            chosen.Add(opening[UnityEngine.Random.Range(0, opening.Count)]);
        foreach (Battler b in chosen)
        {
            // Setting overrides apply when set; otherwise the level is 1 and the affix is random.
            // The affix is added as a buff only when an id came back.
            b.legendLevel = GameSetting.LEGEND_LEVEL > 0 ? GameSetting.LEGEND_LEVEL : 1;
            b.legendAffixId = !string.IsNullOrEmpty(GameSetting.LEGEND_AFFIX_ID) ? GameSetting.LEGEND_AFFIX_ID : DataUtil.GetRandomLegendAffixId();
            if (!string.IsNullOrEmpty(b.legendAffixId)) b.AddBuffWithIntensity(b.legendAffixId, 1, 1);
            if (sp != null) sp.meetLegendEnmeyNum++;
            Debug.Log("[Battle] 遭遇传说敌人：" + b.id + " ★" + b.legendLevel + " 词条=" + b.legendAffixId);
        }
    }

    /// <summary>
    /// 本机推演的一场：记下开场敌情（收益核对用），向服务端开一局掉落（op 59）。
    /// 开场敌情格式与击倒记录同形：id@变异等级@血上限，逐只用 | 连接（服务端据此核对击倒清单）。
    /// </summary>
    private void OpenServerRun(GameObject prefab)
    {
        // Modes without server rewards, and story solo battles, open no run and leave
        // GoldBattleFacts untouched.
        if (WorldBossBattle.Active || BattleRules.LocalArena || BattleRules.Friendly || BattleRules.PvpMode) return;
        if (!string.IsNullOrEmpty(BattleParam.storySoloActorId)) return;
        GoldBattleFacts.Reset();
        // Two enemies give "wolf@0@120|wolf@1@240". Legend level is clamped to at least 0 and max
        // HP to at least 1, so each field stays a usable number.
        string opening = string.Join("|", battlers.Where(b => b != null && b.battlerTeam == BattlerTeam.Enemy)
            .Select(b => b.id + "@" + Mathf.Max(0, b.legendLevel) + "@" + Mathf.Max(1, b.enemyHpMax)));
        GoldBattleFacts.SetOpening(prefab != null ? prefab.name : "", opening, ServerBattleDropClient.ResolveBattleDropTag());
        // EG_SOLU_ groups open a chapter scene run with the enemy info; all others begin a normal
        // run.
        if (prefab != null && prefab.name.StartsWith("EG_SOLU_", StringComparison.Ordinal))
            ServerBattleDropClient.EnsureChapterSceneRun(prefab.name, BuildEnemiesInfo().enemies);
        else
            ServerBattleDropClient.BeginRun();
    }

    private IEnumerator BattleIntroCoroutine()
    {
        yield return new WaitForSeconds(0.3f);
        var shownIds = new List<string>();
        foreach (Battler b in battlers.ToList())
        {
            // One announcement per distinct enemy id, in battler order; true is passed only for
            // the first message.
            if (b == null || b.battlerTeam != BattlerTeam.Enemy || shownIds.Contains(b.id)) continue;
            shownIds.Add(b.id);
            var panel = BattleMsgPanel.GetInstance();
            // A missing panel ends the announcements early, but the coroutine still goes on to
            // player operation.
            if (panel == null) break;
            string name = WorldBossBattle.IsFixed(b) ? WorldBossBattle.DisplayName : StringUtil.GetNameById(b.id);
            bool done = false;
            panel.Open((string.IsNullOrEmpty(name) ? b.id : name) + "出现了！", shownIds.Count == 1, () => done = true);
            yield return new WaitUntil(() => done);
            yield return new WaitForSeconds(0.4f);
        }
        if (battlers.Any(b => b != null && b.battlerTeam == BattlerTeam.Enemy && b.legendLevel > 0))
        {
            bool done = false;
            var panel = BattleMsgPanel.GetInstance();
            if (panel != null) panel.Open("传说级敌人出现了！", false, () => done = true);
            // panel == null lets the wait pass at once when there is no panel to call back.
            yield return new WaitUntil(() => done || panel == null);
            yield return new WaitForSeconds(0.4f);
        }
        OnBattleStartPlayerOperation();
    }

    // ───────────── 参战端：按主机名单重建敌人、逐个入场 ─────────────

    /// <summary>按主机名单（id@变异等级@血上限@最终名，逐只用 | 连接；坐标取 setup 带来的 x,y|x,y）重建本机敌人。</summary>
    internal void RebuildEnemies(string enemies)
    {
        if (string.IsNullOrEmpty(enemies)) return;
        // Stops the staged entrance and reveals pending units first, so neither the coroutine nor
        // the pending set holds units that are about to be destroyed.
        EnsureAllMirrorEnemiesAppeared("敌人名单重建");
        foreach (Battler old in battlers.Where(b => b != null && b.battlerTeam == BattlerTeam.Enemy).ToList())
        {
            battlers.Remove(old);
            ClearBattlerCommand(old);
            old.gameObject.SetActive(false);
            Destroy(old.gameObject);
        }
        if (battlerParent != null)
        {
            Transform eg = battlerParent.transform.Find("EnemyGroup");
            if (eg == null)
            {
                eg = new GameObject("EnemyGroup").transform;
                eg.SetParent(battlerParent.transform, false);
            }
            eg.localPosition = enemyGroupPos;
            foreach (Transform rest in eg.Cast<Transform>().ToList())
            {
                // 预制体里带来的原敌人（含召唤位）一律让位给主机名单
                rest.gameObject.SetActive(false);
                Destroy(rest.gameObject);
            }
        }
        // Names now come from the roster, so the per-id counters restart.
        enemyNameDic.Clear();
        string[] segs = enemies.Split('|');
        string[] pos = string.IsNullOrEmpty(TeamBattleRemote.RequestedEnemyPos) ? null : TeamBattleRemote.RequestedEnemyPos.Split('|');
        int built = 0;
        for (int i = 0; i < segs.Length; i++)
        {
            // The split is limited to four parts, so a final name containing '@' stays whole.
            // "wolf@1@300@Wolf A" gives id wolf, legend 1, max HP 300 and name Wolf A.
            string[] t = segs[i].Split(new[] { '@' }, 4);
            if (t.Length == 0 || string.IsNullOrEmpty(t[0])) continue;
            // The default slot comes from the roster size. A matching "x,y" entry from the host
            // overrides it, parsed with invariant culture so a dot decimal works in any locale.
            Vector2 at = RuntimeEnemyGroup.FormationSlot(segs.Length, i);
            if (pos != null && i < pos.Length)
            {
                string[] xy = pos[i].Split(',');
                if (xy.Length == 2 && float.TryParse(xy[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float x)
                    && float.TryParse(xy[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float y))
                    at = new Vector2(x, y);
            }
            // On success, the newly built unit is taken to be the last entry in battlers.
            if (!EnsureRemoteEnemy(t[0], at.x, at.y, t.Length >= 4 && !string.IsNullOrEmpty(t[3]) ? t[3] : null)) continue;
            Battler eb = battlers[battlers.Count - 1];
            // battleSeq follows the roster index i even when earlier entries were skipped, and HP
            // is replaced only by a positive value.
            eb.battleSeq = i;
            if (t.Length >= 2 && int.TryParse(t[1], out int lv)) eb.legendLevel = lv;
            if (t.Length >= 3 && int.TryParse(t[2], out int hp) && hp > 0)
            {
                eb.enemyHpMax = hp;
                eb.enemyHp = hp;
            }
            built++;
        }
        Debug.Log("[TeamBattle] 按主机名单重建敌人 " + built + "/" + segs.Length + " 只");
    }

    /// <summary>参战端开场：敌人先收起，按种类分组逐个入场（与主机的入场演出节奏一致）。</summary>
    private void StageMirrorEnemyAppear()
    {
        _mirrorAppearGroups.Clear();
        _mirrorAppearGroupIds.Clear();
        _mirrorAppearPending.Clear();
        foreach (Battler b in battlers)
        {
            if (b == null || b.battlerTeam != BattlerTeam.Enemy) continue;
            // _mirrorAppearGroupIds and _mirrorAppearGroups are parallel lists: index gi holds one
            // enemy id and its units, in order of first appearance. wolf, wolf, bat gives [wolf:2,
            // bat:1].
            int gi = _mirrorAppearGroupIds.IndexOf(b.id);
            if (gi < 0)
            {
                _mirrorAppearGroupIds.Add(b.id);
                _mirrorAppearGroups.Add(new List<Battler>());
                gi = _mirrorAppearGroups.Count - 1;
            }
            _mirrorAppearGroups[gi].Add(b);
            _mirrorAppearPending.Add(b);
            // Every enemy starts hidden and pending until the entrance or a broadcast reveals it.
            b.gameObject.SetActive(false);
        }
        StartMirrorEnemyAppear();
    }

    /// <summary>还没入场的镜像敌人被播报点到（出手 / 受击 / 阵亡）⇒ 立刻现身。现身了返回 true。</summary>
    internal bool EnsureMirrorEnemyAppeared(Battler b)
    {
        // Remove fails for a unit that isn't pending, so each unit is revealed at most once this
        // way, and the result tells whether this call did it.
        if (b == null || !_mirrorAppearPending.Remove(b)) return false;
        if (b.gameObject != null) b.gameObject.SetActive(true);
        return true;
    }

    internal void ForceShowPendingMirrorEnemies(string why)
    {
        if (_mirrorAppearPending.Count == 0) return;
        int n = 0;
        // Iterates a copy because EnsureMirrorEnemyAppeared removes from the set being walked.
        foreach (Battler b in _mirrorAppearPending.ToList())
        {
            if (EnsureMirrorEnemyAppeared(b)) n++;
        }
        _mirrorAppearPending.Clear();
        Debug.Log("[TeamBattle] 还没入场的敌人一次全部现身 " + n + " 只（" + why + "）");
    }

    internal void EnsureAllMirrorEnemiesAppeared(string why)
    {
        // Stopping the coroutine first keeps it from revealing units or touching groups after they
        // are cleared.
        if (_mirrorAppearCo != null)
        {
            StopCoroutine(_mirrorAppearCo);
            _mirrorAppearCo = null;
        }
        _mirrorAppearGroups.Clear();
        _mirrorAppearGroupIds.Clear();
        ForceShowPendingMirrorEnemies(why);
    }

    // ───────────── 出招阶段：点名 ─────────────

    private bool HasCommand(Battler b)
    {
        foreach (var entry in commandingBattlers)
            if (entry.Item1 == b) return true;
        return false;
    }

    private static bool CanTakeCommand(Battler b)
    {
        // The unit must be alive, active in the scene, on the player team and allowed by
        // WorldBossBreakBenefits.CanCommand. Every method below that picks or counts commandable
        // units filters through this.
        return b != null && b.battlerTeam == BattlerTeam.Player && b.GetHp() > 0
            && b.gameObject != null && b.gameObject.activeInHierarchy && WorldBossBreakBenefits.CanCommand(b);
    }

    private bool IsParticipant => TeamBattleClient.RemoteSyncMode && !TeamBattleClient.IsHostMode;

    /// <summary>
    /// 下一个还没下指令的我方单位（按站位顺序）。锁步共享窗里本机操作的单位排在队友单位前面，
    /// 本机整队选完才轮到等队友。参战端只点自己的单位（已上传的不再点）。全员已下指令时返回 null。
    /// </summary>
    internal Battler NextCommandBattler()
    {
        // A participant only looks at its own units. A lockstep window puts local units first; the
        // loop below then reaches teammates' units in battler order.
        if (IsParticipant) return GetSelfBattlerThatNoCommand();
        if (LockstepWindow)
        {
            Battler mine = GetPlayerBattlerThatNoCommand();
            if (mine != null) return mine;
        }
        foreach (Battler b in battlers)
        {
            if (CanTakeCommand(b) && !HasCommand(b)) return b;
        }
        return null;
    }

    /// <summary>本机账号自己的、本轮还没下指令（参战端：还没上传）的单位。</summary>
    internal Battler GetSelfBattlerThatNoCommand()
    {
        foreach (Battler b in battlers)
        {
            if (!CanTakeCommand(b) || !TeamBattleClient.IsMyUnit(b)) continue;
            // Skips units with a local command or one already uploaded this round, so a
            // participant is not asked twice for the same unit.
            if (HasCommand(b) || TeamBattleRemote.IsUploadedThisRound(b)) continue;
            return b;
        }
        return null;
    }

    /// <summary>本机操作（不是队友遥控）的、本轮还没下指令的我方单位。</summary>
    internal Battler GetPlayerBattlerThatNoCommand()
    {
        foreach (Battler b in battlers)
        {
            if (CanTakeCommand(b) && !TeamBattleClient.IsRemoteControlled(b) && !HasCommand(b)) return b;
        }
        return null;
    }

    /// <summary>本机账号本轮要下指令的单位数。</summary>
    internal int CountSelfCommandUnits()
    {
        int n = 0;
        foreach (Battler b in battlers)
        {
            if (CanTakeCommand(b) && TeamBattleClient.IsMyUnit(b)) n++;
        }
        return n;
    }

    /// <summary>悔棋：撤掉最近一个本机单位的指令，返回被撤的那条；没有可撤的返回 null。</summary>
    internal BattleCommand CancelLastPlayerCommond()
    {
        if (IsParticipant)
        {
            // Participant undo goes through the upload record; the undone unit comes back wrapped
            // in an idle command.
            if (!TeamBattleRemote.TryCancelLastUpload(this, out Battler undone) || undone == null) return null;
            return BattleCommand.NewForIdel(undone, "");
        }
        // Walks newest to oldest, so the latest command from a local, operable unit is cleared. If
        // that unit had no commands recorded, an idle placeholder for it is returned.
        for (int i = commandingBattlers.Count - 1; i >= 0; i--)
        {
            (Battler user, List<BattleCommand> cmds) = commandingBattlers[i];
            if (user == null || user.battlerTeam != BattlerTeam.Player || TeamBattleClient.IsRemoteControlled(user)) continue;
            if (user.actorConfig != null && !user.actorConfig.canOperate) continue;     // 自动行动的伙伴不参与悔棋
            BattleCommand last = cmds != null && cmds.Count > 0 ? cmds[cmds.Count - 1] : null;
            ClearBattlerCommand(user);
            Debug.Log("[Battle] 悔棋：撤回 " + user.battlerName + " 的指令");
            return last ?? BattleCommand.NewForIdel(user, "");
        }
        return null;
    }

    /// <summary>
    /// 替某个我方单位自动出招：沿用上次的攻击，不能用就取第一个可用的攻击，都没有就防御；目标随机。
    /// dual=true 时登记后顺手推进出招流转（等同玩家在目标面板按下确认）；false 时只登记，由调用方推进。
    /// </summary>
    internal void AutoConfirm(Battler b, bool dual = true)
    {
        if (b == null || b.GetHp() <= 0) return;
        var menu = BattleMenuPanel.GetInstance();
        // A unit that already has a command gets none added, though with dual the flow still
        // advances. Participants skip this check.
        if (!IsParticipant && HasCommand(b))
        {
            if (dual && menu != null) menu.FlowNextCommand();
            return;
        }
        BattleCommand bc = PickAutoCommand(b);
        // Targets are filled only when the picked command has none. PickAutoCommand clears reused
        // targets, so a reused attack also gets a random target.
        if (bc.targets == null || bc.targets.Count == 0)
            ActionUtil.GetRandomTargetsForBC(bc, list => bc.targets = list, null);
        // Only a local unit closes the active menu UI; a teammate's auto-command leaves the local
        // menu alone.
        if (menu != null && !TeamBattleClient.IsRemoteControlled(b)) menu.activeUI = null;
        Debug.Log("[Battle] 自动出招：" + b.battlerName + " → " + bc.originType
            + (bc.targets != null && bc.targets.Count > 0 ? " 目标=" + bc.targets[0].battlerName : ""));
        OnNewBattleCommand(b, bc);
        if (dual && menu != null) menu.OnCommandGetTarget(bc, null);
    }

    private static BattleCommand PickAutoCommand(Battler b)
    {
        if (b.actorStat == null) return BattleCommand.NewForIdel(b, "在发呆");
        BattleCommand last = b.GetLastAtkBattleCommand();
        // The last attack is reused unless it is a TankComputer command or can't be used now. Its
        // user is reset and its targets dropped, so fresh targets get picked.
        if (last != null && last.originType != BattleCommanType.TankComputer && last.CheckCanUse(false))
        {
            last.user = b;
            last.targets = null;
            return last;
        }
        // Otherwise the first usable non-TankComputer entry on the attack page (0, 99) is used,
        // falling back to defend.
        List<BattleCommand> page = b.GetBattleCommandPageAtk(0, 99).Item1;
        BattleCommand first = BattleCommand.PickFirstUsableCommand(
            page.Where(c => c != null && c.originType != BattleCommanType.TankComputer).ToList());
        return first ?? BattleCommand.NewForFangyu(b);
    }

    // ───────────── 出招阶段：开窗 / 关窗 / 读秒 ─────────────

    /// <summary>开一个出招窗：复位托管与读秒，组队主机改走锁步共享窗（通知各端整队一起选招）。</summary>
    internal void BeginCommandPhase()
    {
        _roundExecuting = false;
        AutoRestOfPhase = false;
        AutoRestRemotePhase = false;
        _idleBattler = null;
        _idleTimedOut = false;
        _phaseTimerActive = false;
        _phaseRemoteTurn = false;
        _phaseRemain = IdleWindowSec();
        _tipOn = true;
        _tipExecuting = false;
        _tipExecElapsed = 0f;
        _tipWaitRemote = false;
        NoteFlowBeat();
        TeamBattleRemote.ClearCmdDedup();
        // LockstepWindow is only turned on here, for a host with a remote mate outside a local
        // arena.
        if (TeamBattleClient.IsHostMode && TeamBattleClient.HasRemoteMate && !BattleRules.LocalArena)
            LockstepWindow = true;
        BattleCommandWindow.OpenFor("", turnNum, "出招窗");
        // Round-start traits and world-boss round hooks run once per turn, even if the window is
        // reopened within the same turn.
        if (_traitShownTurn != turnNum)
        {
            _traitShownTurn = turnNum;
            ShowDesertRoundTrait();
            WorldBossBattle.BeginRound(this, turnNum);
            WorldBossRemnant.BeginRound(this, turnNum);
        }
        if (LockstepWindow && TeamBattleClient.IsHostMode)
        {
            // Clearing the last sent progress makes the next RefreshCommandCounts broadcast even
            // if the count matches last turn's.
            _lastProgressSent = null;
            TeamBattleClient.BroadcastCmdWindow("cmdOpen", "");
            RefreshCommandCounts(true);
        }
    }

    /// <summary>出招窗结束（全员下完 / 主机收招 / 本场收尾）：停读秒，提示切到"行动演出中"。</summary>
    internal void EndCommandPhase()
    {
        _phaseTimerActive = false;
        _phaseRemoteTurn = false;
        _tipWaitRemote = false;
        _idleBattler = null;
        // The executing timer starts only on the switch, so a tip already showing 'executing'
        // keeps its elapsed time.
        if (_tipOn && !_tipExecuting)
        {
            _tipExecuting = true;
            _tipExecElapsed = 0f;
        }
        ClearWaitMateTip();
        if (BattleCommandWindow.IsOpen) BattleCommandWindow.Close(turnNum, "出招窗结束");
        var menu = BattleMenuPanel.GetInstance();
        if (menu != null) menu.activeUI = null;
    }

    /// <summary>开始等某个单位出招：本机单位开读秒（单人可关），队友单位开等待窗并提示"等待队友"。</summary>
    internal void StartIdleTimer(Battler b)
    {
        if (b == null) return;
        // Moving on from a unit that didn't time out clears its timeout streak, since it answered
        // this time.
        if (_idleBattler != null && _idleBattler != b && !_idleTimedOut) _idleStreak.Remove(_idleBattler);
        bool remote = TeamBattleClient.IsHostMode && TeamBattleClient.IsRemoteControlled(b);
        // A teammate's unit on the host is always timed; a local one only when SoloNoTimeout
        // doesn't switch timing off.
        bool running = remote || !SoloNoTimeout();
        // In a lockstep window the remaining time is shared and resets only when no timer was
        // running. A non-lockstep window gives each new unit a fresh full window.
        if (!_phaseTimerActive || (!LockstepWindow && _idleBattler != b)) _phaseRemain = IdleWindowSec();
        _idleBattler = b;
        _idleTimedOut = false;
        _phaseRemoteTurn = remote;
        _phaseTimerActive = running;
        _tipOn = true;
        _tipExecuting = false;
        _tipWaitRemote = false;
        if (remote) TipBeginWaiting();
    }

    /// <summary>等的那个单位已出招。锁步共享窗里只要还有人没下指令，整队的读秒就不停。</summary>
    internal void StopIdleTimer()
    {
        if (_idleBattler != null && !_idleTimedOut) _idleStreak.Remove(_idleBattler);
        // On a lockstep host the shared countdown keeps running while any unit still lacks a
        // command.
        if (LockstepWindow && !IsParticipant && NextCommandBattler() != null) return;
        _idleBattler = null;
        _phaseTimerActive = false;
        _phaseRemoteTurn = false;
        _tipWaitRemote = false;
        ClearWaitMateTip();
    }

    /// <summary>本机整队已交完，等队友 / 主机：关菜单，读秒改为等待窗。</summary>
    internal void BeginWaitRemotePhase()
    {
        var menu = BattleMenuPanel.GetInstance();
        if (menu != null) menu.activeUI = null;
        AutoRestOfPhase = false;
        _idleBattler = null;
        _idleTimedOut = false;
        // On a participant, this remote flag makes a timeout only show the waiting tip instead of
        // auto-commanding local units.
        _phaseRemoteTurn = true;
        _phaseTimerActive = true;
        _phaseRemain = IdleWindowSec();
        TipBeginWaiting();
    }

    private void TipBeginWaiting()
    {
        _tipOn = true;
        _tipExecuting = false;
        _tipExecElapsed = 0f;
        _tipWaitRemote = false;
        _waitMateTipTimer = 0f;
        NoteFlowBeat();
        TipShow(true);
    }

    /// <summary>参战端收到演出帧：提示切到"行动演出中"。</summary>
    internal void NoteBattleExecuting()
    {
        _tipOn = true;
        if (!_tipExecuting)
        {
            _tipExecuting = true;
            _tipExecElapsed = 0f;
        }
        _phaseTimerActive = false;
        _phaseRemoteTurn = false;
        _tipWaitRemote = false;
        NoteFlowBeat();
    }

    /// <summary>演出链还在动（一条指令收尾 / 收到一帧播报）。</summary>
    internal void NoteFlowBeat()
    {
        _flowStuckSec = 0f;
        _flowGuardFired = 0;
    }

    /// <summary>主机锁步窗：统计本机 / 队友的出招进度，变化时把本机进度推给参战端（参战端当作"队友进度"显示）。</summary>
    private void RefreshCommandCounts(bool broadcast)
    {
        // Each commandable unit counts toward the teammate side if remote-controlled, otherwise
        // toward the local side.
        int mineDone = 0, mineTotal = 0, mateDone = 0, mateTotal = 0;
        foreach (Battler b in battlers)
        {
            if (!CanTakeCommand(b)) continue;
            bool done = HasCommand(b);
            if (TeamBattleClient.IsRemoteControlled(b)) { mateTotal++; if (done) mateDone++; }
            else { mineTotal++; if (done) mineDone++; }
        }
        SetMineCmdProgress(mineDone, mineTotal);
        SetMateCmdProgress(mateDone, mateTotal);
        // Logged once per turn via _progressFullSeq, when every commandable unit has a command,
        // e.g. 2/2 local and 1/1 teammate.
        if (mineDone + mateDone >= mineTotal + mateTotal && _progressFullSeq != turnNum)
        {
            _progressFullSeq = turnNum;
            Debug.Log("[TeamBattle] 第 " + turnNum + " 回合出招收齐：本机 " + mineDone + "/" + mineTotal + " 队友 " + mateDone + "/" + mateTotal);
        }
        // Local progress such as "2/3" is broadcast only when it differs from the last string
        // sent.
        string payload = mineDone + "/" + mineTotal;
        if (broadcast && payload != _lastProgressSent)
        {
            _lastProgressSent = payload;
            TeamBattleClient.BroadcastCmdWindow("cmdProgress", payload);
        }
    }

    internal void ShowDesertRoundTrait()
    {
        WorldBossVehicleSkins.ShowDesertRoundTrait(this);
    }

    private void TickIdleTimer()
    {
        if (_deathNoted.Count > 0) _deathNoted.RemoveWhere(b => b == null || b.GetHp() > 0);   // 复活 / 被再次召唤的单位重新计击倒
        if (_tipOn && _tipExecuting) _tipExecElapsed += Time.unscaledDeltaTime;
        if (ViewerMode) return;                       // 观众端的提示由 TickServerDrivenTip 驱动
        // The tip shows when teamed or when solo timeouts are on; otherwise it is hidden.
        bool showTip = _tipOn && !_settleStarted && (TeamBattleClient.HasRemoteMate || TeamBattleClient.RemoteSyncMode || !SoloNoTimeout());
        if (!_phaseTimerActive || isPause || _settleStarted)
        {
            if (showTip) TipShow(false);
            else HideIdleTip();
            return;
        }
        // Unscaled time, so a slowed timescale doesn't stretch the window; isPause and settlement
        // freeze the countdown instead.
        _phaseRemain -= Time.unscaledDeltaTime;
        if (showTip) TipShow(false);
        if (_phaseRemain > 0f) return;
        OnPhaseTimeout();
    }

    /// <summary>读秒到了：本机单位超时 ⇒ 本窗剩下的本机单位托管；队友单位超时 ⇒ 替队友出招（连续超时的转 AI 接管）。</summary>
    private void OnPhaseTimeout()
    {
        _phaseTimerActive = false;
        _phaseRemain = 0f;
        _idleTimedOut = true;
        if (IsParticipant)
        {
            // 只有本机正在选招（主机已开窗 / 点到本机）时才替自己托管；等主机开窗时到时只提示
            Battler mine = _phaseRemoteTurn || _idleBattler == null ? null : GetSelfBattlerThatNoCommand();
            if (mine != null)
            {
                Debug.Log("[TeamBattle] 出招读秒到时 → 本机剩余单位托管补招（从 " + TeamBattleClient.WhoOf(mine) + " 起）");
                AutoRestOfPhase = true;
                AutoConfirm(mine);
            }
            else
            {
                _tipWaitRemote = true;      // 队友那边由主机托管
                TipShow(true);
            }
            return;
        }
        // Host or solo: the unit being waited on, or the next one without a command if none was
        // set; with no candidate, nothing is auto-commanded.
        Battler b = _idleBattler ?? NextCommandBattler();
        if (b == null) return;
        if (TeamBattleClient.IsRemoteControlled(b))
        {
            // The streak counts consecutive timeouts per teammate unit and is removed when the
            // unit answers. The third in a row, e.g. turns 4, 5 and 6, marks the unit for AI
            // takeover once.
            int streak = (_idleStreak.TryGetValue(b, out int s) ? s : 0) + 1;
            _idleStreak[b] = streak;
            if (streak >= 3 && !IsAiTakeover(b))
            {
                MarkAiTakeover(b);
                Debug.Log("[TeamBattle] 队友单位 " + TeamBattleClient.WhoOf(b) + " 连续 " + streak + " 回合超时 → 转 AI 接管（他回来后撤掉）");
            }
            Debug.Log("[TeamBattle] 等队友出招超时 → 替队友自动出招 " + TeamBattleClient.WhoOf(b));
            AutoRestRemotePhase = true;
            // In a lockstep window both auto flags end up set, whichever side timed out.
            if (LockstepWindow) AutoRestOfPhase = true;
            _tipWaitRemote = true;
        }
        else
        {
            Debug.Log("[Battle] 出招读秒到时 → 本窗剩余单位自动出招（从 " + b.battlerName + " 起）");
            AutoRestOfPhase = true;
            if (LockstepWindow) AutoRestRemotePhase = true;
        }
        AutoConfirm(b);
    }

    /// <summary>组队时演出链长时间没动静且卡在一个等确认的提示上 ⇒ 替玩家确认，别让队友陪着干等。</summary>
    private void TickSettleGuard()
    {
        // Watches only while a round plays out, or while settlement runs before battle end, in a
        // teamed, non-viewer, unpaused battle; leaving that state resets the stuck time.
        bool watching = (_roundExecuting || (_settleStarted && !_battleEndStarted))
            && TeamBattleClient.HasRemoteMate && !ViewerMode && !isPause;
        if (!watching)
        {
            _flowStuckSec = 0f;
            return;
        }
        _flowStuckSec += Time.unscaledDeltaTime;
        if (_flowStuckSec < FlowGuardSec) return;
        // After FlowGuardSec (20 s) without NoteFlowBeat, the timer restarts, so an unresolved
        // hang can fire again every 20 s; the counter resets on the next beat.
        _flowStuckSec = 0f;
        _flowGuardFired++;
        var panel = BattleMsgPanel.GetInstance();
        // The warning is logged only when a pending confirmation was actually delivered.
        if (panel != null && panel.NeedTipNow && panel.ForceDeliverPending())
            Debug.LogWarning("[Battle] 演出链 " + FlowGuardSec + " 秒没有进展，卡在等确认的提示上 → 替玩家确认（第 " + _flowGuardFired + " 次）");
    }

    // ───────────── 击倒 ─────────────

    /// <summary>
    /// 受击后倒下：结算这只敌人的经验 / 金币 / 掉落（记入本场），赏金首记账，演一句"打倒了…"再往下走。
    /// 单位的摘除与终局判定在本条指令收尾时的 CheckDeath 里做。
    /// </summary>
    private void ApplyDamageCommonTakeDamageDead(DamageInput damageInput, Action onFinishAction, bool needRefresh)
    {
        Battler defer = damageInput.defer;
        // Add returns false for a unit already noted, so a unit hit again while down doesn't score
        // twice; TickIdleTimer drops the entry once it is back above 0 HP.
        bool first = _deathNoted.Add(defer);
        string text;
        if (defer.battlerTeam == BattlerTeam.Enemy && !defer.UsesActorBattleRules)
        {
            text = "打倒了" + defer.GetBattlerName() + "！";
            if (first && !WorldBossBattle.IsFixed(defer)) NoteEnemyDefeated(defer, damageInput.atker);
        }
        else
        {
            text = defer.GetBattlerName() + "倒下了！";
        }
        BattleMsgPanel.GetInstance().Open(text, needRefresh, delegate
        {
            // A 0.2 s pause after the message is confirmed, before the caller continues.
            StartCoroutine(WaitCoroutine(0.2f, delegate
            {
                if (onFinishAction != null) onFinishAction();
            }));
        });
    }

    private void NoteEnemyDefeated(Battler enemy, Battler atker)
    {
        // Counted before the config check, so an enemy with no config still adds to the attacker's
        // kill count but gives nothing else.
        if (atker != null) atker.killNumThisBigTurn++;
        EnemyConfig config = enemy.enemyConfig;
        if (config == null) return;
        SavePlayer sp = SaveManager.GetSavePlayer();
        // Save kill records and wanted-list entries happen only outside friendly, PvP and
        // local-arena battles, and a wanted id is listed once.
        if (!BattleRules.Friendly && !BattleRules.PvpMode && !BattleRules.LocalArena)
        {
            if (sp != null) sp.OnKillEnemy(enemy.legendLevel, config.id);
            if (DataUtil.wantedConfigDic.ContainsKey(enemy.id) && !beKilledWantedList.Contains(enemy.id))
                beKilledWantedList.Add(enemy.id);
        }
        // The proof record is keyed by instance id, the same key passed to NewLife when the enemy
        // was placed.
        if (!BattleRules.NoDrop) GoldBattleFacts.Record(enemy.GetInstanceID(), config.id, enemy.legendLevel, config.hpMax);
        // Experience, gold and drops are applied in every mode here, and the legend level feeds
        // both.
        HandleEnemyExpGold(atker, config, enemy.legendLevel);
        HandleEnemyDrop(enemy.legendLevel, config, GameSetting.LEGEND_DROP_ITEM, enemy.legendLevel);
    }
}
