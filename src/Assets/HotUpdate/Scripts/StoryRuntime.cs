/*
 * Holds the story data records that match the event editor's story.json, plus static helpers that
 * let story actions act on the live map and the save. The helpers find scene objects by name, show
 * or hide them, and look up tanks in the save by chassis id. They can also spawn or remove map
 * tanks and spawn prefabs, snapping positions to cell centers. Tank changes go into the SavePlayer
 * from SaveManager.GetSavePlayer and into the GameManager singleton, followed by SaveManager.Save.
 * Most helpers catch their own exceptions, log a warning and return false or null rather than
 * throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>事件编辑器运行时数据。</summary>
#region 数据类型（与事件编辑器 story.json 对齐）

public class StoryDto
{
    public string id;
    public string speaker; // 说话人：talk 默认头像 / choice 默认发言人
    public string head;    // 头像：不设 speaker 时的兼容单字段
    public List<StoryLineDto> lines;
}

public class StoryLineDto
{
    public string id;
    public string speaker; // talk：这句说话人的头像
    public string head;    // talk：头像（不设 speaker 时兼容）
    public string text;
    public string next;
    public List<StoryActionDto> actions;
    public List<StoryChoiceDto> choices;  // choice 型
    public StoryCondDto cond;             // cond 型
}

public class StoryChoiceDto
{
    public string text;
    public string next;       // choice 项后继：同 sceneId / chapterId.sceneId / story.<id> / release
    public List<StoryActionDto> actions;
    public StoryCondDto cond; // 条件选项
}

/// <summary>
/// Holds every condition field in one flat object; the int? fields can stay null, which keeps an
/// unset threshold apart from a real 0.
/// </summary>
public class StoryCondDto
{
    public string @event;   // counter 事件键
    public string op;       // == != > >= < <=
    public int? value;      // 比较值
    public string hasTask;  // 含这个任务就算通过（任务名/任务id）
    public string noTask;   // 含这个任务就算不通过
    public string taskId;   // 该任务当前子进度（配合 taskChild）
    public string taskChild;
    public string hasItem;  // 含这个物品就算通过（物品名/id）
    public string noItem;   // 含这个物品就算不通过
    public int? itemNum;    // 物品数量门槛（配合 hasItem）
    public int? minGold;    // 金币门槛
    public int? minLevel;   // 当前等级门槛
    public string hasTank;  // 含这只底盘的战车就算通过（底盘 id）
    public string noTank;   // 含这只底盘的战车就算不通过
}

/// <summary>
/// One flat record serves every action type; type decides which of the other fields matter, as the
/// field comments note.
/// </summary>
public class StoryActionDto
{
    public string type;      // action 类型
    public string id;        // flag 名 / 任务名 / 物品名 / 生成地图对象的 prefab id（type=spawnMapObj）
    public int? num;
    public int? value;       // 设值类 action 的赋值
    public string affixId;
    public int? star;
    public int? enemyLevel;
    public int? enemyLegend;
    public string taskId;   // addTask/completeTask：任务id
    public string child;    // addTask/completeTask：任务子进度名
    public string nextChild; // 完成任务后转到的子进度
    public bool addTask;
    public string locId;
    public string tpId;
    public string enemyGroup;
    public string @class;   // 任意方法型：类名
    public string method;   // 方法名
    public string arg;      // 参数
    public string at;       // 结果写回的临时存档键

    // 地图对象动作。对象名即 Unity 场景里 GameObject 的 name。
    public float? x, y;          // 目标坐标
    public string dir;           // 朝向 Up/Down/Left/Right
    public bool named;           // true=已命名登场；false=空底盘（按 A 领取）
    public string folder;        // spawnMapObj：prefab 所在目录（默认 Prefab/EventObj）
    public string name;          // spawnMapObj：生成后的对象名
    public string talkId;        // spawnMapObj：生成后写进对象的 NpcControl.talkId
    public bool? active;         // spawnMapObj：生成后 SetActive
}
#endregion

/// <summary>运行时辅助</summary>
#region 运行时辅助
public static class StoryRuntime
{
    /// <summary>地图对象坐标统一吸附格子中心</summary>
    public static float SnapToCellCenter(float v) { return Mathf.Floor(v) + 0.5f; }

    /// <summary>dir 字符串 → "Up/Down/Left/Right"</summary>
    public static string NormDir(string dir)
    {
        // Null or empty input, and anything other than up, left or right after trimming and
        // lowercasing, falls back to Down; e.g. " LEFT " gives Left, "north" gives Down.
        if (string.IsNullOrEmpty(dir)) return "Down";
        switch (dir.Trim().ToLowerInvariant())
        {
            case "up": return "Up";
            case "left": return "Left";
            case "right": return "Right";
            default: return "Down";
        }
    }

    /// <summary>按 name（=对象名）在当前游戏场景里找对象；先 GameObject.Find，再搜 gameSceneRoot / tempGameObjRoot / 玩家</summary>
    public static GameObject FindObj(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        GameObject go = null;
        // GameObject.Find returns only active objects, so the fallbacks below walk transform
        // hierarchies, which also reach inactive children.
        try { go = GameObject.Find(name); } catch { }
        if (go != null) return go;
        try
        {
            var gm = GameManager.GetInstance();
            if (gm != null)
            {
                // The search order is scene root, then temp root, then player, and the first hit
                // wins, so a name that exists under two roots resolves to the earlier root.
                go = FindIn(gm.gameSceneRoot != null ? gm.gameSceneRoot.transform : null, name);
                if (go == null && gm.tempGameObjRoot != null) go = FindIn(gm.tempGameObjRoot, name);
                if (go == null && gm.player != null) go = FindIn(gm.player.transform, name);
            }
        }
        catch { }
        return go;
    }

    /// <summary>
    /// Depth-first and preorder: it checks the node itself, then each child in index order, and
    /// returns the first match.
    /// </summary>
    private static GameObject FindIn(Transform root, string name)
    {
        if (root == null) return null;
        if (root.name == name) return root.gameObject;
        for (int i = 0; i < root.childCount; i++)
        {
            var hit = FindIn(root.GetChild(i), name);
            if (hit != null) return hit;
        }
        return null;
    }

    /// <summary>按对象名读地图坐标（搜不到返回 false）</summary>
    public static bool TryGetObjPos(string name, out float x, out float y)
    {
        // Outputs are zeroed first, so a caller that ignores the false result reads 0,0.
        x = 0f; y = 0f;
        var go = FindObj(name);
        if (go == null) return false;
        // These are world coordinates, not positions local to a parent.
        x = go.transform.position.x;
        y = go.transform.position.y;
        return true;
    }

    /// <summary>按对象名显示/隐藏</summary>
    public static bool SetObjActiveByName(string name, bool on)
    {
        if (string.IsNullOrEmpty(name)) { Debug.LogWarning("[StoryRuntime] 显示/隐藏失败：名字为空"); return false; }
        try
        {
            var go = FindObj(name);
            if (go == null) { Debug.LogWarning("[StoryRuntime] 显示/隐藏失败：找不到对象 " + name); return false; }
            // Objects reached only through the fallback search may be inactive, so this can also
            // bring back hidden objects.
            go.SetActive(on);
            Debug.Log("[StoryRuntime] " + (on ? "显示" : "隐藏") + "对象：" + name);
            return true;
        }
        catch (Exception ex) { Debug.LogWarning("[StoryRuntime] 显示/隐藏异常：" + ex.Message); return false; }
    }

    /// <summary>查玩家存档里有没有某底盘的战车；没有返回 null</summary>
    public static TankStat FindTankByDipan(string dipanId)
    {
        if (string.IsNullOrEmpty(dipanId)) return null;
        try
        {
            SavePlayer sp = SaveManager.GetSavePlayer();
            if (sp == null || sp.tanks == null) return null;
            for (int i = 0; i < sp.tanks.Count; i++)
            {
                var t = sp.tanks[i];
                // Returns the first save entry with this chassis id; any later tanks of the same
                // chassis are never returned.
                if (t != null && t.dipanId == dipanId) return t;
            }
        }
        catch { }
        return null;
    }

    /// <summary>玩家存档里有没有这只底盘的战车</summary>
    public static bool HasTank(string dipanId)
    {
        return FindTankByDipan(dipanId) != null;
    }

    /// <summary>脚本生成战车：存档登记一条 TankStat（named 时登记名字）+ 活生成（GameManager.OnDownFromTank）+ 立即存档。
    /// dipanId 须已在 DataUtil.tankConfigDic 有配置，找不到就失败</summary>
    public static bool SpawnTankOnMap(string dipanId, float x, float y, string dir, bool named)
    {
        try
        {
            if (string.IsNullOrEmpty(dipanId)) { Debug.LogWarning("[StoryRuntime] 生成战车失败：底盘 id 为空"); return false; }
            // The config check runs before the save is touched, so an unknown chassis leaves the
            // save unchanged.
            if (DataUtil.tankConfigDic == null || !DataUtil.tankConfigDic.ContainsKey(dipanId))
            {
                Debug.LogWarning("[StoryRuntime] 生成战车失败：没有这个底盘配置 " + dipanId
                    + "（新底盘要先注册：内置 Resources/Prefab/TankConfig 或 HotConfig.configs.tanks）");
                return false;
            }
            SavePlayer sp = SaveManager.GetSavePlayer();
            GameManager gm = GameManager.GetInstance();
            // Returns false here without logging, unlike the other failure paths.
            if (sp == null || gm == null) return false;

            TankStat st = new TankStat(dipanId, true);
            // The tank is placed on whichever game scene is active now.
            st.locId = gm.activeGameSceneId;
            // Snapping floors then adds half a cell, e.g. x=3.9 gives 3.5 and x=-0.2 gives -0.5.
            st.locX = SnapToCellCenter(x);
            st.locY = SnapToCellCenter(y);
            st.directionRecord = NormDir(dir);
            // The entry is added before naming and spawning so both can refer to st.id, and the
            // map object uses the same snapped position and direction as the save.
            sp.tanks.Add(st);
            if (named) EnsureTankName(sp, st.id, dipanId);
            gm.OnDownFromTank(new Vector3(st.locX, st.locY, 0f), st.id, st.dipanId, st.directionRecord);
            // Saving at once keeps the new tank in the save even if the game exits before the next
            // regular save.
            SaveManager.Save();
            Debug.Log("[StoryRuntime] 生成战车 " + dipanId + " id=" + st.id + " @ " + st.locId + "(" + st.locX + "," + st.locY + ")"
                + (named ? " 已登记名字（菜单上下车面板可直接开）" : " 未命名（按 A 领取）"));
            return true;
        }
        catch (Exception ex) { Debug.LogWarning("[StoryRuntime] 生成战车异常：" + ex.Message); return false; }
    }

    /// <summary>送玩家一辆战车：SpawnTankOnMap 的快捷（在玩家脚下）。named 默认 true</summary>
    public static bool GiveTankToPlayer(string dipanId, bool named = true)
    {
        try
        {
            GameManager gm = GameManager.GetInstance();
            // With no GameManager or player the tank lands at the origin; direction is always
            // Down.
            Vector3 pos = gm != null && gm.player != null ? gm.player.transform.position : Vector3.zero;
            return SpawnTankOnMap(dipanId, pos.x, pos.y, "Down", named);
        }
        catch (Exception ex) { Debug.LogWarning("[StoryRuntime] 给战车异常：" + ex.Message); return false; }
    }

    /// <summary>收回常驻地图的战车：
    /// 地图上那辆 StopTankContorl.tankId 匹配的会 Destroy；存档里该车地图位置清空。
    /// tankIdOrDipanId 既认 id（存档条目 id）又认 dipanId（底盘类型）——按 dipanId 找到存档的第一辆</summary>
    public static bool RemoveTankOnMap(string tankIdOrDipanId)
    {
        try
        {
            if (string.IsNullOrEmpty(tankIdOrDipanId)) return false;
            SavePlayer sp = SaveManager.GetSavePlayer();
            GameManager gm = GameManager.GetInstance();
            if (sp == null || gm == null) return false;
            string id = tankIdOrDipanId;
            // The string is first tried as a save entry id, and only when no entry has that id is
            // it read as a chassis id, resolving to the first tank of that chassis.
            if (sp.GetTankStatById(id) == null)
            {
                TankStat found = FindTankByDipan(tankIdOrDipanId);
                if (found == null) { Debug.LogWarning("[StoryRuntime] 收回战车失败：找不到 " + tankIdOrDipanId); return false; }
                id = found.id;
            }
            // 地图上那辆（挂在临时对象根下）Destroy
            if (gm.tempGameObjRoot != null)
            {
                // Only direct children of the temp root are checked, and only the first child
                // whose StopTankContorl.tankId matches is removed.
                for (int i = 0; i < gm.tempGameObjRoot.childCount; i++)
                {
                    var child = gm.tempGameObjRoot.GetChild(i);
                    if (child == null) continue;
                    var stc = child.GetComponent<StopTankContorl>();
                    if (stc != null && !string.IsNullOrEmpty(stc.tankId) && stc.tankId == id)
                    {
                        // Destroy takes effect at the end of the frame, so deactivating first
                        // hides the tank at once.
                        child.gameObject.SetActive(false);
                        UnityEngine.Object.Destroy(child.gameObject);
                        break;
                    }
                }
            }
            sp.OnUpToTank(id, false); // 存档清地图位置
            // The save is written even when no map object was found, so the position is cleared
            // either way.
            SaveManager.Save();
            Debug.Log("[StoryRuntime] 收回战车 " + id + "（地图位置已清空，下次进图不再生成）");
            return true;
        }
        catch (Exception ex) { Debug.LogWarning("[StoryRuntime] 收回战车异常：" + ex.Message); return false; }
    }

    /// <summary>生成战车登记 nameDic；已有名字不覆盖</summary>
    private static void EnsureTankName(SavePlayer sp, string tankId, string dipanId)
    {
        if (sp == null || sp.nameDic == null || string.IsNullOrEmpty(tankId)) return;
        if (sp.nameDic.ContainsKey(tankId)) return;
        // The display name comes from TankDisplayName, so an unknown chassis is registered under
        // its raw id.
        sp.nameDic.Add(tankId, TankDisplayName(dipanId));
    }

    public static string TankDisplayName(string dipanId)
    {
        // Returns the empty string for an empty id; otherwise it tries "<id>_name", then the id
        // itself, then the id as is, e.g. "d1" checks "d1_name", then "d1".
        if (string.IsNullOrEmpty(dipanId)) return "";
        try
        {
            if (DataUtil.nameDataDic != null)
            {
                if (DataUtil.nameDataDic.ContainsKey(dipanId + "_name")) return DataUtil.nameDataDic[dipanId + "_name"].name;
                if (DataUtil.nameDataDic.ContainsKey(dipanId)) return DataUtil.nameDataDic[dipanId].name;
            }
        }
        catch { }
        return dipanId;
    }

    /// <summary>脚本生成地图对象：按 folder/id 加载 prefab（找不到再用 PrefabUtil.GetSceneObj），生成后吸附格子中心并挂到临时根或场景根下。
    /// folder 是目录（默认 Prefab/EventObj）；objName 是生成后的对象名；talkId 非空则写进 NpcControl.talkId</summary>
    public static bool SpawnMapObj(string folder, string id, float x, float y, string objName, string talkId, bool active)
    {
        try
        {
            if (string.IsNullOrEmpty(id)) { Debug.LogWarning("[StoryRuntime] 生成对象失败：id 为空"); return false; }
            // A blank folder means Prefab/EventObj; a given folder is trimmed.
            string dir = string.IsNullOrEmpty(folder) ? "Prefab/EventObj" : folder.Trim();
            GameObject src = HotRes.LoadPrefab(dir, id, false);
            if (src == null) src = PrefabUtil.GetSceneObj(id); // legacy 兜底
            if (src == null) { Debug.LogWarning("[StoryRuntime] 生成对象失败：找不到 prefab " + dir + "/" + id); return false; }
            var gm = GameManager.GetInstance();
            GameObject go = UnityEngine.Object.Instantiate(src);
            if (go == null) return false;
            if (!string.IsNullOrEmpty(objName)) go.name = objName;
            // Uses the same cell snapping as tanks, e.g. (2.3, 7.8) becomes (2.5, 7.5).
            float ox = SnapToCellCenter(x), oy = SnapToCellCenter(y); // 格子对齐（与 SpawnTankOnMap 同规则）
            go.transform.position = new Vector3(ox, oy, 0f);
            Transform parent = null;
            if (gm != null)
            {
                // The temp root is preferred over the scene root; with neither, the object stays
                // at the scene top level.
                if (gm.tempGameObjRoot != null) parent = gm.tempGameObjRoot;
                else if (gm.gameSceneRoot != null) parent = gm.gameSceneRoot.transform;
            }
            // worldPositionStays is true, so the snapped world position survives reparenting.
            if (parent != null) go.transform.SetParent(parent, true);
            if (!string.IsNullOrEmpty(talkId))
            {
                var npc = go.GetComponent<NpcControl>();
                // The true argument lets the search reach inactive children as well.
                if (npc == null) npc = go.GetComponentInChildren<NpcControl>(true);
                if (npc != null) npc.talkId = talkId;
                else Debug.LogWarning("[StoryRuntime] 生成物没有 NpcControl，talkId 注入失败：" + id);
            }
            // Active state is applied last, after name, position, parent and talkId are set.
            go.SetActive(active);
            Debug.Log("[StoryRuntime] 生成对象 " + go.name + "（" + dir + "/" + id + "）@ " + ox + "," + oy);
            return true;
        }
        catch (Exception ex) { Debug.LogWarning("[StoryRuntime] 生成对象异常：" + ex.Message); return false; }
    }

    /// <summary>立即落盘存档</summary>
    public static void SaveNow()
    {
        // A failed save is only logged; callers get no result.
        try { SaveManager.Save(); }
        catch (Exception ex) { Debug.LogWarning("[StoryRuntime] 立即存档失败：" + ex.Message); }
    }

}
#endregion
