/*
 * Turns decisions made outside the local battle loop into battle actions. Remote player commands
 * are resolved to a BattleCommand with a target and queued through OnNewBattleCommand, and unit
 * keys are resolved back to battlers. World-boss extra actions are slotted into the round, and
 * viewer or arena clients replay a recorded action purely as a visual. Both the remote-command and
 * replay paths fetch commands through TakeCommandOfKind. The world-boss path swaps
 * commandingBattlers and wbHeldEnemyCommands as a pair, and the replay path keeps
 * _executingCommand and _replayOnly set until its completion callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public partial class BattleManager : MonoBehaviour
{
    internal readonly YierHippoRageWave hippoRageWave = new YierHippoRageWave();

    internal Dictionary<string, int> enemyNameDic = new Dictionary<string, int>();     //统计重复敌人并安插标志防止重名
    internal List<Battler> battlers = new List<Battler>();
    /// <summary>
    /// Each entry pairs a battler with its pending commands; the world-boss extra action replaces
    /// this list object with a new one and later puts the old one back, rather than clearing it.
    /// </summary>
    internal List<(Battler, List<BattleCommand>)> commandingBattlers = new List<(Battler, List<BattleCommand>)>();
    private Vector3 enemyGroupPos = new Vector3(-2.8f, 1.4f, 0);
    private List<string> beKilledWantedList = new List<string>();
    /// <summary>
    /// The default handler ignores the turn number and calls the finish callback at once, so a big
    /// turn end proceeds immediately unless this is replaced.
    /// </summary>
    internal UnityAction<int, UnityAction> onBigTurnEnd = (int turn, UnityAction onfinish) => { onfinish.Invoke(); };
    private readonly HashSet<string> _injectedRemoteKeys = new HashSet<string>();
    private readonly List<string> _mirrorAppearGroupIds = new List<string>();
    private readonly List<List<Battler>> _mirrorAppearGroups = new List<List<Battler>>();
    private readonly List<Battler> _mirrorAppearPending = new List<Battler>();
    private float _mirrorAppearStep = 0.35f;
    private readonly Dictionary<Battler, int> _idleStreak = new Dictionary<Battler, int>();
    private readonly HashSet<Battler> _aiTakeover = new HashSet<Battler>();
    private int _flowCmdClosedSeq = -1;
    private int _progressFullSeq = -1;
    private float _matePlaybackWaitFrom = -999f;

    private static BattleManager instance = null;
    internal static Dictionary<string, BattleCommand> lastAtkBCDic = new Dictionary<string, BattleCommand>();
    private static int _pickDecidedCount = -1;
    internal static bool BigTurnEndClearFlag = false;

    /// <summary>
    /// 远端领到的玩家指令在这里落地：
    ///   tankup/tankdown：换战车；attack/skill/ammo/item/battleitem：按种类取这口的指令。
    ///   targetUnitId：目标的身份串（BattleUnitId.KeyOf），认不到时改打一个活着的敌人，一个都没有就不执行。
    ///   actionKey：这口自己的指令牌，有则按牌取，没有才按 kind 取。
    /// </summary>
    internal bool ApplyPlayerCommand(Battler b, int actionId, string actionKind, string targetUnitId, string why, string actionKey = null) {
        if (b == null) return false;
        // A null or empty kind counts as an attack; otherwise it is trimmed and lowercased, so "
        // Skill " becomes "skill".
        string kind = string.IsNullOrEmpty(actionKind) ? "attack" : actionKind.Trim().ToLowerInvariant();

        // 换战车指令
        if (kind == "tankup" || kind == "tankdown") return ApplyTankChange(b, kind == "tankup", why);

        // Only these kinds fall back to another target when the chosen one is missing; any other
        // kind keeps whatever targets TakeCommandOfKind gives it.
        bool preferTank = kind == "attack" || kind=="skill" || kind=="ammo" || kind=="item" || kind == "battleitem";

        // 按本机的身份串回查玩家手选的目标
        Battler forcedTarget = null;
        // Linear scan comparing each battler's key, first match wins; no HP check is made here, so
        // a matched battler may be dead.
        if (!string.IsNullOrEmpty(targetUnitId) && battlers != null) {
            for (int i = 0; i < battlers.Count; i++) {
                var c = battlers[i];
                if (c != null && BattleUnitId.KeyOf(c) == targetUnitId) { forcedTarget = c; break; }
            }
        }
        if (forcedTarget == null && preferTank) {
            // 认不到指定的目标 ⇒ 改打一个活着的敌人；一个都没有就不执行
            var fb = PickLivingEnemyOf(b);
            if (fb != null) { forcedTarget = fb;
                UnityEngine.Debug.Log($"[Battle] 玩家指定的目标（{targetUnitId}）不在场上/已阵亡 ⇒ 改用活着的 {fb.battlerName}"); }
            else { UnityEngine.Debug.LogWarning($"[Battle] 玩家指定的目标找不到（{targetUnitId}）且场上没有活着的敌人 ⇒ 这条交回托管");
                return false; }
        }

        // ★ 按这口的「牌」找自己那条（actionKey）；没传才按 kind 找
        string missNote = "";
        BattleCommand bc = TakeCommandOfKind(b, kind, actionId, actionKey, out missNote);
        // Fallbacks run in order: the requested command, then a defend command, then an idle one;
        // the method fails only if all three are null.
        if (bc == null) bc = BattleCommand.NewForFangyu(b);       // 找不到 ⇒ 退回防御
        if (bc == null) bc = BattleCommand.NewForIdel(b, "在发呆"); // 再不行 ⇒ 发呆
        if (bc == null) return false;
        // A resolved target replaces the command's whole target list with just that one battler.
        if (forcedTarget != null) bc.targets = new List<Battler> { forcedTarget };

        UnityEngine.Debug.Log($"[Battle] ★按玩家指令执行（{why}）：{b.battlerName}{(forcedTarget != null?" → "+forcedTarget.battlerName:"")}（kind={kind}{(string.IsNullOrEmpty(missNote)?"":"；"+missNote)}）");
        // The command is queued under bc.user, and the menu panel, when present, is notified
        // through OnCommandGetTarget with a null second argument.
        OnNewBattleCommand(bc.user, bc);
        if (BattleMenuPanel.GetInstance() != null) BattleMenuPanel.GetInstance().OnCommandGetTarget(bc, null);
        return true;
    }

    // 按战场身份串找战士
    internal Battler FindBattlerByUnitKey(string key)
    {
        if (string.IsNullOrEmpty(key)) return null;
        // 优先：身份表里查
        var hit = BattleUnitId.Lookup(key);
        if (hit != null) return hit;
        // 保底：逐个比对 KeyOf
        if (battlers == null) return null;
        for (int i = 0; i < battlers.Count; i++)
        {
            var c = battlers[i];
            if (c != null && BattleUnitId.KeyOf(c) == key) return c;
        }
        return null;
    }

    // 世界 Boss 的额外行动：开始时先截住剩下的敌方出手，那一插打完后再接回来
    private bool WbAdvanceExtraAction()
    {
        // Non-host clients always get false and never touch the extra-action state.
        if (!TorsaVia.WorldBoss.WorldBossBreakBenefits.Host) return false;   // 只有主机负责

        var rb = TorsaVia.WorldBoss.WorldBossBreakBenefits.State;
        // A held list together with an empty current list means the extra action's commands have
        // all run, so it is finished and the held enemy commands become current again.
        if (wbHeldEnemyCommands != null && commandingBattlers.Count == 0)
        {
            // 额外行动那一插打完了 ⇒ 接回剩下的敌方出手
            rb.FinishExtraAction();
            commandingBattlers = wbHeldEnemyCommands; wbHeldEnemyCommands = null;
            TorsaVia.WorldBoss.WorldBossBattle.BroadcastMechanics(this);
        }

        // 还截着敌方出手、或还有玩家没出手 ⇒ 不开额外行动
        if (wbHeldEnemyCommands != null || commandingBattlers.Any(row => row.Item1 != null && row.Item1.battlerTeam == BattlerTeam.Player)) return false;
        while (rb.ExtraCount > 0)
        {
            string who = rb.BeginExtraAction();
            if (string.IsNullOrEmpty(who)) return false;

            var be = battlers.FirstOrDefault(b => b != null && TeamBattleClient.WhoOf(b) == who);
            // A missing, dead or frozen actor has its extra action finished without running, and
            // the loop moves on, so several can be skipped in one call.
            if (be == null || be.GetHp() <= 0 || TorsaVia.WorldBoss.WorldBossBattle.IsActorFrozen(be))
            {
                rb.FinishExtraAction();                                                      // 这口已倒下/被冻住 ⇒ 跳过
                continue;
            }

            // The remaining commands are parked and a fresh empty list is opened for the extra
            // action; the restore branch above brings them back on a later call once that list is
            // empty again.
            wbHeldEnemyCommands = commandingBattlers;
            commandingBattlers = new List<(Battler, List<BattleCommand>)>();
            // 额外行动开始前先清掉这轮的凑人记录
            TeamBattleRemote.ResetWorldBossCommandWindow();
            TorsaVia.WorldBoss.WorldBossBattle.BroadcastMechanics(this);
            OpenRoundCommandWindow();
            return true;
        }
        return false;
    }

    // 给「看战端」单独演一个动作——**只演表演**
    //
    // 不碰任何存档：弹药和物品数量在演前记下，演完还原
    internal bool ReplayActionVisual(Battler actor, int actionKind, string actionId,
                                     Battler target, Action completed,
                                     List<Battler> recordedTargets = null, int? recordedShots = null, bool followUp = false)
    {
        // A completion callback marks an arena replay; without one, the replay only runs in viewer
        // mode.
        bool arenaReplay = completed != null;
        if ((!ViewerMode && !arenaReplay) || actor == null || string.IsNullOrEmpty(actionId))
        {
            Debug.Log($"[Battle][Replay] 跳过：ViewerMode={ViewerMode} actor={actor != null} actionId=\"{actionId}\"");
            return false;
        }

        // Both weapon kinds share the attack scope, and any kind outside these four is rejected.
        BattleCommanType kind = (BattleCommanType)actionKind;
        string scope;
        switch (kind)
        {
            case BattleCommanType.HumanWeapon:   scope = "attack"; break;
            case BattleCommanType.TankWeapon:    scope = "attack"; break;
            case BattleCommanType.TankAmmo:      scope = "ammo";   break;
            case BattleCommanType.HumanItem:     scope = "item";   break;
            default:
                Debug.Log($"[Battle][Replay] 跳过：这一类动作 v1 不回放（kind={kind}）");
                return false;
        }

        // 拿出这个动作的演出预制体
        ItemData itemData = null;
        if (!DataUtil.TryGetItemData(actionId, out itemData) || itemData == null || itemData.gameObject == null)
        {
            Debug.Log($"[Battle][Replay] 跳过：拿不到物品配置/预制体（id={actionId} kind={kind}）");
            return false;
        }
        var action = itemData.gameObject.GetComponent<I_Action>();
        if (action == null)
        {
            Debug.Log($"[Battle][Replay] 跳过：这个预制体上没有 I_Action（id={actionId} go={itemData.gameObject.name}）");
            return false;
        }

        string missNote = "";
        // The action id is passed as the command key with actionId 0, and exactForReplay is set
        // only for arena replays.
        BattleCommand bc = TakeCommandOfKind(actor, scope, 0, actionId, out missNote, exactForReplay: arenaReplay);
        if (bc == null)
        {
            // 建不出这条指令 ⇒ 别乱拿一条同类的去代演
            Debug.LogWarning($"[Battle][Replay] 建不出这条指令（{scope} id={actionId}：{missNote}）");
            return false;
        }
        bc.user = actor;
        bc.actorStat = actor.actorStat;
        bc.team = actor.battlerTeam;
        if (arenaReplay)
        {
            bc.arenaReplay = true;
            bc.arenaReplayFollowUp = followUp;
            bc.arenaReplayShotCount = recordedShots;
            // In arena replays the command is given a new ItemInstance constructed from its
            // existing one.
            if (bc.itemInstance != null)
                bc.itemInstance = new ItemInstance(bc.itemInstance);
        }
        // Recorded targets take precedence over the single target argument; with neither, the
        // command keeps the targets it was built with.
        if (recordedTargets != null) bc.targets = recordedTargets;
        else if (target != null) bc.targets = new List<Battler> { target };

        // The done callback compares against this to tell that a later replay has started since
        // this one.
        _executingCommand = bc;

        // 弹药数量快照，演完还原
        var rollbackAmmo = new List<int>();
        // Null ammo slots are recorded as -1 so restore skips them; for example counts 3, null, 5
        // are saved as 3, -1, 5, and slot 1 is left alone.
        if (actor.tankStat != null && actor.tankStat.ammos != null)
            for (int i = 0; i < actor.tankStat.ammos.Count; i++)
                rollbackAmmo.Add(actor.tankStat.ammos[i] != null ? actor.tankStat.ammos[i].num : -1);

        // 物品数量快照，演完还原
        SavePlayer sp = null;
        var rollbackItem = new List<int>();
        // Any exception while taking the snapshot is swallowed, which can leave rollbackItem
        // partial or empty; restore then covers only the indices that were captured.
        try
        {
            sp = SaveManager.GetSavePlayer();
            if (sp != null && sp.items != null)
                for (int i = 0; i < sp.items.Count; i++)
                    rollbackItem.Add(sp.items[i] != null ? sp.items[i].num : -1);
        }
        catch { }

        _replayOnly = true;   // 只演演出、不碰账
        var done = new UnityAction(() =>
        {
            if (arenaReplay && _executingCommand != bc)
                return;       // 下一条已经开始演了：把这个迟到的收尾扔掉
            _replayOnly = false;
            // 复位账本
            try
            {
                // Restore stops at the shorter of the snapshot and the current list, so slots
                // added during the replay keep their new counts.
                if (actor != null && actor.tankStat != null && actor.tankStat.ammos != null)
                    for (int i = 0; i < rollbackAmmo.Count && i < actor.tankStat.ammos.Count; i++)
                        if (actor.tankStat.ammos[i] != null && rollbackAmmo[i] >= 0)
                            actor.tankStat.ammos[i].num = rollbackAmmo[i];

                if (sp != null && sp.items != null)
                    for (int i = 0; i < rollbackItem.Count && i < sp.items.Count; i++)
                        if (sp.items[i]        != null && rollbackItem[i]        >= 0)
                            sp.items[i].num = rollbackItem[i];
            }
            catch (Exception e) { Debug.LogWarning($"[Battle][Replay] 还原消耗品失败（已忽略）：{e.Message}"); }
            completed?.Invoke();
        });

        try
        {
            Debug.Log($"[Battle][Replay] 复播动作演出：kind={kind} id={actionId} 出手={actor.battlerName}{(target!=null?" → "+target.battlerName:"")}");
            action.Excute(bc, done);
        }
        catch (Exception e)
        {
            // _replayOnly is cleared here because done, which normally clears it, does not run on
            // this path.
            _replayOnly = false;
            Debug.LogWarning($"[Battle][Replay] 动作复播抛异常（已隔离）：{e.Message}");
            return false;   // ★ 这里别再调 done()
        }
        return true;
    }
}
