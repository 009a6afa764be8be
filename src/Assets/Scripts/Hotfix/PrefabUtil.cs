/*
 * Loads buff, animation, task, enemy group and weapon config assets by id and keeps each in a
 * static dictionary for the rest of the process, so later calls return the same object. Scene,
 * cursor, player and stop-tank prefabs are loaded on every call without a cache of their own.
 */
using System.Collections.Generic;

using UnityEngine;

public class PrefabUtil {
    public static Dictionary<string, BuffConfig> battleBuffDic = new Dictionary<string, BuffConfig>();
    /// <summary>
    /// Whatever the load returns, null included, is stored, so a missing id is not loaded again; a
    /// null id throws in ContainsKey.
    /// </summary>
    internal static BuffConfig GetBattleBuff(string id) {
        if (battleBuffDic.ContainsKey(id))
            return battleBuffDic[id];
        BuffConfig obj = HotRes.LoadComponent<BuffConfig>("Prefab/Buff", id, true);
        battleBuffDic[id] = obj;
        return obj;
    }

    public static Dictionary<string, GameObject> animObjDic = new Dictionary<string, GameObject>();
    internal static GameObject GetAnimObj(string id) {
        if (animObjDic.ContainsKey(id))
            return animObjDic[id];
        GameObject obj = HotRes.LoadPrefab("Prefab/Anim", id, false);
        animObjDic[id] = obj;
        return obj;
    }

    internal static GameObject GetCursorObj() {
        return Resources.Load<GameObject>("Prefab/UI/Cursor");
    }

    internal static GameObject GetStopTankObj() {
        return Resources.Load<GameObject>("Prefab/StopTank");
    }

    internal static GameObject GetPlayerObj() {
        return Resources.Load<GameObject>("Prefab/Player");
    }

    /// <summary>
    /// In world boss local test mode, the hunters' association scene uses the local template when
    /// the asset holds one, and falls back to the normal load otherwise.
    /// </summary>
    internal static GameObject GetGameSceneObj(string locId) {
        // 世界战本机测试：猎人协会场景改用本机占位模板
        if (TorsaVia.WorldBoss.WorldBossLocalTest.Active && locId == "猎人协会") {
            var test = Resources.Load<TorsaVia.WorldBoss.WorldBossLocalTestAssets>("WorldBoss/LocalTestAssets");
            if (test != null && test.headquarters != null) return test.headquarters;
        }
        return HotRes.LoadPrefab("Prefab/GameScene", locId, false);
    }

    internal static GameObject GetSceneObj(string locId) {
        return HotRes.LoadPrefab("Prefab/EventObj", locId, false);
    }

    public static Dictionary<string, TaskConfig> taskDataDic = new Dictionary<string, TaskConfig>();
    internal static TaskConfig GetTaskData(string id) {
        if (taskDataDic.ContainsKey(id))
            return taskDataDic[id];
        TaskConfig data = null;
        // On an exception the error is logged, null is returned and nothing is cached, so the next
        // call tries again.
        try {
            data = HotRes.LoadComponent<TaskConfig>("Prefab/Task", id, true);
            taskDataDic[id] = data;
        } catch (System.Exception e) {
            Debug.LogError("找不到任务配置 Prefab/Task/" + id);
            Debug.LogError(e);
        }
        return data;
    }

    public static Dictionary<string, GameObject> enemyGroupDic = new Dictionary<string, GameObject>();
    internal static GameObject GetEnemyGroupObj(string id) {
        // Ids starting with EG_SOLU_ skip the cache and come from SoluChapterContent each time; a
        // null id passes this test and then throws in ContainsKey.
        if (id != null && id.StartsWith("EG_SOLU_", System.StringComparison.Ordinal)) return SoluChapterContent.Group(id);
        if (enemyGroupDic.ContainsKey(id))
            return enemyGroupDic[id];
        GameObject data = HotRes.LoadPrefab("Prefab/EnemyGroup", id, true);
        enemyGroupDic[id] = data;
        return data;
    }

    public static Dictionary<string, GameObject> battleWeaponConfigDic = new Dictionary<string, GameObject>();
    internal static GameObject GetBattleWeaponConfig(string id) {
        if (battleWeaponConfigDic.ContainsKey(id))
            return battleWeaponConfigDic[id];
        GameObject data = HotRes.LoadPrefab("Prefab/BattleWeaponConfig", id, true);
        battleWeaponConfigDic[id] = data;
        return data;
    }

}
