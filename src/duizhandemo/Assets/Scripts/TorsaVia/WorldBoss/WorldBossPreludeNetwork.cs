/*
 * Keeps a client-side copy of a world boss prelude activity in step with the server and turns
 * player interactions into server calls. Tick, called from outside, does one thing per call: it
 * shows a pending notice, runs a queued interaction, or schedules a Refresh. Run puts async work
 * through the working flag one job at a time and resets the poll timer. RefreshCore pulls
 * activity, progress and shadows, applies inventory, settles any unfinished battle recorded in the
 * journal, and builds or updates the local prelude model. Talk, Investigate, Collect and Claim
 * move the server step forward, while Report and RecoverBattle settle investigation battles by
 * token.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossPreludeNetwork : IDisposable
    {
        readonly WorldBossPreludeApi api;
        readonly long account;
        readonly int zone;
        SavePlayer owner;
        WorldBossPrelude model;
        /// <summary>
        /// working guards Run and reporting guards Report. uncertainClaim blocks further Claim
        /// calls after a reward that was not confirmed, until a refresh reports the reward as
        /// claimed.
        /// </summary>
        bool disposed, working, reporting, uncertainClaim;
        double nextPoll;
        Task refresh;
        /// <summary>
        /// Engagement token of the battle in progress. While it is set, Investigate does nothing.
        /// </summary>
        string token;
        WorldBossPreludeJournal journal;
        string recoveryNotice;
        /// <summary>
        /// At most one interaction that was deferred while busy. Tick runs it once both busy flags
        /// are clear.
        /// </summary>
        Action queuedInteraction;
        public static WorldBossPreludeNetwork Current { get; private set; }
        public DzActivity Activity { get; private set; }
        public DzProgress Progress { get; private set; }
        public DzShadows Shadows { get; private set; }
        public DzRed Red { get; private set; }
        public DzCollection CollectionStatus { get; private set; }
        public string Error { get; private set; } = "";
        /// <summary>
        /// Almost every await is followed by a Live check. Results are thrown away once the
        /// instance is disposed, the game goes offline, or the session's server or account differs
        /// from the ones captured at construction.
        /// </summary>
        public bool Live => !disposed && SaveManager.OnlineMode && NetSession.ServerId == zone && zone > 0 && NetSession.AccountId == account;
        public WorldBossPreludeNetwork(WorldBossClient wire, long id)
        {
            // The zone is taken from the current session, so a later server switch makes Live
            // false. Each new instance replaces Current.
            api = new WorldBossPreludeApi(wire); account = id; zone = NetSession.ServerId; Current = this;
        }
        /// <summary>
        /// Server steps whose submitted item was already removed locally in flows below version 2.
        /// This stops a repeated confirmation from consuming the item twice. ClearModel empties it.
        /// </summary>
        readonly System.Collections.Generic.HashSet<int> consumedSteps = new System.Collections.Generic.HashSet<int>();
        public void Tick()
        {
            var game = GameManager.GetInstance();
            // Nothing runs during any battle or busy battle scene, or while a call or report is
            // still pending.
            if (!Live || working || reporting || WorldBossBattle.Active || TeamBattleClient.InBattleNow ||
                (game != null && game.BattleSceneBusy())) return;
            // The notice waits until a player exists and the game is unpaused. The early returns
            // mean each tick does at most one of: show the notice, run the queued interaction, or
            // poll.
            if (!string.IsNullOrEmpty(recoveryNotice) && game != null && game.player != null && !game.isPause)
            { string n = recoveryNotice; recoveryNotice = null; WorldBossPreludeScene.Message(n); return; }
            if (queuedInteraction != null) { var q = queuedInteraction; queuedInteraction = null; q(); return; }
            // Once progress is known, polling pauses while the game is paused or the other online
            // services are working.
            if (Progress != null && ((game != null && game.isPause) || (WorldBossOnlineServices.Current?.Working ?? false))) return;
            if (UnityEngine.Time.realtimeSinceStartupAsDouble < nextPoll) return;
            // From step 6 on the poll interval is 60 seconds; before that it is 8. Run's finally
            // block repeats the formula so the interval counts from when a call finishes.
            nextPoll = UnityEngine.Time.realtimeSinceStartupAsDouble + (Progress != null && Progress.step >= 6 ? 60 : 8);
            Run(Refresh);
        }
        /// <summary>
        /// Being async void, it catches every exception itself. Errors are recorded only while
        /// still Live, and notify also shows them. A call made while already working is dropped
        /// without notice.
        /// </summary>
        async void Run(Func<Task> action, bool notify = false)
        {
            if (working || !Live) return; working = true;
            try { await action(); Error = ""; }
            catch (Exception e) { if (Live) { Error = e.Message; if (notify) WorldBossPreludeScene.Message(e.Message); } }
            finally { working = false; nextPoll = UnityEngine.Time.realtimeSinceStartupAsDouble + (Progress != null && Progress.step >= 6 ? 60 : 8); }
        }
        public Task Refresh()
        {
            // Concurrent callers share the in-flight task, so a Refresh awaited inside Talk or
            // Collect never starts a second fetch.
            if (refresh == null || refresh.IsCompleted) refresh = RefreshCore();
            return refresh;
        }
        async Task RefreshCore()
        {
            // The three fetches run one after another, and Live is checked only after all of them.
            DzActivity activity = await api.Activity(); DzProgress progress = await api.Progress();
            DzShadows shadows = await api.Shadows(); if (!Live) return;
            if (progress.claimed) uncertainClaim = false;
            // A step outside 0..8 would index past MapStep's table, so the model is cleared and an
            // error is raised instead.
            if (progress.step < 0 || progress.step > 8) { ClearModel(); throw new WbException(-3, "剧情进度回执不完整"); }
            Activity = activity; Progress = progress; Shadows = shadows;
            // Inventory is applied before the activity-window check, so it also syncs when the
            // activity is closed.
            WorldBossPreludeInventory.Apply(SaveManager.GetSavePlayer(), progress.storyFlowVersion,
                progress.inventoryRevision, progress.bagItems, progress.grantedInstances);
            if (!activity.enabled || !activity.inWindow || activity.stage < 1) { ClearModel(); return; }
            SavePlayer localOwner = SaveManager.GetSavePlayer(); if (localOwner == null) return;
            if (journal == null) journal = new WorldBossPreludeJournal(account, NetSession.ServerId);
            journal.Window(activity.startAt);
            // Consuming a runtime recovery record queues the interrupted-battle notice. If the
            // battle was ready at server step 4, the hospital visit is also recorded.
            if (WorldBossRuntimeRecovery.Consume(account, out bool battleReady))
            {
                if (battleReady && progress.step == 4) journal.VisitHospital();
                recoveryNotice = "调查战已中断，本次不按胜利处理。请回残影原处重新调查挑战。";
            }
            // A token still in the journal means a battle began but was never settled. It is
            // resolved first, then progress and shadows are fetched again because settling may
            // change them.
            if (!string.IsNullOrEmpty(journal.State.token))
            {
                await RecoverBattle(); if (!Live) return;
                progress = await api.Progress(); shadows = await api.Shadows(); if (!Live) return;
                Progress = progress; Shadows = shadows;
            }
            int mapped = MapStep(progress.step);
            // Server step 4 is shown as local step 5 when the server reports the hospital clue,
            // or, in flows below version 2, when the journal records the visit.
            if (progress.step == 4 && (progress.hospitalClue ||
                (progress.storyFlowVersion < 2 && journal.State.hospitalVisited))) mapped = 5;
            // The model is rebuilt only when it is missing or the save player object has changed.
            // Otherwise only its step is updated and saved.
            if (model == null || !ReferenceEquals(owner, localOwner))
            {
                owner = localOwner;
                var cfg = new WbPreludeConfig { enabled = true, cloudProgressSupported = true, requireHumanWeapons = true,
                    collectionBeforeReward = true, suppliesOnReport = progress.storyFlowVersion >= 2,
                    battleCompletion = WbInvestigationResult.Win, elementScope = WbElementScope.CarriedAndWarehouse };
                var localState = new WbPreludeState { activityId = 1, ownerAccountId = account, step = mapped, schemaVersion = 3 };
                model = new WorldBossPrelude(1, account, cfg, localState);
                WorldBossPreludeScene.Configure(model, () => { }, null);
            }
            else
            {
                model.State.step = mapped;
                WorldBossPreludeScene.SaveProgress();
            }
            // A WbException while reading Red only clears Red and does not fail the refresh; other
            // exceptions propagate.
            try { var red = await api.Red(); if (Live) Red = red; }
            catch (WbException) { if (Live) Red = null; }
        }
        /// <summary>
        /// The index is a server step, which RefreshCore has already checked to be 0..8. For
        /// example 5→6, 6→8, 7→7, 8→9.
        /// </summary>
        static int MapStep(int server) => new[] { 0, 1, 2, 3, 4, 6, 8, 7, 9 }[server];
        /// <summary>
        /// Shadow index 1 is the hospital shadow and index 0 the other one.
        /// </summary>
        public DzShadow Shadow(bool hospital) => Shadows?.shadows?.FirstOrDefault(s => s != null && s.index == (hospital ? 1 : 0));
        public string Describe()
        {
            // A recorded error takes precedence over all status text.
            if (!string.IsNullOrEmpty(Error)) return Error; if (Activity == null || Progress == null) return "正在读取断章残影…";
            string text = (Activity.enabled && Activity.inWindow && Activity.stage >= 1 ? "断章残影 · " + Activity.stageName + "\n\n" + Progress.objective : Activity.stage > 1 ? "第一阶段调查已结束" : "断章残影活动尚未开启");
            if (Progress.step == 2)
                text += "\n\n路线：从麦基北出口进入沼泽，向西北到大地图X83、Y31附近，面向残影按A调查。";
            // Each shadow in state 1 adds a line with its remaining seconds, clamped at zero.
            foreach (var s in Shadows?.shadows ?? Array.Empty<DzShadow>())
                if (s != null && s.state == 1) text += "\n" + (s.index == 0 ? "衰毒" : "怒火") + "残影将在 " + Math.Max(0, s.respawnInSec) + " 秒后重新出现";
            return text + (Progress.step >= 6 ? "\n\n" + CollectionText() : "");
        }
        string CollectionText() => Progress == null ? "属性进度读取中" :
            "收集进度：人员 " + Progress.humanHave + "/" + Progress.humanNeed +
            "　战车 " + Progress.tankHave + "/" + Progress.tankNeed + "\n包括背包、穿戴／车载和仓库，以任务核对结果为准。";
        /// <summary>
        /// Returns true whenever busy, whether the action was queued or dropped; only the first
        /// queued action is kept. The step captured here is compared again before running, and if
        /// it changed the player is told to investigate again instead.
        /// </summary>
        bool QueueIfBusy(Action action)
        {
            if (!working && !reporting) return false;
            if (queuedInteraction == null)
            {
                int expectedStep = Progress == null ? -1 : Progress.step;
                queuedInteraction = () =>
                {
                    if (!Live) return;
                    if (Progress != null && Progress.step == expectedStep) action();
                    else WorldBossPreludeScene.Message("调查状态已更新，请重新调查");
                };
            }
            return true;
        }
        public void Talk(bool office, bool rock, bool headquarters)
        {
            if (!Live || Progress == null || model == null) return;
            if (QueueIfBusy(() => Talk(office, rock, headquarters))) return;
            int server = Progress.step;
            // At server step 4 the rock choice leads, in flows of version 2 or later, to the
            // server confirming that the step stays 4. The journal then records the visit, and the
            // refresh maps the step to 5.
            if (server == 4 && rock)
            {
                WorldBossPreludeScene.Message(WorldBossPrelude.Dialogue(WbPreludeStep.RockTavern), () => Run(async () => {
                    if (!Live) return;
                    if (Progress.storyFlowVersion >= 2)
                    {
                        var result = await api.Step(4, "rock");
                        if (!result.ok || result.step != 4) throw new WbException(-3, "酒吧线索未确认，请重新调查");
                    }
                    journal?.VisitHospital();
                    await Refresh();
                }, true));
                return;
            }
            // At step 7, headquarters collects in flow version 2 or later and claims in older
            // flows.
            if (server == 7 && headquarters) { Run(Progress.storyFlowVersion >= 2 ? (Func<Task>)Collect : Claim, true); return; }
            if ((server == 6 || server == 8) && headquarters) { Run(Collect, true); return; }
            // Only these pairs advance: step 0 not at the office, steps 1 and 3 at the office,
            // step 5 at headquarters. Any other pair shows the repeat dialogue.
            bool speakable = (server == 0 && !office) || (server == 1 && office) || (server == 3 && office) || (server == 5 && headquarters);
            if (!speakable) { WorldBossPreludeScene.Message(WorldBossPrelude.RepeatDialogue(model.Step, office, rock)); return; }
            string submitId = Progress.needSubmitItemId;
            UnityEngine.Events.UnityAction advance = () =>
            {
                // Steps 3 and 5 need the required item in the local bag before the server is
                // called.
                if (server == 3 || server == 5)
                {
                    SavePlayer local = SaveManager.GetSavePlayer();
                    if (local == null || !local.items.Any(i => i != null && i.id == submitId && i.num > 0))
                    { WorldBossPreludeScene.Message("没有携带「" + StringUtil.GetNameById(submitId) + "」。"); return; }
                }
                Run(async () => {
                    // Asks for the next step with a location label. For example, step 3 at the
                    // office requests step 4 with "guild".
                    var result = await api.Step(server + 1, headquarters ? "hq" : (office ? "guild" : "bar"));
                    if (!Live) return;
                    if (!result.ok || result.step != server + 1) throw new WbException(-3, result.message ?? "任务推进未确认");
                    // In version 2 or later the server returns the inventory to apply. Older flows
                    // remove the submitted item locally, once per step.
                    if (result.storyFlowVersion >= 2)
                        WorldBossPreludeInventory.Apply(SaveManager.GetSavePlayer(), result.storyFlowVersion,
                            result.inventoryRevision, result.bagItems, result.grantedInstances);
                    else if (consumedSteps.Add(result.step))
                        WorldBossPreludeApi.ConsumeSubmittedItem(SaveManager.GetSavePlayer(), result, server + 1, submitId);
                    // Advancing from step 5 also refreshes energy points when the online services
                    // are live.
                    await Refresh(); if (server == 5 && WorldBossOnlineServices.Current?.Live == true) await WorldBossOnlineServices.Current.RefreshEnergyPoints();
                    WorldBossReceiptCheckpoint.Save(SaveManager.GetSavePlayer());
                    if (Live && (server == 3 || server == 5)) WorldBossPreludeScene.MessageDialogue(server == 3 ? WbPreludeStep.SwampReport : WbPreludeStep.HospitalReport);
                }, true);
            };
            if (server == 3 || server == 5)
            {
                WorldBossPreludeScene.SubmitChoice(server == 3 ? WbPreludeStep.SwampReport : WbPreludeStep.HospitalReport, advance);
                return;
            }
            WorldBossPreludeScene.MessageDialogue(server == 0 ? WbPreludeStep.Rumor : WbPreludeStep.Association, advance);
        }
        async Task Collect()
        {
            // Scans the owner set by RefreshCore, so this needs a model built first.
            var ownership = WorldBossElements.Scan(owner);
            DzCollection result = await api.Collection(ownership.HumanAll, ownership.All);
            if (!Live) return; CollectionStatus = result;
            // The warning is logged only when the reported source changes.
            if (result.source != lastCollectionSource) { lastCollectionSource = result.source; if (result.source == 1 || result.source == 2) UnityEngine.Debug.LogWarning("[WorldBossPrelude] collect source=" + result.source + "; check weapon_elements.json / authoritative save scan"); }
            await Refresh(); if (Live) WorldBossPreludeScene.Message(CollectionText() + (result.complete ? "\n属性武器已集齐，调查完成。" : "\n继续收集残念兑换不同属性武器。"));
        }
        int lastCollectionSource = -1;
        async Task Claim()
        {
            // Claiming needs server step 7, canClaim, a known reward item and no earlier
            // unconfirmed claim.
            if (Progress == null || Progress.step != 7 || !Progress.canClaim) throw new WbException(-3, "暂不可领取，" + CollectionText());
            string itemId = Progress.rewardItemId ?? Activity?.rewardItemId;
            if (string.IsNullOrEmpty(itemId)) throw new WbException(-3, "声波武器奖励尚未配置");
            if (uncertainClaim) throw new WbException(-1, "上次领奖结果未确认，请先查询任务和背包");
            DzReward reward;
            try { reward = await api.Claim(); }
            catch (WbException e) { if (e.Code < 0) uncertainClaim = true; throw; }
            if (!Live) return;
            // A receipt for a different item, or with a zero count, also blocks further claims
            // until a refresh confirms the claim.
            if (!reward.ok || reward.rewardItemId != itemId || reward.rewardItemNum <= 0) { uncertainClaim = true; throw new WbException(-3, "奖励回执不完整，请查询邮件"); }
            await Refresh(); WorldBossPreludeScene.Message(reward.message ?? "奖励已发放，请到邮箱领取");
        }
        public void Investigate(bool hospital)
        {
            if (!Live || !string.IsNullOrEmpty(token)) return;
            if (QueueIfBusy(() => Investigate(hospital))) return;
            Run(async () => {
                var cfg = WorldBossPreludeSettings.Load();
                var remote = hospital ? cfg?.hospital : cfg?.marsh;
                if (remote == null || !remote.Ready) throw new WbException(-3, remote == null ? "残影数值尚未配置，暂不可挑战" : remote.UnavailableReason);
                DzShadow shadow = Shadow(hospital);
                if (shadow == null || shadow.state != 0 || string.IsNullOrEmpty(shadow.mapId)) throw new WbException(-3, "残影暂不可调查，请稍后重试");
                DzEngage engage = await api.Engage(hospital ? 1 : 0);
                if (!Live) return;
                // The token must be exactly 32 hex characters before it is accepted.
                if (!engage.ok || string.IsNullOrEmpty(engage.token) || engage.token.Length != 32 || !engage.token.All(Uri.IsHexDigit)) throw new WbException(-3, "调查凭据不完整，请重新调查");
                token = engage.token;
                // The journal stores the token before the battle starts so an interrupted battle
                // can be settled later by RecoverBattle.
                journal.Begin(hospital ? 1 : 0, token);
                // If the battle cannot start, it is recorded as a one-round loss and settled at
                // once.
                if (!WorldBossPreludeScene.StartInvestigation(hospital, (won, rounds) => Report(hospital, won, rounds)))
                { journal.Result(false, 1); await RecoverBattle(); token = null; }
            }, true);
        }
        async void Report(bool hospital, bool won, int rounds)
        {
            // The token is captured, then cleared before the await, so a second callback finds no
            // receipt and returns.
            string receipt = token;
            if (!Live || string.IsNullOrEmpty(receipt) || reporting) return; reporting = true;
            try
            {
                journal.Result(won, Math.Max(1, rounds));
                token = null;
                DzResult result = await api.Result(hospital ? 1 : 0, receipt, won, Math.Max(1, rounds));
                if (!Live) return;
                if (!WorldBossPreludeApi.ValidBattleResult(won, result)) throw new WbException(-3, result?.message ?? "结算未确认");
                WorldBossPreludeInventory.ApplyBattle(owner, result, receipt, () => WorldBossReceiptCheckpoint.Save(owner));
                journal.ClearBattle();
                if (won) recoveryNotice = DropNotice(result);
                await Refresh(); Error = "";
            }
            catch (Exception e)
            {
                // Setting nextPoll to 0 makes the next Tick refresh at once. The journal still
                // holds the token, so RecoverBattle retries the settlement.
                if (Live) { Error = "调查战结算未确认，请先查询任务和背包：" + e.Message; nextPoll = 0; }
            }
            finally { reporting = false; }
        }
        static string DropNotice(DzResult result)
        {
            var lines = new System.Collections.Generic.List<string> { "调查胜利！" };
            if (!string.IsNullOrEmpty(result.dropItemId)) lines.Add("获得「" + StringUtil.GetNameById(result.dropItemId) + "」×1");
            // The extra line appears only for that drop id when the treasure has not been claimed
            // yet.
            if (result.dropItemId == "wb_remnant_anger" && !result.treasureClaimed) lines.Add("获得「藏宝图」×1");
            if (result.goldGranted > 0) lines.Add("金币 +" + result.goldGranted);
            if (result.expGranted > 0) lines.Add("经验 +" + result.expGranted);
            return string.Join("\n", lines);
        }
        async Task RecoverBattle()
        {
            var pending = journal.State; string receipt = pending.token;
            if (string.IsNullOrEmpty(receipt)) return;
            // It counts as a win only if a result was recorded and it was a win; an interrupted
            // battle is reported as a loss.
            bool won = pending.resultRecorded && pending.win;
            try
            {
                DzResult result = await api.Result(pending.index, receipt, won, Math.Max(1, pending.rounds));
                if (!Live) return;
                if (!WorldBossPreludeApi.ValidBattleResult(won, result)) throw new WbException(-3, "调查结果尚未确认");
                WorldBossPreludeInventory.ApplyBattle(SaveManager.GetSavePlayer(), result, receipt, () => WorldBossReceiptCheckpoint.Save(SaveManager.GetSavePlayer()));
                journal.ClearBattle();
                recoveryNotice = won ? DropNotice(result) : "上次调查战已中断，本次不计胜利，请回残影原处重新挑战。";
            }
            catch (WbException e)
            {
                // A positive code means the server rejected the token, so the journal entry is
                // dropped. Other codes are rethrown and the entry is kept for a later retry.
                if (e.Code > 0) { journal.ClearBattle(); recoveryNotice = "上次调查凭据已失效，请按服务器任务进度回原处重新调查。"; }
                else throw;
            }
        }
        void ClearModel()
        {
            // Dropping a queued interaction also unpauses the game.
            if (queuedInteraction != null) { queuedInteraction = null; var game = GameManager.GetInstance(); if (game != null) game.isPause = false; }
            if (model != null && ReferenceEquals(WorldBossPreludeScene.Model, model)) WorldBossPreludeScene.Reset();
            model = null; token = null; Red = null; CollectionStatus = null; consumedSteps.Clear();
        }
        /// <summary>
        /// Setting disposed first makes Live false, so pending awaits discard their results.
        /// </summary>
        public void Dispose() { disposed = true; ClearModel(); if (ReferenceEquals(Current, this)) Current = null; }
    }
}
