/*
 * Implements the per-round shield-break bonuses of the world boss battle. WorldBossRoundBenefits
 * holds one round's bonus state. The host draws a bonus from a seeded Random when the shield
 * breaks and queues extra actions. Every change bumps Revision, so teammates restoring from
 * WbMechanicFrame can reject stale frames. The static WorldBossBreakBenefits reads that state
 * through WorldBossBattle.Mechanics and hooks into combat with damage tripling, defense ignore,
 * guaranteed criticals, command gating, barrage volleys, HP/SP recovery, thawing and break shock.
 * The host records the recovery results, and teammates copy them once per round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 补给／修整在主机上恢复后的结果，随 WbMechanicFrame.benefitRecovery 发给队友端照抄。
    /// who = 单位身份串；hp = 人员当前HP，sp = 战车当前SP；-1 表示这一项没有恢复。
    /// </summary>
    [Serializable]
    public sealed class WbBenefitRecovery
    {
        public string who;
        /// <summary>
        /// -1 marks a stat that was not restored; a tank's row sets only sp, and a person's row
        /// sets only hp.
        /// </summary>
        public int hp = -1, sp = -1;
    }

    /// <summary>
    /// 一回合的破盾增益（见活动手册“世界 BOSS 破盾增益效果”）：击破护盾时从效果池随机抽取一个，
    /// 仅破盾回合生效，回合结束移除。主机推进；队友端只由 WbMechanicFrame 还原。
    /// </summary>
    public sealed class WorldBossRoundBenefits
    {
        readonly System.Random random;
        /// <summary>
        /// Unit identity strings waiting for an extra action; a unit appears once for each extra
        /// turn it is owed.
        /// </summary>
        readonly Queue<string> extra = new Queue<string>();

        public int Round { get; private set; }
        public WbBreakBenefit Kind { get; private set; }
        /// <summary>击破护盾的单位。</summary>
        public string Breaker { get; private set; }
        /// <summary>正在额外行动的单位；为空表示不在额外行动中。</summary>
        public string ExtraActor { get; private set; }
        /// <summary>弹幕：本回合下一次攻击尚未发生。</summary>
        public bool BarragePending { get; private set; }
        /// <summary>本回合第几个出招窗口（0 = 回合本身，每次额外行动 +1）。</summary>
        public int CommandPhase { get; private set; }
        /// <summary>同一回合内状态的版本号，队友端只接受不旧于当前的帧。</summary>
        public int Revision { get; private set; }
        public int ExtraCount => extra.Count;
        public bool InExtraAction => !string.IsNullOrEmpty(ExtraActor);

        /// <summary>
        /// unchecked lets seed * 31 + 17 wrap instead of throwing if arithmetic is checked.
        /// </summary>
        public WorldBossRoundBenefits(int seed)
        {
            // 与护盾属性的随机序列错开，但同一场的抽取仍由种子决定。
            random = new System.Random(unchecked(seed * 31 + 17));
        }

        public void BeginRound(int round)
        {
            Round = round;
            CommandPhase = 0;
            // Revision restarts at 0 each round; Restore compares revisions only within the same
            // round, so a newer round's frame is accepted even with a lower revision.
            Revision = 0;
            Reset();
        }

        public void EndRound()
        {
            Reset();
            // EndRound bumps Revision so the cleared state counts as newer than the last mid-round
            // frame.
            Revision++;
        }

        void Reset()
        {
            Kind = WbBreakBenefit.None;
            Breaker = ExtraActor = null;
            BarragePending = false;
            extra.Clear();
        }

        /// <summary>护盾被击破：抽取本回合的增益，每回合只抽一次。</summary>
        internal WbBreakBenefit Break(string breaker)
        {
            if (Round < 1 || Kind != WbBreakBenefit.None) return WbBreakBenefit.None;
            // Next's upper bound is exclusive, so the +1 makes every value from Reorganize through
            // Burst drawable.
            Kind = (WbBreakBenefit)random.Next((int)WbBreakBenefit.Reorganize, (int)WbBreakBenefit.Burst + 1);
            Breaker = breaker ?? "";
            // Reorganize queues one extra action for the breaker and Surround queues two; an empty
            // breaker queues nothing, because QueueExtra rejects it.
            if (Kind == WbBreakBenefit.Reorganize) QueueExtra(Breaker, 1);
            else if (Kind == WbBreakBenefit.Surround) QueueExtra(Breaker, 2);
            BarragePending = Kind == WbBreakBenefit.Barrage;
            Revision++;
            return Kind;
        }

        internal void QueueExtra(string who, int times)
        {
            if (string.IsNullOrEmpty(who)) return;
            for (int i = 0; i < times; i++) extra.Enqueue(who);
            Revision++;
        }

        internal bool ConsumeBarrage()
        {
            if (!BarragePending) return false;
            BarragePending = false;
            Revision++;
            return true;
        }

        /// <summary>开始下一次额外行动，返回行动单位；没有排队的额外行动时返回 null。</summary>
        public string BeginExtraAction()
        {
            if (extra.Count == 0) return null;
            ExtraActor = extra.Dequeue();
            // Each extra action opens a new command window, which changes CommandWindowKey, so
            // commands sent for an earlier window can be told apart.
            CommandPhase++;
            Revision++;
            return ExtraActor;
        }

        public void FinishExtraAction()
        {
            if (ExtraActor == null) return;
            ExtraActor = null;
            Revision++;
        }

        /// <summary>队友端按主机帧还原；旧回合或旧版本的帧返回 false。</summary>
        public bool Restore(int round, int kind, string breaker, string extraActor, int phase, int revision, bool barrage)
        {
            // Frames with a kind out of range, a round below 1, or a negative phase or revision
            // are rejected before any state changes.
            if (round < 1 || kind < (int)WbBreakBenefit.None || kind > (int)WbBreakBenefit.Burst || phase < 0 || revision < 0) return false;
            // Example: with local round 3 and revision 5, a round 3 frame at revision 4 and any
            // round 2 frame are rejected, but a round 4 frame at revision 0 is accepted.
            if (round < Round || (round == Round && revision < Revision)) return false;
            // The extra queue is not part of the frame; the local queue is emptied on a new round
            // and left as it is within the same round.
            if (round != Round) extra.Clear();
            Round = round;
            Kind = (WbBreakBenefit)kind;
            Breaker = breaker;
            ExtraActor = string.IsNullOrEmpty(extraActor) ? null : extraActor;
            CommandPhase = phase;
            Revision = revision;
            BarragePending = barrage;
            return true;
        }
    }

    /// <summary>
    /// 破盾增益在战斗流程里的落点：伤害加成、无视防御、必定暴击、额外行动的出招限制、
    /// 弹幕追加、补给／修整恢复、碎冰解冻与震荡伤害。效果只由主机（伤害上报者）结算。
    /// </summary>
    public static class WorldBossBreakBenefits
    {
        /// <summary>
        /// Names and Effects are indexed by the WbBreakBenefit value, with index 0 left empty for
        /// None; Describe relies on both arrays following the enum order.
        /// </summary>
        public static readonly string[] Names = { "", "重整", "围攻", "弹幕", "精准", "补给", "修整", "碎冰", "破影", "震荡", "爆发" };
        public static readonly string[] Effects =
        {
            "",
            "本回合可额外行动1轮",
            "本回合可额外行动2轮",
            "本回合下一次攻击的角色额外把所有武器使用一遍",
            "本回合破影弹造成的伤害提高3倍",
            "己方所有战车SP恢复上限的20%",
            "己方人员HP恢复上限的30%",
            "本回合被冻结的队友立刻解冻并恢复本回合行动力",
            "本回合攻击无视敌人防御",
            "破盾对BOSS造成1000点伤害",
            "本回合剩余攻击必定暴击"
        };

        /// <summary>
        /// Static bookkeeping for the battle: Clear resets all of it, while BeginRound resets the
        /// frozen set and the barrage carrier and keeps the recovery only if it belongs to the
        /// round being started.
        /// </summary>
        static readonly HashSet<string> frozenSkipped = new HashSet<string>();
        static readonly List<WbBenefitRecovery> recovery = new List<WbBenefitRecovery>();
        static int recoveryRound, appliedRecoveryRound;
        static BattleCommand barrageCarrier;

        /// <summary>
        /// Null outside an active world boss battle; that makes Host false, so the host-only hooks
        /// below return early.
        /// </summary>
        public static WorldBossRoundBenefits State => WorldBossBattle.Active ? WorldBossBattle.Mechanics?.Benefits : null;
        /// <summary>本机负责结算增益（单人或组队中的伤害上报者）。</summary>
        public static bool Host => State != null && WorldBossBattle.Ledger.Reporter;
        public static int Round => State?.Round ?? 0;
        public static int CommandPhase => State?.CommandPhase ?? 0;
        /// <summary>出招窗口标识：队友上传的指令带上它，过期窗口的指令主机不收。</summary>
        public static string CommandWindowKey => Round + ":" + CommandPhase;

        public static string Describe(WbBreakBenefit kind)
            => kind == WbBreakBenefit.None ? "" : Names[(int)kind] + "：" + Effects[(int)kind];

        static bool Applies(WbBreakBenefit kind, BattleCommand bc, Battler defer)
        {
            var state = State;
            // True only while this round's bonus is the given kind, for a player attacker whose
            // target passes IsFixed.
            return state != null && state.Kind == kind && bc?.user != null
                && bc.user.battlerTeam == BattlerTeam.Player && WorldBossBattle.IsFixed(defer);
        }

        public static int Amplify(int damage, BattleCommand bc, Battler defer)
        {
            if (damage <= 0 || !Applies(WbBreakBenefit.Precision, bc, defer) || !BattleTuning.IsPoyingAmmo(bc.originId)) return damage;
            // Multiplied as long and capped at int.MaxValue; for example, 900,000,000 becomes
            // 2,147,483,647 instead of overflowing.
            return (int)Math.Min(int.MaxValue, damage * 3L);
        }

        public static bool IgnoresDefense(BattleCommand bc, Battler defer) => Applies(WbBreakBenefit.Pierce, bc, defer);

        public static bool GuaranteedCritical(BattleCommand bc, Battler defer) => Applies(WbBreakBenefit.Burst, bc, defer);

        /// <summary>额外行动期间只有行动单位可以出招。</summary>
        public static bool CanCommand(Battler user)
        {
            var state = State;
            if (state == null || !state.InExtraAction) return true;
            // Compares WhoOf identity strings, so only the queued unit may act, and enemies are
            // refused during an extra action.
            return user != null && user.battlerTeam == BattlerTeam.Player && TeamBattleClient.WhoOf(user) == state.ExtraActor;
        }

        public static void BeginRound(int round)
        {
            // Recovery recorded for the round being started is kept so a frame can still carry it;
            // recovery from any other round is dropped.
            if (recoveryRound != round) { recovery.Clear(); recoveryRound = 0; }
            frozenSkipped.Clear();
            barrageCarrier = null;
        }

        /// <summary>被冻结吃掉指令的队友：碎冰时补回本回合的行动。</summary>
        public static void NoteFrozenSkip(Battler battler, List<BattleCommand> commands)
        {
            // Records only units that actually lost a non-null command to the freeze.
            if (!Host || battler == null || battler.battlerTeam != BattlerTeam.Player
                || commands == null || !commands.Any(c => c != null)) return;
            frozenSkipped.Add(TeamBattleClient.WhoOf(battler));
        }

        /// <summary>弹幕：破盾后的下一次攻击成为追加所有武器的那一次。</summary>
        public static void BeforeAction(BattleCommand bc)
        {
            var state = State;
            // wbBarrageExtra excludes the volley's own commands, so a barrage never starts another
            // barrage.
            if (!Host || bc == null || bc.wbBarrageExtra || !state.BarragePending
                || !WorldBossBattle.EligibleWeaponAttack(bc)) return;
            state.ConsumeBarrage();
            // AfterAction matches the carrier by reference, and BeginRound clears it, so a carrier
            // from an earlier round never fires.
            barrageCarrier = bc;
            WorldBossBattle.BroadcastMechanics(BattleManager.GetInstance());
        }

        public static void AfterAction(BattleManager bm, BattleCommand closed)
        {
            if (!Host || closed == null || !ReferenceEquals(closed, barrageCarrier)) return;
            barrageCarrier = null;
            QueueBarrage(bm, closed);
        }

        // 人员状态用人员武器，战车状态用战车武器，按武器槽顺序排在队首依次出手。
        static void QueueBarrage(BattleManager bm, BattleCommand closed)
        {
            Battler user = closed.user;
            // A user that has died by the time its attack closes gets no volley.
            if (bm == null || user == null || user.GetHp() <= 0) return;
            var volley = new List<BattleCommand>();
            if (user.tankStat != null)
            {
                ItemInstance[] holes = user.tankStat.holes ?? new ItemInstance[0];
                for (int i = 0; i < holes.Length; i++)
                    if (IsWeapon(holes[i], ItemType.TankMain, ItemType.TankSecond, ItemType.TankSpecial))
                        volley.Add(BattleCommand.NewForTankWeapon(user, holes[i], i));
            }
            else if (user.actorStat?.equiped != null)
            {
                foreach (ItemInstance item in user.actorStat.equiped)
                    if (IsWeapon(item, ItemType.HumanWeapon)) volley.Add(BattleCommand.NewForHumanWeapon(user, item));
            }
            // The first living target of the finished attack is handed to the targeting helper as
            // aim for every volley command.
            Battler aim = closed.targets?.FirstOrDefault(t => t != null && t.GetHp() > 0);
            // Each command goes to the front of the queue while the loop walks backwards, so when
            // the callbacks fire in this order, slot 0 ends up first.
            for (int i = volley.Count - 1; i >= 0; i--)
            {
                BattleCommand command = volley[i];
                command.wbBarrageExtra = true;
                command.isPlayerSet = false;
                // Weapons that cannot be used right now are skipped, and the rest of the volley
                // still goes ahead.
                if (!command.CheckCanUse(false)) continue;
                ActionUtil.GetRandomTargetsForBC(command, targets =>
                {
                    command.targets = targets;
                    bm.OnAddBattleCommandToFirst(user, command);
                }, aim);
            }
        }

        static bool IsWeapon(ItemInstance item, params ItemType[] types)
        {
            return item != null && DataUtil.TryGetItemData(item.id, out ItemData data) && types.Contains(data.itemType);
        }

        /// <summary>护盾被击破：抽取并结算本回合增益，返回给战斗消息的说明。</summary>
        public static string OnBreak(BattleManager bm, Battler atker, Battler defer)
        {
            var state = State;
            if (!Host || bm == null) return "";
            // A null attacker is recorded as an empty breaker, so Reorganize or Surround then
            // queue no extra action.
            WbBreakBenefit kind = state.Break(atker == null ? "" : TeamBattleClient.WhoOf(atker));
            if (kind == WbBreakBenefit.None) return "";
            // Supply restores tank SP and Repair restores person HP; both store their results for
            // PutRecovery.
            if (kind == WbBreakBenefit.Supply || kind == WbBreakBenefit.Repair) Recover(bm, state.Round, kind == WbBreakBenefit.Supply);
            else if (kind == WbBreakBenefit.Thaw) Thaw(bm, state);
            else if (kind == WbBreakBenefit.Shock && atker != null && defer != null) WorldBossBattle.ApplyBreakShock(defer, atker);
            WorldBossBattle.BroadcastMechanics(bm);
            return "破盾增益·" + Describe(kind);
        }

        static void Recover(BattleManager bm, int round, bool tanks)
        {
            recovery.Clear();
            recoveryRound = round;
            foreach (Battler unit in bm.battlers)
            {
                if (unit == null || unit.battlerTeam != BattlerTeam.Player || unit.GetHp() <= 0) continue;
                var row = new WbBenefitRecovery { who = TeamBattleClient.WhoOf(unit) };
                int gained;
                // A unit that matches neither branch, such as a person during Supply, gets no row.
                if (tanks && unit.tankStat != null)
                {
                    int max = unit.tankStat.GetSpMax(), before = unit.tankStat.sp;
                    // Example: SP max 250 and current 100 give 100 + 50 = 150. Integer division
                    // rounds the bonus down, and Math.Max keeps a value already above max from
                    // being lowered.
                    unit.tankStat.sp = Math.Max(before, Math.Min(max, before + max * 20 / 100));
                    row.sp = unit.tankStat.sp; gained = row.sp - before;
                }
                else if (!tanks && unit.actorStat != null)
                {
                    int max = unit.actorStat.GetHpMax(), before = unit.actorStat.hp;
                    // Same for HP at 30%: max 333 and current 10 give 10 + 99 = 109.
                    unit.actorStat.hp = Math.Max(before, Math.Min(max, before + max * 30 / 100));
                    row.hp = unit.actorStat.hp; gained = row.hp - before;
                }
                else continue;
                recovery.Add(row);
                if (gained > 0) WorldBossBattleHud.FloatText(unit, (tanks ? "SP +" : "HP +") + gained);
            }
        }

        static void Thaw(BattleManager bm, WorldBossRoundBenefits state)
        {
            // Lifts every freeze, then queues one extra action for each frozen unit whose command
            // was lost this round.
            WorldBossBattle.Mechanics.Frozen.Clear();
            foreach (Battler unit in bm.battlers)
                if (unit != null) unit.GetComponent<WorldBossFreezeVisual>()?.End();
            foreach (string who in frozenSkipped) state.QueueExtra(who, 1);
            frozenSkipped.Clear();
        }

        /// <summary>主机把本回合的恢复结果写进同步帧。</summary>
        public static void PutRecovery(WbMechanicFrame frame)
        {
            if (frame == null) return;
            frame.benefitRecoveryRound = recoveryRound;
            // Copies into a new array on each call, so clearing the list later does not change a
            // frame already built.
            frame.benefitRecovery = recovery.ToArray();
        }

        /// <summary>队友端照抄主机的恢复结果，每回合只照抄一次。</summary>
        public static void ReceiveRecovery(WbMechanicFrame frame)
        {
            // Applied only when the recovery belongs to the frame's own round and is newer than
            // the last one applied; after round 4 is applied, a repeated round 4 frame is ignored.
            if (frame?.benefitRecovery == null || frame.benefitRecoveryRound < 1 || frame.benefitRecoveryRound != frame.round
                || frame.benefitRecoveryRound <= appliedRecoveryRound) return;
            appliedRecoveryRound = frame.benefitRecoveryRound;
            foreach (WbBenefitRecovery row in frame.benefitRecovery)
            {
                Battler unit = row == null ? null : TeamBattleClient.FindByWho(row.who);
                if (unit == null || unit.battlerTeam != BattlerTeam.Player) continue;
                if (row.hp >= 0 && unit.actorStat != null)
                {
                    int before = unit.actorStat.hp;
                    // Teammates take the host's absolute value, clamped to their local max,
                    // instead of recomputing the percentage.
                    unit.actorStat.hp = Math.Min(row.hp, unit.actorStat.GetHpMax());
                    if (unit.actorStat.hp > before) WorldBossBattleHud.FloatText(unit, "HP +" + (unit.actorStat.hp - before));
                }
                if (row.sp >= 0 && unit.tankStat != null)
                {
                    int before = unit.tankStat.sp;
                    unit.tankStat.sp = Math.Min(row.sp, unit.tankStat.GetSpMax());
                    if (unit.tankStat.sp > before) WorldBossBattleHud.FloatText(unit, "SP +" + (unit.tankStat.sp - before));
                }
            }
        }

        public static void Clear()
        {
            frozenSkipped.Clear();
            recovery.Clear();
            // Resetting appliedRecoveryRound lets a new battle that starts again at round 1 accept
            // recovery frames.
            recoveryRound = appliedRecoveryRound = 0;
            barrageCarrier = null;
        }
    }
}
