/*
 * Reads a JSON config text asset into nested DTOs with Newtonsoft.Json and writes the values into
 * the shared DataUtil tables, into StarConfig, BattleTuning, AffixProc and HotStoryRegistry, and
 * into two lookup dictionaries of its own for escape points and event overrides. Apply is the
 * entry point, and ApplyWhenReady polls AssetService.Ready before calling it. ApplyInner then runs
 * a fixed sequence: global settings, names, JSON items, enemies, affixes, the proc table,
 * teleports, escape points, stories, events, and last the prefab-based configs. The order matters,
 * because event overrides check that their story is already registered, and prefab enemies and
 * items replace any JSON-built entry with the same id. For existing ids a nullable field left null
 * keeps the current value, new ids get a hidden GameObject holding the component, and Apply(true)
 * re-runs every step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HunterRes;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// 热更新内容注册表：读取 HotConfig.json，把新物品 / 新怪物 / 新词缀 / 词条触发表 / 传送点 / 逃生点 /
/// 事件覆盖 / 剧情 / 整目录配置登记进 DataUtil。加条目不需要改这个类。
/// 已有 id = 覆盖字段；新 id = 新建并登记。可空字段为 null 时保留原值。
/// </summary>
public static class HotContentRegistry
{
    // ===== HotConfig.json 的 JSON 形状 =====
    public class HotConfigDto
    {
        public string qualityColors;          // "白,绿,蓝,紫,金"
        public string rainbowColors;          // 逗号分隔
        /// <summary>
        /// Only a positive value replaces StarConfig.MaxStar; null, zero or a negative number
        /// leaves it unchanged.
        /// </summary>
        public int? maxStar;                  // 词条最高星级
        /// <summary>
        /// Follows the same positive-only rule, applied to StarConfig.LegendMaxLevel.
        /// </summary>
        public int? legendMaxLevel;
        /// <summary>
        /// All three factor arrays go to StarConfig.SetLegendFactors together on every apply,
        /// including when they are null.
        /// </summary>
        public float[] legendHpFactor;        // 传奇装成长系数
        public float[] legendAtkFactor;
        public float[] legendDefFactor;
        /// <summary>
        /// Passed to BattleTuning.Apply before any item or enemy is registered, even when it is
        /// null.
        /// </summary>
        public BattleTuningDto battleTuning;  // 战斗手感调参
        /// <summary>
        /// Display names keyed by id. Pairs with an empty key or value are skipped, and existing
        /// entries are renamed in place rather than replaced.
        /// </summary>
        public Dictionary<string, string> names;
        /// <summary>
        /// Matched to itemDataDic by id. An id that is not registered yet must also give itemType,
        /// or the entry is dropped with a warning.
        /// </summary>
        public List<HotItemDto> items;
        public List<HotEnemyDto> enemies;
        public List<HotAffixDto> affixes;               // 词缀登记
        public List<HotAffixProcDto> affixProcs;        // 词条触发表
        public List<HotTeleportDto> teleports;          // 传真机/时空门目的地登记
        /// <summary>
        /// The escape point table is rebuilt from this list on every apply, so anything not listed
        /// here is gone afterwards.
        /// </summary>
        public List<HotEscapePointDto> escapePoints;   // 逃生点：地图名 → 坐标
        /// <summary>
        /// An override takes effect only when its talkId names a story that is already registered
        /// when ApplyEvents runs.
        /// </summary>
        public List<HotEventDto> events;               // 事件对象覆盖：对象名 → 剧情
        /// <summary>
        /// These stories are registered first; an optional separate Stories.json is then read and
        /// its stories are registered after them.
        /// </summary>
        public List<StoryDto> stories;          // 剧情段登记
        /// <summary>
        /// Applied last, after the JSON items and enemies, so a prefab carrying the same id
        /// replaces whatever the JSON pass built.
        /// </summary>
        public HotConfigsDto configs;           // 整目录配置（战车/角色/技能等）
    }

    /// <summary>整目录配置：每项是一个带 id 的 prefab，进热更包。代码只收 id 列表。</summary>
    public class HotConfigsDto
    {
        /// <summary>
        /// Each tank id tries the prefab "hottank_&lt;id&gt;" first and then the bare id; the
        /// prefab must carry a TankConfig component.
        /// </summary>
        public string[] tanks;                  // TankConfig
        /// <summary>
        /// The seven lists from actors to actorCalls share the generic Register, each with a fixed
        /// Prefab/ folder; DataUtil.RegisterHotConfig decides what counts as success.
        /// </summary>
        public string[] actors;                 // ActorConfig
        public string[] skills;                 // SkillConfig
        public string[] wanted;                 // WantedConfig
        public string[] profs;                  // ProfConfig（职业）
        public string[] renown;                 // RenownConfig（声望）
        public string[] lifts;                  // LiftConfig
        public string[] actorCalls;             // ActorCallConfig
        /// <summary>
        /// Only the prefab name "hotenemy_&lt;id&gt;" is tried for these; unlike items, tanks and
        /// skins there is no bare-id fallback.
        /// </summary>
        public string[] enemies;               // 怪物 id 列表（prefab 必须挂 EnemyConfig，id 对上＝整条换成 prefab）
        /// <summary>
        /// The name "hotitem_&lt;id&gt;" is tried first, then the bare id; a hit replaces the
        /// itemDataDic entry.
        /// </summary>
        public string[] items;                 // 装备/物品 id 列表（prefab 必须挂 ItemData，id 对上＝整条换成 prefab）
        /// <summary>
        /// The bare id is tried when skin_&lt;id&gt; is missing, and an empty ActorSkinConfig.id is
        /// filled with the listed id.
        /// </summary>
        public string[] skins;                 // 皮肤 id（prefab=skin_<id>，必须挂 ActorSkinConfig）
    }

    /// <summary>传送点：id = 传送点 id，locId = 目的地地图，tpId = 落点传送点 id。</summary>
    public class HotTeleportDto
    {
        public string id;
        public string locId;
        /// <summary>
        /// May be omitted; a null value is stored as an empty string.
        /// </summary>
        public string tpId;
        public bool tunnel;   // true=时空隧道 false=传真机
    }

    /// <summary>物品：id 已有就覆盖字段，没有就新建（必须写 itemType）。可空字段为 null = 保留原值。icon=图路径；canEquipProp=职业枚举名列表。</summary>
    public class HotItemDto
    {
        /// <summary>
        /// Key into both itemDataDic and nameDataDic; an entry with a null or empty id is ignored.
        /// </summary>
        public string id;
        /// <summary>
        /// When non-empty, written to nameDataDic under the item id, renaming an existing entry or
        /// adding a new one.
        /// </summary>
        public string name;
        /// <summary>
        /// Required only for new ids. It is parsed case-insensitively, and an unknown name keeps
        /// the current value and logs a warning.
        /// </summary>
        public string itemType;   // 枚举名ItemType
        /// <summary>
        /// For a newly created item, a stack still at zero or below after the merge becomes 1.
        /// </summary>
        public int? stack;
        public int? gold;
        public int? value;
        public string description;
        public string useText;
        public string attackRange;      // 枚举名AttackRange
        public string attackProperty;   // 枚举名AttackProperty
        public int? attackTimes;
        public string weaponDistanceType; // 枚举名WeaponDistanceType
        public int? ammoNum;
        public int? ammoPrice;
        public int? speed;
        public int? defFire, defIce, defElectricity, defSound, defGas, defLaser;
        public float? weight;
        public int? def;
        public int? hit;
        public int? miss;
        /// <summary>
        /// When non-empty it replaces the whole profession list. Unknown names become
        /// ActorProfession.All, and repeated names are added only once; an empty list leaves the
        /// current one.
        /// </summary>
        public List<string> canEquipProp;
        public bool? canUseInBattle;
        public bool? legendDropFlag;
        /// <summary>
        /// For a newly created item, a value still at zero or below after the merge becomes 1.
        /// </summary>
        public int? legendDropLevel;
        public string weaponAffixId;
        public string computerAffixId;

        /// <summary>
        /// For a newly created item, a value still at zero or below after the merge becomes 1f.
        /// </summary>
        public float? damageFixRate;
        public string bonusDamageTag;
        public string bonusDamageValues;
        /// <summary>
        /// Loaded through LoadSprite; an empty path or a missing asset keeps the current sprite on
        /// the item's SpriteRenderer.
        /// </summary>
        public string icon;
    }

    /// <summary>怪物：id 已有就覆盖字段，没有就新建。可空字段为 null = 保留原值；列表字段为追加。</summary>
    public class HotEnemyDto
    {
        /// <summary>
        /// An id not yet in enemyConfigDic gets a new EnemyConfig on a hidden GameObject before any
        /// field is applied.
        /// </summary>
        public string id;
        public int? level, hpMax, atk, def, speed, hit, miss,
            shiled, defFire, defIce, defElectricity, defSound, defGas, defLaser, exp, gold;
        public float? missRate, baojiRate;
        public bool? isBoss;
        public int? commandTimers;
        public string battlerType;        // 枚举名BattlerType
        /// <summary>
        /// Replaces spriteArr only if at least one path loads, and the first loaded sprite becomes
        /// the renderer's sprite.
        /// </summary>
        public List<string> sprites;      // 图路径列表
        /// <summary>
        /// Merged by item id: an existing drop with the same id is removed before the new one is
        /// added.
        /// </summary>
        public List<HotDropDto> getItems;           // 掉落表
        /// <summary>
        /// Loaded by name from Prefab/Action. Missing names are warned about and skipped, and a
        /// prefab already in the list is not added twice.
        /// </summary>
        public List<string> actionObjects;          // Prefab/Action 名列表：挂到怪物上的行动对象
        /// <summary>
        /// Merged by buff id in the same remove-then-add way as getItems.
        /// </summary>
        public List<HotBuffDto> startBuff;          // 开局状态
    }

    /// <summary>
    /// A drop entry whose rate is null is stored with rate 0.5.
    /// </summary>
    public class HotDropDto
    {
        public string id;
        public float? rate;
    }

    /// <summary>
    /// A buff entry whose num is null is stored with num 1.
    /// </summary>
    public class HotBuffDto
    {
        public string id;
        public int? num;
    }

    /// <summary>词缀登记：按 isWeapon / isComputer / isEngine / isFangju 进对应装备类型的词缀池。</summary>
    public class HotAffixDto
    {
        /// <summary>
        /// Flags left null keep their current value. A flag set to false does not take the id out
        /// of a pool it already joined, because AddAffixToPool only adds.
        /// </summary>
        public string id;  public bool? isWeapon, isComputer, isEngine, isFangju;  public int? maxStar;
    }

    /// <summary>词条触发表覆盖项：触发率 / 每星触发率 / 触发与未触发伤害倍率 / 回血比例 / 权重。</summary>
    public class HotAffixProcDto
    {
        /// <summary>
        /// Each field left null keeps the value that the freshly rebuilt AffixProc table holds for
        /// that id.
        /// </summary>
        public string id;  public float? baseRate, ratePerStar, procDamageMult, failDamageMult, failHealTargetPct, weight;
    }

    /// <summary>逃生点（地图名 → 坐标；x/y 必须填，漏填会被跳过）。</summary>
    public class HotEscapePointDto
    {
        /// <summary>
        /// Key for escapePoints; an entry with an empty map name is skipped, and a repeated name
        /// overwrites the earlier point.
        /// </summary>
        public string map;
        /// <summary>
        /// Snapped to the cell centre as Floor(x)+0.5, so 3.2 becomes 3.5 and -1.2 becomes -1.5.
        /// </summary>
        public float? x;
        public float? y;
    }

    /// <summary>事件对象覆盖：objectName = 事件对象名；talkId = 已登记的剧情段。</summary>
    public class HotEventDto
    {
        /// <summary>
        /// An entry with an empty objectName or talkId is skipped; for a repeated objectName the
        /// last entry wins.
        /// </summary>
        public string objectName;
        public string talkId;
    }

    // ===== 应用（幂等：可以热更后再调用一次刷新）=====
    public static int LastItemCount, LastEnemyCount, LastAffixCount, LastAffixProcCount, LastTeleportCount, LastStoryCount, LastConfigCount, LastEscapeCount, LastEventCount;

    /// <summary>
    /// Readable outcome of the last Apply. On failure it carries the reason, with a prefix added by
    /// Apply.
    /// </summary>
    public static string LastMessage = "";

    /// <summary>逃生点登记表（地图名 → 坐标；每次应用整表替换）。</summary>
    public static readonly Dictionary<string, Vector2> escapePoints = new Dictionary<string, Vector2>();
    /// <summary>事件对象 → talkId 覆盖登记表（每次应用整表替换）。</summary>
    public static readonly Dictionary<string, string> eventOverrides = new Dictionary<string, string>();

    public static bool TryGetEscapePoint(string mapId, out float x, out float y)
    {
        // The out parameters are set first, so every early return leaves them at zero.
        x = 0; y = 0;
        if (string.IsNullOrEmpty(mapId)) return false;
        try
        {
            Vector2 p;
            // An unknown map id gives false with (0,0); the surrounding try/catch turns any lookup
            // exception into false as well.
            if (!escapePoints.TryGetValue(mapId, out p)) return false;
            x = p.x; y = p.y; return true;
        }
        catch { return false; }
    }

    public static bool TryGetEventOverride(string objectName, out string talkId)
    {
        talkId = null;
        if (string.IsNullOrEmpty(objectName)) return false;
        try
        {
            // True only when the name is non-empty, an entry exists for it, and that entry's
            // talkId is non-empty.
            return eventOverrides.TryGetValue(objectName, out talkId) && !string.IsNullOrEmpty(talkId);
        }
        catch { return false; }
    }

    /// <summary>已应用过一次。</summary>
    public static bool Applied { get; private set; }

    /// <summary>
    /// 等热更资源就绪后自动应用：资源服务就绪或重试次数耗尽后调用一次 Apply。
    /// </summary>
    public static IEnumerator ApplyWhenReady(float retryInterval = 1f, int maxRetry = 60)
    {
        // Polls once per retryInterval, so the defaults wait at most 60 × 1 s = 60 s. Apply is
        // called once either way; if assets are still not ready, it only records the not-ready
        // message and returns false.
        int i = 0;
        while (!AssetService.Ready && i < maxRetry)
        {
            i++;
            yield return new WaitForSeconds(retryInterval);
        }
        Apply();
    }

    /// <summary>
    /// 注册热更内容。已应用且不强制时直接返回；资源未就绪或失败时不置 Applied，允许稍后重试。
    /// </summary>
    public static bool Apply(bool force = false)
    {
        // A repeat call without force does nothing and reports success; force re-runs every
        // registration step.
        if (Applied && !force) return true;
        // Checked before ApplyInner, so no table is touched and Applied stays false while assets
        // are not ready.
        if (!AssetService.Ready)
        {
            LastMessage = "热更资源未就绪，稍后再试";
            return false;
        }

        try
        {
            // With a null source, ApplyInner looks the config up through LoadConfigText.
            bool ok = ApplyInner(null);
            // ApplyInner returns false only when the JSON fails to parse. Its LastMessage is kept,
            // and the prefix is added in front of it.
            if (!ok)
            {
                // 失败不置 Applied（允许稍后重试取到新数据）。
                LastMessage = "热更内容注册未成功（保留重试机会）：" + LastMessage;
                Debug.LogWarning("[HotContent] " + LastMessage + "  ← 不要把失败当成功，后续允许重试");
            }
            return ok;
        }
        catch (Exception e)
        {
            // Any exception thrown during registration lands here. It is logged as a warning and
            // reported as false instead of propagating to the caller.
            LastMessage = "热更内容注册异常（保留重试机会，本局先用内置数据）：" + e.Message;
            Debug.LogWarning("[HotContent] " + LastMessage + "\n" + e.StackTrace);
            return false;
        }
    }

    /// <summary>
    /// LoadConfigText tries these addresses in order, and the first one that yields a TextAsset
    /// wins, so the short addresses take priority over the Assets/ paths.
    /// </summary>
    private static readonly string[] ConfigLocations =
    {
        "HotConfig", "HotConfig.json",
        "Assets/HotfixRes/Configs/HotConfig", "Assets/HotfixRes/Configs/HotConfig.json",
        "Assets/HotfixRes/HotConfig", "Assets/HotfixRes/HotConfig.json",
    };

    private static bool ApplyInner(TextAsset source = null)
    {
        // DataUtil is initialised before anything else here; ApplyConfigs calls InitData again
        // inside its own try/catch.
        DataUtil.InitData();

        // A caller-supplied source skips the address search, though Apply, the only caller, always
        // passes null.
        TextAsset cfg = source ?? LoadConfigText();
        if (cfg == null || string.IsNullOrEmpty(cfg.text))
        {
            // A missing or empty config counts as applied, so later calls without force will not
            // search again.
            Applied = true; // 没配置 = 正常状态（用内置数据）
            LastMessage = "无热更内容配置（正常，用内置数据）";
            Debug.Log("[HotContent] " + LastMessage);
            return true;
        }

        HotConfigDto cfgDto;
        try
        {
            // By default Newtonsoft ignores JSON properties that have no matching field, so
            // unknown keys do not fail the parse.
            cfgDto = JsonConvert.DeserializeObject<HotConfigDto>(cfg.text);
        }
        catch (Exception e)
        {
            LastMessage = "热更内容配置解析失败：" + e.Message;
            Debug.LogWarning("[HotContent] " + LastMessage + "  ← 不置 Applied，允许重试");
            return false;
        }
        // Set as soon as parsing succeeds, before any table is changed.
        Applied = true;

        // A JSON literal null deserialises to null and is treated as applied with nothing
        // registered.
        if (cfgDto == null)
        {
            LastMessage = "热更内容配置为空";
            return true;
        }

        // 通用项
        if (!string.IsNullOrEmpty(cfgDto.qualityColors)) StarConfig.ApplyQualityColorsCsv(cfgDto.qualityColors);
        if (!string.IsNullOrEmpty(cfgDto.rainbowColors)) StarConfig.ApplyRainbowCsv(cfgDto.rainbowColors);
        if (cfgDto.maxStar.HasValue && cfgDto.maxStar.Value > 0) StarConfig.MaxStar = cfgDto.maxStar.Value;
        if (cfgDto.legendMaxLevel.HasValue && cfgDto.legendMaxLevel.Value > 0) StarConfig.LegendMaxLevel = cfgDto.legendMaxLevel.Value;
        StarConfig.SetLegendFactors(cfgDto.legendHpFactor, cfgDto.legendAtkFactor, cfgDto.legendDefFactor);
        BattleTuning.Apply(cfgDto.battleTuning);   // 战斗手感调参：先调参后注册
        // Names run before items, so a name given inside an item entry wins over the names table
        // for the same id.
        ApplyNames(cfgDto.names);

        // Each counter holds how many entries this pass applied, not the size of the resulting
        // table.
        LastItemCount = ApplyItems(cfgDto.items);
        LastEnemyCount = ApplyEnemies(cfgDto.enemies);
        LastAffixCount = ApplyAffixes(cfgDto.affixes);
        LastAffixProcCount = ApplyAffixProcs(cfgDto.affixProcs);
        LastTeleportCount = ApplyTeleports(cfgDto.teleports);
        LastEscapeCount = ApplyEscapePoints(cfgDto.escapePoints);
        // Stories must be registered before ApplyEvents runs, because each event override is
        // checked against HotStoryRegistry.
        LastStoryCount = ApplyStoryFiles(cfgDto.stories);
        LastEventCount = ApplyEvents(cfgDto.events);

        // 整目录配置（覆盖现有 id / 登记新 id）
        LastConfigCount = ApplyConfigs(cfgDto.configs);

        LastMessage = $"热更内容已注册：装备/物品 {LastItemCount} 件、怪物 {LastEnemyCount} 种、词缀 {LastAffixCount} 个、词条触发表 {LastAffixProcCount} 条、传送点 {LastTeleportCount} 个、逃生点 {LastEscapeCount} 张图、事件覆盖 {LastEventCount} 条、剧情 {LastStoryCount} 段、整目录配置 {LastConfigCount} 份；{StarConfig.Describe()}";
        Debug.Log("[HotContent] " + LastMessage + "  ← " + cfg.name);
        return true;
    }

    // ===== 整目录配置（战车/角色/技能等）=====

    private static int ApplyConfigs(HotConfigsDto c)
    {
        if (c == null) return 0;
        // InitData runs again here; a failure is only logged, and registration carries on with the
        // tables as they are.
        try { DataUtil.InitData(); } catch (Exception e) { Debug.LogWarning("[HotContent] InitData 失败：" + e.Message); }
        int n = 0;
        n += Register(c.actors, DataUtil.actorConfigDic, "Prefab/ActorConfig");
        n += Register(c.skills, DataUtil.skillConfigDic, "Prefab/SkillConfig");
        n += Register(c.wanted, DataUtil.wantedConfigDic, "Prefab/WantedConfig");
        n += Register(c.profs, DataUtil.profConfigDic, "Prefab/ProfConfig");
        n += Register(c.renown, DataUtil.renownConfigDic, "Prefab/RenownConfig");
        n += Register(c.lifts, DataUtil.liftConfigDic, "Prefab/LiftConfig");
        n += Register(c.actorCalls, DataUtil.actorCallConfigDic, "Prefab/ActorCallConfig");
        // Tanks, skins, items and enemies use dedicated loaders because their prefab names carry a
        // prefix and need extra wiring; the other config types share Register.
        n += RegisterHotTanks(c.tanks);  // 战车走专用门：登记 id 用表里的 id
        n += RegisterHotSkins(c.skins);  // 皮肤（prefab ActorSkinConfig）
        n += RegisterHotItems(c.items);    // 装备成品 prefab
        // Runs after RegisterHotItems. Both replace whatever entry the earlier JSON pass put under
        // the same id.
        n += RegisterHotEnemies(c.enemies); // 怪物成品 prefab：id 对上就整条换
        return n;
    }
    /// <summary>
    /// Counts only the ids for which DataUtil.RegisterHotConfig returns true; a null or empty id
    /// array gives 0.
    /// </summary>
    private static int Register<T>(string[] ids, Dictionary<string, T> dict, string folder) where T : Component
    {
        if (ids == null || ids.Length == 0) return 0;
        int n = 0;
        for (int i = 0; i < ids.Length; i++)
            if (DataUtil.RegisterHotConfig(dict, folder, ids[i])) n++;
        return n;
    }

    // ===== 怪物整条 prefab 接入（hotenemy_<id>）=====

    private static int RegisterHotEnemies(string[] ids)
    {
        if (ids == null || ids.Length == 0) return 0;
        int n = 0;
        for (int i = 0; i < ids.Length; i++)
        {
            string eid = ids[i];
            if (string.IsNullOrEmpty(eid)) continue;
            GameObject go = HunterRes.AssetService.LoadAssetPersistent<GameObject>("hotenemy_" + eid);
            if (go == null)
            {
                Debug.LogWarning("[HotContent] 怪物 prefab 找不到：hotenemy_" + eid + "（这只怪仍用 JSON 裸对象：没有 centerpos/firepos/碰撞体）");
                continue;
            }
            EnemyConfig cfg = go.GetComponent<EnemyConfig>();
            if (cfg == null) { Debug.LogWarning("[HotContent] " + go.name + " 上没有 EnemyConfig 组件，已跳过（id=" + eid + "）"); continue; }
            // Assigning by key replaces any JSON-built EnemyConfig for this id, and the table no
            // longer refers to the hidden GameObject that GetOrCreateEnemyConfig made.
            DataUtil.enemyConfigDic[eid] = cfg; // 有则覆盖无则新增
            Debug.Log("[HotContent] 怪物 " + eid + " 用 EnemyConfig prefab（数值/图/位置/动作以 prefab 为准）");
            n++;
        }
        return n;
    }

    // ===== 装备成品 prefab 注册（hotitem_<id>，找不到再试裸 id）=====
    private static int RegisterHotItems(string[] ids)
    {
        if (ids == null || ids.Length == 0) return 0;
        int n = 0;
        for (int i = 0; i < ids.Length; i++)
        {
            string itemId = ids[i];
            if (string.IsNullOrEmpty(itemId)) continue;
            GameObject go = HunterRes.AssetService.LoadAssetPersistent<GameObject>("hotitem_" + itemId);
            // The bare id is the fallback when no prefix-named prefab exists.
            if (go == null) go = HunterRes.AssetService.LoadAssetPersistent<GameObject>(itemId);
            if (go == null) { Debug.LogWarning("[HotContent] 装备 prefab 找不到：hotitem_" + itemId + "（也没有裸 id 命名的）→ 该装备仍用 JSON 裸对象"); continue; }
            ItemData data = go.GetComponent<ItemData>();
            if (data == null) { Debug.LogWarning("[HotContent] " + go.name + " 上没有 ItemData 组件，已跳过（id=" + itemId + "）"); continue; }
            DataUtil.itemDataDic[itemId] = data; // 有则覆盖无则新增
            n++;
        }
        // The rebuild runs once after the loop, and only when at least one prefab was registered.
        if (n > 0) DataUtil.RebuildLegendItemPools(); // prefab 数据可能改了传奇开关/等级 → 池跟着改
        return n;
    }

    // ===== 战车配置 prefab 注册（hottank_<id>，找不到再试裸 id）=====
    private static int RegisterHotTanks(string[] ids)
    {
        if (ids == null || ids.Length == 0) return 0;
        int n = 0;
        for (int i = 0; i < ids.Length; i++)
        {
            string tankId = ids[i];
            if (string.IsNullOrEmpty(tankId)) continue;
            GameObject go = HunterRes.AssetService.LoadAssetPersistent<GameObject>("hottank_" + tankId);
            if (go == null) go = HunterRes.AssetService.LoadAssetPersistent<GameObject>(tankId);
            if (go == null) { Debug.LogWarning("[HotContent] 战车配置 prefab 找不到：hottank_" + tankId + "（也没有裸 id 命名的）"); continue; }
            TankConfig cfg = go.GetComponent<TankConfig>();
            if (cfg == null) { Debug.LogWarning("[HotContent] " + go.name + " 上没有 TankConfig 组件，已跳过（id=" + tankId + "）"); continue; }
            // Goes through RegisterTankConfig rather than a direct assignment, so the id fill, the
            // no4 handling and ApprovedTankMapSprites.Apply all take effect.
            RegisterTankConfig(tankId, cfg);
            n++;
        }
        return n;
    }

    /// <summary>
    /// The set is private to this non-partial class and nothing here removes entries, so an id that
    /// failed once stays refused by TryRegisterTankNow for the life of the process.
    /// RegisterHotTanks does not consult it.
    /// </summary>
    private static readonly HashSet<string> _tankMissIds = new HashSet<string>(); // 按需补注册时确认找不到的底盘 id，不再重试

    // 底盘登记：id 就是表里的 id
    private static void RegisterTankConfig(string id, TankConfig config)
    {
        // The table key is always the id passed in. config.id is filled only when the prefab left
        // it empty, so a prefab with a different id keeps its own.
        if (string.IsNullOrEmpty(config.id)) config.id = id;
        TankConfig builtin;
        // The copy must happen before the dictionary assignment below, because that assignment
        // replaces the very entry being copied from.
        if (id == "no4" && DataUtil.tankConfigDic.TryGetValue(id, out builtin))
        {
            // no4 的防御/装备孔/基础容量沿用已登记的内置配置。
            config.def = builtin.def;
            config.defUpgradeMaxLevel = builtin.defUpgradeMaxLevel;
            config.tankHoleMax = builtin.tankHoleMax;
            config.tankWeaponTypes = builtin.tankWeaponTypes;
            config.tankHoleLimits = builtin.tankHoleLimits;
        }
        // Runs on both registration paths, the bulk RegisterHotTanks and the on-demand
        // TryRegisterTankNow.
        ApprovedTankMapSprites.Apply(config);
        DataUtil.tankConfigDic[id] = config; // 有则覆盖无则新增
    }

    /// <summary>按需补注册一只底盘：资源就绪、表已非空且此前未确认缺失时，同步加载 prefab 并登记；找不到则记入缺失表不再重试。</summary>
    public static bool TryRegisterTankNow(string id)
    {
        if (string.IsNullOrEmpty(id)) return false;
        if (!AssetService.Ready) return false; // 热更未就绪
        // An empty table means bulk registration has not filled it yet, so on-demand loading is
        // refused and left to Apply.
        if (DataUtil.tankConfigDic.Count == 0) return false; // 表还是空的，等 Apply 全刷
        if (_tankMissIds.Contains(id)) return false; // 已确认缺失
        try
        {
            GameObject go = AssetService.LoadAssetPersistent<GameObject>("hottank_" + id);
            if (go == null) go = AssetService.LoadAssetPersistent<GameObject>(id);
            // A missing prefab and a prefab without TankConfig are both recorded as misses.
            TankConfig cfg = go != null ? go.GetComponent<TankConfig>() : null;
            if (cfg == null) { _tankMissIds.Add(id); return false; }
            RegisterTankConfig(id, cfg);
            Debug.Log("[HotContent] 按需补注册底盘 " + id + "（整批注册还没跑到，读的那一刻自己捞的）");
            return true;
        }
        catch (Exception e)
        {
            // Exceptions are recorded as misses too, so the same id is not retried on every read.
            _tankMissIds.Add(id);
            Debug.LogWarning("[HotContent] 按需补注册底盘 " + id + " 失败（按缺失降级）：" + e.Message);
            return false;
        }
    }

// ===== 皮肤 prefab 注册（prefab=skin_<id>，必须挂 ActorSkinConfig）=====

    private static int RegisterHotSkins(string[] ids)
    {
        if (ids == null || ids.Length == 0) return 0;
        int n = 0;
        for (int i = 0; i < ids.Length; i++)
        {
            string skinId = ids[i];
            if (string.IsNullOrEmpty(skinId)) continue;
            GameObject go = HunterRes.AssetService.LoadAssetPersistent<GameObject>("skin_" + skinId);
            if (go == null) go = HunterRes.AssetService.LoadAssetPersistent<GameObject>(skinId);
            if (go == null) { Debug.LogWarning("[HotContent] 皮肤 prefab 找不到：skin_" + skinId + "（也没有裸 id 命名的）"); continue; }
            ActorSkinConfig cfg = go.GetComponent<ActorSkinConfig>();
            if (cfg == null) { Debug.LogWarning("[HotContent] " + go.name + " 上没有 ActorSkinConfig 组件，已跳过（id=" + skinId + "）"); continue; }
            // Filled only when empty, so a prefab's own id is kept even if it differs from the
            // listed id.
            if (string.IsNullOrEmpty(cfg.id)) cfg.id = skinId;
            DataUtil.RegisterActorSkin(cfg);
            n++;
        }
        return n;
    }

    // ===== 实现 =====

    private static TextAsset LoadConfigText()
    {
        for (int i = 0; i < ConfigLocations.Length; i++)
        {
            // Loads each address synchronously in order and returns the first hit; null means none
            // of the addresses matched.
            TextAsset t = AssetService.LoadAssetSync<TextAsset>(ConfigLocations[i]);
            if (t != null) return t;
        }
        return null;
    }

    // ---- 剧情段热更 ----

    private static readonly string[] StoryLocations =
    {
        "Stories", "Stories.json",
        "Assets/HotfixRes/Configs/Stories", "Assets/HotfixRes/Configs/Stories.json",
        "Assets/HotfixRes/Stories", "Assets/HotfixRes/Stories.json",
    };

    private static int ApplyStories(List<StoryDto> list)
    {
        if (list == null) return 0;
        int n = 0;
        foreach (StoryDto s in list)
        {
            // Entries that are null, have an empty id or have no lines are skipped; the rest go to
            // HotStoryRegistry.Register.
            if (s == null || string.IsNullOrEmpty(s.id)) continue;
            if (s.lines == null || s.lines.Count == 0) { Debug.LogWarning("[HotContent] 剧情 " + s.id + " 没有 lines，已跳过"); continue; }
            HotStoryRegistry.Register(s);
            Debug.Log("[HotContent] 注册剧情 " + s.id + "（" + s.lines.Count + " 行）");
            n++;
        }
        return n;
    }

    /// <summary>
    /// 先注册 HotConfig.json 内嵌的 stories 段（由调用方传进来），再读可选的 Stories.json 补注册。
    /// </summary>
    private static int ApplyStoryFiles(List<StoryDto> inner)
    {
        // The inline stories are counted first, and the return value is the sum of both sources.
        int n = ApplyStories(inner);
        TextAsset t = LoadStoryText();
        // A missing or empty Stories.json is normal, and the inline count is returned as is.
        if (t == null || string.IsNullOrEmpty(t.text)) { Debug.Log("[HotContent] 无剧情专用文件（Stories.json），仅 HotConfig 内嵌剧情 " + n + " 段"); return n; }
        try
        {
            // Stories.json is parsed with the same HotConfigDto shape, so only its top-level
            // stories array is used and any other sections in it are ignored.
            HotConfigDto cfg = JsonConvert.DeserializeObject<HotConfigDto>(t.text);
            if (cfg == null || cfg.stories == null || cfg.stories.Count == 0) { Debug.LogWarning("[HotContent] Stories.json 里没有 stories 段（检查文件结构）"); return n; }
            int sn = ApplyStories(cfg.stories);
            n += sn;
            Debug.Log("[HotContent] 剧情配置 Stories.json 注册 " + sn + " 段（累计 " + n + " 段）");
            return n;
        }
        catch (Exception e)
        {
            // A parse failure still returns the count of inline stories that were already
            // registered.
            Debug.LogWarning("[HotContent] 剧情配置（Stories.json）解析失败：" + e.Message);
            return n;
        }
    }

    private static TextAsset LoadStoryText()
    {
        for (int i = 0; i < StoryLocations.Length; i++)
        {
            // Uses the same first-hit search as LoadConfigText, over the story addresses.
            TextAsset t = AssetService.LoadAssetSync<TextAsset>(StoryLocations[i]);
            if (t != null) return t;
        }
        return null;
    }

    private static int ApplyTeleports(List<HotTeleportDto> list)
    {
        if (list == null) return 0;
        int n = 0;
        foreach (HotTeleportDto t in list)
        {
            if (t == null || string.IsNullOrEmpty(t.id)) continue;
            if (string.IsNullOrEmpty(t.locId)) { Debug.LogWarning("[HotContent] 传送点 " + t.id + " 没写 locId（目标地图），已跳过"); continue; }
            // A missing tpId is passed as an empty string; an omitted tunnel deserialises to
            // false, which means fax machine.
            DataUtil.AddOrSetTeleport(t.id, t.locId, t.tpId ?? "", t.tunnel);
            Debug.Log("[HotContent] 传送点 " + t.id + " → " + t.locId + " / " + t.tpId + (t.tunnel ? "（时空隧道）" : "（传真）"));
            n++;
        }
        return n;
    }

    /// <summary>逃生点：地图名 → 坐标（对齐到格心）。缺 x/y 或坐标非法的项跳过。</summary>
    private static int ApplyEscapePoints(List<HotEscapePointDto> list)
    {
        // Cleared even when the new list is null or empty, so re-applying a config without escape
        // points removes all earlier ones.
        escapePoints.Clear(); // 整表替换
        if (list == null || list.Count == 0) return 0;
        int n = 0;
        foreach (HotEscapePointDto e in list)
        {
            if (e == null || string.IsNullOrEmpty(e.map)) continue;
            if (!e.x.HasValue || !e.y.HasValue) { Debug.LogWarning("[HotContent] 逃生点 " + e.map + " 没写 x/y，已跳过"); continue; }
            // 对齐到格心
            float x = e.x.Value, y = e.y.Value;
            // NaN and infinity would pass through Floor unchanged, so non-finite values are
            // rejected before rounding.
            if (float.IsNaN(x) || float.IsInfinity(x) || float.IsNaN(y) || float.IsInfinity(y)) { Debug.LogWarning("[HotContent] 逃生点 " + e.map + " 坐标非法（NaN/Inf），已跳过"); continue; }
            // For example x=3.2, y=7 gives (3.5, 7.5), and x=-0.4 gives Floor(-0.4)+0.5 = -0.5.
            float cx = Mathf.Floor(x) + 0.5f, cy = Mathf.Floor(y) + 0.5f;
            // Logs only when snapping moved a coordinate by more than 0.001; an input already at
            // 3.5 is silent.
            if (Mathf.Abs(cx - x) > 0.001f || Mathf.Abs(cy - y) > 0.001f) Debug.Log("[HotContent] 逃生点 " + e.map + " 已对齐到格心：(" + x + "," + y + ") → (" + cx + "," + cy + ")");
            // A repeated map name overwrites the earlier point, while n still counts both entries.
            escapePoints[e.map] = new Vector2(cx, cy);
            n++;
        }
        if (n > 0) Debug.Log("[HotContent] 逃生点登记 " + n + " 张地图（脱离卡死用）");
        return n;
    }

    /// <summary>事件对象覆盖：objectName → talkId。引用的剧情必须已登记，否则跳过该项保留原版行为；整表替换。</summary>
    private static int ApplyEvents(List<HotEventDto> list)
    {
        // Cleared before validation, in the same whole-table way as escape points, so dropped
        // entries lose their override.
        eventOverrides.Clear();
        if (list == null || list.Count == 0) return 0;
        int n = 0;
        foreach (HotEventDto e in list)
        {
            if (e == null || string.IsNullOrEmpty(e.objectName) || string.IsNullOrEmpty(e.talkId)) continue;
            if (!HotStoryRegistry.Has(e.talkId)) { Debug.LogWarning("[HotContent] 事件覆盖 " + e.objectName + " 指向的剧情不存在：" + e.talkId + "（该项跳过，机器保持原版行为）"); continue; }
            // A duplicate is warned about, then still overwrites and is counted in n.
            if (eventOverrides.ContainsKey(e.objectName)) Debug.LogWarning("[HotContent] 事件覆盖 " + e.objectName + " 配了多条，以最后一条为准：" + e.talkId);
            eventOverrides[e.objectName] = e.talkId;
            n++;
        }
        if (n > 0) Debug.Log("[HotContent] 事件对象覆盖登记 " + n + " 条（机器/NPC 改活动入口用）");
        return n;
    }

    /// <summary>名字表：id → 名字。已有就改名，没有就新增。</summary>
    private static int ApplyNames(Dictionary<string, string> map)
    {
        if (map == null || map.Count == 0) return 0;
        int n = 0;
        foreach (KeyValuePair<string, string> kv in map)
        {
            if (string.IsNullOrEmpty(kv.Key) || string.IsNullOrEmpty(kv.Value)) continue;
            NameXmlData cur;
            // An existing entry is renamed in place; a missing key or a null value gets a new
            // NameXmlData.
            if (DataUtil.nameDataDic.TryGetValue(kv.Key, out cur) && cur != null) cur.name = kv.Value;
            else DataUtil.nameDataDic[kv.Key] = new NameXmlData(kv.Key, kv.Value);
            n++;
        }
        if (n > 0) Debug.Log("[HotContent] 名字补登记 " + n + " 条");
        return n;
    }

    private static int ApplyItems(List<HotItemDto> list)
    {
        if (list == null) return 0;
        int n = 0;
        foreach (HotItemDto dto in list)
        {
            if (dto == null || string.IsNullOrEmpty(dto.id)) continue;
            // Existing items may omit itemType; only new ids need it.
            if (!DataUtil.itemDataDic.ContainsKey(dto.id) && string.IsNullOrEmpty(dto.itemType))
            {
                Debug.LogWarning("[HotContent] 新物品 " + dto.id + " 没写 itemType，已跳过"); continue;
            }
            bool created;
            // After this call the item is already in itemDataDic, even when it was just created.
            ItemData d = GetOrCreateItemData(dto.id, out created);
            d.id = dto.id;

            // ParseEnum returns the current value for a null or unknown name, so an omitted
            // itemType leaves it unchanged.
            d.itemType = ParseEnum(dto.itemType, d.itemType);
            if (dto.stack.HasValue) d.stack = dto.stack.Value;
            if (dto.gold.HasValue) d.gold = dto.gold.Value;
            if (dto.value.HasValue) d.value = dto.value.Value;
            if (dto.description != null) d.description = dto.description;
            if (dto.useText != null) d.useText = dto.useText;
            d.attackRange = ParseEnum(dto.attackRange, d.attackRange);
            d.attackProperty = ParseEnum(dto.attackProperty, d.attackProperty);
            if (dto.attackTimes.HasValue) d.attackTimes = dto.attackTimes.Value;
            d.weaponDistanceType = ParseEnum(dto.weaponDistanceType, d.weaponDistanceType);
            if (dto.ammoNum.HasValue) d.ammoNum = dto.ammoNum.Value;
            if (dto.ammoPrice.HasValue) d.ammoPrice = dto.ammoPrice.Value;
            if (dto.speed.HasValue) d.speed = dto.speed.Value;
            if (dto.defFire.HasValue) d.defFire = dto.defFire.Value;
            if (dto.defIce.HasValue) d.defIce = dto.defIce.Value;
            if (dto.defElectricity.HasValue) d.defElectricity = dto.defElectricity.Value;
            if (dto.defSound.HasValue) d.defSound = dto.defSound.Value;
            if (dto.defGas.HasValue) d.defGas = dto.defGas.Value;
            if (dto.defLaser.HasValue) d.defLaser = dto.defLaser.Value;
            if (dto.weight.HasValue) d.weight = dto.weight.Value;
            if (dto.def.HasValue) d.def = dto.def.Value;
            if (dto.hit.HasValue) d.hit = dto.hit.Value;
            if (dto.miss.HasValue) d.miss = dto.miss.Value;
            if (dto.canUseInBattle.HasValue) d.canUseInBattle = dto.canUseInBattle.Value;
            if (dto.legendDropFlag.HasValue) d.legendDropFlag = dto.legendDropFlag.Value;
            if (dto.legendDropLevel.HasValue) d.legendDropLevel = dto.legendDropLevel.Value;
            if (dto.weaponAffixId != null) d.weaponAffixId = dto.weaponAffixId;
            if (dto.computerAffixId != null) d.computerAffixId = dto.computerAffixId;
            if (dto.bonusDamageTag != null) d.bonusDamageTag = dto.bonusDamageTag;
            if (dto.bonusDamageValues != null) d.bonusDamageValues = dto.bonusDamageValues;
            if (dto.damageFixRate.HasValue) d.damageFixRate = dto.damageFixRate.Value;
            if (dto.canEquipProp != null && dto.canEquipProp.Count > 0)
            {
                if (d.canEquipProp == null) d.canEquipProp = new List<ActorProfession>();
                // The existing list object is reused: it is cleared, then refilled from the DTO.
                d.canEquipProp.Clear();
                foreach (string v in dto.canEquipProp)
                {
                    ActorProfession a = ParseEnum(v, ActorProfession.All);
                    if (!d.canEquipProp.Contains(a)) d.canEquipProp.Add(a);
                }
            }

            if (!string.IsNullOrEmpty(dto.name))
            {
                NameXmlData nd;
                if (DataUtil.nameDataDic.TryGetValue(dto.id, out nd) && nd != null) nd.name = dto.name;
                else DataUtil.nameDataDic[dto.id] = new NameXmlData(dto.id, dto.name);
            }

            // 图标：挂在 SpriteRenderer 上作引用
            SpriteRenderer r = d.GetComponent<SpriteRenderer>();
            // An existing item GameObject without a SpriteRenderer gets one here, so the icon has
            // somewhere to be held.
            if (r == null) r = d.gameObject.AddComponent<SpriteRenderer>();
            Sprite icon = LoadSprite(dto.icon);
            if (icon != null) r.sprite = icon;
            // Disabled on existing items too, because the renderer only holds the sprite
            // reference.
            r.enabled = false; // 引用不渲染

            if (created)
            {
                // These defaults apply after the DTO fields. A new item with stack:5 keeps 5,
                // while one that omits stack and is left at zero or below gets 1.
                if (d.attackTimes <= 0) d.attackTimes = 1;
                if (d.stack <= 0) d.stack = 1;
                if (d.legendDropLevel <= 0) d.legendDropLevel = 1;
                if (d.damageFixRate <= 0f) d.damageFixRate = 1f;
                if (d.canEquipProp == null) d.canEquipProp = new List<ActorProfession>();
            }
            // 传奇池：人员装备进全池和人员池；战车装备只进全池
            if (DataUtil.IsHumanEquip(d.itemType))
            {
                // The Contains checks stop repeat applies from adding the same ItemData twice. An
                // item type that IsHumanEquip accepts never reaches the tank branch.
                if (!DataUtil.legendItemPoolAll.Contains(d)) DataUtil.legendItemPoolAll.Add(d);
                if (!DataUtil.legendItemPoolHumanEquip.Contains(d)) DataUtil.legendItemPoolHumanEquip.Add(d);
            }
            else if (DataUtil.IsTankEquip(d.itemType))
            {
                if (!DataUtil.legendItemPoolAll.Contains(d)) DataUtil.legendItemPoolAll.Add(d);
            }
            if (created) Debug.Log("[HotContent] 新增物品 " + dto.id + "（" + d.itemType + "）");
            n++;
        }
        return n;
    }

    /// <summary>
    /// 拿物品数据：已有就改，没有就新建一个不存盘的 GO 并登记。
    /// </summary>
    private static ItemData GetOrCreateItemData(string id, out bool created)
    {
        ItemData d = null;
        // A key present with a null value counts as missing and gets a fresh object under the same
        // key.
        if (DataUtil.itemDataDic.TryGetValue(id, out d) && d != null) { created = false; return d; }
        GameObject go = new GameObject("HotItem_" + id);
        // With DontSave, Unity neither saves the object with a scene nor unloads it through
        // UnloadUnusedAssets.
        go.hideFlags = HideFlags.DontSave;
        d = go.AddComponent<ItemData>();
        d.id = id;
        go.AddComponent<SpriteRenderer>().enabled = false;
        DataUtil.itemDataDic[id] = d;
        created = true;
        return d;
    }

    private static int ApplyEnemies(List<HotEnemyDto> list)
    {
        if (list == null) return 0;
        int n = 0;
        foreach (HotEnemyDto dto in list)
        {
            if (dto == null || string.IsNullOrEmpty(dto.id)) continue;
            // Never null: either the registered config is returned, or a new hidden one is created
            // and registered under this id.
            EnemyConfig e = GetOrCreateEnemyConfig(dto.id);
            e.id = dto.id;
            if (dto.level.HasValue) e.level = dto.level.Value;
            if (dto.hpMax.HasValue) e.hpMax = dto.hpMax.Value;
            if (dto.atk.HasValue) e.atk = dto.atk.Value;
            if (dto.def.HasValue) e.def = dto.def.Value;
            if (dto.speed.HasValue) e.speed = dto.speed.Value;
            if (dto.hit.HasValue) e.hit = dto.hit.Value;
            if (dto.miss.HasValue) e.miss = dto.miss.Value;
            if (dto.missRate.HasValue) e.missRate = dto.missRate.Value;
            if (dto.baojiRate.HasValue) e.baojiRate = dto.baojiRate.Value;
            if (dto.shiled.HasValue) e.shiled = dto.shiled.Value;
            if (dto.defFire.HasValue) e.defFire = dto.defFire.Value;
            if (dto.defIce.HasValue) e.defIce = dto.defIce.Value;
            if (dto.defElectricity.HasValue) e.defElectricity = dto.defElectricity.Value;
            if (dto.defSound.HasValue) e.defSound = dto.defSound.Value;
            if (dto.defGas.HasValue) e.defGas = dto.defGas.Value;
            if (dto.defLaser.HasValue) e.defLaser = dto.defLaser.Value;
            if (dto.exp.HasValue) e.exp = dto.exp.Value;
            if (dto.gold.HasValue) e.gold = dto.gold.Value;
            if (dto.isBoss.HasValue) e.isBoss = dto.isBoss.Value;
            if (dto.commandTimers.HasValue) e.commandTimers = dto.commandTimers.Value;
            e.battlerType = ParseEnum(dto.battlerType, e.battlerType);

            if (dto.sprites != null && dto.sprites.Count > 0)
            {
                List<Sprite> sps = new List<Sprite>();
                foreach (string p in dto.sprites)
                {
                    Sprite s = LoadSprite(p);
                    if (s != null) sps.Add(s);
                }
                // If none of the paths loaded, the previous spriteArr and renderer sprite stay as
                // they were.
                if (sps.Count > 0)
                {
                    e.spriteArr = sps.ToArray();
                    SpriteRenderer r = e.GetComponent<SpriteRenderer>();
                    if (r == null) r = e.gameObject.AddComponent<SpriteRenderer>();
                    r.sprite = sps[0];                  // 主图：第一张
                    r.enabled = false;                  // 引用不渲染
                }
            }
            else if (e.spriteArr == null || e.spriteArr.Length == 0)
            {
                // The warning fires only when the DTO gives no sprites and the config has none
                // either.
                Debug.LogWarning("[HotContent] 怪物 " + dto.id + " 没配 sprites，战场上不会有图");
            }

            if (dto.getItems != null && dto.getItems.Count > 0)
            {
                // Merge example: an existing drop {id "a", rate 0.2} plus a DTO drop {id "a"} with
                // no rate ends as one entry {id "a", rate 0.5}.
                if (e.getItemList == null) e.getItemList = new List<EnemyGetItem>();
                foreach (HotDropDto d in dto.getItems)
                    if (d != null && !string.IsNullOrEmpty(d.id)) { e.getItemList.RemoveAll(x => x.id == d.id); e.getItemList.Add(new EnemyGetItem { id = d.id, rate = d.rate.HasValue ? d.rate.Value : 0.5f }); }
            }
            if (dto.actionObjects != null && dto.actionObjects.Count > 0)
            {
                if (e.enemyActionObj == null) e.enemyActionObj = new List<GameObject>();
                foreach (string an in dto.actionObjects)
                {
                    if (string.IsNullOrEmpty(an)) continue;
                    GameObject ao = HotRes.LoadPrefab("Prefab/Action", an, true);
                    // The Contains check keeps repeat applies from adding the same action prefab
                    // again.
                    if (ao != null) { if (!e.enemyActionObj.Contains(ao)) e.enemyActionObj.Add(ao); }
                    else Debug.LogWarning("[HotContent] 怪物 " + dto.id + " 配的动作对象找不到（这只怪会退回兜底普通攻击）：" + an);
                }
            }
            if (dto.startBuff != null && dto.startBuff.Count > 0)
            {
                // Example: an existing buff {id "b", num 3} plus a DTO buff {id "b"} with no num
                // becomes {id "b", num 1}.
                if (e.startBuff == null) e.startBuff = new List<StringIntConfig>();
                foreach (HotBuffDto b in dto.startBuff)
                    if (b != null && !string.IsNullOrEmpty(b.id)) { e.startBuff.RemoveAll(x => x.id == b.id); e.startBuff.Add(new StringIntConfig { id = b.id, num = b.num.HasValue ? b.num.Value : 1 }); }
            }
            Debug.Log("[HotContent] 注册怪物 " + dto.id + " lv=" + e.level + " hp=" + e.hpMax + " 动作对象=" + (e.enemyActionObj != null ? e.enemyActionObj.Count : 0));
            n++;
        }
        return n;
    }

    private static EnemyConfig GetOrCreateEnemyConfig(string id)
    {
        EnemyConfig cfg = null;
        // As with items, a null value under the key is treated as missing and replaced.
        if (DataUtil.enemyConfigDic.TryGetValue(id, out cfg) && cfg != null) return cfg;
        GameObject go = new GameObject("HotEnemy_" + id);
        go.hideFlags = HideFlags.DontSave;
        cfg = go.AddComponent<EnemyConfig>();
        cfg.id = id;
        DataUtil.enemyConfigDic[id] = cfg;
        return cfg;
    }

    private static int ApplyAffixes(List<HotAffixDto> list)
    {
        if (list == null) return 0;
        int n = 0;
        foreach (HotAffixDto dto in list)
        {
            if (dto == null || string.IsNullOrEmpty(dto.id)) continue;
            AffixConfig a = GetOrCreateAffixConfig(dto.id);
            a.id = dto.id;
            if (dto.isWeapon.HasValue) a.isWeapon = dto.isWeapon.Value;
            if (dto.isComputer.HasValue) a.isComputer = dto.isComputer.Value;
            if (dto.isEngine.HasValue) a.isEngine = dto.isEngine.Value;
            if (dto.isFangju.HasValue) a.isFangju = dto.isFangju.Value;
            if (dto.maxStar.HasValue) a.maxStar = dto.maxStar.Value;
            // Called for existing affixes too, so every flag that is true after the merge puts the
            // id into those pools.
            AddAffixToPool(a);
            Debug.Log("[HotContent] 注册词缀 " + dto.id);
            n++;
        }
        return n;
    }

    private static AffixConfig GetOrCreateAffixConfig(string id)
    {
        AffixConfig a = null;
        if (DataUtil.affixDic.TryGetValue(id, out a) && a != null) return a;
        GameObject go = new GameObject("HotAffix_" + id);
        go.hideFlags = HideFlags.DontSave;
        a = go.AddComponent<AffixConfig>();
        a.id = id;
        DataUtil.affixDic[id] = a;
        return a;
    }

    private static void AddAffixToPool(AffixConfig a)
    {
        List<ItemType> types = new List<ItemType>();
        // isWeapon covers four item types and isFangju six, while isComputer and isEngine add one
        // each; an affix with all flags false joins no pool.
        if (a.isWeapon) { types.Add(ItemType.HumanWeapon); types.Add(ItemType.TankMain); types.Add(ItemType.TankSecond); types.Add(ItemType.TankSpecial); }
        if (a.isComputer) types.Add(ItemType.TankComputer);
        if (a.isEngine) types.Add(ItemType.TankEngine);
        if (a.isFangju) { types.Add(ItemType.HumanHelmet); types.Add(ItemType.HumanArmor); types.Add(ItemType.HumanCloth); types.Add(ItemType.HumanGlove); types.Add(ItemType.HumanShoe); types.Add(ItemType.HumanJewelry); }
        foreach (ItemType t in types)
        {
            List<string> pool;
            // A missing or null pool for a type is created on demand and stored back into
            // affixPool.
            if (!DataUtil.affixPool.TryGetValue(t, out pool) || pool == null)
            {
                pool = new List<string>();
                DataUtil.affixPool[t] = pool;
            }
            if (!pool.Contains(a.id)) pool.Add(a.id);
        }
    }

    private static int ApplyAffixProcs(List<HotAffixProcDto> list)
    {
        // Runs even when the list is null, so every apply starts the proc table from its internal
        // defaults.
        AffixProc.Rebuild(); // 先重建内部表，本表覆盖在上面
        if (list == null) return 0;
        int n = 0;
        foreach (HotAffixProcDto dto in list)
        {
            if (dto == null || string.IsNullOrEmpty(dto.id)) continue;
            AffixProcCfg cfg = AffixProc.GetOrCreate(dto.id);
            if (dto.baseRate.HasValue) cfg.baseRate = dto.baseRate.Value;
            if (dto.ratePerStar.HasValue) cfg.ratePerStar = dto.ratePerStar.Value;
            if (dto.procDamageMult.HasValue) cfg.procDamageMult = dto.procDamageMult.Value;
            if (dto.failDamageMult.HasValue) cfg.failDamageMult = dto.failDamageMult.Value;
            if (dto.failHealTargetPct.HasValue) cfg.failHealTargetPct = dto.failHealTargetPct.Value;
            if (dto.weight.HasValue) cfg.weight = dto.weight.Value;
            Debug.Log("[HotContent] 词条触发表 " + cfg.id + "：触发率 " + cfg.baseRate + "+" + cfg.ratePerStar + "/星、触发×" + cfg.procDamageMult + "、未触发×" + cfg.failDamageMult + "（回血比例 " + cfg.failHealTargetPct + "）、权重 " + cfg.weight);
            n++;
        }
        return n;
    }

    // ===== 统一贴图加载 =====
    private static Sprite LoadSprite(string location)
    {
        if (string.IsNullOrEmpty(location)) return null; // 字段空 = 不覆盖
        Sprite s = HunterRes.AssetService.LoadAssetPersistent<Sprite>(location);
        // A missing asset yields null and is only warned about, so every caller here keeps its
        // current sprite.
        if (s == null) Debug.LogWarning("[HotContent] 资源不存在：" + location);
        return s;
    }

    private static T ParseEnum<T>(string value, T fallback) where T : struct
    {
        // Null or empty means keep, and every caller here passes the field's current value as the
        // fallback.
        if (string.IsNullOrEmpty(value)) return fallback;
        // Parsing is case-insensitive and happens after trimming, so " tankmain " matches
        // TankMain; Enum.Parse also accepts numeric strings.
        try { return (T)Enum.Parse(typeof(T), value.Trim(), true); }
        catch { Debug.LogWarning("[HotContent] 枚举解析失败：" + typeof(T).Name + " = " + value + "（用默认值）"); return fallback; }
    }
}
