/*
 * Drives the world-boss HUD line, the panel and the map entry button from Unity's per-frame
 * Update. It builds a session (request client, online services, epilogue client and push handlers)
 * for the current account and server, and rebuilds it through ResetSession whenever either one
 * changes. Button clicks and timers send async work through Run, which captures the generation
 * counter so that results arriving after a reset are dropped. The working, polling and
 * mutationPending flags keep tab loads, overview refreshes and state-changing requests from
 * overlapping. RenderStatus turns all of this state into button visibility and interactability on
 * every frame. When no session is Ready but a player is present, only the first two guide tabs can
 * be used.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// Client-side world-boss front end.
    /// </summary>
    public sealed class WorldBossFeature : MonoBehaviour
    {
        /// <summary>
        /// The tab field is compared with these values and with WorldBossActivityGuide.Tabs entries
        /// by plain string equality. Changing one of them changes which branch of LoadTab,
        /// RenderStatus and UseBranchAction runs.
        /// </summary>
        private const string CatalogTab = "讨伐", RecordTab = "战报", SkinTab = "皮肤", ChestTab = "宝箱";
        private WorldBossClient api;
        private WorldBossEpilogueClient epilogue;
        private WorldBossSettlementView settlement;
        /// <summary>
        /// epilogueOpening guards the in-flight settlement request in Open. epiloguePresented stops
        /// automatic reopening once the settlement view has been shown in this session.
        /// epilogueAutoOpen tells Open that the call came from TryOpenEpilogueAutomatically.
        /// </summary>
        private bool epilogueOpening, epiloguePresented, epilogueAutoOpen;
        /// <summary>
        /// Unscaled-time instant before which TryOpenEpilogueAutomatically will not try again. Each
        /// attempt pushes it 5 seconds ahead.
        /// </summary>
        private float epilogueRetryAt;
        private WbMarkers worldMarkers;
        /// <summary>
        /// Callback stored by OpenAtWorldBoss. Close invokes it once and then clears it.
        /// </summary>
        private UnityEngine.Events.UnityAction worldNoticeReturn;
        private WorldBossPreludeNetwork prelude;
        private WorldBossOnlineServices services;
        private Button skinPrevious, skinNext, skinWeapon, skinEquip, skinUnequip;
        /// <summary>
        /// skinIndex points into services.Inventory.skins and weaponIndex into the ordered list
        /// from SkinWeapons. skinIndex is clamped with Math.Min where it is used, not when the
        /// inventory changes.
        /// </summary>
        private int skinIndex, weaponIndex;
        /// <summary>
        /// selectedSkinWeapon keeps the chosen weapon by value, so the choice survives a reorder of
        /// the weapon list. skinResult holds the last equip or unequip summary, which is passed
        /// into the skin text.
        /// </summary>
        private string selectedSkinWeapon, skinResult;
        /// <summary>
        /// The first two guide tabs render from local data and stay available without a Ready
        /// session. EnergyTab covers the two tabs hosted by WorldBossEnergyRewardPanel.
        /// </summary>
        private bool GuideTab => tab == WorldBossActivityGuide.Tabs[0] || tab == WorldBossActivityGuide.Tabs[1];

        private bool EnergyTab => tab == WorldBossActivityGuide.Tabs[2] || tab == WorldBossActivityGuide.Tabs[3];
        private bool ChestAccess => Ready && Connected && personal != null;

        /// <summary>
        /// While an earlier chest request is uncertain, only the same count can be retried, so the
        /// same request id is sent again. Otherwise the known chest count must cover the request.
        /// Example: with chestCount 3 the one-chest button is enabled and the five-chest button is
        /// not.
        /// </summary>
        private bool CanOpenChestCount(int count)
        {
            return ChestAccess && !mutationPending
                && (!uncertainChest ? (personal?.chestCount ?? 0) >= count : chestRequestCount == count);
        }
        private long account;
        /// <summary>
        /// Local test mode uses a fixed constant instead of the network session's account id.
        /// </summary>
        private long CurrentAccount => WorldBossLocalTest.Active ? 999000001L : NetSession.AccountId;
        /// <summary>
        /// Update compares account and sessionZone with the live session ids. A change in either
        /// one triggers ResetSession and a full rebuild.
        /// </summary>
        private int sessionZone;
        /// <summary>
        /// Only ResetSession increments this counter. Async methods capture it before awaiting and
        /// discard their results if it has moved, so work from an earlier account or server never
        /// writes into the new session.
        /// </summary>
        private int generation;
        private GameObject canvasRoot, panel, entry;
        private Text body, status, hud, hpLabel;
        private GameObject hpBar;
        private Image hpFill;
        private Button solo, team, previous, next, chestOne, chestFive, historySwitch, historyDetail, energyRewards, refreshButton;
        private Button auxiliaryAction;
        private RectTransform energyHost;
        private WorldBossEnergyRewardPanel energyPage;
        private int introSection, rewardSection;
        private readonly System.Collections.Generic.List<Button> subsectionButtons = new();
        private readonly System.Collections.Generic.Dictionary<string, Button> tabButtons = new();
        private ScrollRect bodyScroll;
        private Text guidePage;
        /// <summary>
        /// RenderStatus gives error priority over message in the status line.
        /// </summary>
        private string tab = CatalogTab, error = "", message = "";
        /// <summary>
        /// page is 1-based. LoadTab derives totalPages from the server's totalCount for the list
        /// tabs.
        /// </summary>
        private int page = 1, totalPages = 1;
        private WbActivity activity;
        private WbPersonal personal;
        private WbCooldown cooldown;
        private WbPunishment punishment;
        private TeamStateResult teamState;
        /// <summary>
        /// working serializes LoadTab and ShowHistoryDetail, polling serializes RefreshOverview,
        /// and mutationPending serializes challenge starts and chest opens. wasPaused holds the
        /// game's pause state to restore once the pause set by the panel (pausedByPanel) is
        /// released.
        /// </summary>
        private bool working, mutationPending, polling, wasPaused, pausedByPanel;
        /// <summary>
        /// These are set when a start or chest request fails with a negative error code, which the
        /// code treats as an unknown server outcome. uncertainStart refuses further starts for the
        /// session. uncertainChest limits the chest buttons to a retry of the same count.
        /// </summary>
        private bool uncertainStart, uncertainChest;
        /// <summary>
        /// Request id sent again on each retry of the same chest count until the server gives a
        /// definite answer. It is null when no chest request is outstanding.
        /// </summary>
        private string chestRequestId;
        private int chestRequestCount;
        /// <summary>
        /// refreshAt is the realtime value at which the next automatic overview poll is due, and 0
        /// forces a poll on the next frame. pendingTeamAt records when a team push was accepted,
        /// for the 30-second join check in Update.
        /// </summary>
        private double refreshAt, pendingTeamAt;
        private WbHistoryItem[] historyItems = Array.Empty<WbHistoryItem>();
        private int historyIndex;
        private Text selectedHistory;
        private string historyText = "";
        private Font font;
        private NetManager manager;

        /// <summary>
        /// In local test mode the client always counts as connected. It is Ready only when this
        /// component sits on the object named WorldBossLocalTest and a GameManager exists. Online,
        /// Ready needs online save mode, positive server and account ids, and a non-empty location
        /// id.
        /// </summary>
        private bool Connected => WorldBossLocalTest.Active || (manager != null && manager.Connected);
        private bool Ready => WorldBossLocalTest.Active
            ? gameObject.name == "WorldBossLocalTest" && GameManager.GetInstance() != null
            : SaveManager.OnlineMode && NetSession.ServerId > 0 && NetSession.AccountId > 0
              && !string.IsNullOrEmpty(HotfixBridge.GetLocId());
        /// <summary>
        /// CanPresent is looser than Ready. It only needs a player plus, online, valid ids, which
        /// is enough to show the entry button and the guide tabs.
        /// </summary>
        private bool CanPresent => GameManager.GetInstance()?.player != null
            && (WorldBossLocalTest.Active || SaveManager.OnlineMode && NetSession.AccountId > 0 && NetSession.ServerId > 0);
        private bool InBattle => TeamBattleClient.InBattleNow;

        /// <summary>
        /// Subscribes to connection events of a NetManager on the same GameObject. OnDestroy
        /// removes the same two handlers.
        /// </summary>
        private void Start()
        {
            manager = GetComponent<NetManager>();
            if (manager != null)
            {
                manager.OnReconnected += Reconnected;
                manager.OnConnectionChanged += ConnectionChanged;
            }
        }

        private void Update()
        {
            // Ticks every frame, whether or not a session exists.
            WorldBossPhaseTwoBag.Tick();
            if (!Ready)
            {
                // Losing readiness drops any session built earlier. Then the guide-only UI stays
                // up if a player can still be presented; otherwise the panel and entry are hidden.
                if (account != 0) ResetSession();
                if (CanPresent)
                {
                    EnsureUI();
                    UpdatePlayerEntry();
                    RenderPublicState();
                    return;
                }
                Close();
                if (entry != null) entry.SetActive(false);
                return;
            }
            // A different account or server means every cached object belongs to another
            // character, so the session is torn down and rebuilt before anything else ticks this
            // frame.
            if (account != CurrentAccount || sessionZone != NetSession.ServerId)
            {
                WorldBossPreludeScene.EnsureNames();
                ResetSession();
                account = CurrentAccount;
                sessionZone = NetSession.ServerId;
                api = WorldBossLocalTest.Active
                    ? new WorldBossClient((op, json) => WorldBossLocalTest.Request(op, json), null)
                    : new WorldBossClient((op, json) => manager.RequestAsync(op, json, 8000), manager.Client);
                if (!WorldBossLocalTest.Active)
                {
                    prelude = new WorldBossPreludeNetwork(api, account);
                    var player = SaveManager.GetSavePlayer();
                    // The save player and zone are captured here. The services' liveness callback
                    // then returns false once the account, server or save player changes, even
                    // before the next ResetSession runs.
                    var zone = sessionZone;
                    try
                    {
                        services = new WorldBossOnlineServices(api, account, player,
                            WorldBossRequestJournal.Open(account, NetSession.ServerId, null),
                            () => Ready && CurrentAccount == account && NetSession.ServerId == zone && SaveManager.GetSavePlayer() == player,
                            () => WorldBossReceiptCheckpoint.Save(player), true, false);
                    }
                    catch (Exception e) { error = e.Message; }
                }
                // Local test services get a journal built directly with an empty callback instead
                // of one from WorldBossRequestJournal.Open, and they save through
                // SaveManager.Save.
                if (WorldBossLocalTest.Active)
                {
                    var player = SaveManager.GetSavePlayer();
                    var previewAccount = account;
                    services = new WorldBossOnlineServices(api, account, player,
                        new WorldBossRequestJournal(account, null, _ => { }),
                        () => WorldBossLocalTest.Active && CurrentAccount == previewAccount && SaveManager.GetSavePlayer() == player,
                        () => SaveManager.Save(), true, true);
                }
                // Copies of api, account and zone are captured. The epilogue client keeps calling
                // the client it was created with, and its liveness check fails after any switch.
                var epOwner = api;
                long epAccount = account; int epZone = sessionZone;
                epilogue = new WorldBossEpilogueClient(action => epOwner.Call<WbEpilogue>(104, new { action }),
                    () => Ready && CurrentAccount == epAccount && NetSession.ServerId == epZone, SaveManager.GetSavePlayer(),
                    () => WorldBossReceiptCheckpoint.Save(SaveManager.GetSavePlayer()));
                api.TeamStarted += TeamPush; api.StateChanged += StatePush; api.NoticeReceived += Notice;
                api.MarkersChanged += MarkersPush; api.EnergyChanged += EnergyPush;
                // Setting refreshAt to 0 makes the overview poll further down in this same Update
                // run on this frame.
                EnsureUI(); refreshAt = 0;
            }
            prelude?.Tick();
            epilogue?.Tick(api.Now);
            TryOpenEpilogueAutomatically();
            CreatorSquareScene.Tick(GameManager.GetInstance());
            WorldBossChampionScene.Tick(GameManager.GetInstance(), worldMarkers?.champion);
            WorldBossTrueBodyScene.Tick(GameManager.GetInstance(), worldMarkers, OpenAtWorldBoss);
            WorldBossWantedPosters.Tick(GameManager.GetInstance(), services?.Energy?.open == 1 && services.Energy.preludeUnlocked);
            WorldBossMerchantScene.Tick(services);
            if (services != null) WorldBossTreasure.Tick(GameManager.GetInstance());
            if (services != null) WorldBossEnergyScene.Tick(services);
            if (prelude != null) WorldBossPreludeScene.Tick(GameManager.GetInstance());
            // A team battle accepted from a push is cleared with an error if, after 30 seconds of
            // realtime, this client is neither the reporter nor in battle.
            if (WorldBossBattle.Active && !WorldBossBattle.Ledger.Reporter && !InBattle && Time.realtimeSinceStartupAsDouble - pendingTeamAt > 30)
            {
                WorldBossBattle.Clear(); error = "队伍同战未能建立，请联系队长重试";
            }
            UpdatePlayerEntry();
            // The panel is closed when a battle starts, and Escape also closes it.
            if (InBattle && panel != null && panel.activeSelf) Close();
            if (panel != null && panel.activeSelf && Input.GetKeyDown(KeyCode.Escape)) Close();
            // Outside a world-boss battle the HUD shows the remaining time of an active
            // punishment. During one it shows the mode, the current turn against the round cap (or
            // unlimited), and confirmed plus pending damage. The damage is left out when the
            // result is uncertain or when this client is a team member that does not report.
            if (hud != null)
                hud.text = !WorldBossBattle.Active
                    ? punishment != null && punishment.active && punishment.endTime > api.Now
                        ? punishment.name + "　剩余 " + Duration(punishment.endTime - api.Now) : ""
                    : "世界BOSS　" + (WorldBossBattle.Ledger.Team ? "组队" : "单人")
                      + "　回合 " + ((BattleManager.GetInstance() == null) ? 0 : BattleManager.GetInstance().turnNum)
                      + (WorldBossBattle.Ledger.UnlimitedRounds ? "（不限回合）" : "/" + WorldBossBattle.Ledger.MaxRounds)
                      + (WorldBossBattle.Ledger.Uncertain ? "\n连接结果待确认"
                         : WorldBossBattle.Ledger.Team && !WorldBossBattle.Ledger.Reporter ? ""
                         : "\n累计有效伤害 " + (WorldBossBattle.Ledger.TotalDamage + WorldBossBattle.Ledger.PendingDamage).ToString("N0"));
            // Background polls are skipped while the energy tab shows live energy data and while
            // any request, mutation, services work or battle is under way. Example: with the panel
            // open a poll is scheduled every 20 seconds of realtime; with it closed, every 60.
            if ((panel == null || !panel.activeSelf || !EnergyTab || services?.Energy == null)
                && Time.realtimeSinceStartupAsDouble >= refreshAt && !polling && !working && !mutationPending
                && !(services?.Working ?? false) && Connected && !InBattle && !WorldBossBattle.Active)
            {
                refreshAt = Time.realtimeSinceStartupAsDouble + (panel != null && panel.activeSelf ? 20 : 60);
                Run(() => RefreshOverview(true));
            }
            // Rendered every frame so that buttons follow flags changed by async work completing
            // between frames.
            RenderStatus();
        }

        /// <summary>Drops every character-scoped liability before another character can reuse the client.</summary>
        private void ResetSession()
        {
            WorldBossChampionScene.Clear();
            WorldBossTrueBodyScene.Clear();
            worldMarkers = null;
            prelude?.Dispose();
            prelude = null;
            services?.Dispose();
            services = null;
            skinIndex = weaponIndex = 0;
            selectedSkinWeapon = skinResult = null;
            WorldBossRewards.Clear();
            epilogue?.Dispose(); epilogue = null;
            // The settlement view lives under canvasRoot. Destroying it here, and resetting the
            // epilogue flags, lets the next session show its own settlement.
            if (settlement != null) Destroy(settlement.gameObject);
            epilogueOpening = epiloguePresented = false; epilogueRetryAt = 0;
            // After this bump, tasks from the old session skip their finally blocks, so the busy
            // flags they set are reset by hand further down.
            generation++;
            Close();
            if (WorldBossBattle.Active) WorldBossBattle.Clear();
            WorldBossBattle.ForgetResult();
            historyItems = Array.Empty<WbHistoryItem>();
            historyIndex = 0;
            tabButtons.Clear();
            subsectionButtons.Clear();
            energyPage = null;
            energyHost = null;
            // The client is disposed only after prelude, services and epilogue, which were built
            // on it, have been disposed.
            api?.Dispose();
            api = null;
            account = 0;
            sessionZone = 0;
            // The UI objects are destroyed and nulled so EnsureUI builds a fresh canvas for the
            // next session. tabButtons and subsectionButtons were cleared above because they
            // pointed into this canvas.
            if (entry != null) Destroy(entry);
            if (canvasRoot != null) Destroy(canvasRoot);
            entry = canvasRoot = panel = null;
            activity = null;
            personal = null;
            cooldown = null;
            WorldBossFailureEffects.Clear();
            punishment = null;
            teamState = null;
            working = polling = mutationPending = false;
            uncertainStart = uncertainChest = false;
            error = message = "";
            chestRequestId = null;
            chestRequestCount = 0;
        }

        private void OnDestroy()
        {
            if (manager != null)
            {
                manager.OnReconnected -= Reconnected;
                manager.OnConnectionChanged -= ConnectionChanged;
            }
            // Unsubscribes first, so no reconnect handler can run against the session being torn
            // down.
            ResetSession();
        }

        /// <summary>
        /// On disconnect, WorldBossRewards is cleared and an active world-boss battle is suspended.
        /// Reconnected handles the way back.
        /// </summary>
        private void ConnectionChanged(bool connected)
        {
            if (!connected)
            {
                WorldBossRewards.Clear();
                if (WorldBossBattle.Active) WorldBossBattle.Suspend();
            }
        }

        /// <summary>
        /// With a battle active, skins are refreshed and the battle is resumed; the finally block
        /// resumes it even if the skin refresh throws. Otherwise the next Update runs an overview
        /// poll.
        /// </summary>
        private void Reconnected()
        {
            if (Ready && WorldBossBattle.Active)
                Run(async () =>
                {
                    try { if (services != null) await services.RefreshSkins(); }
                    finally { await WorldBossBattle.Resume(); }
                });
            else refreshAt = 0;
        }

        /// <summary>
        /// Fire-and-forget wrapper for UI actions. WbException messages are shown as they are; any
        /// other exception shows a generic retry message and logs a warning. If the generation
        /// changed during the await, the error is not touched and nothing is re-rendered.
        /// </summary>
        private async void Run(Func<Task> action)
        {
            var current = generation;
            try { await action(); if (current == generation) error = ""; }
            catch (Exception e)
            {
                if (current != generation) return;
                var root = e.GetBaseException();
                error = root is WbException ? root.Message : "操作未完成，请刷新重试";
                Debug.LogWarning("[WorldBoss] " + root.Message);
            }
            finally { if (current == generation) { RenderStatus(); RenderOverview(); } }
        }

        /// <summary>
        /// Overload that fits Func&lt;Task&gt; for Run and for refreshes the user starts. It always
        /// takes the full services refresh.
        /// </summary>
        private Task RefreshOverview() => RefreshOverview(false);

        /// <summary>
        /// Fetches activity, personal data, cooldown, punishment and markers one after another. All
        /// of them are committed together only if the session is unchanged, so the UI never mixes
        /// data from two sessions. polling blocks overlapping calls; exceptions reach the caller,
        /// and the finally block still clears the flag.
        /// </summary>
        private async Task RefreshOverview(bool background)
        {
            if (api == null || polling) return;
            polling = true;
            var owner = api;
            var current = generation;
            try
            {
                var currentActivity = await owner.Activity();
                var p = await owner.Personal(currentActivity.activityId);
                var c = await owner.Cooldown();
                var punishmentState = await owner.Punishment();
                var markers = await owner.Markers();
                if (current != generation) return;
                // Failure effects receive the new punishment state, tagged with this session's
                // account and zone, before the cached fields are replaced.
                WorldBossFailureEffects.Accept(account, sessionZone, punishmentState, owner.Now);
                activity = currentActivity;
                personal = p;
                cooldown = c;
                punishment = punishmentState;
                worldMarkers = markers;
                if (services != null)
                {
                    // Background polls use RefreshBackground once energy data has loaded; the
                    // first load and user-driven refreshes use Refresh. The generation is checked
                    // again after this extra await.
                    if (background && services.Energy != null) await services.RefreshBackground();
                    else await services.Refresh();
                    if (current != generation) return;
                }
                else if (p.cosmeticRights != null) WorldBossRewards.ReplaceFromServer(account, p.cosmeticRights, owner.Now);
                RenderOverview();
            }
            finally { if (current == generation) polling = false; }
        }

        /// <summary>
        /// Loads the body text for the current tab. The tab, page and generation are captured
        /// first, and the text is written only if all three still match after the awaits. A slow
        /// reply for an old tab or page therefore cannot overwrite the one on screen. Guide tabs
        /// render locally and skip the working flag.
        /// </summary>
        private async Task LoadTab()
        {
            if (GuideTab) { RenderGuide(); if (!Ready) RenderPublicState(); return; }
            if (working || api == null) return;
            working = true;
            var current = generation;
            var selected = tab;
            var requestedPage = page;
            var owner = api;
            var text = "";
            var pages = 1;
            try
            {
                if (selected == CatalogTab)
                {
                    // The catalog tab returns early because RefreshOverview renders the overview
                    // itself.
                    await RefreshOverview();
                    return;
                }
                if (selected == WorldBossActivityGuide.Tabs[4])
                {
                    var rank = await owner.Rank(activity == null ? 0 : activity.activityId, requestedPage);
                    var builder = new StringBuilder("名次　玩家　　等级　累计伤害\n\n");
                    foreach (var item in rank.rankList ?? Array.Empty<WbRankItem>()) builder.Append(item.rank).Append("　").Append(Safe(item.name)).Append("　Lv.").Append(item.level).Append("　").Append(item.damage.ToString("N0")).Append('\n');
                    if (rank.rankList == null || rank.rankList.Length == 0) builder.Append("暂无排名\n");
                    builder.Append("\n我的排名：").Append(rank.myRank > 0 ? rank.myRank.ToString() : "未上榜").Append("　伤害：").Append(rank.myDamage.ToString("N0"));
                    text = builder.ToString();
                    // Ranks come 20 to a page: totalCount 41 gives (41 + 19) / 20 = 3 pages, and 0
                    // still gives at least 1 page.
                    pages = Math.Max(1, (rank.totalCount + 19) / 20);
                }
                else if (selected == RecordTab)
                {
                    var history = await owner.History(requestedPage);
                    var builder = new StringBuilder("历届讨伐战报\n\n");
                    foreach (var item in history.list ?? Array.Empty<WbHistoryItem>())
                        builder.Append("#").Append(item.activityId).Append("　") .Append(Safe(item.bossName))
                            .Append("　").Append(item.result == 2 ? "讨伐成功" : "讨伐失败").Append("　")
                            .Append(Date(item.endTime)).Append('\n');
                    if (history.list == null || history.list.Length == 0) builder.Append("暂无战报");
                    // The history selector's items are replaced and reset to the first entry
                    // whenever the session is unchanged, even if the tab or page has changed since
                    // the request.
                    if (current == generation) { historyItems = history.list ?? Array.Empty<WbHistoryItem>(); historyIndex = 0; }
                    historyText = builder.ToString();
                    text = historyText;
                    // History comes 10 to a page: totalCount 25 gives (25 + 9) / 10 = 3 pages.
                    pages = Math.Max(1, (history.totalCount + 9) / 10);
                }
                else if (selected == SkinTab)
                {
                    if (services != null) await services.RefreshSkins();
                    if (current != generation) return;
                    text = SkinText();
                }
                else if (selected == WorldBossActivityGuide.Tabs[2] || selected == WorldBossActivityGuide.Tabs[3])
                {
                    // Energy tabs need services. Cached energy data is shown at once, then the
                    // page is rebuilt after the refresh, but only if the session, the tab and the
                    // open panel are all still the same.
                    if (services == null) throw new WbException(-2, "活动数据正在同步，请稍后重试");
                    if (services.Energy != null) ShowEnergyPage();
                    await services.RefreshEnergyDisplay();
                    if (current != generation || tab != selected || !panel.activeSelf) return;
                    ShowEnergyPage();
                    return;
                }
                else if (selected == ChestTab)
                {
                    // The chest tab uses the cached personal chest count and appends the current
                    // message, such as the last opening result.
                    text = "我的宝箱　" + (personal == null ? 0 : personal.chestCount) + "个\n\n每箱必出一件，不会空箱。\n开箱奖励去邮箱领取。\n\n" + message;
                }
                if (current == generation && selected == tab && requestedPage == page)
                {
                    body.text = text;
                    totalPages = pages;
                }
            }
            finally { if (current == generation) working = false; }
        }

        /// <summary>
        /// Starts a solo or team challenge in a fixed order. It refreshes the overview, checks the
        /// activity status and that the mode is enabled, checks the battle scene is free, fetches
        /// fresh team state and checks the team, refreshes skins, and finally sends Solo or Team.
        /// Each failed check throws a WbException, which Run shows in the status line.
        /// </summary>
        private async Task StartChallenge(bool asTeam)
        {
            if (mutationPending || WorldBossBattle.Active || InBattle || api == null) return;
            // Once a start has failed with an unknown outcome, every later start in this session
            // is refused with a message asking for a fresh login.
            if (uncertainStart) throw new WbException(-1, "上次开战结果未确认，请重新登录后查询冷却再挑战");
            mutationPending = true;
            var owner = api;
            var current = generation;
            try
            {
                WbStart data;
                await RefreshOverview();
                if (activity == null || activity.status != 1) throw new WbException(2101, "世界BOSS尚未开启");
                if (asTeam && activity.teamEnabled == 0) throw new WbException(2113, "组队挑战暂未开放");
                if (!asTeam && activity.soloEnabled == 0) throw new WbException(2112, "单人挑战暂未开放");
                if (GameManager.GetInstance() == null || GameManager.GetInstance().BattleSceneBusy())
                    throw new WbException(-2, "请先结束当前战斗");
                // Team state is fetched fresh rather than reused, so the checks below see the
                // current membership and locations.
                var fresh = await owner.Call<TeamStateResult>(26, null);
                if (current != generation) return;
                teamState = fresh;
                if (!asTeam && teamState.teamId > 0)
                    throw new WbException(2106, "单人挑战请先退出队伍，避免队友被普通遇敌流程带入");
                var members = teamState.members ?? Array.Empty<TeamMemberDto>();
                // A team start needs a team id above 0, at least two members, and the caller
                // listed as leader.
                if (asTeam && (teamState.teamId <= 0 || members.Length < 2
                    || !members.Any(m => m.accountId == account && m.isLeader == 1)))
                    throw new WbException(2106, "组队挑战需由至少两人的队伍队长发起");
                // Every member other than the caller must report inRange == 1 and the same
                // location id as this client.
                if (asTeam && members.Any(m => m.accountId != account && (m.inRange != 1 || m.locId != HotfixBridge.GetLocId())))
                    throw new WbException(2106, "请先让全部队员集合到同一张地图的协同范围内");
                if (services != null) await services.RefreshSkins();
                if (current != generation) return;
                try
                {
                    data = asTeam
                        ? await owner.Team(activity.activityId, teamState.teamId, members.Select(m => m.accountId).Distinct().ToArray())
                        : await owner.Solo(activity.activityId);
                }
                catch (WbException e) { if (e.Code < 0) uncertainStart = true; throw; }
                if (current != generation) return;
                // The battle scene opens only if WorldBossBattle accepts the start data.
                if (WorldBossBattle.Accept(owner, data, asTeam, true))
                {
                    Close();
                    GameManager.GetInstance().OnBattleForEnemyGroup(WorldBossBattle.EnemyGroup);
                }
            }
            finally { if (current == generation) mutationPending = false; }
        }

        /// <summary>
        /// Handles the push sent when a team leader starts a battle. It is ignored while this
        /// client's own start is pending and when it repeats the session already active. Failures
        /// go to error instead of being thrown, since this runs as an event handler.
        /// </summary>
        private void TeamPush(WbStart data)
        {
            if (!Ready || data == null || mutationPending) return;
            try
            {
                if (WorldBossBattle.Active && WorldBossBattle.Ledger.SessionId == data.sessionId) return;
                if (InBattle || GameManager.GetInstance().BattleSceneBusy())
                    throw new WbException(2106, "正处于其他战斗，无法加入世界BOSS");
                WorldBossBattle.Accept(api, data, true, false);
                Close();
                // Starts the 30-second timer that Update uses to give up if the team battle never
                // begins.
                pendingTeamAt = Time.realtimeSinceStartupAsDouble;
                message = "队长已发起世界BOSS，正在等待同战通知";
            }
            catch (Exception e) { error = e.Message; }
        }

        /// <summary>
        /// HP and status pushes update only the currently loaded activity; a push for any other
        /// activity id is dropped.
        /// </summary>
        private void StatePush(WbStatePush data)
        {
            if (!Ready || data == null || activity == null || data.activityId != activity.activityId) return;
            activity.curHp = data.curHp;
            activity.maxHp = data.maxHp;
            activity.status = data.status;
            WorldBossBattle.NoteState(data, activity.activityId);
            RenderOverview();
        }

        /// <summary>
        /// The notice text is sanitized, an overview poll is forced for the next frame, and the tip
        /// pop-up appears only outside battle.
        /// </summary>
        private void Notice(WbNotice data)
        {
            if (!Ready || data == null) return;
            message = Safe(data.text);
            refreshAt = 0;
            if (!InBattle) HotfixBridge.Tip(message);
        }

        private void EnergyPush(WbEnergyPush data)
        {
            services?.EnergyPush(data);
            if (tab == "能量" && body != null)
                body.text = EnergyText();
            // Any non-null energy push forces an overview poll on the next frame.
            if (data != null) refreshAt = 0;
        }

        /// <summary>
        /// Gets the ordered weapon list and resyncs weaponIndex. If the selected weapon is still in
        /// the list, its new position wins; otherwise the old index is clamped. Example: 3 weapons,
        /// old index 5, selected weapon gone, gives index 2. With no weapons the clamp gives 0 and
        /// the selection becomes null.
        /// </summary>
        private string[] SkinWeapons()
        {
            var weapons = WorldBossSkinPresentation.Order(services?.Inventory, SaveManager.GetSavePlayer());
            var selectedIndex = Array.IndexOf(weapons, selectedSkinWeapon);
            weaponIndex = selectedIndex >= 0 ? selectedIndex
                : Math.Max(0, Math.Min(weaponIndex, weapons.Length - 1));
            selectedSkinWeapon = weapons.Length == 0 ? null : weapons[weaponIndex];
            return weapons;
        }

        /// <summary>
        /// Advances with wraparound: with 3 weapons, index 2 goes back to 0.
        /// </summary>
        private void CycleSkinWeapon()
        {
            var weapons = SkinWeapons();
            if (weapons.Length > 0)
            {
                weaponIndex = (weaponIndex + 1) % weapons.Length;
                selectedSkinWeapon = weapons[weaponIndex];
            }
            body.text = SkinText();
        }

        /// <summary>
        /// Calls SkinWeapons first so weaponIndex is in range before it is passed to Format.
        /// </summary>
        private string SkinText()
        {
            SkinWeapons();
            return WorldBossSkinPresentation.Format(services?.Inventory, SaveManager.GetSavePlayer(),
                   skinIndex, weaponIndex, skinResult, services?.PendingSkin);
        }

        private string EnergyText()
        {
            var energy = services?.Energy;
            // Text fallbacks for missing energy data and for a locked prelude come before the full
            // progress text.
            if (energy == null) return "断章之影 · 全服能量\n\n第二阶段尚未开启";
            if (!energy.preludeUnlocked) return "向猎人协会总部提交愤怒之残念后，开启全服与个人能量收集。";
            var builder = new StringBuilder("断章之影 · 全服能量\n\n");
            builder.Append(energy.campaignEnded ? "本期活动已结束" : energy.open == 1 ? "正在收集能量" : "第二阶段尚未开放").Append("\n")
                .Append(WorldBossPhaseTwoRules.EnergyProgress(energy))
                .Append("\n个人贡献：").Append(energy.myContribution.ToString("N0"))
                .Append("\n残念物质：").Append(energy.material.ToString("N0")).Append("（用于残念兑换）\n\n");
            builder.Append("全服四档：25%／50%／75%／100%，对BOSS伤害取最高档加成。\n\n")
                .Append("战斗胜利获得80～120能量，对话获得40～60能量；战败不获得能量。\n")
                .Append("残影消散后，在附近使用包裹中的残念探测器，找到隐藏点并调查。\n\n")
                .Append("点击下方“能量与奖励”，查看个人五档和全服四档奖励。");
            return builder.ToString();
        }

        /// <summary>
        /// count is added before the modulo so stepping back from 0 wraps to the end: with 4 skins,
        /// (0 - 1 + 4) % 4 = 3. With no skins the index stays unchanged.
        /// </summary>
        private void CycleSkin(int delta)
        {
            var count = services?.Inventory?.skins?.Length ?? 0;
            if (count > 0) skinIndex = (skinIndex + delta + count) % count;
            body.text = SkinText();
        }

        /// <summary>
        /// Equips or unequips the selected skin. Unequip targets the weapon the skin is currently
        /// on, and equip targets the selected weapon. The result text is set only if the session is
        /// unchanged after the request.
        /// </summary>
        private async Task EquipSkin(bool unequip)
        {
            var inventory = services?.Inventory;
            if (inventory == null || (inventory.skins?.Length ?? 0) == 0)
                throw new WbException(-3, "暂无可用皮肤");
            if (!unequip && (inventory.cannons?.Length ?? 0) == 0)
                throw new WbException(-3, "没有可装备的815炮");
            var current = generation;
            var owner = services;
            // Clamped because the inventory may have shrunk since the skin was selected.
            var skin = inventory.skins[Math.Min(skinIndex, inventory.skins.Length - 1)];
            var target = unequip ? skin.weaponInstanceId : SkinWeapons()[weaponIndex];
            await owner.Equip(skin.skinInstanceId, target, unequip);
            if (current != generation) return;
            message = owner.Message;
            skinResult = (unequip ? "已卸下皮肤：\n" : "已装备核爆皮肤：\n")
                + WorldBossSkinPresentation.Describe(SaveManager.GetSavePlayer(), target);
            body.text = SkinText();
        }

        private void MarkersPush(WbMarkers data) { worldMarkers = data; RenderOverview(); }

        /// <summary>
        /// Loads the detail for the selected history entry. tab is set to the pseudo-tab "战报详情", so
        /// RenderStatus keeps the history controls visible and ReturnToBranch goes back to the rank
        /// tab.
        /// </summary>
        private async Task ShowHistoryDetail()
        {
            if (working || historyItems.Length == 0 || api == null) return;
            var item = historyItems[historyIndex];
            var current = generation;
            working = true;
            try
            {
                var detail = await api.Detail(item.activityId);
                if (current != generation) return;
                var builder = new StringBuilder("#" + detail.activityId + "　" + Safe(item.bossName) + "　" + (detail.type == 2 ? "讨伐成功" : "讨伐失败") + "\n\n");
                foreach (var rank in detail.rankList ?? Array.Empty<WbRankItem>())
                    builder.Append(rank.rank).Append("　").Append(Safe(rank.name)).Append("　").Append(rank.damage.ToString("N0")).Append('\n');
                if (detail.punish != null) builder.Append("\n全服状态：").Append(Safe(detail.punish.name));
                tab = "战报详情";
                body.text = builder.ToString();
            }
            finally { if (current == generation) working = false; }
        }

        /// <summary>
        /// Opens 1 or 5 chests. A request id is created once per count and reused on retries, so
        /// retrying after an unknown outcome sends the same id. A different count is refused until
        /// that request gets a definite answer.
        /// </summary>
        private async Task OpenChest(int count)
        {
            if (mutationPending || api == null || InBattle || WorldBossBattle.Active) return;
            if (!ChestAccess) throw new WbException(-3, "宝箱信息尚未同步，请刷新后重试");
            if (chestRequestId != null && chestRequestCount != count)
                throw new WbException(-1, "上次开箱结果未确认，请先重试开" + chestRequestCount + "箱，或查询邮件");
            if (chestRequestId == null)
            {
                chestRequestId = "oc-" + Guid.NewGuid().ToString("N");
                chestRequestCount = count;
            }
            mutationPending = true;
            var current = generation;
            try
            {
                WbChest chest;
                try
                {
                    chest = await api.Chest(count, chestRequestId);
                }
                catch (WbException e)
                {
                    // A negative code keeps the request id for a retry. A definite rejection
                    // clears it, so the next attempt gets a new id.
                    if (e.Code < 0) uncertainChest = true;
                    else { uncertainChest = false; chestRequestId = null; chestRequestCount = 0; }
                    throw;
                }
                if (current != generation) return;
                uncertainChest = false;
                chestRequestId = null;
                chestRequestCount = 0;
                // The cached count is overwritten with the server's remaining count, so
                // CanOpenChestCount reflects the result at once.
                if (personal != null) personal.chestCount = chest.chestLeft;
                var rewardNames = (chest.rewardList ?? Array.Empty<WbReward>()).Select(r => RewardName(r.itemId) + " ×" + r.count);
                message = (WorldBossLocalTest.Active ? "试玩奖励已进入独立背包。" : "奖励已发到邮箱，请领取。") + "\n剩余宝箱：" + chest.chestLeft + "\n" + string.Join("\n", rewardNames);
                if (body != null) body.text = message;
            }
            finally { if (current == generation) mutationPending = false; }
        }

        /// <summary>
        /// Three ids map to fixed names; any other id is looked up by name and sanitized.
        /// </summary>
        private static string RewardName(string id)
        {
            return id == "gold" ? "金币" : id == "diamond" ? "钻石" : id == "legend" ? "传说因子" : Safe(StringUtil.GetNameById(id));
        }

        /// <summary>
        /// Public entry that WorldBossTrueBodyScene receives through Update. If the panel cannot
        /// open, the callback runs at once. Otherwise the game is unpaused first, so OpenPage
        /// records an unpaused state to restore on Close.
        /// </summary>
        public void OpenAtWorldBoss(UnityEngine.Events.UnityAction returned)
        {
            if (!Ready || InBattle || panel == null || panel.activeSelf)
            {
                returned?.Invoke();
                return;
            }
            var game = GameManager.GetInstance();
            if (game != null) game.isPause = false;
            worldNoticeReturn = returned;
            OpenPage(CatalogTab);
        }

        /// <summary>
        /// Shows the settlement view by itself when the player is eligible and has not seen its
        /// animation. It does not fire when it was already presented or is opening, during battles
        /// or a busy scene, or under a pause this panel did not cause. Each attempt pushes the
        /// retry time 5 seconds ahead.
        /// </summary>
        private void TryOpenEpilogueAutomatically()
        {
            var epState = epilogue?.State;
            var game = GameManager.GetInstance();
            if (!Ready || !Connected || WorldBossEpilogueClient.LocalPreview
                || !WorldBossEpilogueClient.CanQuery(api.Now) || epState == null || !epState.eligible
                || epState.animationSeen || epState.localPreview && !WorldBossEpilogueClient.IsIndependentTest
                || epiloguePresented || epilogueOpening
                || settlement != null || Time.unscaledTime < epilogueRetryAt
                || InBattle || WorldBossBattle.Active
                || game == null || game.player == null || game.BattleSceneBusy()
                || (game.isPause && !pausedByPanel))
                return;
            epilogueRetryAt = Time.unscaledTime + 5;
            epilogueAutoOpen = true;
            Open();
        }

        /// <summary>
        /// Called from the entry button and from the automatic path. If the epilogue can be
        /// queried, it fetches its state and shows the settlement view instead of the panel. On
        /// failure an automatic open stops with the error set, while a manual open falls through to
        /// the normal page.
        /// </summary>
        private async void Open()
        {
            var automatic = epilogueAutoOpen;
            epilogueAutoOpen = false;
            if (Ready && epilogue != null && WorldBossEpilogueClient.CanQuery(api.Now))
            {
                if (epilogueOpening || settlement != null) return;
                var current = generation;
                epilogueOpening = true;
                try
                {
                    var state = await epilogue.Action("epilogue-state");
                    if (current != generation) return;
                    EnsureUI();
                    // Checked again after the await because another open may have created the view
                    // meanwhile.
                    if (settlement != null) return;
                    var game = GameManager.GetInstance();
                    // wasPaused is recorded only when this panel is not already holding the pause,
                    // so the panel's own pause is never saved as the state to restore.
                    if (!pausedByPanel) wasPaused = game != null && game.isPause;
                    if (game != null) game.isPause = true;
                    pausedByPanel = true;
                    var owner = epilogue;
                    epiloguePresented = true;
                    settlement = WorldBossSettlementView.Create(
                        canvasRoot.transform, font, WorldBossEpilogueClient.Result(state.normal),
                        WorldBossEpilogueClient.Result(state.extra),
                        !state.animationSeen || state.localPreview && !WorldBossEpilogueClient.IsIndependentTest,
                        () => MarkEpilogueSeen(owner), () => { settlement = null; Close(); });
                    if (WorldBossLocalTest.Active && state.localPreview)
                    {
                        var preview = new GameObject("LocalPreviewLabel", typeof(RectTransform), typeof(Text));
                        preview.transform.SetParent(settlement.transform.Find("SettlementResults/SettlementCard"), false);
                        var rect = (RectTransform)preview.transform;
                        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(.5f, 1);
                        rect.anchoredPosition = new Vector2(0, -8);
                        rect.sizeDelta = new Vector2(700, 35);
                        var label = preview.GetComponent<Text>();
                        label.font = font;
                        label.fontSize = 24;
                        label.alignment = TextAnchor.MiddleCenter;
                        label.color = Color.white;
                        label.text = "本地预览 · 演示结算数据";
                        label.raycastTarget = false;
                    }
                    return;
                }
                catch (Exception e) { error = e.GetBaseException().Message; if (automatic) return; }
                finally { if (current == generation) epilogueOpening = false; }
            }
            OpenPage(Ready ? CatalogTab : WorldBossActivityGuide.Tabs[0]);
        }

        /// <summary>
        /// Failures are only logged; the view has already closed by the time this runs.
        /// </summary>
        private async void MarkEpilogueSeen(WorldBossEpilogueClient owner)
        {
            try
            {
                await owner.Action("epilogue-seen");
            }
            catch (Exception e) { Debug.LogWarning(e.Message); }
        }

        /// <summary>
        /// Requires that EnsureUI has built the panel. It refuses to open during battle or when
        /// already open, records the pause state, switches to the requested tab and, when Ready,
        /// refreshes the overview.
        /// </summary>
        private void OpenPage(string selected)
        {
            if (!CanPresent || InBattle || WorldBossBattle.Active || panel.activeSelf) return;
            panel.SetActive(true);
            var game = GameManager.GetInstance();
            if (game != null) { wasPaused = game.isPause; game.isPause = pausedByPanel = true; }
            message = WorldBossBattle.LastResult;
            ChangeTab(selected);
            if (Ready) Run(RefreshOverview);
        }

        /// <summary>
        /// Hides the panel without calling the return callback and restores the pause only if this
        /// panel set it and no battle is running. The energy reward panel uses it to hide the panel
        /// for a moment.
        /// </summary>
        private void SuspendPanel()
        {
            if (panel != null) panel.SetActive(false);
            if (pausedByPanel) { var game = GameManager.GetInstance(); if (game != null && !InBattle) game.isPause = wasPaused; pausedByPanel = false; }
        }

        private void Close()
        {
            SuspendPanel();
            var returned = worldNoticeReturn;
            worldNoticeReturn = null;
            returned?.Invoke();
        }

        /// <summary>
        /// Deactivated before Destroy because Unity destroys objects only at the end of the frame,
        /// and the page must disappear at once.
        /// </summary>
        private void ClearEnergyPage()
        {
            if (energyPage == null) return;
            energyPage.gameObject.SetActive(false);
            Destroy(energyPage.gameObject);
            energyPage = null;
        }

        /// <summary>
        /// "排行" and "能量" are aliases for guide tab entries. Without a Ready session, only the first
        /// two guide tabs are accepted. Paging, message, sub-tabs and scroll are reset before the
        /// load starts.
        /// </summary>
        private void ChangeTab(string selected)
        {
            if (selected == "排行") selected = WorldBossActivityGuide.Tabs[4];
            if (selected == "能量") selected = WorldBossActivityGuide.Tabs[3];
            if (!Ready && selected != WorldBossActivityGuide.Tabs[0] && selected != WorldBossActivityGuide.Tabs[1]) return;
            ClearEnergyPage();
            tab = selected;
            page = totalPages = 1;
            message = "";
            body.text = "加载中…";
            DrawSubTabs();
            ResetScroll();
            Run(LoadTab);
            RenderStatus();
        }

        /// <summary>
        /// Attaches the energy reward panel only when energy data exists and services are Live. The
        /// reopen callback captures the current tab so the same page comes back.
        /// </summary>
        private void ShowEnergyPage()
        {
            ClearEnergyPage();
            var currentServices = services;
            if (currentServices?.Energy == null || !currentServices.Live) return;
            var selected = tab;
            energyPage = WorldBossEnergyRewardPanel.Attach(
                services, energyHost, tab == WorldBossActivityGuide.Tabs[2], font,
                () => OpenPage(selected), SuspendPanel, Close);
            RenderStatus();
        }

        private void OpenEnergyRewards()
        {
            ChangeTab(WorldBossActivityGuide.Tabs[3]);
        }

        /// <summary>
        /// Rebuilds the sub-section buttons. Handbook sections use a 3-column grid: index 4 sits at
        /// x = 56 + 1 * 512 = 568, y = 160 + 1 * 60 = 220. Reward sections sit in one row 386 px
        /// apart, and the body scroll moves to leave room.
        /// </summary>
        private void DrawSubTabs()
        {
            foreach (var item in subsectionButtons) { item.gameObject.SetActive(false); Destroy(item.gameObject); }
            subsectionButtons.Clear();
            var handbook = tab == WorldBossActivityGuide.Tabs[0];
            var options = handbook ? WorldBossActivityGuide.IntroTabs
                : tab == WorldBossActivityGuide.Tabs[1] ? WorldBossActivityGuide.RewardTabs : null;
            if (options != null) for (int i = 0; i < options.Length; i++)
            {
                var section = i;
                float sectionX = handbook ? 56 + i % 3 * 512 : 56 + i * 386;
                float y = handbook ? 160 + i / 3 * 60 : 160;
                var button = Button(panel.transform, options[i], sectionX, y, handbook ? 496 : 370, 50, () => { if (handbook) introSection = section; else rewardSection = section; RenderGuide(); RenderStatus(); });
                button.GetComponentInChildren<Text>().fontSize = 24;
                subsectionButtons.Add(button);
            }
            Place(bodyScroll.GetComponent<RectTransform>(), 56, handbook ? 290 : 240, 1548, handbook ? 525 : 575);
        }

        /// <summary>
        /// Maps the bottom-left button per tab. Reward sections 0 to 2 open their tabs and any
        /// other section opens the chest tab; the rank tab goes to history, chests go to skins, and
        /// everything else returns.
        /// </summary>
        private void UseBranchAction()
        {
            if (tab == WorldBossActivityGuide.Tabs[1])
            {
                if (rewardSection == 0) ChangeTab(WorldBossActivityGuide.Tabs[3]);
                else if (rewardSection == 1) ChangeTab(WorldBossActivityGuide.Tabs[2]);
                else if (rewardSection == 2) ChangeTab(WorldBossActivityGuide.Tabs[4]);
                else ChangeTab(ChestTab);
            }
            else if (tab == WorldBossActivityGuide.Tabs[4]) ChangeTab(RecordTab);
            else if (tab == ChestTab) ChangeTab(SkinTab);
            else ReturnToBranch();
        }

        /// <summary>
        /// History pages return to the rank tab, the catalog returns to intro section 3, and the
        /// rest return to reward section 3.
        /// </summary>
        private void ReturnToBranch()
        {
            if (tab == RecordTab || tab == "战报详情") ChangeTab(WorldBossActivityGuide.Tabs[4]);
            else if (tab == CatalogTab) { introSection = 3; ChangeTab(WorldBossActivityGuide.Tabs[0]); }
            else { rewardSection = 3; ChangeTab(WorldBossActivityGuide.Tabs[1]); }
        }

        private void RenderStatus()
        {
            if (status == null) return;
            var now = api?.Now ?? 0;
            status.text = WorldBossPhaseTwoRules.PlayerText(!string.IsNullOrEmpty(error) ? error
                : mutationPending || working || polling ? "正在读取…" : message);
            // Both challenge buttons need a connected, idle session, an activity with status 1, an
            // energy stage other than 1, markers not reporting visible == 0, and no battle.
            var challengeState = Connected && !mutationPending && !uncertainStart && !working && !polling
                && activity != null && activity.status == 1 && services?.Energy?.stage != 1
                && worldMarkers?.visible != 0 && !WorldBossBattle.Active && !InBattle;
            // The cooldown must be either reported ready or carry a next time, and that time must
            // have passed. Example: soloReady false with soloNextTime 0 disables the button;
            // soloNextTime 100 at now 120 enables it.
            var soloEnabled = challengeState && activity.soloEnabled != 0
                && cooldown != null && (cooldown.soloReady || cooldown.soloNextTime > 0)
                && cooldown.soloNextTime <= now;
            var teamEnabled = challengeState && activity.teamEnabled != 0
                && cooldown != null && (cooldown.teamReady || cooldown.teamNextTime > 0)
                && cooldown.teamNextTime <= now;
            solo.interactable = soloEnabled;
            team.interactable = teamEnabled;
            solo.GetComponentInChildren<Text>().text = "单人挑战 " + CooldownText(cooldown?.soloNextTime ?? 0);
            team.GetComponentInChildren<Text>().text = "组队挑战 " + CooldownText(cooldown?.teamNextTime ?? 0);
            var hasList = tab == WorldBossActivityGuide.Tabs[4];
            var isHistory = tab == RecordTab || tab == "战报详情";
            previous.gameObject.SetActive(hasList || tab == "战报"); next.gameObject.SetActive(previous.gameObject.activeSelf);
            previous.interactable = !working && page > 1;
            next.interactable = !working && page < totalPages;
            Place(refreshButton.GetComponent<RectTransform>(), tab == CatalogTab ? 850 : 350, 840, 140, 50);
            refreshButton.gameObject.SetActive(Ready && !GuideTab && !EnergyTab);
            guidePage.gameObject.SetActive(false); bodyScroll.gameObject.SetActive(!EnergyTab || energyPage == null); energyHost.gameObject.SetActive(EnergyTab && energyPage != null);
            hpLabel.gameObject.SetActive(tab == CatalogTab && services?.Energy?.stage != 1); hpBar.SetActive(hpLabel.gameObject.activeSelf); selectedHistory.gameObject.SetActive(isHistory); historySwitch.gameObject.SetActive(isHistory); historyDetail.gameObject.SetActive(isHistory);
            chestOne.gameObject.SetActive(tab == ChestTab); chestFive.gameObject.SetActive(tab == ChestTab);
            chestOne.interactable = CanOpenChestCount(1);
            chestFive.interactable = CanOpenChestCount(5);

            var isSkins = tab == "皮肤";
            var inventory = services?.Inventory;
            var skinActions = new[] { skinPrevious, skinNext, skinWeapon, skinEquip, skinUnequip };
            foreach (var button in skinActions) if (button != null) button.gameObject.SetActive(isSkins);
            // Skin actions are disabled while a skin change is still pending in services.
            var canWearSkins = Connected && !working && !mutationPending && services != null && !services.Working
                && inventory != null && inventory.open == 1 && string.IsNullOrEmpty(services.PendingSkin);
            var skins = canWearSkins ? inventory.skins ?? Array.Empty<WbSkin>() : Array.Empty<WbSkin>();
            var cannons = canWearSkins ? inventory.cannons ?? Array.Empty<string>() : Array.Empty<string>();
            var selected = skins.Length == 0 ? null : skins[Math.Min(skinIndex, skins.Length - 1)];
            // Browsing is enabled with more than one skin, weapon switching with more than one
            // cannon, and unequip only when the selected skin's state is 1.
            skinPrevious.interactable = skinNext.interactable = skins.Length > 1;
            skinWeapon.interactable = cannons.Length > 1;
            skinEquip.interactable = skins.Length > 0 && cannons.Length > 0;
            skinUnequip.interactable = selected != null && selected.state == 1;

            solo.gameObject.SetActive(tab == CatalogTab); team.gameObject.SetActive(tab == CatalogTab);
            var rewardTab = tab == WorldBossActivityGuide.Tabs[1];
            var inBranch = tab == CatalogTab || tab == ChestTab || isSkins || isHistory;
            energyRewards.gameObject.SetActive(Ready && ((rewardTab && rewardSection != 3) || hasList || inBranch));
            energyRewards.interactable = !working && !mutationPending && !(services?.Working ?? false);
            Place(energyRewards.GetComponent<RectTransform>(), rewardTab ? 56 : 1100, 840, 300, 55);
            // On the reward tab the label follows rewardSection, which must stay within 0 to 3 to
            // index this array.
            energyRewards.GetComponentInChildren<Text>().text = rewardTab
                ? new[] { "查看个人进度", "查看全服进度", "查看排行榜", "打开宝箱" }[rewardSection]
                : hasList ? "历届战报" : tab == ChestTab ? "装备皮肤" : "返回";
            auxiliaryAction.gameObject.SetActive(false);
            auxiliaryAction.GetComponentInChildren<Text>().text = rewardTab ? "装备皮肤" : "返回奖励一览";
            Place(auxiliaryAction.GetComponent<RectTransform>(), rewardTab ? 390 : 1410, 840, rewardTab ? 250 : 200, 55);
            foreach (var item in tabButtons)
            {
                item.Value.interactable = !working && !polling && !mutationPending && !(services?.Working ?? false) && (Ready || item.Key == WorldBossActivityGuide.Tabs[0] || item.Key == WorldBossActivityGuide.Tabs[1]);
                // The reward tab stays highlighted on the chest and skin tabs, and the rank tab
                // stays highlighted on history pages.
                var selectedTab = item.Key == tab || item.Key == WorldBossActivityGuide.Tabs[1] && (tab == ChestTab || isSkins) || item.Key == WorldBossActivityGuide.Tabs[4] && isHistory;
                item.Value.GetComponent<Image>().color = selectedTab ? new Color(.38f, .28f, .1f) : new Color(.19f, .22f, .25f);
            }
            for (int i = 0; i < subsectionButtons.Count; i++)
                subsectionButtons[i].GetComponent<Image>().color = i == (tab == WorldBossActivityGuide.Tabs[0] ? introSection : rewardSection)
                    ? new Color(.38f, .28f, .1f) : new Color(.19f, .22f, .25f);
            selectedHistory.text = historyItems.Length == 0 ? "暂无可选战报" : "战报 #" + historyItems[historyIndex].activityId;
            // HP width is computed in double and clamped: curHp 250 of maxHp 1000 gives 0.25 *
            // 1548 = 387 px, and maxHp 0 gives 0.
            hpFill.rectTransform.sizeDelta = new Vector2(1548 * (activity != null && activity.maxHp > 0 ? Mathf.Clamp01((float)((double)activity.curHp / activity.maxHp)) : 0), 34);
            hpLabel.text = activity == null ? "BOSS血量　—" : "BOSS血量　" + activity.curHp.ToString("N0") + " / " + activity.maxHp.ToString("N0");
        }

        /// <summary>
        /// Empty once the ready time is reached; otherwise the remaining time in Duration format.
        /// </summary>
        private string CooldownText(long ready) => ready <= (api?.Now ?? 0) ? "" : Duration(ready - (api?.Now ?? 0));

        /// <summary>
        /// Writes only while the catalog tab is shown. Energy stage 1 replaces the activity text
        /// with the warm-up text.
        /// </summary>
        private void RenderOverview()
        {
            if (body == null || tab != CatalogTab) return;
            if (services?.Energy?.stage == 1)
            {
                var energy = services.Energy;
                // Start times use a fixed +8 hour offset whatever the device time zone, while
                // history dates from Date use local time.
                string when = energy.phaseTwoStartsAt <= 0 ? "预热结束后"
                    : DateTimeOffset.FromUnixTimeSeconds(energy.phaseTwoStartsAt).ToOffset(TimeSpan.FromHours(8)).ToString("M月d日 HH:mm");
                body.text = "<size=34>断章之影 · 预热调查</size>\n\n" + when + "进入第二阶段。\n真身每日12:00—14:00、20:00—22:00出现。\n\n先到酒吧打听怪事，完成衰毒、怒火调查；\n回猎人协会总部交差，领取用品并准备各属性武器。\n\n追猎陆青鱼残影、收集能量，可获得全服伤害加成与阶段奖励。";
                return;
            }
            if (activity == null)
            {
                body.text = "正在读取世界BOSS活动…";
                return;
            }
            // A session end time from energy data takes precedence over the activity's end time.
            var end = services?.Energy?.sessionEndAt > 0 ? services.Energy.sessionEndAt : activity.endTime;
            body.text = "<size=34>" + Safe(activity.bossName) + "</size>　" + StateName(activity.status)
                      + "\n真身所在地：" + (string.IsNullOrEmpty(worldMarkers?.town) ? "暂未公布" : worldMarkers.town + "城外")
                      + "\n" + (worldMarkers?.testAllDay == true ? "当前全天可挑战" : "每日12:00—14:00、20:00—22:00")
                      + (end <= 0 ? "" : "\n结束时间：" + DateTimeOffset.FromUnixTimeSeconds(end).ToOffset(TimeSpan.FromHours(8)).ToString("MM-dd HH:mm"))
                      + "\n\n我的累计伤害："
                      + (personal == null ? "—" : personal.totalDamage.ToString("N0"))
                      + "\n单人：" + (personal == null ? "—" : personal.soloDamage.ToString("N0"))
                      + "　组队个人伤害：" + (personal == null ? "—" : personal.teamDamage.ToString("N0"))
                      + "\n\n单人25回合 组队20回合 挑战次数不限"
                      + "\n打满回合或提前击败BOSS 每人1个宝箱"
                      + "\n挑战宝箱每天最多20个"
                      + "\n提前逃跑不给宝箱 已造成的伤害保留"
                      + (punishment != null && punishment.active && punishment.endTime > api.Now
                         ? "\n\n当前全服状态：" + Safe(punishment.name) + "　剩余 " + Duration(punishment.endTime - api.Now)
                         : "");
        }

        private static string StateName(int value) => value == 4 ? "已中止" : value == 3 ? "讨伐失败" : value == 2 ? "已击败" : value == 1 ? "讨伐中" : "未开启";
        /// <summary>
        /// Example: 3725 seconds gives 1 hour 2 minutes, 125 seconds gives 2 minutes 5 seconds, and
        /// negative values count as 0.
        /// </summary>
        private static string Duration(long seconds)
        {
            seconds = Math.Max(0, seconds);
            return seconds < 3600 ? seconds / 60 + "分" + seconds % 60 + "秒" : seconds / 3600 + "小时" + seconds % 3600 / 60 + "分";
        }
        private static string Date(long seconds) => seconds > 0 ? DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime.ToString("MM-dd HH:mm") : "—";
        /// <summary>
        /// Angle brackets become full-width, so server-provided text cannot open tags in the body,
        /// which has rich text enabled.
        /// </summary>
        private static string Safe(string text) => WorldBossPhaseTwoRules.PlayerText(text).Replace("<", "〈").Replace(">", "〉");

        /// <summary>
        /// Builds the UI once per session. The canvas survives scene loads, draws as an overlay at
        /// sorting order 180, and scales from 1920x1080. All positions pass through Place with a
        /// top-left origin.
        /// </summary>
        private void EnsureUI()
        {
            if (canvasRoot != null) return;
            font = Resources.Load<Font>("Fonts/FMM1_VonwaonBitmap-Regular") ?? Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            canvasRoot = new GameObject("WorldBossUI", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            if (Application.isPlaying) DontDestroyOnLoad(canvasRoot);
            var canvas = canvasRoot.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 180;
            var scaler = canvasRoot.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1920, 1080); scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            hud = Text(canvasRoot.transform, "", 490, 30, 940, 74, 24);
            hud.rectTransform.anchorMin = hud.rectTransform.anchorMax = new Vector2(.5f, 1); hud.rectTransform.pivot = new Vector2(.5f, 1); hud.rectTransform.anchoredPosition = new Vector2(0, -30);
            panel = Box(canvasRoot.transform, "WorldBossPanel", 130, 70, 1660, 940, new Color(.025f, .03f, .04f, .98f));
            // Reuse the game's own aside texture when present; keep a dark fallback otherwise.
            var aside = AsidePanel.GetInstance();
            var sourceBackground = (aside == null ? null : aside.GetComponentsInChildren<Image>(true))?.FirstOrDefault(i => i.sprite != null && i.name == "Main");
            if (sourceBackground != null)
            {
                var image = panel.GetComponent<Image>();
                image.sprite = sourceBackground.sprite;
                image.type = sourceBackground.type;
                image.material = sourceBackground.material;
                image.color = sourceBackground.color;
            }
            var panelRect = panel.GetComponent<RectTransform>();
            panelRect.pivot = new Vector2(.5f, .5f);
            panelRect.anchorMin = panelRect.anchorMax = new Vector2(.5f, .5f);
            panelRect.anchoredPosition = Vector2.zero;
            Button(panel.transform, "×", 1570, 24, 54, 45, Close);
            Button(panel.transform, CatalogTab, 1370, 24, 180, 45, () => ChangeTab(CatalogTab));
            Text(panel.transform, "世界BOSS冒险手册", 56, 24, 1450, 55, 36);
            foreach (var name in WorldBossActivityGuide.Tabs)
            {
                var selected = name;
                // Tab buttons are laid out left to right, 316 px apart, in the order of
                // WorldBossActivityGuide.Tabs.
                var button = Button(panel.transform, name, 36 + Array.IndexOf(WorldBossActivityGuide.Tabs, name) * 316, 90, 306, 55, () => ChangeTab(selected));
                button.GetComponentInChildren<Text>().fontSize = name == "剧情与原作" ? 25 : 29;
                tabButtons[name] = button;
            }
            hpBar = Box(panel.transform, "BOSS血条", 56, 170, 1548, 34, new Color(.18f, .06f, .06f));
            hpFill = Box(hpBar.transform, "剩余血量", 0, 0, 1548, 34, new Color(.72f, .08f, .06f)).GetComponent<Image>();
            hpLabel = Text(panel.transform, "BOSS血量　—", 56, 170, 1548, 34, 27); hpLabel.alignment = TextAnchor.MiddleCenter;
            var scrollObject = Box(panel.transform, "Scroll", 56, 290, 1548, 525, Color.black);
            // RectMask2D clips the body to the viewport, and the ContentSizeFitter below grows the
            // content to the text height so it can scroll.
            scrollObject.AddComponent<RectMask2D>();
            var scroll = scrollObject.AddComponent<ScrollRect>();
            bodyScroll = scroll;
            scroll.horizontal = false;
            var content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(scrollObject.transform, false);
            var rect = content.GetComponent<RectTransform>(); Place(rect, 0, 0, 1510, 520);
            body = content.AddComponent<Text>();
            body.font = font; body.fontSize = 27;
            body.color = new Color(1, .9f, .65f); body.supportRichText = true; body.lineSpacing = 1.35f;
            body.raycastTarget = false; body.horizontalOverflow = HorizontalWrapMode.Wrap;
            content.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scroll.content = rect;
            scroll.viewport = scrollObject.GetComponent<RectTransform>();
            // The energy host overlays the body area. RenderStatus shows one of the two depending
            // on whether an energy page is attached.
            var energyPageObject = Box(panel.transform, "进度页面", 56, 160, 1548, 655, Color.clear);
            energyHost = energyPageObject.GetComponent<RectTransform>();
            // The paging handlers check working and the page bounds again because a click can land
            // between two RenderStatus calls.
            previous = Button(panel.transform, "上一页", 36, 840, 140, 50, () => { if (!working && page > 1) { page--; ResetScroll(); Run(LoadTab); } });
            next = Button(panel.transform, "下一页", 190, 840, 140, 50, () => { if (!working && page < totalPages) { page++; ResetScroll(); Run(LoadTab); } });
            refreshButton = Button(panel.transform, "刷新", 350, 840, 140, 50, () => Run(tab == CatalogTab ? RefreshOverview : LoadTab));
            guidePage = Text(panel.transform, "", 370, 840, 600, 50, 25);
            chestOne = Button(panel.transform, "开1箱", 520, 840, 140, 50, () => Run(() => OpenChest(1)));
            chestFive = Button(panel.transform, "开5箱", 680, 840, 140, 50, () => Run(() => OpenChest(5)));
            solo = Button(panel.transform, "单人挑战", 190, 840, 300, 55, () => Run(() => StartChallenge(false)));
            team = Button(panel.transform, "组队挑战", 520, 840, 300, 55, () => Run(() => StartChallenge(true)));
            status = Text(panel.transform, "", 56, 900, 1548, 35, 23);
            selectedHistory = Text(panel.transform, "暂无可选战报", 730, 840, 180, 50, 22);
            // Cycles through the loaded history entries with wraparound. The label updates on the
            // next RenderStatus.
            historySwitch = Button(panel.transform, "选", 930, 840, 55, 50, () => { if (historyItems.Length > 0) historyIndex = (historyIndex + 1) % historyItems.Length; });
            historyDetail = Button(panel.transform, "详情", 990, 840, 85, 50, () => Run(ShowHistoryDetail));
            skinPrevious = Button(panel.transform, "上一份", 36, 840, 140, 50, () => CycleSkin(-1));
            skinNext = Button(panel.transform, "下一份", 190, 840, 140, 50, () => CycleSkin(1));
            skinWeapon = Button(panel.transform, "换一门炮", 510, 840, 150, 50, CycleSkinWeapon);
            skinEquip = Button(panel.transform, "装备皮肤", 680, 840, 150, 50, () => Run(() => EquipSkin(false)));
            skinUnequip = Button(panel.transform, "卸下皮肤", 850, 840, 150, 50, () => Run(() => EquipSkin(true)));
            energyRewards = Button(panel.transform, "", 56, 840, 300, 55, UseBranchAction);
            auxiliaryAction = Button(panel.transform, "", 390, 840, 250, 55, () => { if (tab == WorldBossActivityGuide.Tabs[1]) ChangeTab(SkinTab); else ReturnToBranch(); });
            panel.SetActive(false);
        }

        private void UpdatePlayerEntry()
        {
            // Created lazily. It is hidden whenever the player is busy, paused, in the panel, or a
            // sibling ChatBox is visible.
            if (entry == null) entry = WorldBossPlayerEntry.Create(Open);
            var eligible = CanPresent && !InBattle && !WorldBossBattle.Active
                && !GameManager.GetInstance().BattleSceneBusy() && !GameManager.GetInstance().isPause
                && (panel == null || !panel.activeSelf);
            if (entry != null)
            {
                var chatBox = entry.transform.parent.Find("ChatBox");
                entry.SetActive(eligible && (chatBox == null || !chatBox.gameObject.activeInHierarchy));
                WorldBossPlayerEntry.Align(entry);
            }
        }

        private void ResetScroll()
        {
            // Normalized position 1 is the top of the list.
            if (bodyScroll != null) { bodyScroll.StopMovement(); bodyScroll.verticalNormalizedPosition = 1; }
        }

        /// <summary>
        /// Guide pages are single pages, so paging is reset before the local text is rendered.
        /// </summary>
        private void RenderGuide()
        {
            totalPages = 1;
            page = 1;
            body.text = tab == WorldBossActivityGuide.Tabs[1]
                ? WorldBossActivityGuide.RewardPage(rewardSection, services?.Energy)
                : WorldBossActivityGuide.Page(introSection, services?.Energy);
            ResetScroll();
        }

        private void RenderPublicState()
        {
            // Without a Ready session this refreshes only the status and controls.
            if (panel != null) RenderStatus();
        }

        /// <summary>
        /// Anchors at the top-left and measures y downward: x 56, y 170 gives anchoredPosition (56,
        /// -170).
        /// </summary>
        private static void Place(RectTransform rt, float x, float y, float w, float h)
        { rt.anchorMin = rt.anchorMax = new Vector2(0, 1); rt.pivot = new Vector2(0, 1); rt.anchoredPosition = new Vector2(x, -y); rt.sizeDelta = new Vector2(w, h); }
        private static GameObject Box(Transform parent, string name, float x, float y, float w, float h, Color color)
        { var go = new GameObject(name, typeof(RectTransform), typeof(Image)); go.transform.SetParent(parent, false); Place(go.GetComponent<RectTransform>(), x, y, w, h); go.GetComponent<Image>().color = color; return go; }
        private Text Text(Transform parent, string value, float x, float y, float w, float h, int size)
        { var go = new GameObject("Text", typeof(RectTransform), typeof(Text)); go.transform.SetParent(parent, false); Place(go.GetComponent<RectTransform>(), x, y, w, h); var t = go.GetComponent<Text>(); t.font = font; t.fontSize = size; t.color = new Color(1, .9f, .65f); t.text = value; t.raycastTarget = false; return t; }
        /// <summary>
        /// The label is inset 2 px on each side and centered; the click handler is the only
        /// listener added.
        /// </summary>
        private Button Button(Transform parent, string label, float x, float y, float w, float h, UnityEngine.Events.UnityAction click)
        { var go = Box(parent, label, x, y, w, h, new Color(.16f, .16f, .16f)); var b = go.AddComponent<Button>(); Text(go.transform, label, 2, 2, w - 4, h - 4, 25).alignment = TextAnchor.MiddleCenter; b.onClick.AddListener(click); return b; }
    }
}
