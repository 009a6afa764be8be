/*
 * Builds an enemy group GameObject at runtime from a BattleSpec, given directly or as JSON. Build
 * resolves each unit to an enemy id and instantiates the Battler prefab under a root carrying an
 * EnemyGroupConfig. It places units at explicit coordinates or formation slots and gives duplicate
 * names a sequence suffix. A unit without an id that has hp, atk, def, speed, a name or sprites
 * gets a synthetic EnemyConfig keyed RUNTIME_ plus its spec index. LastBuilt holds the latest root
 * for DestroyLastBuilt.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using UnityEngine;

public static class RuntimeEnemyGroup
{
    public static GameObject LastBuilt { get; private set; }

    public static void DestroyLastBuilt()
    {
        // Unity's overloaded null check also treats an already destroyed root as null; errors from
        // Destroy are ignored and the reference is cleared either way.
        if (LastBuilt == null)
        {
            return;
        }
        try
        {
            UnityEngine.Object.Destroy(LastBuilt);
        }
        catch (Exception)
        {
        }
        LastBuilt = null;
    }

    public static GameObject BuildJson(string specJson)
    {
        if (string.IsNullOrEmpty(specJson))
        {
            Debug.LogWarning("[RuntimeEnemyGroup] spec 为空");
            return null;
        }
        BattleSpec spec;
        try
        {
            spec = JsonConvert.DeserializeObject<BattleSpec>(specJson);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[RuntimeEnemyGroup] spec 解析失败：" + ex.Message);
            return null;
        }
        // A parse that yields null still reaches Build, which rejects it.
        return Build(spec);
    }

    public static GameObject Build(BattleSpec spec)
    {
        if (spec == null || spec.units == null || spec.units.Count == 0)
        {
            Debug.LogWarning("[RuntimeEnemyGroup] spec 里没有 units");
            return null;
        }
        // Returns null before creating anything when the spec has no units or the prefab cannot be
        // loaded.
        GameObject battlerPrefab = Resources.Load<GameObject>("Prefab/Battler");
        if (battlerPrefab == null)
        {
            Debug.LogWarning("[RuntimeEnemyGroup] Prefab/Battler 缺失，无法组装敌群");
            return null;
        }
        GameObject root = new GameObject("RuntimeEnemyGroup");
        try
        {
            GameManager gm = GameManager.GetInstance();
            // Parenting failures are ignored and the root stays at the scene's top level; false
            // keeps the root's local transform instead of its world position.
            if (gm != null && gm.gameSceneRoot != null)
            {
                root.transform.SetParent(gm.gameSceneRoot.transform, false);
            }
        }
        catch (Exception)
        {
        }
        LastBuilt = root;
        EnemyGroupConfig groupConfig = root.AddComponent<EnemyGroupConfig>();
        groupConfig.isBoss = spec.isBoss;
        groupConfig.isRandom = false;
        groupConfig.youdiEnemyId = spec.youdiEnemyId ?? "";

        Dictionary<string, int> occurrences = new Dictionary<string, int>();
        List<string> resolved = new List<string>();
        // First pass resolves ids and counts them; null or empty units keep a null entry, so
        // resolved[i] stays aligned with spec.units[i].
        for (int i = 0; i < spec.units.Count; i++)
        {
            BattleSpecUnit u = spec.units[i];
            if (u == null)
            {
                resolved.Add(null);
                continue;
            }
            string id = ResolveUnitId(u, i);
            resolved.Add(id);
            if (!string.IsNullOrEmpty(id))
            {
                if (occurrences.ContainsKey(id))
                {
                    occurrences[id] += 1;
                }
                else
                {
                    occurrences[id] = 1;
                }
            }
        }

        Dictionary<string, int> nameSeq = new Dictionary<string, int>();
        int placed = 0;
        // Second pass: entries without an id are skipped, and placed counts only units actually
        // built.
        for (int i = 0; i < resolved.Count; i++)
        {
            string id = resolved[i];
            if (string.IsNullOrEmpty(id))
            {
                continue;
            }
            GameObject unitObj = UnityEngine.Object.Instantiate(battlerPrefab, root.transform);
            unitObj.name = id;
            BattleSpecUnit spec0 = spec.units[i];
            // The layout is chosen by the total entry count, skipped ones included, while the slot
            // index is placed: with three entries and the second null, the two units take
            // Formation3 slots 0 and 1.
            Vector2 slot = FormationSlot(resolved.Count, placed);
            // A unit at exactly (0, 0) counts as having no position and uses its formation slot.
            bool hasPos = spec0 != null && (spec0.x != 0f || spec0.y != 0f);
            float lx = hasPos ? spec0.x : slot.x;
            float ly = hasPos ? spec0.y : slot.y;
            unitObj.transform.localPosition = new Vector3(lx, ly, 0f);
            Battler battler = unitObj.GetComponent<Battler>();
            // placed is not advanced for a discarded unit, so battleSeq values and slots stay
            // contiguous.
            if (battler == null)
            {
                UnityEngine.Object.Destroy(unitObj);
                continue;
            }
            battler.id = id;
            battler.battlerTeam = BattlerTeam.Enemy;
            battler.battleSeq = placed;
            battler.InitForEnemy(false);
            // Name precedence: spec name, then the battler's own name, then the id.
            string baseName = !string.IsNullOrEmpty(spec0 != null && !string.IsNullOrEmpty(spec0.name) ? spec0.name : battler.battlerName)
                ? (spec0 != null && !string.IsNullOrEmpty(spec0.name) ? spec0.name : battler.battlerName)
                : id;
            // Only ids that appear more than once get a suffix, starting from GetSortName(0) for
            // the first copy; unique ids keep the bare name.
            if (occurrences.ContainsKey(id) && occurrences[id] > 1)
            {
                if (nameSeq.ContainsKey(id))
                {
                    nameSeq[id] += 1;
                }
                else
                {
                    nameSeq[id] = 0;
                }
                battler.battlerName = baseName + StringUtil.GetSortName(nameSeq[id]);
            }
            else
            {
                battler.battlerName = baseName;
            }
            // Legend level and hp override the battler only when positive, and hp starts full.
            if (spec0 != null && spec0.legendLevel > 0)
            {
                battler.legendLevel = spec0.legendLevel;
            }
            if (spec0 != null && spec0.hpMax > 0)
            {
                battler.enemyHpMax = spec0.hpMax;
                battler.enemyHp = spec0.hpMax;
            }
            SpriteRenderer sr = battler.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                Sprite sp = GetEnemyBattleSprite(id);
                if (sp != null)
                {
                    sr.sprite = sp;
                }
            }
            placed++;
        }
        if (placed == 0)
        {
            UnityEngine.Object.Destroy(root);
            Debug.LogWarning("[RuntimeEnemyGroup] 一只单位都没组装成功");
            return null;
        }
        Debug.Log("[RuntimeEnemyGroup] 已组装敌群 单位数=" + placed + " isBoss=" + groupConfig.isBoss);
        return root;
    }

    /// <summary>
    /// Each table lists x, y pairs, one pair per slot, for groups of one to six units.
    /// </summary>
    private static readonly float[] Formation1 = new float[] { -0.04f, -1.43f };
    private static readonly float[] Formation2 = new float[] { -1.56f, 0.76f, 0.94f, 0.76f };
    private static readonly float[] Formation3 = new float[] { -1.88f, 0.89f, -0.07f, 0.89f, 1.8f, 0.89f };
    private static readonly float[] Formation4 = new float[] { -1.75f, -1.25f, -1.75f, 0.25f, 0.39f, -1.25f, 0.39f, 0.25f };
    private static readonly float[] Formation5 = new float[] { -1.88f, 0.59f, -1.67f, -2.79f, -0.07f, 0.59f, 0.89f, -2.79f, 1.64f, 0.59f };
    private static readonly float[] Formation6 = new float[] { -2f, -1.94f, -2f, -0.44f, -2f, 1.06f, 0f, -1.94f, 0f, -0.44f, 0f, 1.06f };

    /// <summary>
    /// Counts above five, and zero or negative counts, use the six-slot table. Indexes past the
    /// table extend right from its last slot by 0.9 each: count 8 with index 6 gives (0.9, 1.06),
    /// and index 7 gives (1.8, 1.06). Negative indexes are treated as 0.
    /// </summary>
    internal static Vector2 FormationSlot(int count, int index)
    {
        float[] pts;
        switch (count)
        {
            case 1: pts = Formation1; break;
            case 2: pts = Formation2; break;
            case 3: pts = Formation3; break;
            case 4: pts = Formation4; break;
            case 5: pts = Formation5; break;
            default: pts = Formation6; break;
        }
        int cap = pts.Length / 2;
        if (index < 0)
        {
            index = 0;
        }
        if (index < cap)
        {
            return new Vector2(pts[index * 2], pts[index * 2 + 1]);
        }
        int lastX = cap - 1;
        return new Vector2(pts[lastX * 2] + 0.9f * (index - cap + 1), pts[lastX * 2 + 1]);
    }

    /// <summary>
    /// Smallest x among the slots of a group of min(count, 6), with counts below 1 treated as 1;
    /// count 3 gives -1.88 and count 1 gives -0.04.
    /// </summary>
    internal static float LeftColumnLocalX(int count)
    {
        if (count < 1)
        {
            count = 1;
        }
        int take = count > 6 ? 6 : count;
        float min = 0f;
        for (int i = 0; i < take; i++)
        {
            Vector2 s = FormationSlot(take, i);
            if (i == 0 || s.x < min)
            {
                min = s.x;
            }
        }
        return min;
    }

    /// <summary>
    /// Prefers the first spriteArr entry and falls back to the config's SpriteRenderer sprite; null
    /// when no config loads.
    /// </summary>
    internal static Sprite GetEnemyBattleSprite(string id)
    {
        EnemyConfig cfg = HotRes.LoadEnemyConfig(id);
        if (cfg == null)
        {
            return null;
        }
        if (cfg.spriteArr != null && cfg.spriteArr.Length > 0)
        {
            return cfg.spriteArr[0];
        }
        SpriteRenderer sr = cfg.GetComponent<SpriteRenderer>();
        return sr != null ? sr.sprite : null;
    }

    private static string ResolveUnitId(BattleSpecUnit u, int index)
    {
        // An explicit enemyId wins even when stats are also set; a unit with no positive hp, atk,
        // def or speed, no name and no sprites resolves to null and is skipped.
        if (u == null)
        {
            return null;
        }
        if (!string.IsNullOrEmpty(u.enemyId))
        {
            return u.enemyId;
        }
        if (u.hpMax <= 0 && u.atk <= 0 && u.def <= 0 && u.speed <= 0
            && string.IsNullOrEmpty(u.name) && (u.sprites == null || u.sprites.Count == 0))
        {
            return null;
        }
        // The id depends only on the spec index, so a later build reuses any config found for it
        // and overwrites its stats below.
        string synthetic = "RUNTIME_" + index;
        EnemyConfig cfg = HotRes.LoadEnemyConfig(synthetic);
        if (cfg == null)
        {
            // DontSave keeps the host object out of saved scenes; the new config is registered in
            // DataUtil.enemyConfigDic under the synthetic id.
            GameObject host = new GameObject("RuntimeEnemy_" + index)
            {
                hideFlags = HideFlags.DontSave
            };
            cfg = host.AddComponent<EnemyConfig>();
            cfg.id = synthetic;
            host.AddComponent<SpriteRenderer>();
            DataUtil.enemyConfigDic[synthetic] = cfg;
        }
        cfg.level = 1;
        // Non-positive stats fall back to defaults: hp 100, atk 10, def 0, speed 50, hit 50, miss
        // 10; exp and gold are copied as given.
        cfg.hpMax = u.hpMax > 0 ? u.hpMax : 100;
        cfg.atk = u.atk > 0 ? u.atk : 10;
        cfg.def = u.def > 0 ? u.def : 0;
        cfg.speed = u.speed > 0 ? u.speed : 50;
        cfg.hit = u.hit > 0 ? u.hit : 50;
        cfg.miss = u.miss > 0 ? u.miss : 10;
        cfg.exp = u.exp;
        cfg.gold = u.gold;
        cfg.baojiRate = 0.05f;
        cfg.missRate = 0.05f;
        // Sprites that fail to load are dropped; if none load, spriteArr keeps its current value.
        if (u.sprites != null && u.sprites.Count > 0)
        {
            List<Sprite> sprites = new List<Sprite>();
            for (int s = 0; s < u.sprites.Count; s++)
            {
                Sprite loaded = HotRes.LoadSprite("Image/Enemy", u.sprites[s], true);
                if (loaded != null)
                {
                    sprites.Add(loaded);
                }
            }
            if (sprites.Count > 0)
            {
                cfg.spriteArr = sprites.ToArray();
            }
        }
        return synthetic;
    }
}

[Serializable]
public class BattleSpec
{
    public bool isBoss;
    public string youdiEnemyId;
    public List<BattleSpecUnit> units;

    public static BattleSpec New()
    {
        // Starts with an empty units list; Add and AddCustom also create it when null and return
        // this, so calls can be chained.
        return new BattleSpec { units = new List<BattleSpecUnit>() };
    }

    public BattleSpec Add(string enemyId, int legendLevel = 0, float x = 0f, float y = 0f)
    {
        if (units == null)
        {
            units = new List<BattleSpecUnit>();
        }
        units.Add(new BattleSpecUnit { enemyId = enemyId, legendLevel = legendLevel, x = x, y = y });
        return this;
    }

    /// <summary>
    /// AddCustom leaves hit and miss at 0, so ResolveUnitId applies its hit and miss defaults.
    /// </summary>
    public BattleSpec AddCustom(string name, int hpMax, int atk, int def, int speed, List<string> sprites = null, float x = 0f, float y = 0f)
    {
        if (units == null)
        {
            units = new List<BattleSpecUnit>();
        }
        units.Add(new BattleSpecUnit { name = name, hpMax = hpMax, atk = atk, def = def, speed = speed, sprites = sprites, x = x, y = y });
        return this;
    }

    public string ToJson()
    {
        // Serialization failure returns an empty string, which BuildJson rejects.
        try
        {
            return JsonConvert.SerializeObject(this);
        }
        catch
        {
            return "";
        }
    }
}

/// <summary>
/// Zero numbers mean unset: stats fall back to defaults, legend level and hp leave the battler as
/// initialized, and x and y of 0 select a formation slot.
/// </summary>
[Serializable]
public class BattleSpecUnit
{
    public string enemyId;
    public string name;
    public int legendLevel;
    public int hpMax;
    public int atk;
    public int def;
    public int speed;
    public int hit;
    public int miss;
    public int exp;
    public int gold;
    public float x;
    public float y;
    public List<string> sprites;
}
