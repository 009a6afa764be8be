/*
 * Tracks one account's progress through the world boss prelude story as a step number stored in a
 * serializable state object. The constructor checks any restored state against the activity and
 * owner and migrates older schema versions. Story actions such as taverns, the office,
 * investigation battles, the reward claim and element collection each try one step through
 * Advance, which checks the config, the online mode and any claim in progress. Static helpers map
 * a step to its goal, dialogue and repeat lines.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss {
    [Serializable]
    public sealed class WbPreludeState {
        public long activityId, ownerAccountId;
        public int step, schemaVersion;
        public string swampReceipt, hospitalReceipt, rewardReceipt;
        public bool treasureFound;
        public string treasureReceipt;
    }

    [Serializable]
    public sealed class WbPreludeConfig {
        public bool enabled, cloudProgressSupported;
        public string swampEnemyId, hospitalEnemyId, sonicItemId;
        public WbInvestigationResult battleCompletion;
        public WbElementScope elementScope;
        public bool requireHumanWeapons;
        public bool collectionBeforeReward;
        public bool suppliesOnReport;
    }

    [Serializable]
    public sealed class WbPreludeReward {
        public long activityId, ownerAccountId;
        public string receiptId;
        public ItemInstance item;
    }

    public sealed class WorldBossPrelude {
        public WbPreludeState State { get; private set; }
        public readonly WbPreludeConfig Config;
        public bool ClaimUncertain { get; private set; }
        /// <summary>
        /// True only while ClaimSonic awaits the server; Advance refuses to move while it is set.
        /// </summary>
        private bool claiming;
        public WorldBossPrelude(long activity, long owner, WbPreludeConfig config, WbPreludeState restored = null) {
            // Both ids must be positive, and a restored state must name the same activity and
            // owner with a step from 0 to 9.
            if (activity <= 0 || owner <= 0) throw new System.ArgumentException("活动或角色信息缺失");
            Config = config ?? new WbPreludeConfig();
            if (restored != null && (restored.activityId != activity || restored.ownerAccountId != owner || restored.step < 0 || restored.step > 9))
                throw new System.ArgumentException("剧情进度不属于当前活动或账号");
            State = restored ?? new WbPreludeState { activityId = activity, ownerAccountId = owner };
            // States before schema 2 that were Complete without the human-weapon rule are sent
            // back to collection when the config now requires it.
            if (Config.requireHumanWeapons && State.schemaVersion < 2 && Step == WbPreludeStep.Complete) State.step = (int)WbPreludeStep.CollectElements;
            // States before schema 3 waiting at SonicReward with no reward receipt go back to
            // collection when collection must come first.
            if (Config.collectionBeforeReward && State.schemaVersion < 3 && Step == WbPreludeStep.SonicReward &&
                string.IsNullOrEmpty(State.rewardReceipt)) State.step = (int)WbPreludeStep.CollectElements;
            // Stamped last, so each migration above runs at most once for a given state.
            State.schemaVersion = 3;
        }

        public WbPreludeStep Step => (WbPreludeStep)State.step;
        /// <summary>
        /// The default arm covers Complete and any step without its own goal.
        /// </summary>
        public static string Goal(WbPreludeStep step) => step switch {
            WbPreludeStep.Rumor => "前往任意酒吧打听废土怪事",
            WbPreludeStep.Association => "到任意猎人事务所，选择“神秘事件调查”",
            WbPreludeStep.Swamp => "在麦基沼泽调查陆青鱼的踪迹（大地图 X83、Y31）",
            WbPreludeStep.SwampReport => "带着无力之残念回猎人事务所报告",
            WbPreludeStep.RockTavern => "前往罗克镇酒吧调查",
            WbPreludeStep.Hospital => "前往无敌医院地下调查陆青鱼的踪迹",
            WbPreludeStep.HospitalReport => "回猎人协会总部报告",
            WbPreludeStep.SonicReward => "到猎人协会总部领取收集奖励",
            WbPreludeStep.CollectElements => "收集人员、战车各六种属性武器（包括仓库中的武器）",
            _ => "调查完成，等待真身入侵"
        };
        /// <summary>
        /// Steps without their own line fall back to their goal text.
        /// </summary>
        public static string Dialogue(WbPreludeStep step) => step switch {
            WbPreludeStep.Rumor => "听说了么，有个叫陆青鱼的猎人，同时出现在好多地方，猎人协会正在招募人手调查这事，去猎人事务所看看。",
            WbPreludeStep.Association => "有情报说陆青鱼在麦基的沼泽，带上「火瓶」可能有用",
            WbPreludeStep.Swamp => "可恶！这花怎么打不死……我明明打中了……",
            WbPreludeStep.SwampReport => "单是这些还不能确认是什么，罗克镇酒吧有人见过他，继续调查。",
            WbPreludeStep.RockTavern => "听说有人在西边阴森的医院里见过那个猎人，浑身冒着火。",
            WbPreludeStep.Hospital => "你居然用活人器官强化自己，你这个疯子，怪物，我要灭了你……",
            WbPreludeStep.HospitalReport => "你带来的东西分析有结果了，\n目标是传说中的稀有怪物“断章之影”，它靠吞噬人类的负面情绪进化，非常危险，\n它的本体会随情绪波动变化，需要用不同属性的武器才能击破它的防御。\n协会为猎人提供了一批老式战车声波武器，其他的要你自己收集。\n现在他已经进化出人形，会不断分裂残影分身四处吞噬人类的情绪快速成长。\n带上这个「负面能量收集器」，你每次接触残影时能自动收集残影能量转换为对付断章之影的能量，所有猎人一起收集能有效提高我们的战斗力。\n还有「<color=#FF9A32>残念</color>探测器」，能在消失的残影附近探测到<color=#FF9A32>残念</color>，可以制造其他属性武器。\n在它凝聚出强大真身入侵之前，快去追猎更多的<color=#FF9A32>陆青鱼残影</color>收集能量和<color=#FF9A32>残念</color>为接下来的战斗做好准备吧！",
            _ => Goal(step)
        };
        public static string[] DialoguePages(WbPreludeStep step) {
            string text = Dialogue(step);
            // Only the HospitalReport text is paged, one line per page with empty lines dropped.
            return step == WbPreludeStep.HospitalReport ? text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries) : new[] { text };
        }
        public static bool OfficeAvailable(WbPreludeStep step) => step != WbPreludeStep.Rumor;
        public static string RepeatDialogue(WbPreludeStep step, bool office, bool rock) {
            // Tavern lines: before SwampReport the rumor, then the Rock town hint until the player
            // is at RockTavern or later and at the Rock tavern itself. This relies on the enum
            // order of the steps.
            if (!office) return step >= WbPreludeStep.HospitalReport ? "听说出大事了，所有猎人都在找一个叫陆青鱼的人" : (step >= WbPreludeStep.SwampReport ? (!rock || step < WbPreludeStep.RockTavern ? "听说罗克镇有人见过奇怪的猎人" : Dialogue(WbPreludeStep.RockTavern)) : Dialogue(WbPreludeStep.Rumor));
            // Office lines follow the same order: association text through Swamp, swamp report
            // text through Hospital, then per-step reminders.
            if (step <= WbPreludeStep.Swamp) return Dialogue(WbPreludeStep.Association);
            if (step <= WbPreludeStep.Hospital) return Dialogue(WbPreludeStep.SwampReport);
            return step == WbPreludeStep.HospitalReport ? "尽快把「愤怒之残念」交到猎人协会分析。" : "尽快收集残念去兑换不同属性武器。";
        }

        private bool Advance(WbPreludeStep expected, WbPreludeStep next) {
            // && binds before ||, so only online play without cloud progress support blocks;
            // offline play is never blocked by that clause.
            if (!Config.enabled || Step != expected || claiming || SaveManager.OnlineMode && !Config.cloudProgressSupported) return false;
            State.step = (int)next;
            return true;
        }

        public bool HearRumor() => Advance(WbPreludeStep.Rumor, WbPreludeStep.Association);
        public bool Association() {
            // The office advances three different steps; the last one goes to collection or reward
            // depending on collectionBeforeReward.
            if (Step == WbPreludeStep.Association) return Advance(Step, WbPreludeStep.Swamp);
            if (Step == WbPreludeStep.SwampReport) return Advance(Step, WbPreludeStep.RockTavern);
            return Step == WbPreludeStep.HospitalReport && Advance(Step, Config.collectionBeforeReward ? WbPreludeStep.CollectElements : WbPreludeStep.SonicReward);
        }
        public bool RockTavern() => Advance(WbPreludeStep.RockTavern, WbPreludeStep.Hospital);

        public bool Investigation(bool hospital, bool won, bool escaped, string receipt) {
            WbPreludeStep expected = hospital ? WbPreludeStep.Hospital : WbPreludeStep.Swamp;
            // Escaping, an empty receipt or an unset completion rule always fails; under the Win
            // rule a loss fails too.
            if (Step != expected || escaped || string.IsNullOrEmpty(receipt) || Config.battleCompletion == WbInvestigationResult.Unspecified || Config.battleCompletion == WbInvestigationResult.Win && !won) return false;
            if (!Advance(expected, hospital ? WbPreludeStep.HospitalReport : WbPreludeStep.SwampReport)) return false;
            // The receipt is stored only after Advance succeeds, so a refused step leaves both
            // receipt fields unchanged.
            if (hospital) State.hospitalReceipt = receipt; else State.swampReceipt = receipt;
            return true;
        }

        public async Task<ItemInstance> ClaimSonic(Func<Task<WbPreludeReward>> request) {
            // All preconditions throw with code -3 before any request is sent, so none of them
            // sets ClaimUncertain.
            if (claiming || ClaimUncertain || !Config.enabled || Step != WbPreludeStep.SonicReward || string.IsNullOrEmpty(Config.sonicItemId) || request == null || SaveManager.OnlineMode && !Config.cloudProgressSupported) throw new WbException(-3, "当前无法领取声波副炮");
            claiming = true;
            try {
                WbPreludeReward reward = await request();
                ItemInstance item = reward?.item;
                // The reward must match this activity and owner and hold exactly one sub-cannon
                // with an instance id, an affix and affix star 1.
                if (reward == null || reward.activityId != State.activityId || reward.ownerAccountId != State.ownerAccountId || string.IsNullOrEmpty(reward.receiptId) ||
                    item == null || item.id != Config.sonicItemId || item.num != 1 || string.IsNullOrEmpty(item.instanceId) || string.IsNullOrEmpty(item.affixId) ||
                    item.affixStar != 1 || item.itemType != ItemType.TankSecond)
                    throw new WbException(-3, "奖励回执不完整，请核对后再领取");
                if (!DataUtil.TryGetItemData(item.id, out ItemData data) || data.attackProperty != AttackProperty.Sound)
                    throw new WbException(-3, "声波副炮配置不匹配");
                if (!DataUtil.affixPool.TryGetValue(ItemType.TankSecond, out List<string> affixes) || !affixes.Contains(item.affixId))
                    throw new WbException(-3, "声波副炮词条不在合法池内");
                State.rewardReceipt = reward.receiptId;
                // The next step mirrors the order chosen in Association: Complete after a
                // collection-first route, otherwise CollectElements.
                State.step = (int)(Config.collectionBeforeReward ? WbPreludeStep.Complete : WbPreludeStep.CollectElements);
                return new ItemInstance(item);
            } catch (WbException error) {
                // Codes of zero or less, which include the -3 validation failures above, mark the
                // claim as uncertain, and that blocks further ClaimSonic calls on this object.
                if (error.Code <= 0) ClaimUncertain = true;
                throw;
            } catch {
                ClaimUncertain = true;
                throw;
            } finally {
                claiming = false;
            }
        }

        public bool FinishCollection(SavePlayer save) {
            if (Config.elementScope == WbElementScope.Unspecified) return false;
            WorldBossElements.Ownership ownership = WorldBossElements.Scan(save);
            // The scope picks carried-only counts or carried plus warehouse counts.
            var all = Config.elementScope == WbElementScope.CarriedAndWarehouse ? ownership.All : ownership.carried;
            var human = Config.elementScope == WbElementScope.CarriedAndWarehouse ? ownership.HumanAll : ownership.humanCarried;
            // A collection-first route without a received reward goes to SonicReward unless
            // supplies come with the report; otherwise the prelude completes.
            WbPreludeStep next = !Config.suppliesOnReport && Config.collectionBeforeReward &&
                string.IsNullOrEmpty(State.rewardReceipt) ? WbPreludeStep.SonicReward : WbPreludeStep.Complete;
            // Advance is evaluated last, so the step changes only when six elements, and six human
            // ones if required, are present.
            return all.Count == 6 && (!Config.requireHumanWeapons || human.Count == 6) && Advance(WbPreludeStep.CollectElements, next);
        }

        /// <summary>
        /// Lists the steps numbered 1 to 10 with CollectElements shown before SonicReward, which
        /// matches the collection-first route.
        /// </summary>
        public static string Overview => "断章残影 · 第一阶段\n\n" +
            string.Join("\n", new[] {
                WbPreludeStep.Rumor, WbPreludeStep.Association, WbPreludeStep.Swamp, WbPreludeStep.SwampReport,
                WbPreludeStep.RockTavern, WbPreludeStep.Hospital, WbPreludeStep.HospitalReport,
                WbPreludeStep.CollectElements, WbPreludeStep.SonicReward, WbPreludeStep.Complete
            }.Select((step, i) => (i + 1) + ". " + Goal(step))) +
            "\n\n预热阶段不消耗世界BOSS挑战次数，也不计入全服伤害。";
    }
}
