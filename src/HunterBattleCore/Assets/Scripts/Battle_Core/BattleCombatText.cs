/*
 * Draws floating combat text over a battler: a status line built from two buff counters, a proc
 * line that briefly lists recognized proc labels, a vehicle-skin badge, and a desert blade sprite.
 * The static entry points filter ids and labels against the known proc set, then write label names
 * and an expiry time into the per-actor component that Watch provides. LateUpdate reads that
 * shared state every frame, creates the TextMeshPro children lazily, and positions and scales them
 * against the hull bounds from TryProcBounds. All timing uses Time.unscaledTime, so labels expire
 * regardless of time scale. OnDisable clears the shared state and hides every visual.
 */
using System;
using System.Collections.Generic;
using TorsaVia.WorldBoss;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class BattleCombatText : MonoBehaviour
{
    /// <summary>
    /// Ids that count as shown procs in addition to any id that AffixProc.Get resolves;
    /// ActiveProcName maps these through ProcName to validate display labels.
    /// </summary>
    private static readonly string[] activeProcIds =
    {
        BuffID.affix_tanxu, "skin_huixin", "skin_chaohui", "skin_hu_baoshang", "skin_desert_war",
        BuffID.affix_shuangdan, BuffID.affix_wangqie, BuffID.affix_zhennv, BuffID.affix_shane,
        BuffID.affix_zhongzhan, BuffID.affix_xiangong, BuffID.affix_yiliao, BuffID.affix_chaohui,
        BuffID.affix_jichou, BuffID.affix_xietong, BuffID.affix_fanji
    };

    internal static bool ActiveProc(string id)
    {
        return !string.IsNullOrEmpty(id) && (Array.IndexOf(activeProcIds, id) >= 0 || AffixProc.Get(id) != null);
    }

    internal const string DesertWarProc = "skin_desert_war";
    private const string DesertMarkerName = "漠灵垂恩";
    internal const string CrimsonProc = "skin_huixin", ThunderProc = "skin_chaohui", HuProc = "skin_hu_baoshang";
    internal const string SkinProcEvent = "vehicle-skin";

    /// <summary>
    /// Four skin ids and one affix get fixed labels, and every other id goes through
    /// StringUtil.GetNameById. Trigger treats a result equal to the id as having no name and shows
    /// nothing.
    /// </summary>
    private static string ProcName(string id)
    {
        if (id == DesertWarProc) return DesertMarkerName;
        if (id == CrimsonProc) return "会心一发";
        if (id == ThunderProc) return "超会";
        if (id == HuProc) return "爆伤";
        if (id == BuffID.affix_zhongzhan) return "终战一击";
        return StringUtil.GetNameById(id);
    }

    /// <summary>
    /// Reverse check used by ShowLabel: a label passes only if some listed id or registered affix
    /// proc produces it through ProcName. For affix entries, an entry whose ProcName equals its own
    /// id does not qualify. ProcName runs for every entry on each label checked.
    /// </summary>
    private static bool ActiveProcName(string name)
    {
        foreach (var id in activeProcIds) if (ProcName(id) == name) return true;
        foreach (var entry in AffixProc.All)
            if (entry != null && ProcName(entry.id) == name && name != entry.id) return true;
        return false;
    }

    private Battler actor;
    private TextMeshPro status;
    private TextMeshPro proc;
    private BattleSkinBadge skinBadge;
    private SpriteRenderer desertBlade;
    private WbVehicleSkin visibleSkin;
    private TankStat skinTank;
    private float nextSkinCheck;
    private readonly HashSet<string> names = new HashSet<string>();
    /// <summary>
    /// until ends the proc label window and superUntil ends the blue highlight. The two scale
    /// fields hold the world scale Layout last computed for each text.
    /// </summary>
    private float until, superUntil, statusScale = 0.45f, procScale = 0.45f;

    /// <summary>
    /// Keeps one component per battler, adding it on first use and rebinding actor on every call; a
    /// null actor gives null.
    /// </summary>
    public static BattleCombatText Watch(Battler actor)
    {
        if (actor == null) return null;
        var text = actor.GetComponent<BattleCombatText>();
        if (text == null) text = actor.gameObject.AddComponent<BattleCombatText>();
        text.actor = actor;
        return text;
    }

    public static bool Mechanical(Battler actor)
    {
        return actor != null && (actor.tankStat != null ||
            (actor.enemyConfig != null && (actor.enemyConfig.battlerType == BattlerType.Mechanical || actor.enemyConfig.battlerType == BattlerType.Tank)));
    }

    public static void Trigger(Battler actor, string id)
    {
        // Dead actors and ids outside the proc set are ignored before any name lookup.
        if (actor == null || actor.GetHp() <= 0 || !ActiveProc(id)) return;
        var name = ProcName(id);
        if (string.IsNullOrEmpty(name) || name == id) return;
        // The arena record uses a separate label for HuProc; every other proc records its display
        // name.
        if (BattleRules.LocalArena) HunterArenaPreview.RecordProc(actor, id == HuProc ? "HU光爆" : name);
        ShowLabel(actor, name);
    }

    /// <summary>
    /// Sets superUntil 1.15 s ahead so LateUpdate colors that label blue. The component is only
    /// looked up here, so the highlight is skipped when Trigger showed nothing and no component
    /// exists yet.
    /// </summary>
    public static void SuperCritical(Battler actor)
    {
        Trigger(actor, ThunderProc);
        var text = actor != null ? actor.GetComponent<BattleCombatText>() : null;
        if (text != null) text.superUntil = Time.unscaledTime + 1.15f;
    }

    /// <summary>
    /// Plays the skin proc, then logs a Buff event tagged SkinProcEvent only in the local arena
    /// with the engine probe; the turn is 0 when no BattleManager exists.
    /// </summary>
    internal static void TriggerVehicleSkin(Battler actor, string id)
    {
        ReplayVehicleSkin(actor, id);
        if (actor != null && BattleRules.LocalArena && HunterArenaPreview.UsesEngineProbe)
            BattleEventLog.Add(new BattleEvent { kind = BattleEventKind.Buff, turn = BattleManager.GetInstance()?.turnNum ?? 0,
                fromUnit = BattleUnitId.KeyOf(actor), actionId = id, note = SkinProcEvent });
    }

    /// <summary>
    /// Only the thunder, crimson and hu skin ids react here; the desert war id and all other ids do
    /// nothing.
    /// </summary>
    internal static void ReplayVehicleSkin(Battler actor, string id)
    {
        if (id == ThunderProc) SuperCritical(actor);
        else if (id == CrimsonProc || id == HuProc) Trigger(actor, id);
    }

    /// <summary>
    /// Joins with the same " / " separator that ShowLabel splits on, so the result can be passed
    /// back in. Returns null once the window has expired.
    /// </summary>
    public static string Recent(Battler actor)
    {
        var text = actor != null ? actor.GetComponent<BattleCombatText>() : null;
        return text != null && Time.unscaledTime < text.until ? string.Join(" / ", text.names) : null;
    }

    public static void ShowLabel(Battler actor, string name)
    {
        // Names longer than 128 characters are rejected before splitting.
        if (actor == null || actor.GetHp() <= 0 || string.IsNullOrEmpty(name) || name.Length > 128) return;
        var labels = new List<string>();
        // A compound name is split into parts, and each part is kept only if it is not hidden and
        // ActiveProcName recognizes it. For example, "X / Y" with Y hidden keeps only X.
        foreach (var part in name.Split(new[] { " / " }, StringSplitOptions.RemoveEmptyEntries))
        {
            var label = part.Trim();
            if (label.Length > 0 && !HiddenProcLabel(label) && ActiveProcName(label)) labels.Add(label);
        }
        if (labels.Count == 0) return;
        var text = Watch(actor);
        // An expired window drops the old labels. Otherwise new labels merge into the set, where
        // duplicates collapse, and the window restarts at 1.15 s, so rapid procs stay visible
        // together.
        if (Time.unscaledTime >= text.until) text.names.Clear();
        foreach (var label in labels) text.names.Add(label);
        text.until = Time.unscaledTime + 1.15f;
    }

    private static bool HiddenProcLabel(string label)
    {
        return label == "词条触发" || HiddenSkillLabel(label, "电光石火") || HiddenSkillLabel(label, "电光火石");
    }

    private static bool HiddenSkillLabel(string label, string skill)
    {
        // Ordinal match: for skill S this hides "S", "S+2" and S with the "·极" suffix, but not
        // "S2".
        return label == skill || label.StartsWith(skill + "+", StringComparison.Ordinal) || label == skill + "·极";
    }

    /// <summary>
    /// Returns after unchanged and triggers id only when the value changed, so a caller can wrap an
    /// assignment inline.
    /// </summary>
    public static int Changed(Battler actor, string id, int before, int after)
    {
        if (before != after) Trigger(actor, id);
        return after;
    }

    /// <summary>
    /// Intensity is clamped to 1..5, so 8 shows as x5. The second buff appears only on mechanical
    /// actors, on its own line. A null or dead actor gives an empty string.
    /// </summary>
    public static string Status(Battler actor)
    {
        if (actor == null || actor.GetHp() <= 0) return "";
        var crack = actor.GetBuffNum(BuffID.zhongGangdan);
        var loose = actor.GetBuffNum(BuffID.ningsong);
        var text = crack != null && crack.turnLeft > 0 && crack.intensity > 0 ? "破防x" + Mathf.Clamp(crack.intensity, 1, 5) : "";
        if (loose != null && loose.turnLeft > 0 && Mechanical(actor)) text += (text.Length > 0 ? "\n" : "") + "拧松";
        return text;
    }

    /// <summary>
    /// The 0.045 scale is provisional, because Layout overwrites localScale every frame. Sorting
    /// order 210 matches the blade sprite.
    /// </summary>
    private TextMeshPro Make(string name, Color color)
    {
        var item = new GameObject(name);
        item.layer = gameObject.layer;
        item.transform.SetParent(transform, false);
        var text = item.AddComponent<TextMeshPro>();
        text.font = Resources.Load<TMP_FontAsset>("Fonts/FMM1_凤凰点阵体 SDF");
        text.richText = false;
        text.fontSize = 10f;
        text.alignment = TextAlignmentOptions.Center;
        text.enableWordWrapping = false;
        text.overflowMode = TextOverflowModes.Overflow;
        text.raycastTarget = false;
        text.color = color;
        item.transform.localScale = Vector3.one * 0.045f;
        item.GetComponent<MeshRenderer>().sortingOrder = 210;
        return text;
    }

    private void Awake()
    {
        BattleSkinBadge.RemoveInherited(transform);
    }

    private void LateUpdate()
    {
        // Covers a component added without Watch by falling back to the sibling Battler.
        if (actor == null) actor = GetComponent<Battler>();
        UpdateSkinBadge();
        var statusText = Status(actor);
        // Proc labels show only inside the window and while the actor is alive, one label per
        // line.
        var procText = Time.unscaledTime < until && actor != null && actor.GetHp() > 0 ? string.Join("\n", names) : "";
        // Text children are created on the first non-empty text and kept afterwards; Layout hides
        // them by setting empty text.
        if (status == null && statusText.Length > 0) status = Make("CombatStatus", new Color(1f, 0.65f, 0.2f));
        if (proc == null && procText.Length > 0)
        {
            proc = Make("CombatAffix", new Color(1f, .12f, .12f));
            // Only the proc text enables rich text, which the color tags inserted below require.
            proc.richText = true;
            proc.outlineColor = Color.black;
            proc.outlineWidth = .12f;
        }
        var model = actor != null ? actor.GetDefAnimPos(false) : transform.position;
        if (status != null) Layout(status, statusText, model + new Vector3(0f, .7f, -.15f), ref statusScale);
        if (proc != null)
        {
            // The color tag is applied after joining and only while superUntil is in the future.
            if (Time.unscaledTime < superUntil) procText = procText.Replace("超会", "<color=#3FA9FF>超会</color>");
            var has = TryProcBounds(out var bounds);
            Vector3 position = has ? bounds.center + new Vector3(0, 0, -.15f) : model + new Vector3(0, 0, -.15f);
            // The desert marker is colored, the blade is placed on the left, the text shifts right
            // by 11% of hull width, and the fit width shrinks to 78%. Example: hull width 2 puts
            // the blade 0.76 left of center and moves the text 0.22 right. Without bounds, width
            // defaults to 1.4 and Layout receives no body.
            if (procText.Contains(DesertMarkerName))
            {
                procText = procText.Replace(DesertMarkerName, "<color=#FFBE67>漠灵垂恩</color>");
                float hullWidth = has ? bounds.size.x : 1.4f;
                PlaceDesertBlade(position, hullWidth);
                position.x += hullWidth * .11f;
                bounds.size = new Vector3(bounds.size.x * .78f, bounds.size.y, bounds.size.z);
            }
            else if (desertBlade != null) desertBlade.enabled = false;
            Layout(proc, procText, position, ref procScale, true, has ? bounds : (Bounds?)null);
        }
    }

    /// <summary>
    /// If the blade sprite resource is missing, nothing is shown and the load is retried on the
    /// next call.
    /// </summary>
    private void PlaceDesertBlade(Vector3 center, float hullWidth)
    {
        if (desertBlade == null)
        {
            var asset = Resources.Load<Sprite>("VehicleSkins/DesertWarBlade");
            if (asset == null) return;
            var item = new GameObject("Desert War Blade", typeof(SpriteRenderer));
            item.layer = gameObject.layer;
            item.transform.SetParent(transform, false);
            desertBlade = item.GetComponent<SpriteRenderer>();
            desertBlade.sprite = asset;
            desertBlade.sortingOrder = 210;
        }
        // World width is 21% of hull width, capped at 0.4; hull 1.4 gives 0.294. Dividing by the
        // parent's lossy scale keeps that world size under scaled parents.
        float width = Mathf.Min(.4f, hullWidth * .21f), parent = transform.lossyScale.x, scale = width / desertBlade.sprite.bounds.size.x;
        desertBlade.transform.SetPositionAndRotation(center - Vector3.right * hullWidth * .38f, Quaternion.identity);
        desertBlade.transform.localScale = new Vector3(scale / parent, scale / transform.lossyScale.y, scale);
        desertBlade.enabled = true;
    }

    private void UpdateSkinBadge()
    {
        // Headless runs with no graphics device skip badge work.
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
        // Clearing the cache forces an immediate skin lookup once the actor is valid again.
        if (actor == null || actor.tankStat == null || actor.GetHp() <= 0)
        {
            visibleSkin = null;
            skinTank = null;
            nextSkinCheck = 0f;
            skinBadge?.Hide();
            return;
        }
        // The skin lookup is refreshed when the tankStat instance changes, or every 0.12 s
        // otherwise.
        if (!ReferenceEquals(skinTank, actor.tankStat) || Time.unscaledTime >= nextSkinCheck)
        {
            skinTank = actor.tankStat;
            visibleSkin = WorldBossVehicleSkins.For(actor);
            nextSkinCheck = Time.unscaledTime + .12f;
        }
        var hull = actor.tankStat != null ?
            transform.Find("TankInstance") : null;
        if (visibleSkin == null || visibleSkin.star < 1 || visibleSkin.star > 7 ||
            !WorldBossVehicleSkins.CanMerge(visibleSkin.family) || hull == null ||
            !hull.gameObject.activeInHierarchy || !TryProcBounds(out var bounds))
        {
            skinBadge?.Hide();
            return;
        }
        // Chassis "no6" without an ApprovedVehicleVisual gets a badge width of 56% of the hull
        // bounds.
        if (actor.tankStat.dipanId == "no6" && hull.GetComponent<ApprovedVehicleVisual>() == null)
            bounds.size = new Vector3(bounds.size.x * .56f, bounds.size.y, bounds.size.z);
        if (skinBadge == null) skinBadge = new BattleSkinBadge(transform);
        skinBadge.Show(bounds, visibleSkin.star, visibleSkin.family == "desert", actor.battlerTeam == BattlerTeam.Enemy);
    }

    /// <summary>
    /// Prefers the approved visual's hull bounds and falls back to sprite bounds.
    /// </summary>
    private bool TryProcBounds(out Bounds bounds)
    {
        var hull = actor != null && actor.tankStat != null ? transform.Find("TankInstance") : null;
        var approved = hull != null ? hull.GetComponent<ApprovedVehicleVisual>() : null;
        if (approved != null && approved.TryGetHullBounds(out bounds)) return true;
        return TryModelBounds(out bounds);
    }

    /// <summary>
    /// Search order: the union of visible parts under an active desert body, then the hull's own
    /// renderer, then the union of all enabled child sprites. Sizes of 0.01 or less count as
    /// failure. Non-tank actors search their own transform.
    /// </summary>
    private bool TryModelBounds(out Bounds bounds)
    {
        bounds = default;
        var hull = actor != null && actor.tankStat != null ? transform.Find("TankInstance") : transform;
        if (hull == null) return false;
        var desert = hull.Find("ApprovedDesertBody");
        if (desert != null && desert.gameObject.activeInHierarchy)
        {
            bool seen = false;
            foreach (var part in desert.GetComponentsInChildren<SpriteRenderer>())
            {
                if (!part.enabled || part.sprite == null ||
                    !part.gameObject.activeInHierarchy) continue;
                var partBounds = DesertApprovedVisual.VisibleBounds(part);
                if (!seen)
                {
                    bounds = partBounds;
                    seen = true;
                }
                else bounds.Encapsulate(partBounds);
            }
            // A desert body with no visible parts falls through to the generic search.
            if (seen) return bounds.size.x > .01f && bounds.size.y > .01f;
        }
        var renderer = hull.GetComponent<SpriteRenderer>();
        if (renderer == null || !renderer.enabled || renderer.sprite == null)
        {
            bool seen = false;
            foreach (var part in hull.GetComponentsInChildren<SpriteRenderer>())
            {
                if (!part.enabled || part.sprite == null ||
                    !part.gameObject.activeInHierarchy) continue;
                var partBounds = DesertApprovedVisual.VisibleBounds(part);
                if (!seen)
                {
                    bounds = partBounds;
                    seen = true;
                }
                else bounds.Encapsulate(partBounds);
            }
            return seen && bounds.size.x > .01f && bounds.size.y > .01f;
        }
        bounds = renderer.bounds;
        // For chassis "tank_smzz", the renderer bounds are cropped to a fixed fractional
        // rectangle.
        if (actor != null && actor.tankStat != null && actor.tankStat.dipanId == "tank_smzz")
        {
            var cropped = new Rect(.19058296f, .3726415f, .56726456f, .5754717f);
            // XOR makes a flip combined with a negative scale cancel out. When mirrored, the x
            // span 0.19..0.758 becomes 0.242..0.81.
            if (renderer.flipX ^ renderer.transform.lossyScale.x < 0) cropped.x = 1f - cropped.xMax;
            if (renderer.flipY ^ renderer.transform.lossyScale.y < 0) cropped.y = 1f - cropped.yMax;
            Vector3 start = bounds.min, size = bounds.size;
            bounds.SetMinMax(start + new Vector3(cropped.xMin * size.x, cropped.yMin * size.y, 0),
                start + new Vector3(cropped.xMax * size.x, cropped.yMax * size.y, size.z));
        }
        return bounds.size.x > .01f && bounds.size.y > .01f;
    }

    /// <summary>
    /// Scale is recomputed only when the text changes: the target is 0.38 world height per line for
    /// the proc text and 0.24 for status. Example: two lines with a text height of 20 give
    /// 0.38*2/20 = 0.038. Proc text with a body is then capped to 90% of the body width and 85% of
    /// its height, and recentered on its scaled text bounds.
    /// </summary>
    private void Layout(TextMeshPro text, string label, Vector3 position, ref float worldScale, bool affix = false, Bounds? body = null)
    {
        if (text.text != label)
        {
            text.text = label;
            if (label.Length > 0)
            {
                text.ForceMeshUpdate();
                float height = text.textBounds.size.y;
                if (height > 0.00001f) worldScale = (affix ? .38f : .24f) * Mathf.Max(1, text.textInfo.lineCount) / height;
            }
        }
        float fit = worldScale;
        if (affix && body.HasValue && label.Length > 0)
        {
            var box = text.textBounds.size;
            if (box.x > .00001f) fit = Mathf.Min(fit, body.Value.size.x * .9f / box.x);
            if (box.y > .00001f) fit = Mathf.Min(fit, body.Value.size.y * .85f / box.y);
            position -= new Vector3(text.textBounds.center.x * fit, text.textBounds.center.y * fit, 0f);
        }
        text.transform.position = position;
        text.transform.rotation = Quaternion.identity;
        var parent = transform.lossyScale;
        // Keeping the sign of the parent's x makes a mirrored parent still produce readable,
        // unmirrored text; near-zero parent scales fall back to avoid dividing by zero.
        float safeParentX = Mathf.Abs(parent.x) > .001f ? parent.x : 1f;
        text.transform.localScale = new Vector3(fit / safeParentX, fit / Mathf.Max(.001f, Mathf.Abs(parent.y)), fit);
    }

    /// <summary>
    /// Resets the shared state and hides every visual, so re-enabling never shows stale labels.
    /// </summary>
    private void OnDisable()
    {
        names.Clear();
        until = superUntil = 0f;
        if (status != null) status.text = "";
        if (proc != null) proc.text = "";
        if (desertBlade != null) desertBlade.enabled = false;
        visibleSkin = null;
        skinTank = null;
        nextSkinCheck = 0f;
        skinBadge?.Hide();
    }
}
