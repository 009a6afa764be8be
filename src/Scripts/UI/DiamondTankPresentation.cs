/*
 * Recognizes three chassis ids as Diamond tanks and adjusts how they are shown: the portrait, the
 * battle model's scale and height, PvE formation offsets, the tank detail pane layout and the
 * preview framing. UpdateDetail keeps a static snapshot of each detail pane's layout, taken on its
 * first call, and restores it whenever a non-Diamond tank is shown. The PvE alignment and offset
 * helpers skip PvP, boss, world boss, remote team and story solo battles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TorsaVia.WorldBoss;
/// <summary>
/// Thunder Needle, Crimson Lance, and the Desert Lancer share one approved Diamond silhouette.
/// </summary>
public static class DiamondTankPresentation
{
    public const string ThunderId = "tank_ltcj";
    internal const string CrimsonId = "tank_xslm";
    private const string DesertId = "tank_smzz";
    private const float CrimsonBattleDrop = 0.22f;
    public static readonly string[] Ids = { DesertId, CrimsonId, ThunderId };
    /// <summary>
    /// Ids holds Desert, Crimson and Thunder in that order, so Ids[0] and Ids[1] are Desert and
    /// Crimson. Reordering Ids changes which ids this accepts.
    /// </summary>
    public static bool IsDiamond(string id)
    { return id == Ids[0] || id == Ids[1] || id == ThunderId; }
    public static Sprite Portrait(TankConfig config)
    {
        // A null config gives no sprite. Desert always uses its own approved picture. The other
        // ids try the approved vehicle picture and fall back to lookChu when that returns null.
        if (config == null) return null;
        if (config.id == DesertId) return DesertApprovedVisual.Picture;
        return ApprovedVehicleVisual.Picture(config.id) ?? config.lookChu;
    }
    internal static void ApplyBattleScale(Transform instance, string chassis)
    {
        // Only Crimson is scaled. The scale multiplies the current one, so a second call on the
        // same instance compounds it (1.26 × 1.26 ≈ 1.59).
        if (chassis != CrimsonId) return;
        var scale = instance.localScale;
        scale *= 1.26f;
        instance.localScale = scale;
    }
    internal static void PlaceBattleModel(Transform instance, string chassis)
    {
        var position = instance.localPosition;
        // Sets y outright rather than adding to it, so repeated calls are harmless, and a
        // non-Crimson model is reset to 0.
        position.y = chassis == CrimsonId ? -CrimsonBattleDrop : 0f;
        instance.localPosition = position;
    }
    internal static Vector3 BattleModelOffset(Battler unit)
    {
        // Crimson reports only the vertical world gap between its TankInstance child and the unit
        // root. It gets zero when that child is missing. Other chassis use the PveFormationOffset
        // rules.
        if (unit.tankStat?.dipanId != CrimsonId) return PveFormationOffset(unit);
        var model = unit.transform.Find("TankInstance");
        if (model != null) return Vector3.up * (model.position.y - unit.transform.position.y);
        return Vector3.zero;
    }
    internal static void AlignPveFormation(BattleManager battle)
    {
        // This guard matches the one in PveFormationOffset, so alignment and offsets apply in the
        // same battles.
        if (battle == null || BattleRules.PvpMode || BattleParam.isBoss
            || WorldBossBattle.Active || TeamBattleClient.HasRemoteMate
            || TeamBattleClient.RemoteSyncMode
            || !string.IsNullOrEmpty(BattleParam.storySoloActorId)) return;
        battle.AlignArenaThunderTanks();
    }
    internal static Vector3 PveFormationOffset(Battler unit)
    {
        if (unit == null || unit.tankStat == null || !IsDiamond(unit.tankStat.dipanId)
            || BattleRules.PvpMode || BattleParam.isBoss || WorldBossBattle.Active
            || TeamBattleClient.HasRemoteMate || TeamBattleClient.RemoteSyncMode
            || !string.IsNullOrEmpty(BattleParam.storySoloActorId)) return Vector3.zero;
        // The full world offset of the model child from the unit root, not just its height.
        var model = unit.transform.Find("TankInstance");
        return model != null ? model.position - unit.transform.position : Vector3.zero;
    }
    // The pane keeps a side-by-side split: the art half and the stat rows half.
    // DiamondTankArt is shown only while the selected tank is a Diamond chassis;
    // its aspect ratio is preserved by the image component.
    private sealed class DetailHome
    {
        public Vector2 anchorMin, anchorMax, pivot, position, size, cell;
        public GridLayoutGroup.Constraint constraint;
        public int columns;
        /// <summary>
        /// The font size of each Text under Properties, inactive ones included, as it was when the
        /// snapshot was taken.
        /// </summary>
        public readonly Dictionary<Text, int> fonts = new Dictionary<Text, int>();
    }
    // Keep the first layout snapshot of each detail pane so it can be restored
    // when a non-Diamond tank is shown.
    private static readonly Dictionary<Transform, DetailHome> detailHomes
        = new Dictionary<Transform, DetailHome>();
    public static void UpdateDetail(Transform content, TankConfig config)
    {
        var properties = content.Find("Properties") as RectTransform;
        var grid = properties != null ? properties.GetComponent<GridLayoutGroup>() : null;
        if (properties == null || grid == null) return;
        DetailHome home;
        // Only the first call for a pane records a snapshot, so later Diamond layouts never
        // overwrite the original one. Texts added afterwards are neither restored nor resized.
        if (!detailHomes.TryGetValue(content, out home))
        {
            home = new DetailHome
            {
                anchorMin = properties.anchorMin, anchorMax = properties.anchorMax,
                pivot = properties.pivot, position = properties.anchoredPosition,
                size = properties.sizeDelta, cell = grid.cellSize,
                constraint = grid.constraint, columns = grid.constraintCount
            };
            foreach (var text in properties.GetComponentsInChildren<Text>(true))
                home.fonts[text] = text.fontSize;
            detailHomes[content] = home;
        }
        var art = content.Find("DiamondTankArt");
        if (config == null || !IsDiamond(config.id))
        {
            if (art != null) art.gameObject.SetActive(false);
            properties.anchorMin = home.anchorMin; properties.anchorMax = home.anchorMax;
            properties.pivot = home.pivot; properties.anchoredPosition = home.position; properties.sizeDelta = home.size;
            grid.cellSize = home.cell; grid.constraint = home.constraint; grid.constraintCount = home.columns;
            // Destroyed Text objects compare equal to null and are skipped.
            foreach (var pair in home.fonts) if (pair.Key != null) pair.Key.fontSize = pair.Value;
            return;
        }
        if (art == null)
        {
            // Created once on first Diamond use and reused afterwards. Layer 5 is Unity's default
            // UI layer. The art sits 270 left of centre and, at 500 wide, spans x -520 to -20.
            var artObject = new GameObject("DiamondTankArt", typeof(RectTransform), typeof(Image)) { layer = 5 };
            artObject.transform.SetParent(content, false);
            art = artObject.transform;
            var artRect = (RectTransform)art;
            artRect.pivot = new Vector2(0.5f, 0.5f);
            artRect.anchorMin = artRect.anchorMax = new Vector2(0.5f, 0.5f);
            artRect.anchoredPosition = new Vector2(-270f, 0f); artRect.sizeDelta = new Vector2(500f, 280f);
            var icon = artObject.GetComponent<Image>(); icon.preserveAspect = true; icon.raycastTarget = false;
        }
        art.gameObject.SetActive(true);
        art.GetComponent<Image>().sprite = Portrait(config);
        // With a top-centre pivot at (260, 250) and a width of 520, the stat rows span x 0 to 520,
        // and y 250 down to -310. That is the right half, beside the art.
        properties.anchorMin = properties.anchorMax = new Vector2(0.5f, 0.5f);
        properties.pivot = new Vector2(0.5f, 1f);
        properties.anchoredPosition = new Vector2(260f, 250f);
        properties.sizeDelta = new Vector2(520f, 560f);
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = 2;
        // Two cards per row of the right half.
        grid.cellSize = new Vector2(260f, 80f);
        foreach (var pair in home.fonts) if (pair.Key != null) pair.Key.fontSize = 30;
    }
    /// <summary>Scales a Diamond tank down to fit the orthographic preview camera
    /// and centers it in the camera view.</summary>
    public static void FitPreview(GameObject tank, Transform previewRoot)
    {
        var config = tank != null ? tank.GetComponent<TankConfig>() : null;
        if (config == null || !IsDiamond(config.id) || previewRoot == null) return;
        var camera = previewRoot.GetComponentInChildren<Camera>(true);
        if (camera == null || !camera.orthographic) return;
        var renderers = tank.GetComponentsInChildren<SpriteRenderer>();
        // The union starts from the first renderer's bounds, because a default Bounds would drag
        // the world origin into the box.
        var bounds = new Bounds(); var any = false;
        foreach (var renderer in renderers)
            if (renderer.enabled && renderer.sprite != null)
            {
                if (!any) { bounds = renderer.bounds; any = true; }
                else bounds.Encapsulate(renderer.bounds);
            }
        // Nothing visible, or a flat box, would divide by zero below.
        if (!any || bounds.size.x <= 0f || bounds.size.y <= 0f) return;
        // A render-texture target supplies the aspect ratio whenever one is assigned.
        var aspect = camera.targetTexture != null
            ? camera.targetTexture.width / (float)camera.targetTexture.height : camera.aspect;
        // Uses 90% of the view width (2 × orthographicSize × aspect) and 86% of its height, and
        // never enlarges. For example, size 5 and aspect 16:9 give 16 / 20 = 0.8 for a 20-wide
        // tank and 8.6 / 6 ≈ 1.43 for a 6-tall one, so the scale is 0.8. Once fitted, a further
        // call computes 1.
        var scale = Mathf.Min(1f, camera.orthographicSize * 2f * aspect * 0.90f / bounds.size.x,
            camera.orthographicSize * 2f * 0.86f / bounds.size.y);
        tank.transform.localScale *= scale;
        // Re-center the scaled tank in the view at its current camera depth.
        var recentered = new Bounds(); var scaled = false;
        foreach (var renderer in renderers)
            if (renderer.enabled && renderer.sprite != null)
            {
                if (!scaled) { recentered = renderer.bounds; scaled = true; }
                else recentered.Encapsulate(renderer.bounds);
            }
        if (scaled)
        {
            // Keeps the tank's current camera depth and shifts it so the bounds centre lands on
            // the viewport centre.
            var depth = camera.WorldToViewportPoint(recentered.center).z;
            tank.transform.position += camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, depth))
                - recentered.center;
        }
    }
}
