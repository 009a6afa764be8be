/*
 * Registers the chapter's items, enemies and enemy groups by cloning existing game assets and
 * rewriting their fields, then answers encounter, drop-book and offline-drop queries from the same
 * definition. The chapter definition is read once from a Resources JSON asset and cached. Register
 * must run before groups are looked up; Group calls it itself, and it bails out once the root
 * object exists. Items are parented under a separate hidden holder, while cloned enemies and built
 * groups hang under the root, which is deactivated once everything is built. Offline drops reuse
 * the definition's drop pools and rates, and boss groups also go through the client's challenge
 * and win bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Local registration for the Solu overlay. It loads, clones, and edits existing assets rather than
/// maintaining a duplicate game database.
/// </summary>
public static class SoluChapterContent
{
    /// <summary>
    /// Parent of cloned enemies, actions and groups; non-null means Register has already run.
    /// </summary>
    private static GameObject root;
    /// <summary>
    /// Hidden holder for the cloned item objects, created on first use and kept across scene loads.
    /// </summary>
    private static GameObject medkitRoot;
    private static SoluContentDefinition definition;

    public static SoluContentDefinition Definition
    {
        // Parsed on first access and cached, so later edits to the text asset are not seen until
        // restart.
        get { return definition ?? (definition = JsonConvert.DeserializeObject<SoluContentDefinition>(Resources.Load<TextAsset>("SoluChapter/Content").text)); }
    }

    public static SoluGroupDefinition DefinitionOf(string id)
    {
        // Returns the first group with a matching id, or null when none matches.
        return Definition.groups.FirstOrDefault(x => x.id == id);
    }

    internal static bool IsSoluEncounter(string mapId, string groupId)
    {
        // Any map whose id has this prefix counts, whatever the group id.
        if (mapId != null && mapId.StartsWith("索鲁镇", StringComparison.Ordinal)) return true;
        // Otherwise the group must carry the chapter prefix and its definition must point at a map
        // with the same town prefix.
        if (groupId == null || !groupId.StartsWith("EG_SOLU_", StringComparison.Ordinal)) return false;
        var definition = DefinitionOf(groupId);
        return definition != null && definition.mapId != null && definition.mapId.StartsWith("索鲁镇", StringComparison.Ordinal);
    }

    public static bool IsChapterExclusive(string id)
    {
        // A fixed id list; a fresh array is built on every call.
        return new[]{
            "te_0050", "tb_shop_thunder", "eb_0006","ec_0006","ed_0006","ee_0006","ef_0006","eg_0006","ea_solu_neutron","ta_solu_155"
        }.Contains(id);
    }
    internal static void RegisterMedkit()
    {
        if (medkitRoot == null)
        {
            // Created inactive, so item clones parented under it stay inactive.
            medkitRoot = new GameObject("SoluMedkitData");
            medkitRoot.SetActive(false);
            // DontDestroyOnLoad is only called in play mode, since Unity allows it only there.
            if (Application.isPlaying) UnityEngine.Object.DontDestroyOnLoad(medkitRoot);
        }
        Item("tt_solu_medkit", "药箱", "tt_0003", data =>
        {
            data.gold = 200;
            data.weight = 0;
            // The edit runs after Item has reset id, upgrade engine and legend flag, so these
            // values win.
            data.description = "同伴HP回复。";
        }, medkitRoot.transform);
    }

    internal static void RegisterSharedData()
    {
        RegisterMedkit();
        // Item skips ids already registered, so calling this again adds no duplicates; the name
        // and teleport entries below are simply overwritten.
        Item("ea_solu_neutron", "中子炮", "ea_0005", d => { d.value = 205; d.gold = 2980; }, medkitRoot.transform);
        // The new cannon reuses the template's battle weapon config as is.
        PrefabUtil.battleWeaponConfigDic["ea_solu_neutron"] = PrefabUtil.GetBattleWeaponConfig("ea_0005");
        Item("ta_solu_155", "155加农炮", "ta_0008", d => { d.value = 540; d.gold = 10600; d.def = 50; d.weight = 2.8f; d.ammoNum = 32; }, medkitRoot.transform);
        Item("tb_shop_thunder", "雷神副炮", "tb_wb_sonic", d => { d.attackProperty = AttackProperty.Electricity; d.value = 230; d.gold = 8800; d.description = "神秘人留下的雷电副炮。"; }, medkitRoot.transform);
        Item("solu_glasses", "眼镜", "eg_0008", d => { d.itemType = ItemType.HumanImportant; d.value = 0; d.description = "大破坏之前的眼睛，貌似有什么用"; }, medkitRoot.transform);
        Item("solu_iron_boots", "铁靴", "ef_0003", d => { d.value = 32; d.gold = 1400; }, medkitRoot.transform);
        DataUtil.nameDataDic["ef_0006"] = new NameXmlData("ef_0006", "银靴");
        DataUtil.nameDataDic["solu"] = new NameXmlData("solu", "索鲁");
        // Teleport targets are map name and entry point pairs.
        DataUtil.teleportDic["solu"] = ("索鲁镇", "entry");
        DataUtil.teleportDic2["solu"] = ("索鲁镇传送屋", "time-arrival");
    }

    public static void Register()
    {
        if (root != null) return;
        // Item and Enemy read DataUtil dictionaries, so game data must be loaded before cloning.
        DataUtil.InitData();
        // Checked again in case a root was created while InitData ran, so it is not replaced.
        if (root != null) return;
        root = new GameObject("SoluChapterContent");
        if (Application.isPlaying) UnityEngine.Object.DontDestroyOnLoad(root);
        RegisterSharedData();
        // Enemies come before groups so group battlers refer to registered configs.
        foreach (var e in Definition.enemies) Enemy(e);
        // An existing group's battler serves as the template for every group slot.
        var prototype = Resources.Load<GameObject>("Prefab/EnemyGroup/EG_REGION_VARU").GetComponentInChildren<Battler>(true).gameObject;
        foreach (var g in Definition.groups) BuildGroup(g, prototype);
        root.SetActive(false);
    }

    private static void Item(string id, string name, string template, Action<ItemData> edit, Transform parent = null)
    {
        // Existing ids are left untouched, including earlier clones.
        if (DataUtil.itemDataDic.ContainsKey(id)) return;
        ItemData source;
        if (!DataUtil.TryGetItemData(template, out source)) throw new InvalidOperationException("Missing item " + template);
        // With no parent given the clone goes under root, which must then already exist.
        var go = UnityEngine.Object.Instantiate(source.gameObject, parent ?? root.transform);
        go.name = id;
        var data = go.GetComponent<ItemData>();
        data.id = id;
        // Clears upgrade link and legend drop inherited from the template before the caller's edit
        // runs.
        data.upgradeEngineId = "";
        data.legendDropFlag = false;
        edit(data);
        DataUtil.itemDataDic[id] = data;
        DataUtil.nameDataDic[id] = new NameXmlData(id, name);
    }

    private static void Enemy(SoluEnemyDefinition source)
    {
        // Skips ids already present, so a repeated run never re-clones.
        if (DataUtil.enemyConfigDic.ContainsKey(source.id)) return;
        var sourcePrefab = Resources.Load<GameObject>("Prefab/EnemyConfig/" + source.template);
        if (sourcePrefab == null) throw new InvalidOperationException("Missing source enemy template " + source.template);
        var go = UnityEngine.Object.Instantiate(sourcePrefab, root.transform);
        go.name = source.id;
        var data = go.GetComponent<EnemyConfig>();
        data.id = source.id;
        // A level of zero or less keeps the template's level; the other stats are always
        // overwritten.
        if (source.level > 0) data.level = source.level;
        data.hpMax = source.hpMax;
        data.atk = source.atk;
        data.def = source.defense;
        data.speed = source.speed;
        data.exp = source.exp;
        data.gold = source.gold;
        // Template drops are cleared; chapter drops come from the definition's drop pools instead.
        data.getItemList = new List<EnemyGetItem>();
        // For a positive acid chance the enemy gets its own cloned acid action, so the rate set
        // here does not touch the shared prefab.
        if (source.acidChance > 0)
        {
            var action = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Action/Action_酸"), root.transform);
            action.GetComponent<Action_酸>().zhongsuanRate = source.acidChance;
            data.enemyActionObj = new List<GameObject> { action };
            data.commandTimers = 1;
        }
        // Source enemy 5 replaces the action list outright, so any acid action set above is
        // dropped.
        if (source.sourceEnemy == 5)
        {
            data.enemyActionObj = new List<GameObject> { Resources.Load<GameObject>("Prefab/Action/Action_SoluMystery") };
            data.commandTimers = 1;
        }
        data.isBoss = BossKeyForEnemy(source.id) != null;
        if (new[]{30,130,132,152}.Contains(source.sourceEnemy)) data.battlerType = BattlerType.Tank;
        // Checked after the tank list, so these ids end up as creatures.
        if (source.sourceEnemy == 5 || source.sourceEnemy == 129 || source.sourceEnemy == 135 || source.sourceEnemy == 117) data.battlerType = BattlerType.Creature;

        if (source.sourceEnemy != 129)
        {
            // Every enemy except source 129 takes a new sprite from a loose texture at 64 pixels
            // per unit with a centred pivot.
            var texture = Resources.Load<Texture2D>("SoluChapter/Art/Battlers/" + source.battlerName);
            if (texture == null) throw new InvalidOperationException("Missing original battler " + source.battlerName);
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 64f);
            go.GetComponent<SpriteRenderer>().sprite = sprite;
            data.spriteArr = new[] { sprite };
        }
        else
        {
            var renderer = go.GetComponent<SpriteRenderer>();
            var sprite = renderer.sprite;
            // Source 129 keeps its template artwork, rebuilt at 32 pixels per unit with a centred
            // pivot.
            var copy = Sprite.Create(sprite.texture, sprite.rect, new Vector2(0.5f, 0.5f), 32f);
            renderer.sprite = copy;
            data.spriteArr = new[] { copy };
        }
        DataUtil.enemyConfigDic[source.id] = data;
        DataUtil.nameDataDic[source.id] = new NameXmlData(source.id, source.name);
    }

    private static void BuildGroup(SoluGroupDefinition source, GameObject prototype)
    {
        var go = new GameObject(source.id);
        go.transform.SetParent(root.transform, false);
        var config = go.AddComponent<EnemyGroupConfig>();
        config.isBoss = !string.IsNullOrEmpty(source.bossKey);
        config.isRandom = false;
        // Uses the first listed enemy, so each group needs at least one.
        config.youdiEnemyId = source.enemies[0];
        for (int i = 0; i < source.enemies.Count; i++)
        {
            var battler = UnityEngine.Object.Instantiate(prototype, go.transform);
            battler.name = source.enemies[i];
            battler.GetComponent<Battler>().id = source.enemies[i];
            // Groups of five or more use three columns, smaller ones two, with 2.2 units between
            // slots; e.g. with five enemies, i = 4 lands at column 1, row 1, giving (0.7, -0.6).
            int columns = source.enemies.Count > 4 ? 3 : 2;
            battler.transform.localPosition = new Vector3(-1.5f + (i % columns) * 2.2f, 1.6f - (i / columns) * 2.2f, 0);
        }
        // Kept both locally for Group and in the game's shared group table.
        groups[source.id] = go;
        PrefabUtil.enemyGroupDic[source.id] = go;
    }

    /// <summary>
    /// Registers lazily, then returns null for unknown ids.
    /// </summary>
    public static GameObject Group(string id) { Register(); GameObject v; return groups.TryGetValue(id, out v) ? v : null; }

    private static readonly Dictionary<string, GameObject> groups = new Dictionary<string, GameObject>();

    private static string BossKeyForEnemy(string enemyId)
    {
        switch (enemyId)
        {
            case "Enemy_SOLU_VARU": return "varu";
            case "Enemy_SOLU_CROCODILE": return "crocodile";
            case "Enemy_SOLU_MYSTERY": return "mystery";
            default: return null;
        }
    }

    private static string BossDrop(string bossKey)
    {
        // Any key other than the two listed, including mystery, drops the thunder sub-cannon.
        if (bossKey == "varu") return "ee_0006";
        if (bossKey == "crocodile") return "ea_solu_neutron";
        return "tb_shop_thunder";
    }
    internal static string[] GetBookDropRows(string enemyId)
    {
        // Returns three name rows, or null for ids outside the chapter or absent from the
        // definition.
        if (string.IsNullOrEmpty(enemyId) || !enemyId.StartsWith("Enemy_SOLU_", StringComparison.Ordinal)) return null;
        var row = Definition.enemies.Find(x => x.id == enemyId);
        if (row == null) return null;
        string bossKey = BossKeyForEnemy(enemyId);
        var result = new[] { "", "", "" };
        // Bosses show only their boss drop in the first row; mystery uses a fixed name instead of
        // a lookup.
        if (bossKey != null) { result[0] = bossKey == "mystery" ? "雷神副炮" : StringUtil.GetNameById(BossDrop(bossKey)); return result; }
        var pool = row.dropPool;
        if (pool == null) return result;
        // Shows up to the first three pool entries; shorter pools leave empty rows.
        for (int i = 0; i < pool.Count && i < result.Length; i++) result[i] = StringUtil.GetNameById(pool[i]);
        return result;
    }
    public static List<string> RollOfflineDrops(string group)
    {
        var result = new List<string>();
        var row = DefinitionOf(group);
        if (row == null) return result;
        if (!string.IsNullOrEmpty(row.bossKey))
        {
            // Bosses get one roll against the boss rate and never fall through to the wild pools.
            if (UnityEngine.Random.value < Definition.bossDropRate) result.Add(BossDrop(row.bossKey));
            return result;
        }
        // Each listed enemy rolls once, repeats included; e.g. three enemies with a 0.3 wild rate
        // yield zero to three items, each picked uniformly from that enemy's pool.
        foreach (string enemy in row.enemies)
        {
            var pool = Definition.enemies.First(x => x.id == enemy).dropPool;
            if (pool.Count > 0 && UnityEngine.Random.value < Definition.wildDropRate) result.Add(pool[UnityEngine.Random.Range(0, pool.Count)]);
        }
        return result;
    }
    public static void GrantOfflineDrops(string group)
    {
        // Only in local story mode.
        if (!SoluChapterStory.Local) return;
        var row = DefinitionOf(group);
        // Boss groups are also skipped when the client reports the boss cannot be challenged.
        if (row == null || !string.IsNullOrEmpty(row.bossKey) && !SoluChapterClient.CanChallenge(row.bossKey)) return;
        foreach (string id in RollOfflineDrops(group)) SoluChapterStory.GrantLocal(id);
        // The win is marked after the drops are granted, and only for boss groups.
        if (!string.IsNullOrEmpty(row.bossKey)) SoluChapterClient.MarkOfflineWin(row.bossKey);
    }
}
