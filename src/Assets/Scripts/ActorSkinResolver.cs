/*
 * Merges an actor's ActorConfig with its optional ActorSkinConfig into one ActorAppearance, field
 * by field. Of(actorId) reads the worn skin id from the save. Of(actorId, skinId) builds the
 * result, or returns it from a cache keyed by both ids, and HeadOf adds a last fallback to
 * SpriteUtil. Within this class the cache is emptied only by ClearCache, so appearances already
 * built keep their sprites until it is called.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 角色外观解析器（幂等缓存、只读）。
/// 把「角色配置（骨架）+ 已选皮肤配置（资源）」合成同一套接口，全系统只靠它取资源，
/// 不感知皮肤存在。两层解耦：
///   - 骨架：种族/职业（ActorConfig）→ 基础资源
///   - 资源：皮肤（ActorSkinConfig）  → 决定表现；选谁戴谁；未选 = 默认皮
///   - 任何一项缺失都回退到骨架基础资源。
/// </summary>
public static class ActorSkinResolver
{
    /// <summary>
    /// An unset skin and an empty skin id concatenate to the same key, so they share one cached
    /// entry.
    /// </summary>
    static readonly Dictionary<string, ActorAppearance> _cache = new Dictionary<string, ActorAppearance>();

    /// <summary>皮肤表改动后调用（运行期改了皮肤数据要清缓存）。</summary>
    public static void ClearCache() { _cache.Clear(); }

    /// <summary>读我当前戴的皮肤 id（没戴 = null；读不到也返回 null，回退默认皮）。</summary>
    public static string CurrentSkinId(string actorId)
    {
        // Any exception while reading the save yields null, which selects the default skin.
        try
        {
            var sp = SaveManager.GetSavePlayer();
            if (sp == null || sp.actorSkinDic == null || string.IsNullOrEmpty(actorId)) return null;
            string sid;
            return sp.actorSkinDic.TryGetValue(actorId, out sid) ? sid : null;
        }
        catch { return null; }
    }

    /// <summary>解析外观（按「角色 + 我当前选的皮」）。</summary>
    public static ActorAppearance Of(string actorId) { return Of(actorId, CurrentSkinId(actorId)); }

    /// <summary>按角色 + 指定皮肤 id 解析。</summary>
    public static ActorAppearance Of(string actorId, string skinId)
    {
        if (string.IsNullOrEmpty(actorId)) return null;
        string key = actorId + "|" + skinId;   // null skinId 也安全拼接
        ActorAppearance app;
        if (_cache.TryGetValue(key, out app) && app != null) return app;

        // A missing actor config is not an error. The appearance is still built, with null in each
        // field the skin does not supply.
        DataUtil.actorConfigDic.TryGetValue(actorId, out var ac);          // 骨架（兜底）
        ActorSkinConfig sc = null;
        // An unknown skinId leaves sc null, so IsDefaultSkin becomes true even though a skin id
        // was requested.
        if (!string.IsNullOrEmpty(skinId)) DataUtil.actorSkinDic.TryGetValue(skinId, out sc);  // 资源（没戴/缺失 = null）

        app = new ActorAppearance();
        app.IsDefaultSkin = sc == null;
        // 任一资源皮肤里没有（不带）就沿用角色配置原皮，逐字段回退
        app.Head          = Pick(sc != null ? sc.headSprite : null,
                                 ac != null ? ac.GetHeadSprite() : null);
        app.Eye           = Pick(sc != null ? sc.eyeSprite : null,
                                 ac != null ? ac.eyeSprite : null);
        app.Up            = PickArr(sc != null ? sc.spriteArrUp : null,
                                    ac != null ? ac.spriteArrUp : null);
        app.Down          = PickArr(sc != null ? sc.spriteArrDown : null,
                                    ac != null ? ac.spriteArrDown : null);
        app.Left          = PickArr(sc != null ? sc.spriteArrLeft : null,
                                    ac != null ? ac.spriteArrLeft : null);
        app.Right         = PickArr(sc != null ? sc.spriteArrRight : null,
                                    ac != null ? ac.spriteArrRight : null);
        app.Battle        = PickArr(sc != null ? sc.battleArr : null,
                                    ac != null ? ac.battleArr : null);
        app.DeadWalk      = Pick(sc != null ? sc.deadSpriteWalk : null,
                                 ac != null ? ac.deadSpriteWalk : null);
        app.DeadBattle    = Pick(sc != null ? sc.deadSpriteBattle : null,
                                 ac != null ? ac.deadSpriteBattle : null);

        // Appearances built from missing configs are cached too, so a config added later appears
        // only after ClearCache.
        _cache[key] = app;
        return app;
    }

    /// <summary>便捷取头像（缺失时回退 SpriteUtil）。</summary>
    public static Sprite HeadOf(string actorId)
    {
        var app = Of(actorId);
        if (app != null && app.Head != null) return app.Head;
        // Reached when the actor id is empty (Of returns null) or neither config supplies a head.
        return SpriteUtil.GetHeadSprite(actorId);
    }

    static Sprite Pick(Sprite skinValue, Sprite baseValue) { return skinValue != null ? skinValue : baseValue; }
    static Sprite[] PickArr(Sprite[] skinValue, Sprite[] baseValue)
    {
        // An empty skin array counts as absent; for example, a skin with 0 up sprites on an actor
        // with 4 yields the actor's 4.
        return (skinValue != null && skinValue.Length > 0) ? skinValue : baseValue;
    }
}

/// <summary>解析后的平面结果（角色配置骨架 × 已戴皮肤资源，字段可能为空）。</summary>
public class ActorAppearance
{
    public Sprite Head;
    public Sprite Eye;
    public Sprite DeadWalk;
    public Sprite DeadBattle;
    public Sprite[] Up;
    public Sprite[] Down;
    public Sprite[] Left;
    public Sprite[] Right;
    public Sprite[] Battle;
    /// <summary>本角色默认皮时为 true。</summary>
    public bool IsDefaultSkin;
}
