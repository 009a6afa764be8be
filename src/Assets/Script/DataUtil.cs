/*
 * Loads the game's static configuration into public static dictionaries and lists, mostly by
 * taking every prefab under a Resources folder and reading one config component from each, plus
 * one XML name table. InitData runs the loaders once. Each loader also returns early when its
 * table already has entries, so later calls such as RegisterHotConfig, RegisterActorSkin and
 * AddOrSetTeleport add to or overwrite the same shared tables. Lookup helpers read those tables in
 * two ways: Try-style gates log and return false, and battle-time resolvers lend some other
 * registered config instead of throwing. The rest are stateless helpers for item-type
 * classification, damage and attack enum mapping, weighted affix and legend-drop rolls, the
 * experience table and array shuffles.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;

/// <summary>
/// Every member is static and is reached through the type name, so callers never need an instance
/// of this component to read the tables.
/// </summary>
public class DataUtil : MonoBehaviour
{
    /// <summary>
    /// Keyed by the id attribute of each Name node in names.xml; filled by InitNameData.
    /// </summary>
    public static Dictionary<string, NameXmlData> nameDataDic = new Dictionary<string, NameXmlData>();

    /** ---------------------------------- init methods ------------------------- **/
    private static bool _inited = false;

    public static void InitData()
    {
        // 仅初始化一次
        if (_inited) return;
        // The flag is set before any loader runs. If a loader throws partway through, later
        // InitData calls return at once and do not retry the remaining tables.
        _inited = true;

        InitLiftConfig();

        // Unlike most loaders, this one has no count guard and appends on every call. It depends
        // on the _inited flag above to avoid duplicate entries.
        InitLegendAffixId();

        InitActorCallConfig();

        InitRenownConfig();

        InitEnemyConfig();

        InitEnemyGroup();

        InitTankConfig();

        InitSkillConfig();

        InitActorConfig();

        // The two legend item pools are built in the same pass. If entries are later added to or
        // removed from itemDataDic, RebuildLegendItemPools must be called so the pools match.
        InitItemData();

        InitNameData();

        InitProfConfig();

        InitWantedConfig();

        // Uses Dictionary.Add for fixed keys with no guard. Any AddOrSetTeleport call for one of
        // these keys has to come after InitData, or this Add throws on the existing key.
        InitTeleportData();

        InitAffixData();

        // Solu 章节玩法作为内容插件，自挂到通用壳的扩展点。
        // 先注册共享数据，再按 Local 判断是否注册章节内容。
        if (UnityEngine.Application.isPlaying)
        {
            // Application.isPlaying is false in edit mode, so these chapter hooks run only while
            // the game is playing. Shared data is registered regardless of Local, and chapter
            // content only when it is set.
            SoluChapterContent.RegisterSharedData();
            if (SoluChapterStory.Local) SoluChapterContent.Register();
        }
    }

    /// <summary>
    /// Writes a header row, then only items for which IsEquip is true. The columns are id, display
    /// name from StringUtil, legend drop flag, legend drop level and value. All rows are gathered
    /// into one string, each ending in "\n", and written with a single WriteLine. The relative path
    /// resolves against the process working directory.
    /// </summary>
    private static void OutputCsvForEquip()
    {
        // 设置 CSV 文件的路径
        string filePath = "output.csv";

        // 使用 StreamWriter 写入 CSV 文件
        using (StreamWriter writer = new StreamWriter(filePath))
        {
            string line = "标识,名字,传说掉落,掉落等级,核心数值";
            writer.WriteLine(line);
            // Rows are appended to this one string and not written one at a time, so nothing but
            // the header reaches the file until the loop ends.
            string s = "";
            foreach (var c in DataUtil.itemDataDic)
            {
                if (DataUtil.IsEquip(c.Value.itemType))
                {
                    s = s + c.Value.id;
                    s = s + "," + StringUtil.GetNameById(c.Value.id);
                    s = s + "," + c.Value.legendDropFlag.ToString();
                    s = s + "," + c.Value.legendDropLevel.ToString();
                    s = s + "," + c.Value.value.ToString() + "\n";
                }
            }
            writer.WriteLine(s);
        }

        Debug.Log("CSV 文件已保存到: " + filePath);
    }

    /// <summary>
    /// Writes one line per entry in itemDataDic, in dictionary enumeration order, with fields
    /// separated by spaces. An IO error is caught and reported through Console.WriteLine, not
    /// Debug.Log.
    /// </summary>
    private static void OutputText()
    {
        // 指定输出文件的名称
        string filePath = "output.txt";
        try
        {
            // 使用 StreamWriter 写入文件
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                foreach (var c in DataUtil.itemDataDic)
                {
                    writer.WriteLine(c.Value.id + " " + StringUtil.GetNameById(c.Value.id) + " " + c.Value.legendDropFlag.ToString() + " " + c.Value.legendDropLevel.ToString());
                }
            }
            Console.WriteLine("文件写入成功！");
        }
        catch (Exception ex)
        {
            Console.WriteLine("写入文件时发生错误: " + ex.Message);
        }
    }

    private static string RemoveHtmlTags(string input)
    {
        // The lazy .*? stops at the first '>', so "<color=red>Hot</color>" becomes "Hot" and is
        // not stripped to nothing. '.' does not match a newline, so a tag split across lines is
        // kept.
        return Regex.Replace(input, "<.*?>", string.Empty);  // 去除HTML标签
    }

    private static void InitNameData()
    {
        // A non-empty table means names were already loaded, so a second call does nothing.
        if (nameDataDic.Count > 0)
        {
            return;
        }
        List<XmlNode> nodes = XmlUtil.GetList("/Xml/names.xml", "/Names/Name").Cast<XmlNode>().ToList();
        foreach (var c in nodes)
        {
            // Each Name node needs both an id and a name attribute. A repeated id makes
            // Dictionary.Add throw ArgumentException, which stops the loop with only the earlier
            // names stored.
            string id = c.Attributes["id"].Value;
            string name = c.Attributes["name"].Value;
            nameDataDic.Add(id, new NameXmlData(id, name));
        }
    }
    /// <summary>
    /// Keyed by prefab asset name, not by a field set inside the prefab (see InitLiftConfig).
    /// </summary>
    public static Dictionary<string, LiftConfig> liftConfigDic = new Dictionary<string, LiftConfig>();

    private static void InitLiftConfig()
    {
        if (liftConfigDic.Count > 0)
        {
            return;
        }
        GameObject[] goGroups = Resources.LoadAll<GameObject>("Prefab/LiftConfig/");
        foreach (var c in goGroups)
        {
            LiftConfig groupConfig = c.GetComponent<LiftConfig>();
            // Overwrites the component's id with the prefab's asset name before storing it. The
            // key and the id therefore always agree, whatever id the prefab was saved with.
            groupConfig.id = c.name;
            liftConfigDic.Add(groupConfig.id, groupConfig);
        }
    }

    /// <summary>
    /// Keyed by the id stored on each ActorCallConfig component, unlike liftConfigDic.
    /// </summary>
    public static Dictionary<string, ActorCallConfig> actorCallConfigDic = new Dictionary<string, ActorCallConfig>();

    private static void InitActorCallConfig()
    {
        if (actorCallConfigDic.Count > 0)
        {
            return;
        }

        GameObject[] gos = Resources.LoadAll<GameObject>("Prefab/ActorCallConfig/");
        foreach (var c in gos)
        {
            ActorCallConfig config = c.GetComponent<ActorCallConfig>();
            // Add throws on a repeated id, so two prefabs with the same id stop loading at the
            // second one.
            actorCallConfigDic.Add(config.id, config);
        }
    }

    //--------------------------------------------------renown start-------------------
    public static Dictionary<string, RenownConfig> renownConfigDic = new Dictionary<string, RenownConfig>();
    /// <summary>
    /// Holds the same objects as renownConfigDic, ordered by their sort field once loading ends.
    /// </summary>
    public static List<RenownConfig> renownConfigList = new List<RenownConfig>();

    private static void InitRenownConfig()
    {
        if (renownConfigDic.Count > 0)
        {
            return;
        }
        GameObject[] go = Resources.LoadAll<GameObject>("Prefab/RenownConfig/");
        foreach (var c in go)
        {
            RenownConfig config = c.GetComponent<RenownConfig>();
            renownConfigDic.Add(config.id, config);
            renownConfigList.Add(config);
        }
        // OrderBy is a stable sort, so configs with equal sort values keep the order in which
        // Resources.LoadAll returned them.
        renownConfigList = renownConfigList.OrderBy(x => x.sort).ToList();
    }
    //--------------------------------------------------renown end-------------------

    public static Dictionary<string, ActorConfig> actorConfigDic = new Dictionary<string, ActorConfig>();
    /// <summary>
    /// Holds the same ActorConfig objects as actorConfigDic, in load order and unsorted.
    /// </summary>
    public static List<ActorConfig> actorConfigList = new List<ActorConfig>();

    // 外观表：id → 外观配置。
    public static Dictionary<string, ActorSkinConfig> actorSkinDic = new Dictionary<string, ActorSkinConfig>();

    // 按角色归组的外观列表（组内按 id 排序）。
    public static Dictionary<string, List<ActorSkinConfig>> actorSkinsByActor = new Dictionary<string, List<ActorSkinConfig>>();

    /// <summary>
    /// 登记外观皮肤：按 id 入表，并按角色归组（组内按 id 排序），然后清空外观解析缓存。
    /// </summary>
    public static void RegisterActorSkin(ActorSkinConfig skin)
    {
        // A null skin or one without an id is ignored, because there is no key to store it under.
        if (skin == null || string.IsNullOrEmpty(skin.id)) return;
        // The indexer replaces any earlier skin with the same id in the id table.
        actorSkinDic[skin.id] = skin;
        string actorKey = skin.actorId;
        if (string.IsNullOrEmpty(actorKey))
        {
            // 未指定角色时取 skin.id 第一段作为角色键。
            int us = skin.id.IndexOf('_');
            // Takes the text before the first underscore. "hero_red_02" gives "hero", "hero" gives
            // "hero", and "_x" (underscore at index 0) keeps the whole "_x".
            actorKey = us > 0 ? skin.id.Substring(0, us) : skin.id;
        }

        // A missing group and a group stored as null both get a fresh list. This keeps the
        // Contains and Add below from running on null.
        if (!actorSkinsByActor.TryGetValue(actorKey, out List<ActorSkinConfig> list) || list == null)
        {
            list = new List<ActorSkinConfig>();
            actorSkinsByActor[actorKey] = list;
        }

        // Registering the same object again leaves the list unchanged, and the sort below still
        // runs.
        if (!list.Contains(skin))
        {
            list.Add(skin);
        }

        // Ordinal comparison sorts by character codes, so "a_10" comes before "a_2". A numeric
        // suffix without leading zeros does not sort by value.
        list.Sort((a, b) => string.CompareOrdinal(a.id, b.id));
        // Runs after both tables are updated, so whatever the resolver rebuilds sees this skin.
        ActorSkinResolver.ClearCache();
    }

    private static void InitActorConfig()
    {
        if (actorConfigDic.Count > 0)
        {
            return;
        }

        GameObject[] gos = Resources.LoadAll<GameObject>("Prefab/ActorConfig/");
        foreach (var c in gos)
        {
            ActorConfig ac = c.GetComponent<ActorConfig>();
            // Add throws if two actor prefabs share an id; the list only gets the entries added
            // before that.
            actorConfigDic.Add(ac.id, ac);
            actorConfigList.Add(ac);
        }
    }

    /// <summary>
    /// Keyed by the prof enum's ToString() name, so any lookup must turn the enum into a string the
    /// same way, as GetActorNotLearnSkill does.
    /// </summary>
    public static Dictionary<string, ProfConfig> profConfigDic = new Dictionary<string, ProfConfig>();

    private static void InitProfConfig()
    {
        if (profConfigDic.Count > 0)
        {
            return;
        }
        GameObject[] gos = Resources.LoadAll<GameObject>("Prefab/ProfConfig/");
        foreach (var go in gos)
        {
            ProfConfig c = go.GetComponent<ProfConfig>();
            profConfigDic.Add(c.prof.ToString(), c);
        }
    }

    /// <summary>
    /// Keyed by WantedConfig.id; GetWantedListByOrder reads it to build a list sorted by sort.
    /// </summary>
    public static Dictionary<string, WantedConfig> wantedConfigDic = new Dictionary<string, WantedConfig>();

    private static void InitWantedConfig()
    {
        if (wantedConfigDic.Count > 0)
        {
            return;
        }
        GameObject[] go = Resources.LoadAll<GameObject>("Prefab/WantedConfig/");
        foreach (var c in go)
        {
            WantedConfig config = c.GetComponent<WantedConfig>();
            wantedConfigDic.Add(config.id, config);
        }
    }

    /// <summary>
    /// Holds enemy group prefabs, not components. The random picker and the EG_2 boss lookup both
    /// read from it.
    /// </summary>
    public static List<GameObject> enemyGroupList = new List<GameObject>();

    private static void InitEnemyGroup()
    {
        if (enemyGroupList.Count > 0)
        {
            return;
        }
        GameObject[] goGroups = Resources.LoadAll<GameObject>("Prefab/EnemyGroup/");
        foreach (var c in goGroups)
        {
            // These two groups are left out by name, so GetRandomEnemyGroup and
            // GetLianzhanBossGroup can never return them.
            if (!c.name.Equals("EG_10001") && !c.name.Equals("EG_REGION_VARU"))
            {
                enemyGroupList.Add(c);
            }
        }
    }
    public static GameObject GetRandomEnemyGroup()
    {
        // The integer Range excludes its upper bound, so index falls in [0, Count). With an empty
        // list Range returns 0 and the indexer throws ArgumentOutOfRangeException.
        int index = UnityEngine.Random.Range(0, enemyGroupList.Count);
        return enemyGroupList[index];
    }
    public static GameObject GetLianzhanBossGroup()
    {
        int index = GameManager.GetInstance().lianzhanLegendBoss;
        // Filters in load order on each call. With three EG_2 groups, lianzhanLegendBoss 0 to 2
        // picks one of them and 3 or more returns null.
        List<GameObject> goList = enemyGroupList.Where(b => b.name.StartsWith("EG_2")).ToList();
        if (index < goList.Count)
        {
            return goList[index];
        }
        return null;
    }


    /// <summary>
    /// Keyed by EnemyConfig.id; read by TryGetEnemyConfig and GetEnemyConfigForBattle.
    /// </summary>
    public static Dictionary<string, EnemyConfig> enemyConfigDic = new Dictionary<string, EnemyConfig>();

    private static void InitEnemyConfig()
    {
        if (enemyConfigDic.Count > 0)
        {
            return;
        }
        GameObject[] gos = Resources.LoadAll<GameObject>("Prefab/EnemyConfig/");
        foreach (var c in gos)
        {
            EnemyConfig ec = c.GetComponent<EnemyConfig>();
            enemyConfigDic.Add(ec.id, ec);
        }
    }

    // 从热更包或内置目录加载单个预制，取其配置组件登记进字典。
    public static bool RegisterHotConfig<T>(Dictionary<string, T> dict, string builtinFolder, string id) where T : Component
    {
        // Returns true only when a component was found and stored. A missing dictionary, an empty
        // id, a missing prefab or a missing component each returns false without touching dict.
        if (dict == null || string.IsNullOrEmpty(id)) return false;
        GameObject go = HotRes.LoadPrefab(builtinFolder, id, false);
        if (go == null)
        {
            Debug.LogWarning($"[HotContent] 配置 {id} 在热更包与内置目录（{builtinFolder}）里都找不到，已跳过");
            return false;
        }
        T cfg = go.GetComponent<T>();
        if (cfg == null)
        {
            Debug.LogWarning($"[HotContent] 配置 {id} 上没挂 {typeof(T).Name} 组件，已跳过");
            return false;
        }
        // The indexer replaces an existing entry, so re-registering an id updates it and does not
        // throw the way the Add calls in the loaders do.
        dict[id] = cfg;
        return true;
    }

    /// <summary>
    /// Besides the loader, HotContentRegistry.TryRegisterTankNow is called from TryGetTankConfig to
    /// fill missing ids on demand.
    /// </summary>
    public static Dictionary<string, TankConfig> tankConfigDic = new Dictionary<string, TankConfig>();

    private static void InitTankConfig()
    {
        if (tankConfigDic.Count > 0)
        {
            return;
        }
        GameObject[] gos = Resources.LoadAll<GameObject>("Prefab/TankConfig/");
        foreach (var c in gos)
        {
            TankConfig cc = c.GetComponent<TankConfig>();
            // Runs on each config before it is stored, so every tank config loaded here has been
            // through it.
            ApprovedTankMapSprites.Apply(cc);
            // Add throws on a repeated tank id.
            tankConfigDic.Add(cc.id, cc);
        }
    }

    /// <summary>
    /// Each value is a (location id, point id) pair. AddOrSetTeleport writes here when tunnel is
    /// false.
    /// </summary>
    public static Dictionary<string, (string, string)> teleportDic = new Dictionary<string, (string, string)>();

    /// <summary>
    /// Holds the same kind of pair, written by AddOrSetTeleport when tunnel is true and seeded with
    /// a second set of entries in InitTeleportData.
    /// </summary>
    public static Dictionary<string, (string, string)> teleportDic2 = new Dictionary<string, (string, string)>();

    public static void AddOrSetTeleport(string key, string locId, string tpId, bool tunnel)
    {
        // An empty key is ignored. Otherwise the indexer adds or replaces, so repeated calls do
        // not throw.
        if (string.IsNullOrEmpty(key)) return;
        if (tunnel) teleportDic2[key] = (locId, tpId);
        else teleportDic[key] = (locId, tpId);
    }

    /// <summary>
    /// There is no guard here, so a second run would throw on the first repeated Add. It is reached
    /// only through InitData, which runs once.
    /// </summary>
    private static void InitTeleportData()
    {
        teleportDic.Add("laduo", ("大地图", "大地图-拉多"));
        teleportDic.Add("lierenxiehui", ("大地图", "大地图-猎人协会"));
        teleportDic.Add("maiji", ("大地图", "大地图-麦基2"));
        teleportDic.Add("bobu", ("大地图", "大地图-波布"));
        teleportDic.Add("HuanbaoFactory", ("大地图", "大地图-环保工厂"));
        teleportDic.Add("aoduo", ("大地图", "大地图-奥多传真"));
        teleportDic.Add("luoke", ("大地图", "大地图-罗克"));
        teleportDic.Add("fuli", ("大地图", "大地图-弗里"));
        teleportDic.Add("yier", ("大地图", "yier-world-return"));
        teleportDic2.Add("laduo", ("拉多传送", "传送点"));
        teleportDic2.Add("maiji", ("麦基传送", "传送点"));
        teleportDic2.Add("bobu", ("波布传送", "传送点"));
        teleportDic2.Add("aoduo", ("奥多CB1", "传送点"));
        teleportDic2.Add("luoke", ("罗克传送", "传送点"));
        teleportDic2.Add("fuli", ("弗里大楼3F", "传送点"));
        teleportDic2.Add("yier", ("伊尔镇时空隧道", "time-arrival"));
    }

    //------------------affix start-------------------------
    public static Dictionary<ItemType, List<string>> affixPool = new Dictionary<ItemType, List<string>>();
    /// <summary>
    /// Every loaded affix is stored here by id, including ones that fall into no pool below.
    /// </summary>
    public static Dictionary<string, AffixConfig> affixDic = new Dictionary<string, AffixConfig>();
    /// <summary>
    /// Counts every loaded affix, pooled or not; it is reset to zero before counting.
    /// </summary>
    public static int affixNumMax = 0;
    private static void InitAffixData()
    {
        if (affixDic.Count > 0)
        {
            return;
        }
        List<string> weaponList = new List<string>();
        List<string> fangjuList = new List<string>();
        List<string> computerList = new List<string>();
        List<string> engineList = new List<string>();
        affixNumMax = 0;
        GameObject[] gos = Resources.LoadAll<GameObject>("Prefab/AffixConfig/");
        foreach (var go in gos)
        {
            AffixConfig ac = go.GetComponent<AffixConfig>();
            affixDic.Add(ac.id, ac);
            // The flags are checked in the order weapon, computer, fangju, engine. An affix with
            // several flags set goes into only the first matching list, and one with none set
            // joins no pool.
            if (ac.isWeapon)
            {
                weaponList.Add(ac.id);
            }
            else if (ac.isComputer)
            {
                computerList.Add(ac.id);
            }
            else if (ac.isFangju)
            {
                fangjuList.Add(ac.id);
            }
            else if (ac.isEngine)
            {
                engineList.Add(ac.id);
            }

            affixNumMax++;
        }

        // The four weapon-type item kinds share one list instance, as do the six fangju kinds, so
        // changing affixPool[ItemType.HumanWeapon] also changes TankMain. Item types not listed
        // here have no pool, and GetRandomAffixId returns null for them.
        affixPool.Add(ItemType.HumanWeapon, weaponList);
        affixPool.Add(ItemType.TankMain, weaponList);
        affixPool.Add(ItemType.TankSecond, weaponList);
        affixPool.Add(ItemType.TankSpecial, weaponList);
        affixPool.Add(ItemType.HumanHelmet, fangjuList);
        affixPool.Add(ItemType.HumanArmor, fangjuList);
        affixPool.Add(ItemType.HumanCloth, fangjuList);
        affixPool.Add(ItemType.HumanGlove, fangjuList);
        affixPool.Add(ItemType.HumanShoe, fangjuList);
        affixPool.Add(ItemType.HumanJewelry, fangjuList);
        affixPool.Add(ItemType.TankComputer, computerList);
        affixPool.Add(ItemType.TankEngine, engineList);
    }

    /// <summary>掉落加权随机抽后缀（权重见 <see cref="AffixWeightOf"/>；总和为 0 时退回旧式等概率）。</summary>
    internal static string GetRandomAffixId(ItemType itemType)
    {
        // Works in two passes: sum the weights, then subtract each weight from a uniform roll in
        // [0, total] until it reaches zero. With weights [2, 0, 1], total is 3. A roll of 2.5
        // leaves 0.5 after the first entry, 0.5 after the zero-weight entry, and -0.5 at the
        // third, which is returned.
        if (affixPool.ContainsKey(itemType))
        {
            List<string> listData = affixPool[itemType];
            // An empty or null pool gives null, the same as an item type that has no pool.
            if (listData == null || listData.Count == 0) return null;

            float total = 0f;
            for (int i = 0; i < listData.Count; i++)
            {
                total += AffixWeightOf(listData[i]);
            }

            // When every weight is zero (or the sum is not positive), one entry is picked with
            // equal chance, zero-weight entries included.
            if (total <= 0f)
            {
                return listData[UnityEngine.Random.Range(0, listData.Count)];
            }

            float roll = UnityEngine.Random.Range(0f, total);
            for (int i = 0; i < listData.Count; i++)
            {
                roll -= AffixWeightOf(listData[i]);
                if (roll <= 0f) return listData[i];
            }
            // Reached only if rounding leaves roll a little above zero after the last subtraction;
            // the last entry is returned then.
            return listData[listData.Count - 1];
        }
        return null;
    }

    /// <summary>
    /// 后缀基础掉落权重：4 个特殊后缀读 BattleTuning 的命名权重；
    /// 其余读 <see cref="AffixProcCfg.weight"/>；都不在时权重为 1。
    /// </summary>
    internal static float AffixWeightOf(string affixId)
    {
        // 这 4 个不在 AffixProc 里；集中在 BattleTuning 的命名权重。
        if (affixId == BuffID.affix_shuangdan) return BattleTuning.AffixWeightShuangdan;
        // Each of these four ids takes its weight straight from BattleTuning, ahead of the
        // AffixProc lookup.
        if (affixId == BuffID.affix_zhennv) return BattleTuning.AffixWeightZhennv;
        if (affixId == BuffID.affix_dongxi) return BattleTuning.AffixWeightDongxi;
        if (affixId == BuffID.affix_wanmei) return BattleTuning.AffixWeightWanmei;

        // A listed affix with weight 2.5 returns 2.5, and one with 0 or a negative weight returns
        // 0, so it drops out of the weighted roll.
        var proc = AffixProc.Get(affixId);
        if (proc != null)
        {
            // 清单里的后缀：权重列。写 0 = 不参与随机掉落。
            return proc.weight > 0f ? proc.weight : 0f;
        }
        // 既不在硬编码 4 个里、也不在 AffixProc 清单里的：等概率，权重 1。
        return 1f;
    }
    //------------------affix end-------------------------

    public static Dictionary<string, SkillConfig> skillConfigDic = new Dictionary<string, SkillConfig>();

    /// <summary>
    /// Keyed by SkillConfig.id. Most skill-number helpers further down index it directly and throw
    /// on a missing id.
    /// </summary>
    private static void InitSkillConfig()
    {
        if (skillConfigDic.Count > 0)
        {
            return;
        }
        GameObject[] gos = Resources.LoadAll<GameObject>("Prefab/SkillConfig/");
        foreach (var c in gos)
        {
            SkillConfig sc = c.GetComponent<SkillConfig>();
            skillConfigDic.Add(sc.id, sc);
        }
    }

    /// <summary>
    /// Keyed by ItemData.id, filled from the Item prefabs. The legend pools below are derived from
    /// it.
    /// </summary>
    public static Dictionary<string, ItemData> itemDataDic = new Dictionary<string, ItemData>();
    /// <summary>传说物品池（见 GetRandomLegendItemId）。</summary>
    public static List<ItemData> legendItemPoolAll = new List<ItemData>();
    /// <summary>
    /// Holds human equipment only (IsHumanEquip, weapons included). legendItemPoolAll holds these
    /// plus the three tank weapon types, but not tank computers or engines.
    /// </summary>
    public static List<ItemData> legendItemPoolHumanEquip = new List<ItemData>();

    /// <summary>
    /// 取物品配置：缺失时打警告并返回 false，由调用方按缺失降级。
    /// </summary>
    public static bool TryGetItemData(string id, out ItemData itemData)
    {
        // The out value starts as null so every false return leaves it null. A null or empty id
        // returns false without a warning; only a real missing id is logged.
        itemData = null;
        if (string.IsNullOrEmpty(id)) return false;
        if (itemDataDic.TryGetValue(id, out itemData)) return true;
        itemData = null;
        Debug.LogWarning($"[DataUtil] 缺少物品配置 id={id}"
            + "（两端热更内容版本不一致？）→ 调用方按缺失降级");
        return false;
    }

    /// <summary>技能配置软门：与 <see cref="TryGetItemData"/> 同理——配置没登记就点名后按缺失降级。</summary>
    public static bool TryGetSkillConfig(string id, out SkillConfig skillConfig)
    {
        // Same contract as TryGetItemData, but for skillConfigDic.
        skillConfig = null;
        if (string.IsNullOrEmpty(id)) return false;
        if (skillConfigDic.TryGetValue(id, out skillConfig)) return true;
        skillConfig = null;
        Debug.LogWarning($"[DataUtil] 缺少技能配置 id={id}"
            + "（两端热更内容版本不一致？）→ 调用方按缺失降级");
        return false;
    }

    /// <summary>敌人配置软门。</summary>
    public static bool TryGetEnemyConfig(string id, out EnemyConfig enemyConfig)
    {
        // Same contract as TryGetItemData, but for enemyConfigDic.
        enemyConfig = null;
        if (string.IsNullOrEmpty(id)) return false;
        if (enemyConfigDic.TryGetValue(id, out enemyConfig)) return true;
        enemyConfig = null;
        Debug.LogWarning($"[DataUtil] 缺少敌人配置 id={id} → 调用方按缺失降级");
        return false;
    }

    /// <summary>
    /// 战斗内敌人配置解析：查不到 id 时不抛异常，借用字典里任一已登记的配置继续战斗；字典为空时返回 null。
    /// </summary>
    public static EnemyConfig GetEnemyConfigForBattle(string id)
    {
        // A missing id first logs TryGetEnemyConfig's warning, then the loan warning below.
        if (TryGetEnemyConfig(id, out EnemyConfig cfg)) return cfg;
        // Lends whichever non-null config the dictionary enumerates first. Dictionary does not
        // promise an order, so which enemy is borrowed is not fixed by this code.
        foreach (var any in enemyConfigDic.Values)
        {
            if (any == null) continue;
            Debug.LogWarning($"[DataUtil] ★敌人 {id} 无配置 → 借用 {any.name} 的模型/数值继续（不抛）");
            return any;
        }
        // Null is returned only when no non-null config is registered at all, so callers must
        // still handle null.
        Debug.LogError($"[DataUtil] enemyConfigDic 整本为空（资源配置没加载？）→ 敌人 {id} 无可用配置");
        return null;
    }

    /// <summary>角色配置软门。</summary>
    public static bool TryGetActorConfig(string id, out ActorConfig actorConfig)
    {
        actorConfig = null;
        if (string.IsNullOrEmpty(id)) return false;
        if (actorConfigDic.TryGetValue(id, out actorConfig)) return true;
        actorConfig = null;
        Debug.LogWarning($"[DataUtil] 缺少角色配置 id={id} → 调用方按缺失降级");
        return false;
    }

    /// <summary>
    /// 战斗内角色配置解析：查不到 id 时不抛异常，借用字典里任一已登记的配置继续战斗；字典为空时返回 null。
    /// </summary>
    public static ActorConfig GetActorConfigForBattle(string id)
    {
        // Same two-step resolution as GetEnemyConfigForBattle: the soft gate first, then the first
        // non-null actor config the dictionary enumerates.
        if (TryGetActorConfig(id, out ActorConfig cfg)) return cfg;
        foreach (var any in actorConfigDic.Values)
        {
            if (any == null) continue;
            Debug.LogWarning($"[DataUtil] ★角色 {id} 无配置 → 借用 {any.name} 的立绘/种族继续战斗（不抛，避免协程链被杀）");
            return any;
        }
        // Reached only when actorConfigDic has no non-null entry; callers receive null.
        Debug.LogError($"[DataUtil] actorConfigDic 整本为空（资源配置没加载？）→ 角色 {id} 只能按空配置走");
        return null;
    }

    /// <summary>
    /// 底盘软门：表里没有时尝试即时补登一次，仍没有就点名后按缺失降级。
    /// </summary>
    public static bool TryGetTankConfig(string dipanId, out TankConfig tankConfig)
    {
        tankConfig = null;
        if (string.IsNullOrEmpty(dipanId)) return false;
        if (tankConfigDic.TryGetValue(dipanId, out tankConfig)) return true;
        // TryRegisterTankNow reports success but does not return the config, so the dictionary is
        // read again after it. The && skips that second read when registration fails.
        if (HotContentRegistry.TryRegisterTankNow(dipanId)
            && tankConfigDic.TryGetValue(dipanId, out tankConfig)) return true;
        tankConfig = null;
        Debug.LogWarning($"[DataUtil] 缺少底盘配置 id={dipanId} → 调用方按缺失降级");
        return false;
    }

    /// <summary>底盘兜底：taxi_ 底盘缺失按 taxi_01 走；其余缺失时借用任一已登记配置。</summary>
    public static TankConfig GetTankConfigSafe(string dipanId)
    {
        if (TryGetTankConfig(dipanId, out TankConfig cfg)) return cfg;
        // For example, a missing "taxi_07" falls back to "taxi_01" when that is registered. If
        // "taxi_01" itself is missing, control falls through to the generic loan below.
        if (!string.IsNullOrEmpty(dipanId) && dipanId.StartsWith("taxi_")
            && tankConfigDic.TryGetValue("taxi_01", out cfg) && cfg != null)
        {
            return cfg;
        }
        // Any non-taxi id, or a taxi id whose fallback is missing, borrows the first non-null
        // config the dictionary enumerates.
        foreach (var any in tankConfigDic.Values)
        {
            if (any == null) continue;
            Debug.LogWarning($"[DataUtil] ★底盘 {dipanId} 无配置 → 借用 {any.name} 的数值继续（不抛）");
            return any;
        }
        Debug.LogError($"[DataUtil] tankConfigDic 整本为空（资源配置没加载？）→ 底盘 {dipanId} 按 0 数值走");
        return null;
    }

    private static void InitItemData()
    {
        if (itemDataDic.Count > 0)
        {
            return;
        }
        GameObject[] gos = Resources.LoadAll<GameObject>("Prefab/Item/");
        foreach (var c in gos)
        {
            // Here the local named id is the ItemData component, and id.id is its string key.
            ItemData id = c.GetComponent<ItemData>();
            itemDataDic.Add(id.id, id);

            // Classification must match RebuildLegendItemPools, which rebuilds the same two pools
            // with the same rules. A change to one needs the same change in the other.
            if (DataUtil.IsHumanEquip(id.itemType))
            {
                legendItemPoolAll.Add(id);
                legendItemPoolHumanEquip.Add(id);
            }
            else if (DataUtil.IsTankEquip(id.itemType))
            {
                legendItemPoolAll.Add(id);
            }
        }
    }

    /// <summary>按当前物品表重建传说物品池。</summary>
    public static void RebuildLegendItemPools()
    {
        // Both pools are cleared and refilled from itemDataDic, skipping null values, so they
        // reflect the table as it is at the time of the call.
        legendItemPoolAll.Clear();
        legendItemPoolHumanEquip.Clear();
        foreach (var kv in itemDataDic)
        {
            ItemData id = kv.Value;
            if (id == null) continue;
            if (IsHumanEquip(id.itemType))
            {
                legendItemPoolAll.Add(id);
                legendItemPoolHumanEquip.Add(id);
            }
            else if (IsTankEquip(id.itemType))
            {
                legendItemPoolAll.Add(id);
            }
        }
    }



    /// <summary>
    /// 根据指定类型获取物品ID集合
    /// </summary>
    /// <param name="type">指定类型</param>
    /// <returns></returns>
    public static List<string> GetAllItemByType(ItemType type)
    {
        // A new list is returned on each call, in dictionary enumeration order, and it is empty
        // when no item has the type.
        List<string> dropDataResultList = new List<string>();
        foreach (var c in DataUtil.itemDataDic)
        {
            if (c.Value.itemType == type)
            {
                dropDataResultList.Add(c.Key);
            }
        }
        return dropDataResultList;
    }



    #region 数组排序
    /// <summary>
    /// 数组排序
    /// </summary>
    /// <param name="number"></param>
    /// <returns></returns>
    internal static int[] SortDaToXiao(int[] number)
    {
        // Sorts in place, largest first, and returns the same array. [3, 1, 4] becomes [4, 1, 3]
        // after i = 0 and [4, 3, 1] after i = 1. Arrays of length 0 or 1 skip the loop.
        int tmp;
        for (int i = 0; i < number.Length - 1; i++)
        {
            for (int j = i + 1; j < number.Length; j++)
            {
                if (number[i] < number[j])
                {
                    tmp = number[i];
                    number[i] = number[j];
                    number[j] = tmp;
                }
            }
        }
        return number;
    }

    /// <summary>
    /// 数组随机打乱
    /// </summary>
    /// <param name="arr"></param>
    /// <returns></returns>
    internal static int[] RandomSort(int[] arr)
    {
        // Changes the passed array in place and returns it. Each position in turn is swapped with
        // a random index anywhere in the array, itself included.
        int temp = 0;
        for (int i = 0; i < arr.Length; i++)
        {
            int t = UnityEngine.Random.Range(0, arr.Length);
            temp = arr[t];
            arr[t] = arr[i];
            arr[i] = temp;
        }

        return arr;
    }
    #endregion


    #region 列表随机打乱
    /// <summary>
    /// 列表随机打乱
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="ListT"></param>
    /// <returns></returns>
    public static List<T> RandomSortList<T>(List<T> ListT)
    {
        // The input list is left unchanged. A new System.Random is created on each call.
        System.Random random = new System.Random();

        List<T> newList = new List<T>();
        foreach (T item in ListT)
        {
            // Each item is inserted at a uniform random slot among the Count + 1 positions, which
            // produces a shuffled copy.
            newList.Insert(random.Next(newList.Count + 1), item);

        }
        return newList;

    }
    #endregion

    #region 获取UUID
    /// <summary>
    /// 获取UUID
    /// </summary>
    /// <returns></returns>
    internal static string GetUUID()
    {
        // The "N" format gives 32 hexadecimal digits without hyphens or braces.
        return Guid.NewGuid().ToString("N");
    }
    #endregion

    #region 经验表

    internal static int GetExpMax(int level)
    {
        // 98 级以上每级递增 600000
        if (level > 98)
        {
            // Level 99 gives 9999999 + 600000 = 10599999, and level 100 gives 11199999. In the
            // default unchecked context the result fits in int up to about level 3660 and wraps
            // above that.
            return 9999999 + (level - 98) * 600000;
        }
        switch (level)
        {
            case 1: return 10;
            case 2: return 50;
            case 3: return 150;
            case 4: return 350;
            case 5: return 800;
            case 6: return 1600;
            case 7: return 2800;
            case 8: return 4500;
            case 9: return 6800;
            case 10: return 10000;   //叠加
            case 11: return 14200;   //叠加
            case 12: return 19400;   //叠加
            case 13: return 25600;   //叠加
            case 14: return 32800;   //叠加
            case 15: return 41000;   //叠加
            case 16: return 50200;   //叠加
            case 17: return 60400;   //叠加
            case 18: return 71600;   //叠加
            case 19: return 83800;   //叠加
            case 20: return 97000;   //叠加
            case 21: return 111700;   //叠加
            case 22: return 127900;   //叠加
            case 23: return 145600;   //叠加
            case 24: return 164800;   //叠加
            case 25: return 185500;   //叠加
            case 26: return 207700;   //叠加
            case 27: return 231400;   //叠加
            case 28: return 256600;   //叠加
            case 29: return 283300;   //叠加
            case 30: return 311500;   //叠加
            case 31: return 341700;   //叠加
            case 32: return 373900;   //叠加
            case 33: return 408100;   //叠加
            case 34: return 444300;   //叠加
            case 35: return 482500;   //叠加
            case 36: return 522700;   //叠加
            case 37: return 564900;   //叠加
            case 38: return 609100;   //叠加
            case 39: return 655300;   //叠加
            case 40: return 703500;   //叠加
            case 41: return 754200;   //叠加
            case 42: return 807400;   //叠加
            case 43: return 863100;   //叠加
            case 44: return 921300;   //叠加
            case 45: return 982000;   //叠加
            case 46: return 1045200;   //叠加
            case 47: return 1110900;   //叠加
            case 48: return 1179100;   //叠加
            case 49: return 1249800;   //叠加
            case 50: return 1323000;   //叠加
            case 51: return 1399500;   //叠加
            case 52: return 1479300;   //叠加
            case 53: return 1562400;   //叠加
            case 54: return 1648800;   //叠加
            case 55: return 1738500;   //叠加
            case 56: return 1831500;   //叠加
            case 57: return 1927800;   //叠加
            case 58: return 2027400;   //叠加
            case 59: return 2130300;   //叠加
            case 60: return 2236500;   //叠加
            case 61: return 2346800;   //叠加
            case 62: return 2461200;   //叠加
            case 63: return 2579700;   //叠加
            case 64: return 2702300;   //叠加
            case 65: return 2829000;   //叠加
            case 66: return 2959800;   //叠加
            case 67: return 3094700;   //叠加
            case 68: return 3233700;   //叠加
            case 69: return 3376800;   //叠加
            case 70: return 3524000;   //叠加
            case 71: return 3676300;   //叠加
            case 72: return 3833700;   //叠加
            case 73: return 3996200;   //叠加
            case 74: return 4163800;   //叠加
            case 75: return 4336500;   //叠加
            case 76: return 4514300;   //叠加
            case 77: return 4697200;   //叠加
            case 78: return 4885200;   //叠加
            case 79: return 5078300;   //叠加
            case 80: return 5276500;   //叠加
            case 81: return 5480800;   //叠加
            case 82: return 5691200;   //叠加
            case 83: return 5907700;   //叠加
            case 84: return 6130300;   //叠加
            case 85: return 6359000;   //叠加
            case 86: return 6593800;   //叠加
            case 87: return 6834700;   //叠加
            case 88: return 7081700;   //叠加
            case 89: return 7334800;   //叠加
            case 90: return 7594000;   //叠加
            case 91: return 7861300;   //叠加
            case 92: return 8136700;   //叠加
            case 93: return 8420200;   //叠加
            case 94: return 8711800;   //叠加
            case 95: return 9011500;   //叠加
            case 96: return 9319300;   //叠加
            case 97: return 9635200;   //叠加

            // Level 98, zero, negative levels and any other level not listed land here, so level
            // 98 returns the same 9999999 that the formula above starts from.
            default: return 9999999;
        }
    }
    #endregion

    #region 装备属性

    internal static int GetEquipFangjuIndex(ItemInstance item)
    {
        // Dereferences item, so a null ItemInstance throws here and does not return -1.
        return GetEquipFangjuIndex(item.itemType);
    }

    internal static int GetEquipFangjuIndex(ItemType itemType)
    {
        // The six fangju slots map to 3 to 8 in the order helmet, armor, cloth, glove, shoe,
        // jewelry. Everything else returns -1, including HumanWeapon.
        switch (itemType)
        {
            case ItemType.HumanHelmet:
                {
                    return 3;
                }

            case ItemType.HumanArmor:
                {
                    return 4;
                }

            case ItemType.HumanCloth:
                {
                    return 5;
                }

            case ItemType.HumanGlove:
                {
                    return 6;
                }

            case ItemType.HumanShoe:
                {
                    return 7;
                }

            case ItemType.HumanJewelry:
                {
                    return 8;
                }


            default:
                return -1;
        }
    }

    internal static int GetImageFangjuIndex(ItemInstance item)
    {
        return GetImageFangjuIndex(item.itemType);
    }

    internal static int GetImageFangjuIndex(ItemType itemType)
    {
        // Same slot order as GetEquipFangjuIndex, shifted down by 3 to give 0 to 5. For example,
        // HumanGlove gives 3 here and 6 there. Other types return -1.
        switch (itemType)
        {
            case ItemType.HumanHelmet:
                {
                    return 0;
                }

            case ItemType.HumanArmor:
                {
                    return 1;
                }

            case ItemType.HumanCloth:
                {
                    return 2;
                }

            case ItemType.HumanGlove:
                {
                    return 3;
                }

            case ItemType.HumanShoe:
                {
                    return 4;
                }

            case ItemType.HumanJewelry:
                {
                    return 5;
                }

            default:
                return -1;
        }
    }

    internal static bool IsMatchItemTypeAndHoleType(ItemType itemType, TankWeaponType tankWeaponType)
    {
        // True only for a matching pair: TankMain with Main, TankSecond with Second, TankSpecial
        // with Special. IsHoleTypeMatchWeaponType gives the same answers with its arguments in the
        // other order.
        switch (itemType)
        {
            case (ItemType.TankMain):
                {
                    if (tankWeaponType == TankWeaponType.Main)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            case (ItemType.TankSecond):
                {
                    if (tankWeaponType == TankWeaponType.Second)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            case (ItemType.TankSpecial):
                {
                    if (tankWeaponType == TankWeaponType.Special)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            default:
                return false;
        }
    }

    internal static bool IsTankWeapon(ItemType itemType)
    {
        // Accepts the same three item types as IsTankEquip.
        switch (itemType)
        {
            case (ItemType.TankMain):
                {
                    return true;
                }
            case (ItemType.TankSecond):
                {
                    return true;
                }
            case (ItemType.TankSpecial):
                {
                    return true;
                }
            default:
                return false;
        }
    }

    internal static bool IsTankItem(ItemType itemType)
    {
        // Extends the three tank weapon types with TankComputer and TankEngine.
        switch (itemType)
        {

            case ItemType.TankMain:
                return true;
            case ItemType.TankSecond:
                return true;
            case ItemType.TankSpecial:
                return true;
            case ItemType.TankComputer:
                return true;
            case ItemType.TankEngine:
                return true;
            default:
                return false;
        }
    }

    internal static bool IsTankEquip(ItemType itemType)
    {
        // Only the three weapon types count here, so tank computers and engines stay out of
        // legendItemPoolAll and out of IsEquip.
        switch (itemType)
        {
            case ItemType.TankMain:
                return true;
            case ItemType.TankSecond:
                return true;
            case ItemType.TankSpecial:
                return true;
            default:
                return false;
        }


    }


    internal static bool IsHumanEquip(ItemType itemType)
    {
        // Counts the six fangju types plus HumanWeapon; IsHumanFangju is the same set without the
        // weapon.
        switch (itemType)
        {
            case ItemType.HumanHelmet:
                return true;
            case ItemType.HumanArmor:
                return true;
            case ItemType.HumanCloth:
                return true;
            case ItemType.HumanGlove:
                return true;
            case ItemType.HumanShoe:
                return true;
            case ItemType.HumanJewelry:
                return true;
            case ItemType.HumanWeapon:
                return true;
            default:
                return false;
        }
    }

    internal static bool IsEquip(ItemType itemType)
    {
        // The union of IsHumanEquip and IsTankEquip, which is the filter OutputCsvForEquip uses.
        switch (itemType)
        {
            case ItemType.HumanHelmet:
                return true;
            case ItemType.HumanArmor:
                return true;
            case ItemType.HumanCloth:
                return true;
            case ItemType.HumanGlove:
                return true;
            case ItemType.HumanShoe:
                return true;
            case ItemType.HumanJewelry:
                return true;
            case ItemType.HumanWeapon:
                return true;
            case ItemType.TankMain:
                return true;
            case ItemType.TankSecond:
                return true;
            case ItemType.TankSpecial:
                return true;
            default:
                return false;
        }
    }

    internal static bool IsHumanWeapon(ItemType itemType)
    {
        if (itemType == ItemType.HumanWeapon)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    internal static bool IsHumanFangju(ItemType itemType)
    {
        switch (itemType)
        {
            case ItemType.HumanHelmet:
                return true;
            case ItemType.HumanArmor:
                return true;
            case ItemType.HumanCloth:
                return true;
            case ItemType.HumanGlove:
                return true;
            case ItemType.HumanShoe:
                return true;
            case ItemType.HumanJewelry:
                return true;
            default:
                return false;
        }
    }


    internal static bool IsNotNull(ItemInstance itemInstance)
    {
        // An instance with an empty or null id is treated like a missing one, so an empty slot
        // object reports false.
        if (itemInstance != null && !string.IsNullOrEmpty(itemInstance.id))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    internal static AttackProperty GetAttackTypeByDamageType(DamageType type)
    {
        // The seven listed values map one to one onto AttackProperty. Anything else becomes
        // Normal, so a round trip through GetDamageType keeps only these seven.
        switch (type)
        {
            case DamageType.Normal:
                return AttackProperty.Normal;
            case DamageType.Fire:
                return AttackProperty.Fire;
            case DamageType.Ice:
                return AttackProperty.Ice;
            case DamageType.Electricity:
                return AttackProperty.Electricity;
            case DamageType.Sound:
                return AttackProperty.Sound;
            case DamageType.Gas:
                return AttackProperty.Gas;
            case DamageType.Laser:
                return AttackProperty.Laser;
            default:
                return AttackProperty.Normal;
        }
    }

    internal static DamageType GetDamageType(AttackProperty attackProperty)
    {
        // The inverse of GetAttackTypeByDamageType; unlisted values fall back to
        // DamageType.Normal.
        switch (attackProperty)
        {
            case AttackProperty.Normal:
                return DamageType.Normal;
            case AttackProperty.Fire:
                return DamageType.Fire;
            case AttackProperty.Ice:
                return DamageType.Ice;
            case AttackProperty.Electricity:
                return DamageType.Electricity;
            case AttackProperty.Sound:
                return DamageType.Sound;
            case AttackProperty.Gas:
                return DamageType.Gas;
            case AttackProperty.Laser:
                return DamageType.Laser;
            default:
                return DamageType.Normal;
        }
    }

    internal static bool IsHumanBattleUseItem(ItemType itemType)
    {
        // Only battle and recover items count; equipment is excluded, unlike IsHumanItem.
        switch (itemType)
        {
            case (ItemType.HumanBattle):
                return true;
            case (ItemType.HumanRecover):
                return true;
            default:
                return false;
        }
    }

    internal static bool IsHumanItem(ItemType itemType)
    {
        // Combines the seven human equipment types with the two usable types from
        // IsHumanBattleUseItem.
        switch (itemType)
        {
            case ItemType.HumanHelmet:
                return true;
            case ItemType.HumanArmor:
                return true;
            case ItemType.HumanCloth:
                return true;
            case ItemType.HumanGlove:
                return true;
            case ItemType.HumanShoe:
                return true;
            case ItemType.HumanJewelry:
                return true;
            case ItemType.HumanWeapon:
                return true;
            case (ItemType.HumanBattle):
                return true;
            case (ItemType.HumanRecover):
                return true;
            default:
                return false;
        }
    }
    #endregion

    /// <summary>
    /// 获取角色未学会的技能列表
    /// </summary>
    /// <param name="actorStat"></param>
    /// <returns></returns>
    public static List<string> GetActorNotLearnSkill(ActorStat actorStat)
    {
        // The result lists skills in the order of the prof's skillToLeartList. For a level 10
        // actor who knows "a", with entries (a, 5), (b, 12) and (c, 8), it returns ["c"]: b needs
        // level 12 and a is already known.
        List<string> result = new List<string>();
        //已经学会的 ids
        List<string> havedIds = new List<string>();
        //当前角色技能信息
        foreach (var item in actorStat.skills)
        {
            havedIds.Add(item.id);
        }
        //该角色的职业信息
        ActorConfig actorConfig = DataUtil.actorConfigDic[actorStat.id];
        ProfConfig prof = DataUtil.profConfigDic[actorConfig.prof.ToString()];

        //遍历职业可学技能
        if (prof.skillToLeartList != null)
        {
            foreach (var item in prof.skillToLeartList)
            {
                //如果等级满足 同时该角色没有学会该技能  那么放进去
                if (actorStat.level >= item.num)
                {
                    if (!havedIds.Contains(item.id))
                    {
                        result.Add(item.id);
                    }
                }
            }
        }
        return result;
    }

    internal static int hunter_0003(
        SkillInstance skillInstance
    )
    {
        // Reads the number array for the skill's level from the I_Number component; the array
        // needs at least two elements. array[0] is the base and array[1] is a percent chance of
        // one extra. For [2, 30] this returns 3 with 30% chance, else 2.
        int[] array = DataUtil.skillConfigDic[skillInstance.id].gameObject.GetComponent<I_Number>().GetNumber(skillInstance.skillLevel);
        int result = array[0];
        if (array[1] > 0)
        {
            float v = array[1] / 100.0f;
            if (UnityEngine.Random.Range(0f, 1f) < v)
            {
                result += 1;
            }
        }
        return result;
    }

    internal static int soldier_0003(
        SkillInstance skillInstance
    )
    {
        // Same computation as hunter_0003: array[0], plus 1 with an array[1] percent chance.
        int[] array = DataUtil.skillConfigDic[skillInstance.id].gameObject.GetComponent<I_Number>().GetNumber(skillInstance.skillLevel);
        int result = array[0];
        if (array[1] > 0)
        {
            float v = array[1] / 100.0f;
            if (UnityEngine.Random.Range(0f, 1f) < v)
            {
                result += 1;
            }
        }
        return result;
    }

    /// <summary>
    /// 获取技能配置数值
    /// </summary>
    /// <param name="skillInstance"></param>
    /// <returns></returns>
    internal static int GetSkillConfigNum(SkillInstance skillInstance)
    {
        // Takes only element 0 of the level's number array. A missing skill id throws
        // KeyNotFoundException, and a missing I_Number component leads to a null dereference.
        return DataUtil.skillConfigDic[skillInstance.id].gameObject.GetComponent<I_Number>().GetNumber(skillInstance.skillLevel)[0];
    }

    internal static int[] GetSkillConfigNumArr(SkillInstance skillInstance)
    {
        // Returns the whole array, for skills that read more than the first number.
        return DataUtil.skillConfigDic[skillInstance.id].gameObject.GetComponent<I_Number>().GetNumber(skillInstance.skillLevel);
    }

    internal static bool IsHoleTypeMatchWeaponType(TankWeaponType tankWeaponType, ItemType itemType)
    {
        if (tankWeaponType == TankWeaponType.Main && itemType == ItemType.TankMain)
        {
            return true;
        }
        if (tankWeaponType == TankWeaponType.Second && itemType == ItemType.TankSecond)
        {
            return true;
        }
        if (tankWeaponType == TankWeaponType.Special && itemType == ItemType.TankSpecial)
        {
            return true;
        }
        return false;
    }

    internal static string GetRandomLegendItemId(int maxLevel, int legendLvel)
    {
        // When GetOnTankHumanNum returns a positive count, the pool includes tank weapons;
        // otherwise only human equipment is drawn.
        int p = SaveManager.GetSavePlayer().GetOnTankHumanNum();
        int minLv = 1;
        // Sets the level window. legendLvel 1 gives [max - 15, max], 2 gives [max - 10, max + 5],
        // 3 gives [max - 5, max + 10], and any other value gives [1, max]. For maxLevel 40 and
        // legendLvel 2 that is [30, 45].
        if (legendLvel == 1)
            minLv = maxLevel - 15;
        else if (legendLvel == 2)
        {
            minLv = maxLevel - 10;
            maxLevel = maxLevel + 5;
        }
        else if (legendLvel == 3)
        {
            minLv = maxLevel - 5;
            maxLevel = maxLevel + 10;
        }
        List<ItemData> dropDataResultList = new List<ItemData>();

        if (p > 0)
        {
            var list = DataUtil.legendItemPoolAll;
            // Candidates need the legend drop flag, must not be exclusive to YierEquipmentDrops or
            // to the Solu chapter, and must fall in the window.
            dropDataResultList = list.Where(b => !YierEquipmentDrops.IsExclusiveItem(b.id) && !SoluChapterContent.IsChapterExclusive(b.id) && b.legendDropFlag && b.legendDropLevel <= maxLevel && b.legendDropLevel >= minLv).ToList();
            if (dropDataResultList.Count == 0)
            {
                // If the window is empty, the lower bound is dropped and the upper bound kept, so
                // items of any lower level become eligible.
                dropDataResultList = list.Where(b => !YierEquipmentDrops.IsExclusiveItem(b.id) && !SoluChapterContent.IsChapterExclusive(b.id) && b.legendDropFlag && b.legendDropLevel <= maxLevel).ToList();
            }
        }
        else
        {
            var list = DataUtil.legendItemPoolHumanEquip;
            dropDataResultList = list.Where(b => !YierEquipmentDrops.IsExclusiveItem(b.id) && !SoluChapterContent.IsChapterExclusive(b.id) && b.legendDropFlag && b.legendDropLevel <= maxLevel && b.legendDropLevel >= minLv).ToList();
            if (dropDataResultList.Count == 0)
            {
                dropDataResultList = list.Where(b => !YierEquipmentDrops.IsExclusiveItem(b.id) && !SoluChapterContent.IsChapterExclusive(b.id) && b.legendDropFlag && b.legendDropLevel <= maxLevel).ToList();
            }
        }


        // Null means no item passed even the relaxed filter; otherwise each candidate has an equal
        // chance.
        if (dropDataResultList.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, dropDataResultList.Count);
            return dropDataResultList[index].id;
        }
        else
        {
            return null;
        }
    }


    /// <summary>
    /// Filled with seven ids by InitLegendAffixId. GetRandomLegendAffixId indexes it without a
    /// count check, so InitData must have run first.
    /// </summary>
    public static List<string> legendAffixIds = new List<string>();

    private static void InitLegendAffixId()
    {
        legendAffixIds.Add(BuffID.legend_gaosu);
        legendAffixIds.Add(BuffID.legend_pohuai);
        legendAffixIds.Add(BuffID.legend_tiegu);
        legendAffixIds.Add(BuffID.legend_xuexing);
        legendAffixIds.Add(BuffID.legend_bumie);
        legendAffixIds.Add(BuffID.legend_lianyu);
        legendAffixIds.Add(BuffID.affix_jichou);
    }

    internal static string GetRandomLegendAffixId()
    {
        // A non-empty GameSetting.LEGEND_AFFIX_ID replaces the random choice on every call.
        if (!string.IsNullOrEmpty(GameSetting.LEGEND_AFFIX_ID))
        {
            return GameSetting.LEGEND_AFFIX_ID;
        }
        int index = UnityEngine.Random.Range(0, legendAffixIds.Count);
        return legendAffixIds[index];
    }

    internal static List<WantedConfig> GetWantedListByOrder()
    {
        // Builds a fresh list on each call, sorted by sort. The sort is stable, so equal sort
        // values keep dictionary enumeration order.
        List<WantedConfig> list = new List<WantedConfig>();
        foreach (var c in DataUtil.wantedConfigDic)
        {
            list.Add(c.Value);
        }
        list = list.OrderBy(p => p.sort).ToList();
        return list;
    }

    /// <summary>
    /// 获取随机的插件星数
    /// </summary>
    /// <param name="enemyLevel">敌人等级</param>
    /// <param name="enemyLegend">稀有</param>
    /// <returns></returns>
    internal static int GetRandomAffixStar(int enemyLevel, int enemyLegend)
    {
        int returnInt;
        // 掉落上限星数（BattleTuning.DungeonLootStarMax，0 = 旧公式）
        if (BattleTuning.DungeonLootStarMax > 0)
        {
            // When DungeonLootStarMax is positive, that value clamped to 1 to 10 limits ceil,
            // which is enemyLegend plus enemyLevel / 20 (integer division), kept at least 1. With
            // level 45 and legend 1, ceil is 1 + 2 = 3.
            int floor = Mathf.Clamp(BattleTuning.DungeonLootStarMax, 1, 10);
            int ceil = enemyLegend + (enemyLevel / 20);
            if (ceil > floor) ceil = floor;
            if (ceil < 1) ceil = 1;
            // A single roll decides the result. Below 0.02 it gives 3 if ceil allows, below 0.10
            // it gives 2 if ceil allows, and otherwise 1. With ceil 2, a roll of 0.01 gives 2.
            // This branch never returns more than 3.
            float commonProc = UnityEngine.Random.value;
            if (ceil >= 3 && commonProc < 0.02f) return 3;
            if (ceil >= 2 && commonProc < 0.10f) return 2;
            return 1;
        }
        else
        {
            int r = 1;
            int item = enemyLegend + (enemyLevel / 20);
            // The formula used when DungeonLootStarMax is 0 is a uniform integer from 1 to legend
            // + level / 20 inclusive. Level 45 and legend 1 give 1 to 3. When that sum is 0,
            // Range(1, 1) returns 1.
            returnInt = UnityEngine.Random.Range(r, item + 1);
        }
        return returnInt;
    }

    /// <summary>
    /// soldier_0001 技能的攻击加成
    /// </summary>
    /// <param name="atk"></param>
    /// <returns></returns>
    internal static int soldier_0001(int atk, ActorStat actorStat)
    {
        // Returns only the bonus, not attack plus bonus, and returns 0 when the actor lacks the
        // skill. With atk 250 and a config number of 12, the result is (int)(250 * 0.12) = 30.
        SkillInstance skillInstance = actorStat.GetSkillInstance("soldier_0001");
        //箭术增幅
        if (skillInstance != null)
        {
            int itemNum = DataUtil.GetSkillConfigNum(skillInstance);
            return (int)(atk * (itemNum / 100.0f));
        }
        return 0;
    }

    /// <summary> 根据编号初始化坦克的初始位置与朝向
    /// </summary>
    internal static void InitTankData(int index, TankStat tankStat)
    {
        //创世纪
        if (index == 0)
        {
            // Each listed index sets locId, the X/Y coordinates and the facing, stored as the
            // Direction name string. Any index other than 0 to 3 leaves tankStat untouched.
            tankStat.locId = "拉多南火山B2";
            tankStat.locX = -5.5f;
            tankStat.locY = -6.5f;
            tankStat.directionRecord = Direction.Down.ToString();
        }
        //寒
        if (index == 1)
        {
            tankStat.locId = "环保工厂2F";
            tankStat.locX = 12.5f;
            tankStat.locY = 21.5f;
            tankStat.directionRecord = Direction.Down.ToString();
        }
        //冰
        if (index == 2)
        {
            tankStat.locId = "无敌医院B1";
            tankStat.locX = 9.5f;
            tankStat.locY = -2.5f;
            tankStat.directionRecord = Direction.Right.ToString();
        }
        //红狼留下的破车（战狗守着）
        if (index == 3)
        {
            tankStat.locId = "战狗据点";
            tankStat.locX = -5.5f;
            tankStat.locY = -6.5f;
            tankStat.directionRecord = Direction.Down.ToString();
        }
    }
    internal static int GetZhoumuPower(int zhoumuNum)
    {
        // Returns 2 to the power zhoumuNum: 0 gives 1 and 3 gives 8. A negative input gives a
        // fraction that the cast truncates to 0, and inputs of 31 and above exceed the int range.
        return (int)Math.Pow(2, zhoumuNum);
    }

}
