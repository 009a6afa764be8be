/*
 * Runs an offline preview of the world boss feature with its own save directory, a seeded test
 * party and in-memory replies to world-boss network operations. Bootstrap creates a runner that
 * survives scene loads, and its Awake builds an overlay with a start button and a toolbar.
 * StartPreview switches the game to offline mode and loads or creates save slot 2. It then
 * restores persisted damage and chest totals and wires the prelude story to local save callbacks.
 * Update polls every 0.2 seconds to drive the prelude scene, finish deferred teleports and unmount
 * tanks after battle. Request answers operation codes from static counters that are shared across
 * calls, so StartPreview must run first because Request throws while the preview is inactive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// Asset set loaded from Resources at "WorldBoss/LocalTestAssets"; StartPreview registers each
    /// equipment prefab's ItemData so preview item ids can be resolved.
    /// </summary>
    public sealed class WorldBossLocalTestAssets : ScriptableObject
    {
        /// <summary>
        /// Each prefab must carry an ItemData component, because StartPreview reads item.id from
        /// GetComponent without a null check.
        /// </summary>
        public GameObject[] equipment;
        public GameObject headquarters;
    }

    /// <summary>
    /// A single persistent runner holds the overlay UI and per-frame state, while the preview
    /// flags, counters and transport are static so they can be reached without an instance.
    /// </summary>
    public sealed class WorldBossLocalTest : MonoBehaviour
    {
        /// <summary>
        /// Fixed ids fill the account and activity fields of the prelude model and of every
        /// emulated reply, so preview records are keyed by constants rather than a logged-in
        /// account.
        /// </summary>
        public const long PreviewAccount = 999000001, PreviewActivity = 999000001;
        /// <summary>
        /// Raw preview flag; callers read Active, which also requires offline mode, and Update
        /// clears this flag if online mode is switched back on.
        /// </summary>
        private static bool active;
        /// <summary>
        /// Set by both Bootstrap and Awake; static entry points use it to reach per-instance state
        /// and skip that state when it is null.
        /// </summary>
        private static WorldBossLocalTest instance;
        private GameObject ui, startButton, toolbar;
        private Text goal;
        private WorldBossFeature feature;
        /// <summary>
        /// Map id and point of a teleport requested by TravelToGoal; Update performs the teleport
        /// once that map is the active scene.
        /// </summary>
        private string pendingMap;
        private Vector3 pendingPoint;
        /// <summary>
        /// Realtime timestamp before which Update skips its throttled work.
        /// </summary>
        private double nextTick;
        /// <summary>
        /// Set by PrepareBattle so that Update clears the tank assignments once the battle scene is
        /// no longer busy.
        /// </summary>
        private bool mounted;
        public static bool Active { get { return active && !SaveManager.OnlineMode; } }
        public static bool NuclearShowcase { get; private set; }
        /// <summary>
        /// Every entry point checks this gate, and as written it returns false.
        /// </summary>
        public static bool Available { get { return false; } }
        public static string DirectoryPath
        {
            get
            {
                // The WB_PREVIEW_SAVE_ROOT environment variable is used only when Available is
                // true and the variable is non-empty; otherwise saves go to
                // persistentDataPath/WorldBossLocalPreview.
                return Available && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WB_PREVIEW_SAVE_ROOT")) ? Environment.GetEnvironmentVariable("WB_PREVIEW_SAVE_ROOT") : Path.Combine(Application.persistentDataPath, "WorldBossLocalPreview");
            }
        }
        /// <summary>
        /// For example, slot 2 maps to DirectoryPath/Data2.save, which is the only slot the preview
        /// uses.
        /// </summary>
        public static string SavePath(int slot) { return Path.Combine(DirectoryPath, "Data" + slot + ".save"); }
        /// <summary>
        /// Null when WorldBossPreludeSettings.Load() yields null; the properties below fall back to
        /// built-in values in that case.
        /// </summary>
        private static WbRemnantNumbers BossNumbers { get { return WorldBossPreludeSettings.Load() == null ? null : WorldBossPreludeSettings.Load().boss; } }
        /// <summary>
        /// Uses the configured display name only when one is present and non-empty.
        /// </summary>
        private static string BossName { get { return string.IsNullOrEmpty(BossNumbers == null ? null : BossNumbers.displayName) ? "断章之影" : BossNumbers.displayName; } }
        /// <summary>
        /// The configured hp applies only when the configured flag is set; otherwise the boss has
        /// 3500000 hp.
        /// </summary>
        private static int BossHp { get { return BossNumbers != null && BossNumbers.configured ? BossNumbers.hp : 3500000; } }
        /// <summary>
        /// The boss's remaining hp, shared by ops 70, 75, 77, 78 and 79; StartPreview and op 75
        /// reset it to BossHp, and accepted hits lower it.
        /// </summary>
        private static long pool = 3500000;

        /// <summary>
        /// Runs before the first scene loads; Awake on the new component then builds the UI.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Bootstrap()
        {
            if (!Available) return;
            active = false;
            NuclearShowcase = false;
            GameObject runner = new GameObject("WorldBossLocalTest");
            DontDestroyOnLoad(runner);
            instance = runner.AddComponent<WorldBossLocalTest>();
        }

        void Awake()
        {
            instance = this;
            BuildUI();
        }

        /// <summary>
        /// Encounter-rate settings captured by StartPreview and put back by ExitPreview.
        /// </summary>
        private bool priorEncounterEnabled;
        private float priorEncounterScale;
        /// <summary>
        /// Tears down online state first (client, team client, session, hotfix and login objects),
        /// then enters the game with the preview save, then resets counters and builds the prelude
        /// model. The counters are reset before the persisted files are read, so they start from
        /// the file contents rather than leftovers from an earlier preview.
        /// </summary>
        public static void StartPreview()
        {
            if (!Available || TitleManager.GetInstance() == null) return;
            // Captured before the overwrite further down, so that ExitPreview restores the
            // player's own values.
            if (instance != null) { instance.priorEncounterEnabled = RuntimeTuning.EncounterRateScaleEnabled; instance.priorEncounterScale = RuntimeTuning.EncounterRateScale; }
            if (NetManager.Instance != null && NetManager.Instance.Client != null) NetManager.Instance.Client.ForceClose();
            TeamBattleClient.ResetForLocalPreview();
            active = true;
            Directory.CreateDirectory(DirectoryPath);
            // With active already true, clearing OnlineMode makes Active true.
            SaveManager.OnlineMode = false;
            NetSession.Reset();
            HotfixUpdatePanel.HideGate(true);
            // The true argument includes inactive objects, so hotfix runners are found and
            // disabled even when they are inactive.
            foreach (var updater in UnityEngine.Object.FindObjectsOfType<HotfixBootstrap>(true)) updater.gameObject.SetActive(false);
            if (NetManager.Instance != null) { NetManager.Instance.gameObject.SetActive(false); }
            foreach (var login in UnityEngine.Object.FindObjectsOfType<LoginPanel>(true)) login.gameObject.SetActive(false);
            var assets = Resources.Load<WorldBossLocalTestAssets>("WorldBoss/LocalTestAssets");
            if (assets != null)
                foreach (var go in assets.equipment)
                {
                    var item = go.GetComponent<ItemData>();
                    DataUtil.itemDataDic[item.id] = item;
                }
            // If a preview save already exists in slot 2, it is resumed and the game scene loads
            // directly.
            string dataPath = SavePath(2);
            if (File.Exists(dataPath))
            {
                SaveManager.Load(2);
                SceneManager.LoadScene(SceneID.Game);
            }
            else
            {
                // New-game path: the default party is cleared and three actors are added, each
                // paired with the tank at the same list index, a pairing that PrepareBattle relies
                // on.
                TitleManager.GetInstance().OnStartGame("本地试玩", 2);
                var save = SaveManager.GetSavePlayer();
                save.actors.Clear(); save.tanks.Clear(); save.nameDic.Clear();
                for (int i = 1; i <= 3; i++)
                {
                    var actor = new ActorStat("main" + i, 40) { hp = 100000, hpMax = 100000 };
                    // Tank ids come out as preview-tank-1 to preview-tank-3.
                    var tank = new TankStat("tank_wenshi", false) { id = "preview-tank-" + i, sp = 100000 };
                    save.actors.Add(actor); save.tanks.Add(tank); save.nameDic[actor.id] = "试玩猎人" + i;
                }
                save.locId = "拉多酒吧"; save.locX = 2.5f; save.locY = 2.5f; save.gold = 0; save.gameVolume = 2;
                save.items.Clear(); save.warehouseList.Clear();
                // Ids missing from itemDataDic are skipped silently, so the starting inventory can
                // be shorter than this list.
                foreach (var id in new[] { "tb_0004", "tc_0008", "lqc_pao815", "am_shop_ice", "ta_emrail", "tb_0010", "tc_0005" })
                    if (DataUtil.itemDataDic.ContainsKey(id)) save.items.Add(LocalItem(id));
            }
            // Sets the encounter-rate scale to zero for the length of the preview.
            RuntimeTuning.EncounterRateScaleEnabled = true;
            RuntimeTuning.EncounterRateScale = 0f;
            string stateFile = Path.Combine(DirectoryPath, "Prelude.json");
            string activityFile = Path.Combine(DirectoryPath, "Activity.json");
            pool = BossHp; damage = 0; chests = 0; WorldBossLocalExtras.Reset();
            if (File.Exists(activityFile))
            {
                // Keys absent from the file default to 0, and the chest count is narrowed to int.
                var state = JsonConvert.DeserializeObject<Dictionary<string, long>>(File.ReadAllText(activityFile));
                damage = state.ContainsKey("damage") ? state["damage"] : 0;
                chests = state.ContainsKey("chests") ? (int)state["chests"] : 0;
            }
            // When there is no Prelude.json, null is passed and the prelude model receives no
            // prior state.
            WbPreludeState loaded = File.Exists(stateFile) ? JsonConvert.DeserializeObject<WbPreludeState>(File.ReadAllText(stateFile)) : null;
            var story = new WorldBossPrelude(PreviewAccount, PreviewActivity, new WbPreludeConfig { enabled = true, swampEnemyId = "WB_PRELUDE_MARSH_V2", hospitalEnemyId = "WB_PRELUDE_HOSPITAL_V2", sonicItemId = "tb_wb_sonic", battleCompletion = WbInvestigationResult.Win, elementScope = WbElementScope.CarriedAndWarehouse, requireHumanWeapons = true, collectionBeforeReward = true }, loaded);
            WorldBossTreasure.ImportLocalClaim(SaveManager.GetSavePlayer(), story.State);
            // The save callback writes both the game save and Prelude.json. The reward callback
            // returns an already completed task with a fresh sonic item, so no request leaves the
            // device.
            WorldBossPreludeScene.Configure(story, () => { SaveManager.Save(); File.WriteAllText(stateFile, JsonConvert.SerializeObject(story.State)); }, () => Task.FromResult(new WbPreludeReward { activityId = PreviewActivity, ownerAccountId = PreviewAccount, receiptId = "local-preview-sonic", item = LocalItem("tb_wb_sonic") }));
            // Zeroing nextTick makes the next Update run its throttled work at once.
            if (instance != null) instance.nextTick = 0;
        }

        /// <summary>
        /// Does nothing while a battle scene is busy. It saves, clears the prelude and reward
        /// state, restores encounter tuning, removes the feature component and re-enables the
        /// NetManager object that StartPreview disabled, then returns to the title scene.
        /// </summary>
        public static void ExitPreview()
        {
            if (!Active) return;
            var gm = GameManager.GetInstance();
            if (gm != null && gm.BattleSceneBusy()) return;
            SaveManager.Save();
            WorldBossPreludeScene.Reset(); WorldBossRewards.Clear();
            if (instance != null) { RuntimeTuning.EncounterRateScaleEnabled = instance.priorEncounterEnabled; RuntimeTuning.EncounterRateScale = instance.priorEncounterScale; }
            // Update adds this component back if a preview starts again.
            if (instance != null && instance.feature != null) Destroy(instance.feature);
            active = false;
            NuclearShowcase = false;
            SaveManager.instance = null;
            if (NetManager.Instance != null) NetManager.Instance.gameObject.SetActive(true);
            SceneManager.LoadScene(SceneID.Title);
        }

        /// <summary>
        /// Chest and total damage counters are written to Activity.json by SaveActivity;
        /// sessionDamage counts only the current battle.
        /// </summary>
        private static int chests;
        private static long damage, sessionDamage;
        /// <summary>
        /// Highest hit sequence accepted in the current battle; later hits with a positive sequence
        /// at or below it count as replays.
        /// </summary>
        private static int acceptedSeq;
        private static string previewSession;
        /// <summary>
        /// Cached settlement that makes op 78 idempotent; op 75 clears it.
        /// </summary>
        private static WbEnd previewEnd;
        private static ItemInstance LocalItem(string id)
        {
            // Each item gets a unique instance id "local-preview-" followed by 32 hex digits.
            var item = new ItemInstance(id, 1) { instanceId = "local-preview-" + Guid.NewGuid().ToString("N") };
            // Items whose type needs an instance id also get a random affix at one star.
            if (ItemInstance.NeedsInstanceId(item.itemType)) { item.affixId = DataUtil.GetRandomAffixId(item.itemType); item.affixStar = 1; }
            return item;
        }

        /// <summary>
        /// Called by op 75. It mounts tanks[i] on actors[i], refills hp and sp to 100000, and fills
        /// the three equipment slots from the table below. It requires at most three actors and at
        /// least as many tanks as actors.
        /// </summary>
        public static void PrepareBattle()
        {
            if (!Active) return;
            var save = SaveManager.GetSavePlayer();
            string[][] equipped = {
                new[]{"ta_emrail","tb_0004","tc_0008"},
                new[]{"lqc_pao815","tb_0010","tc_0008"},
                new[]{"lqc_pao815","tb_wb_sonic","tc_0005"}};
            for (int i = 0; i < save.actors.Count; i++)
            {
                var actor = save.actors[i]; var tank = save.tanks[i];
                actor.tankId = tank.id; actor.hp = actor.hpMax = 100000; tank.sp = 100000;
                for (int slot = 0; slot < 3; slot++)
                {
                    // Slot 0 of the second and third actors first looks up an item by instance id;
                    // for example, i = 1 looks for "local-preview-cannon-1". If that fails, the id
                    // from the table is used.
                    bool previousCannon = slot == 0 && i > 0;
                    var item = previousCannon
                        ? save.items.FirstOrDefault(d => d.instanceId == "local-preview-cannon-" + i)
                        : save.items.FirstOrDefault(d => d.id == equipped[i][slot]);
                    if (item == null) item = save.items.FirstOrDefault(d => d.id == equipped[i][slot]);
                    // A copy goes into the slot under a per-tank id such as
                    // "local-preview-slot-preview-tank-1-2", except reused cannons, which keep
                    // their id; the slot is null when no matching item exists.
                    tank.holes[slot] = item == null ? null : new ItemInstance(item)
                    {
                        instanceId = previousCannon ? item.instanceId : "local-preview-slot-" + tank.id + "-" + slot
                    };
                }
                // Each tank receives its own copy of every ammo item in the inventory, with an id
                // built from the tank id and the item id.
                tank.ammos = save.items.Where(d => d.itemType == ItemType.TankAmmo)
                    .Select(d => new ItemInstance(d) { instanceId = "local-preview-ammo-" + tank.id + "-" + d.id })
                    .ToList();
            }
            if (instance != null) instance.mounted = true;
        }

        /// <summary>
        /// Runs every frame to drop the preview if online mode returns, keep the hotfix gate hidden
        /// and toggle the start button and toolbar. The remaining work runs at most every 0.2
        /// seconds of realtime and only once a player exists.
        /// </summary>
        void Update()
        {
            if (active && SaveManager.OnlineMode) { active = false; NuclearShowcase = false; WorldBossPreludeScene.Reset(); }
            if (Active && !HotfixUpdatePanel.IsClosed) HotfixUpdatePanel.HideGate(true);
            if (startButton != null) startButton.SetActive(!Active && TitleManager.GetInstance() != null);
            if (toolbar != null) toolbar.SetActive(Active && GameManager.GetInstance() != null && !GameManager.GetInstance().BattleSceneBusy() && !GameManager.GetInstance().isPause);
            // Realtime is used, so game pause or time scale does not stall the tick.
            if (!Active || Time.realtimeSinceStartupAsDouble < nextTick) return;
            nextTick = Time.realtimeSinceStartupAsDouble + .2;
            GameManager manager = GameManager.GetInstance();
            if (manager == null || manager.player == null) return;
            if (feature == null) feature = gameObject.AddComponent<WorldBossFeature>();
            // Undoes PrepareBattle's tank assignments once the battle is over and refreshes the
            // walking party.
            if (mounted && !manager.BattleSceneBusy())
            {
                foreach (ActorStat actor in SaveManager.GetSavePlayer().actors) actor.tankId = null;
                mounted = false;
                manager.UpdateTeamWalk(true);
            }
            // The teleport waits until the requested map is loaded and the game is neither paused
            // nor in battle.
            if (pendingMap != null && pendingMap == manager.activeGameSceneId && !manager.isPause && !manager.BattleSceneBusy())
            {
                Transform root = manager.gameSceneRoot.transform.Find(manager.activeGameSceneId);
                if (root != null)
                {
                    // An unwalkable target is moved to a nearby free point. If none is found, the
                    // request is dropped with a message and this tick's prelude update is skipped.
                    if (!WorldBossPreludeScene.Walkable(root, pendingPoint))
                    {
                        Vector3 free;
                        if (!WorldBossPreludeScene.FindFree(root, pendingPoint, out free))
                        {
                            pendingMap = null;
                            WorldBossPreludeScene.Message("这里暂时没有安全落点，请从原入口前往。");
                            return;
                        }
                        pendingPoint = free;
                    }
                    manager.OnTPSameScene(pendingPoint, "Up");
                    pendingMap = null;
                }
            }
            WorldBossPreludeScene.Tick(manager);
            if (goal != null && WorldBossPreludeScene.Active) goal.text = "本地试玩 · " + WorldBossPrelude.Goal(WorldBossPreludeScene.Model.Step);
        }

        /// <summary>
        /// Chooses a map and point from the current prelude step. On the same map, only the pending
        /// teleport is set for Update; otherwise the location is written into the save and the game
        /// scene reloads, and Update teleports after the load.
        /// </summary>
        public static void TravelToGoal()
        {
            if (!Active || instance == null || !WorldBossPreludeScene.Active) return;
            GameManager manager = GameManager.GetInstance();
            if (manager == null || manager.isPause || manager.BattleSceneBusy()) return;
            string map; Vector3 point;
            switch (WorldBossPreludeScene.Model.Step)
            {
                case WbPreludeStep.Rumor: map = "拉多酒吧"; point = new Vector3(2.5f, 2.5f, -1); break;
                // One unit below the marsh anchor on the world map.
                case WbPreludeStep.Swamp: map = "大地图"; point = WorldBossPreludeScene.MarshAnchor + Vector3.down; break;
                case WbPreludeStep.RockTavern: map = "罗克旅馆"; point = new Vector3(-2.5f, -3.5f, -1); break;
                case WbPreludeStep.Hospital: map = "无敌医院B1"; point = new Vector3(5.5f, -7.5f, -1); break;
                case WbPreludeStep.HospitalReport:
                case WbPreludeStep.SonicReward:
                case WbPreludeStep.CollectElements:
                case WbPreludeStep.Complete: map = "猎人协会"; point = new Vector3(.5f, -1.5f, -1); break;
                // Any step not listed above, as well as any future step, sends the player to this
                // default location.
                default: map = "麦基猎人"; point = new Vector3(-2.5f, 1.5f, -1); break;
            }
            instance.pendingMap = map; instance.pendingPoint = point;
            if (manager.activeGameSceneId == map) return;
            var save = SaveManager.GetSavePlayer(); save.locId = map; save.locX = point.x; save.locY = point.y;
            SaveManager.Save(); SceneManager.LoadScene(SceneID.Game);
        }

        /// <summary>
        /// Answers world-boss operation codes locally and wraps each reply in a NetMsg with code 0
        /// and JSON data. Extra operations handled by WorldBossLocalExtras take priority, and
        /// unknown codes throw WbException 2101.
        /// </summary>
        public static Task<NetMsg> Request(int op, string json)
        {
            if (!Active || SaveManager.OnlineMode) throw new InvalidOperationException("Local transport unavailable");
            var body = Newtonsoft.Json.Linq.JObject.Parse(json);
            if (WorldBossLocalExtras.TryRequest(op, body, out object extraResponse)) return Task.FromResult(new NetMsg { op = op, code = 0, data = JsonConvert.SerializeObject(extraResponse) });
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            object value;
            switch (op)
            {
                // The activity window runs from now to now + 7200 seconds, and the boss hp shown
                // is the shared pool.
                case 70: value = new WbActivity { activityId = PreviewActivity, bossName = BossName + " · 本地试玩", bossId = "local-preview", status = 1, startTime = now, endTime = now + 7200, maxHp = BossHp, curHp = pool, serverTime = now, soloEnabled = 1, teamEnabled = 0 }; break;
                case 71: value = new WbPersonal { activityId = PreviewActivity, totalDamage = damage, soloDamage = damage, chestCount = chests, serverTime = now }; break;
                // Rank 1 appears only once some damage has been recorded.
                case 72: value = new WbRank { activityId = PreviewActivity, myRank = damage > 0 ? 1 : 0, myDamage = damage, rankList = new WbRankItem[0] }; break;
                case 73: value = new WbHistory { list = new WbHistoryItem[0] }; break;
                case 74: value = new WbDetail { activityId = PreviewActivity, rankList = new WbRankItem[0] }; break;
                // Starts a battle: it restores full boss hp, clears the sequence, session damage
                // and settlement, issues a new session id and mounts the tanks. The total damage
                // carries over from earlier battles.
                case 75:
                    pool = BossHp; acceptedSeq = 0; sessionDamage = 0; previewEnd = null;
                    previewSession = "local-preview-" + Guid.NewGuid().ToString("N");
                    PrepareBattle();
                    value = new WbStart
                    {
                        sessionId = previewSession, battleSeed = UnityEngine.Random.Range(1, int.MaxValue),
                        bossData = new WbBoss { bossId = "local-preview", modelId = "Wanted_0006", name = BossName, maxHp = BossHp, curHp = pool, atk = BossNumbers != null && BossNumbers.configured ? BossNumbers.atk : 380, def = BossNumbers != null && BossNumbers.configured ? BossNumbers.def : 0, maxRounds = 25, isWorldBoss = true, isFixedAttribute = true, scaleMultiplier = 1 }
                    };
                    break;
                case 77:
                    // A round-complete report only echoes the current state and applies no damage.
                    if ((bool?)body["roundComplete"] == true)
                    {
                        value = new WbDamage { ackedSeq = acceptedSeq, sessionDamage = sessionDamage, curHp = pool, isKilled = pool <= 0 };
                    }
                    else
                    {
                        // Reads the first entry of "hits", falling back to the top-level hitSeq
                        // and damage fields; missing values become 0.
                        var hit = body["hits"]?.First;
                        int seq = (int?)(hit?["seq"] ?? body["hitSeq"]) ?? 0;
                        // Negative damage is clamped to 0 and capped at the remaining pool; with
                        // pool 1000 and raw 1500, delta is 1000, pool drops to 0 and isKilled is
                        // true.
                        long raw = Math.Max(0L, (long?)(hit?["damage"] ?? body["damage"]) ?? 0L);
                        long delta = Math.Min(raw, pool);
                        // Sequence 0 is never treated as a replay. With acceptedSeq 4, sequence 3
                        // is a duplicate with 0 accepted damage, while sequence 7 is applied and
                        // raises acceptedSeq to 7 even though 5 and 6 never arrived.
                        bool replay = seq > 0 && seq <= acceptedSeq;
                        if (!replay) { pool = Math.Max(0, pool - delta); damage += delta; sessionDamage += delta; acceptedSeq = Math.Max(acceptedSeq, seq); }
                        value = new WbDamage { curHp = pool, isKilled = pool == 0, ackedSeq = acceptedSeq, acceptedDamage = replay ? 0 : delta, sessionDamage = sessionDamage, duplicated = replay };
                    }
                    break;
                case 78:
                    // The first settlement grants one chest, persists the totals and caches the
                    // result, and later calls return the same object marked as a replay.
                    // soloDamage reports the all-time total rather than this session's damage.
                    if (previewEnd == null) { chests++; SaveActivity(); previewEnd = new WbEnd { soloDamage = damage, chestGranted = 1, isBossKilled = pool == 0, settled = true, sessionDamage = sessionDamage, rounds = (int?)body["rounds"] ?? 0 }; }
                    else previewEnd.replay = true;
                    value = previewEnd;
                    break;
                case 80:
                {
                    // Only counts of 1 or 5 are allowed, and never more than the chests held; for
                    // example, 3 chests with a count of 5 fails with error 2108.
                    int count = (int)body["count"];
                    if ((count != 1 && count != 5) || count > chests) throw new WbException(2108, "试玩宝箱数量不足");
                    // Each opened chest adds one tb_0004 item to the preview save.
                    for (int i = 0; i < count; i++) SaveManager.GetSavePlayer().items.Add(LocalItem("tb_0004"));
                    chests -= count; SaveManager.Save(); SaveActivity();
                    value = new WbChest { chestLeft = chests, rewardList = new[] { new WbReward { itemId = "tb_0004", count = count } } };
                    break;
                }
                // A battle can be resumed until op 78 has settled it.
                case 79: value = new WbReconnect { sessionId = (string)body["sessionId"], battleState = previewEnd == null ? "fighting" : "settled", bossCurHp = pool, ackedSeq = acceptedSeq, confirmedDamage = sessionDamage, canResume = previewEnd == null, settled = previewEnd != null }; break;
                case 81: value = new WbPunishment(); break;
                case 82: value = new WbMarkers { markers = new WbMarker[0] }; break;
                case 83: value = new WbCooldown { soloReady = true, teamReady = false, serverTime = now }; break;
                case 84: value = new WbRules { activityId = PreviewActivity, ruleText = "本地试玩：单人25回合、组队20回合，挑战次数不限，可逃跑并保留已确认伤害；随机六属性无敌盾，弱点命中一击破盾。所有战斗、伤害和奖励记录仅用于试玩。", rewardPreview = new WbRewardPreview[0] }; break;
                case 26:
                    value = new TeamStateResult { teamId = 0, members = new TeamMemberDto[0] };
                    break;
                default: throw new WbException(2101, "本地试玩暂不支持此操作，请到二区联调");
            }
            return Task.FromResult(new NetMsg { op = op, code = 0, data = JsonConvert.SerializeObject(value) });
        }
        /// <summary>
        /// Writes only while Active, using the same keys StartPreview reads back.
        /// </summary>
        private static void SaveActivity() { if (Active) File.WriteAllText(Path.Combine(DirectoryPath, "Activity.json"), JsonConvert.SerializeObject(new Dictionary<string, long> { ["damage"] = damage, ["chests"] = chests })); }

        /// <summary>
        /// Creates a screen-space overlay at the highest short sorting order so it draws above
        /// other canvases. It scales from 1920x1080 and matches height, so layout follows the
        /// screen's vertical size.
        /// </summary>
        private void BuildUI()
        {
            ui = new GameObject("LocalPreviewUI", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            ui.transform.SetParent(transform);
            ui.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            ui.GetComponent<Canvas>().sortingOrder = short.MaxValue;
            var scaler = ui.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 1f;

            // The coordinates given here are replaced below: the button is re-anchored to the top
            // centre and sits 72 units below the top edge.
            startButton = Button(ui.transform, "世界BOSS本地试玩", 650f, -870f, 620f, 68f, StartPreview).gameObject;
            RectTransform startRect = startButton.GetComponent<RectTransform>();
            startRect.anchorMin = startRect.anchorMax = new Vector2(0.5f, 1f);
            startRect.pivot = new Vector2(0.5f, 1f);
            startRect.anchoredPosition = new Vector2(0f, -72f);
            toolbar = new GameObject("Toolbar", typeof(RectTransform));
            toolbar.transform.SetParent(ui.transform, false);
            // The toolbar covers the full reference area so its children can use Place's top-left
            // coordinates, and Update shows or hides them all together.
            Place(toolbar.GetComponent<RectTransform>(), 0, 0, 1920, 1080);
            goal = Label(toolbar.transform, "本地试玩使用独立存档，不影响线上角色", 340, -8, 1180, 48, 23);
            Button(toolbar.transform, "剧情指引", 350, -58, 170, 55, () => WorldBossPreludeScene.Message(WorldBossPrelude.Overview));
            Button(toolbar.transform, "前往目标", 530, -58, 170, 55, TravelToGoal);
            // Swamp and Hospital steps start an investigation, with true meaning the hospital.
            // Other steps call TalkAt with three flags taken from the step: the first is false at
            // Rumor and RockTavern, the second is true only at RockTavern, and the third is true
            // from CollectElements onward in enum order.
            Button(toolbar.transform, "目标对话", 710, -58, 170, 55, () =>
            {
                if (!WorldBossPreludeScene.Active) return;
                var step = WorldBossPreludeScene.Model.Step;
                if (step == WbPreludeStep.Swamp || step == WbPreludeStep.Hospital)
                    WorldBossPreludeScene.Investigate(step == WbPreludeStep.Hospital);
                else WorldBossPreludeScene.TalkAt(step != WbPreludeStep.Rumor && step != WbPreludeStep.RockTavern, step == WbPreludeStep.RockTavern, (int)step >= (int)WbPreludeStep.CollectElements);
            });
            Button(toolbar.transform, "815皮肤说明", 890, -58, 210, 55, () => WorldBossPreludeScene.Message("在世界BOSS的皮肤页，将皮肤装备到具体815炮后查看效果。仅影响本地试玩。"));
            Button(toolbar.transform, "返回登录", 1110, -58, 170, 55, ExitPreview);
        }
        /// <summary>
        /// Anchors and pivots at the top-left corner, so negative y values move the rect down the
        /// screen.
        /// </summary>
        private static void Place(RectTransform rect, float x, float y, float w, float h) { rect.anchorMin = rect.anchorMax = new Vector2(0, 1); rect.pivot = new Vector2(0, 1); rect.anchoredPosition = new Vector2(x, y); rect.sizeDelta = new Vector2(w, h); }
        private static Text Label(Transform parent, string value, float x, float y, float w, float h, int size)
        {
            var go = new GameObject(value, typeof(RectTransform), typeof(Text));
            go.transform.SetParent(parent, false); Place(go.GetComponent<RectTransform>(), x, y, w, h);
            // raycastTarget is off so the label never intercepts clicks meant for the button
            // beneath it.
            var text = go.GetComponent<Text>(); text.font = Resources.Load<Font>("Fonts/FMM1_VonwaonBitmap-Regular"); text.fontSize = size; text.color = new Color(1f, .9f, .65f); text.text = value; text.raycastTarget = false; return text;
        }
        private static Button Button(Transform parent, string title, float x, float y, float w, float h, UnityEngine.Events.UnityAction click)
        {
            var go = new GameObject(title, typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false); Place(go.GetComponent<RectTransform>(), x, y, w, h); go.GetComponent<Image>().color = new Color(.15f, .12f, .08f, .95f);
            // The caption is inset 4 units on each side and centred inside the button.
            var button = go.GetComponent<Button>(); button.onClick.AddListener(click); Label(go.transform, title, 4, -4, w - 8, h - 8, 25).alignment = TextAnchor.MiddleCenter; return button;
        }
    }
}
