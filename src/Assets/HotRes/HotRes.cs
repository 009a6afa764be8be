/*
 * Loads prefabs, sprites, components and enemy configs by id. Each load tries AssetService first
 * and falls back to Resources at builtinFolder + "/" + id when that returns null. LoadComponent
 * and LoadEnemyConfig build on LoadPrefab, and LoadEnemyConfig also caches its hits in
 * DataUtil.enemyConfigDic.
 */
using HunterRes;
using UnityEngine;

public static class HotRes
{
    public static bool HotReady => AssetService.Ready;

    public static GameObject LoadPrefab(string builtinFolder, string id, bool keepAlive = false)
    {
        if(string.IsNullOrEmpty(id))
            return null;

        // keepAlive picks a persistent load over a plain sync load. A null from either one falls
        // through to the Resources lookup below.
        var go = keepAlive ? AssetService.LoadAssetPersistent<GameObject>(id) : AssetService.LoadAssetSync<GameObject>(id);
        if(go != null)
            return go;

        // For example, builtinFolder "Prefab/EnemyConfig" with id "e1" loads Resources path
        // "Prefab/EnemyConfig/e1".
        return Resources.Load<GameObject>(builtinFolder + "/" + id);
    }

    /// <summary>
    /// keepAlive defaults to true here, unlike LoadPrefab. The result is null when no prefab is
    /// found or the prefab has no T component.
    /// </summary>
    public static T LoadComponent<T>(string builtinFolder, string id, bool keepAlive = true) where T : Component
    {
        var go = LoadPrefab(builtinFolder, id, keepAlive);
        if(go != null)
            return go.GetComponent<T>();
        return null;
    }

    public static Sprite LoadSprite(string builtinFolder, string id, bool keepAlive = true)
    {
        if(string.IsNullOrEmpty(id))
            return null;

        var sp = keepAlive ? AssetService.LoadAssetPersistent<Sprite>(id) : AssetService.LoadAssetSync<Sprite>(id);
        if(sp != null)
            return sp;

        return Resources.Load<Sprite>(builtinFolder + "/" + id);
    }

    public static EnemyConfig LoadEnemyConfig(string id)
    {
        if(string.IsNullOrEmpty(id))
            return null;

        EnemyConfig cached;
        // A cached null entry counts as a miss, so the config is loaded again.
        if(DataUtil.enemyConfigDic.TryGetValue(id, out cached) && cached != null)
            return cached;

        var config = LoadComponent<EnemyConfig>("Prefab/EnemyConfig", id);
        // Only hits are cached, so a missing config is looked up again on every call.
        if(config != null)
            DataUtil.enemyConfigDic[id] = config;
        return config;
    }

    public static bool ExistsInHot(string id)
    {
        if(string.IsNullOrEmpty(id))
            return false;
        // Returns false before the service is ready, whatever the id.
        if(!HotReady)
            return false;
        return AssetService.IsLocationValidSafe(id);
    }
}
