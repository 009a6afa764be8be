/*
 * Builds a tile-grid scene from a JSON layout, both in the editor and at play time. Build
 * deserializes the layout, cuts the atlas into 32-pixel tiles, paints a floor tilemap and a
 * collision-only wall tilemap, and creates anchor, portal and actor objects under one generated
 * root. At play time RefreshMission reads GuanghuanTowerMission flags to show, hide or place
 * actors, starts at most one escape walk per enable cycle, and repaints the outside rubble area
 * once. Walks go through MoveActor, which the escape and guide coroutines chain with yield return.
 * Sprites and tiles made at runtime are collected in transientAssets and destroyed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>光环大楼 JSON 场景生成器。</summary>
[ExecuteAlways]
public sealed class GuanghuanTowerMap : MonoBehaviour
{
    /// <summary>
    /// JSON layout source; Build does nothing while this or the atlas is unassigned.
    /// </summary>
    public TextAsset layout;
    public Texture2D atlasTexture;
    /// <summary>
    /// Deserialized layout. cells and walkable are row-major arrays of width*height entries,
    /// indexed as row * width + col, with row 0 at the top.
    /// </summary>
    private GuanghuanLayout data;
    /// <summary>
    /// Root of everything Build creates; a non-null value makes Build return at once, so repeated
    /// enables never duplicate the grid.
    /// </summary>
    private Transform generated;
    private Tilemap floor;
    /// <summary>
    /// One-shot guard so the rubble repaint in RefreshMission runs only once per component
    /// instance.
    /// </summary>
    private bool rubbleApplied;
    /// <summary>
    /// One-shot guard for starting an escape coroutine; OnDisable clears it so a later enable can
    /// start the walk again.
    /// </summary>
    private bool escapeStarted;
    /// <summary>
    /// Set when RunOutsideEscape finishes; until then Update never checks the blast zone.
    /// </summary>
    private bool escapeReady;
    /// <summary>
    /// Keeps zima_exit visible during the 1F walk, even after the planted flag changes mid-walk.
    /// </summary>
    private bool insideEscapeRunning;
    /// <summary>
    /// Kind of the guide that is walking out right now; RefreshMission keeps that guide active
    /// whatever the flags say.
    /// </summary>
    private string movingGuide;
    /// <summary>
    /// Runtime sprites and tiles that no asset owns; OnDestroy frees them.
    /// </summary>
    private readonly List<UnityEngine.Object> transientAssets = new List<UnityEngine.Object>();
    /// <summary>
    /// Generated actor objects keyed by kind; if two actors share a kind, the later one replaces
    /// the earlier one here.
    /// </summary>
    private readonly Dictionary<string, GameObject> actors = new Dictionary<string, GameObject>();

    public GuanghuanLayout Layout => data;

    private void OnEnable()
    {
        // Generation happens on enable, so the grid exists before Start or RefreshMission reads
        // actors.
        if (generated == null) Build();
        if (Application.isPlaying && data != null && GameManager.GetInstance() != null)
        {
            // Because OnDisable cleared the escape guards, this refresh can restart an escape walk
            // after a re-enable.
            RefreshMission();
        }
    }

    private void OnDisable()
    {
        // Clearing these flags means the next enable starts from a clean state: no guide is held
        // visible and no escape counts as started.
        movingGuide = null;
        escapeStarted = false;
        escapeReady = false;
        insideEscapeRunning = false;
    }

    private IEnumerator Start()
    {
        // Runs only in play mode with a layout and a GameManager; otherwise the coroutine ends at
        // once.
        if (!Application.isPlaying || data == null || GameManager.GetInstance() == null) yield break;
        GuanghuanTowerMission.RegisterContent();
        // The two null yields put the refresh and position repair two frames after content
        // registration.
        yield return null;
        yield return null;
        RefreshMission();
        RestoreOutsideFloorPosition();
        // The introduction plays only on the 1F map, and Start waits for it as a nested coroutine.
        if (data.mapId == "光环大楼1F")
        {
            yield return GuanghuanTowerMission.PlayIntroduction();
        }
    }

    /// <summary>确保主角站在外景中可行走且可到达的位置。</summary>
    public bool RestoreOutsideFloorPosition()
    {
        // Applies only to the outside map before ghl-clear is set; in every other case the player
        // is left where they are.
        if (!Application.isPlaying || data == null || data.mapId != "光环大楼外部" ||
            GuanghuanTowerMission.Flag("ghl-clear") == 1)
        {
            return false;
        }
        GameManager manager = GameManager.GetInstance();
        if (manager == null || manager.player == null || manager.activeGameSceneId != data.mapId) return false;
        // Converts the player's world position to grid cells; for example local (3.4, -7.2) gives
        // col 3, row 7.
        Vector3 local = transform.InverseTransformPoint(manager.player.transform.position);
        int col = Mathf.FloorToInt(local.x), row = Mathf.FloorToInt(-local.y);
        // If the player already stands on a walkable cell inside the map, nothing moves.
        if (col >= 0 && col < data.width && row >= 0 && row < data.height && data.walkable[row * data.width + col]) return false;
        // Portal and actor cells are excluded so the player is never placed on a trigger or an
        // NPC.
        var reserved = new HashSet<Vector2Int>();
        foreach (GuanghuanPortal portal in data.portals) reserved.Add(new Vector2Int(portal.col, portal.row));
        foreach (GuanghuanActor actor in data.actors) reserved.Add(new Vector2Int(actor.col, actor.row));
        var reachable = new HashSet<Vector2Int>();
        var queue = new Queue<Vector2Int>();
        // The flood fill is seeded from every walkable, unreserved anchor cell, so "reachable"
        // means connected to a teleport end point.
        foreach (GuanghuanAnchor anchor in data.anchors)
        {
            var cell = new Vector2Int(anchor.col, anchor.row);
            if (!reserved.Contains(cell) && data.walkable[cell.y * data.width + cell.x] && reachable.Add(cell)) queue.Enqueue(cell);
        }
        // Breadth-first flood over four neighbours that stays inside the grid and on walkable,
        // unreserved cells.
        while (queue.Count > 0)
        {
            Vector2Int cell = queue.Dequeue();
            foreach (Vector2Int step in new[] { Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right })
            {
                Vector2Int next = cell + step;
                if (next.x >= 0 && next.x < data.width && next.y >= 0 && next.y < data.height &&
                    !reserved.Contains(next) && data.walkable[next.y * data.width + next.x] && reachable.Add(next)) queue.Enqueue(next);
            }
        }
        // Picks the reachable cell whose centre is nearest to the player by squared distance; ties
        // keep the first cell in row-major order.
        float best = float.PositiveInfinity;
        Vector2Int candidate = new Vector2Int(-1, -1);
        for (int y = 0; y < data.height; y++) for (int x = 0; x < data.width; x++)
        {
            var cell = new Vector2Int(x, y);
            if (!reachable.Contains(cell)) continue;
            float distance = ((Vector2)(new Vector3(x + 0.5f, -y - 0.5f, 0) - local)).sqrMagnitude;
            if (distance < best) { best = distance; candidate = cell; }
        }
        // With no anchor reachable at all, the method reports failure and leaves the player in
        // place.
        if (candidate.x < 0) return false;
        // Teleports to the centre of the chosen cell at z = -1, then stores and saves the new
        // position.
        manager.OnTPSameScene(transform.TransformPoint(new Vector3(candidate.x + 0.5f, -candidate.y - 0.5f, -1)));
        PositionSync.Apply(SaveManager.GetSavePlayer());
        SaveManager.Save();
        return true;
    }

    private void Update()
    {
        // The blast trigger is checked only on the outside map, after the escape walk has finished
        // and before ghl-clear.
        if (!Application.isPlaying || data == null || data.mapId != "光环大楼外部" || !escapeReady ||
            GuanghuanTowerMission.Flag("ghl-clear") == 1) return;
        GameManager manager = GameManager.GetInstance();
        if (manager == null || manager.player == null || manager.activeGameSceneId != data.mapId) return;
        MenuPanel menu = MenuPanel.GetInstance();
        // Paused games, running stories and an open menu suppress the trigger.
        if (manager.isPause || StoryHelper.GetInstance().isStorying || (menu != null && menu.gameObject.activeInHierarchy)) return;
        Vector3 local = transform.InverseTransformPoint(manager.player.transform.position);
        // The zone is local x 10 to 16 at or below y -38.5, which is the centre line of row 38 and
        // the rows beneath it.
        if (local.x >= 10f && local.x <= 16f && local.y <= -38.5f) GuanghuanTowerMission.TriggerBlastOutside();
    }

    public void Build()
    {
        // Returns early when inputs are missing or the grid was already built.
        if (layout == null || atlasTexture == null || generated != null) return;
        data = JsonConvert.DeserializeObject<GuanghuanLayout>(layout.text);
        // Arrays that don't match width*height stop generation with an exception before anything
        // is created.
        if (data == null || data.cells == null || data.cells.Length != data.width * data.height ||
            data.walkable == null || data.walkable.Length != data.cells.Length)
            throw new InvalidOperationException("光环大楼地图数据不完整：" + layout.name);
        var root = new GameObject("GHL_Generated"); root.transform.SetParent(transform, false);
        // Edit-mode previews are kept out of the saved scene.
        if (!Application.isPlaying) root.hideFlags = HideFlags.DontSaveInEditor;
        generated = root.transform;
        var gridObject = new GameObject("Grid", typeof(Grid)); gridObject.transform.SetParent(generated, false);
        floor = CreateTilemap(gridObject.transform, "Floor", false);
        Tilemap wall = CreateTilemap(gridObject.transform, "Wall", true);
        var tiles = new Tile[data.tileCount];
        for (int i = 0; i < tiles.Length; i++)
        {
            // Tile i lies at atlas column i % atlasColumns and row i / atlasColumns counted from
            // the top. Texture rects start at the bottom, hence height - (row + 1) * 32; with 8
            // columns, tile 10 is at x 64, y height - 64.
            Rect source = new Rect(i % data.atlasColumns * 32,
                atlasTexture.height - (i / data.atlasColumns + 1) * 32,
                32, 32);
            // 32 pixels per unit makes each tile exactly one grid cell.
            var sprite = Sprite.Create(atlasTexture, source, new Vector2(0.5f, 0.5f), 32);
            Tile tile = ScriptableObject.CreateInstance<Tile>();
            tile.sprite = sprite; tile.colliderType = Tile.ColliderType.None;
            transientAssets.Add(sprite); transientAssets.Add(tile); tiles[i] = tile;
        }
        // The blocked tile has no sprite, only a grid collider, so walls stay invisible and the
        // floor shows through.
        Tile blocked = ScriptableObject.CreateInstance<Tile>();
        blocked.colliderType = Tile.ColliderType.Grid;
        transientAssets.Add(blocked);
        // The loop runs one cell past every edge, so the map is enclosed by a ring of blocked
        // cells.
        for (int y = -1; y <= data.height; y++) for (int x = -1; x <= data.width; x++)
        {
            // Rows grow downward, so row y maps to tilemap cell -y-1; this matches the -row-0.5
            // centres used by CreateAt.
            Vector3Int cell = new Vector3Int(x, -y - 1, 0);
            if (x < 0 || y < 0 || x >= data.width || y >= data.height)
            {
                wall.SetTile(cell, blocked);
                continue;
            }
            int index = y * data.width + x;
            // A cell index outside the tile range aborts the build.
            if (data.cells[index] < 0 || data.cells[index] >= tiles.Length)
                throw new InvalidOperationException("光环大楼图块索引越界");
            floor.SetTile(cell, tiles[data.cells[index]]);
            if (!data.walkable[index]) wall.SetTile(cell, blocked);
        }
        GameSceneControl control = GetComponent<GameSceneControl>();
        if (control != null) control.flashObjs = new List<GameObject> { floor.gameObject };
        foreach (GuanghuanAnchor anchor in data.anchors)
        {
            GameObject point = CreateAt(anchor.id, anchor.col, anchor.row);
            // Anchors become teleport end points on layer 11.
            point.tag = "TP_END"; point.layer = 11;
        }
        foreach (GuanghuanPortal portal in data.portals)
        {
            GameObject point = CreateAt(portal.id, portal.col, portal.row);
            bool returnPortal = portal.id == "world-return" || portal.id == "opened-road";
            bool towerExit = data.mapId == "光环大楼外部" && portal.id == "portal-4";
            // Lift portals go on layer 17 and every other portal on layer 21.
            point.layer = portal.kind == "lift" ? 17 : 21;
            var collider = point.AddComponent<BoxCollider2D>();
            // 大地图返回点需覆盖整个大门，与其他室内出入口的单格交互区保持一致。
            collider.size = new Vector2(returnPortal ? 2.85f : (towerExit ? 1.85f : 0.85f), 0.85f);
            if (towerExit) collider.offset = new Vector2(-0.5f, 0);
            collider.isTrigger = true;
            GuanghuanInteraction interaction = point.AddComponent<GuanghuanInteraction>();
            interaction.map = this; interaction.portal = portal; interaction.kind = "portal";
            string label = PortalCaption(portal);
            Vector3 markerPosition = new Vector3(0, 1.1f, -2f);
            // Stair portals between numbered floors put their marker to the right when going up
            // and to the left when going down; for example a portal on 3F to 21F puts it at x 1.1.
            if (TryFloor(portal.targetMap, out int targetFloor) && data.mapId != "光环大楼外部" && portal.kind != "lift")
            {
                TryFloor(data.mapId, out int currentFloor);
                markerPosition = new Vector3(targetFloor > currentFloor ? 1.1f : -1.1f, 0.6f, -2);
            }
            // Per-portal nudges that override the default or floor-based marker offset.
            if (portal.id == "computer-window") markerPosition = new Vector3(0.6f, 0.75f, -2);
            if (data.mapId == "光环大楼3F" && portal.id == "portal-3") markerPosition.x = -0.5f;
            if (data.mapId == "光环大楼3F" && portal.id == "portal-4") markerPosition.x = 0.5f;
            if (data.mapId == "光环大楼外部" && portal.id == "portal-1") markerPosition.x = -0.5f;
            if (data.mapId == "光环大楼外部" && portal.id == "portal-2") markerPosition.x = 0.5f;
            // Marker returns at once in play mode, so these labels exist only in the editor.
            Marker(point.transform, "入口指示-" + portal.id, markerPosition, label, point.transform);
        }
        foreach (GuanghuanActor actor in data.actors) CreateActor(actor);
        if (data.mapId == "光环大楼3F")
        {
            GameObject computer;
            Marker(generated, "供电电脑提示", new Vector3(5.5f, -1.7f, -2), "电脑",
                actors.TryGetValue("computer", out computer) ? computer.transform : null);
        }
    }

    /// <summary>
    /// Parses floor numbers from ids: "光环大楼21F" loses the prefix and "F" and gives 21. Ids without
    /// the prefix and trailing F, like the outside map, return false with number 0.
    /// </summary>
    private static bool TryFloor(string mapId, out int number)
    {
        number = 0;
        return mapId != null && mapId.StartsWith("光环大楼") && mapId.EndsWith("F") && int.TryParse(
            mapId.Replace("光环大楼", "").Replace("F", ""), out number);
    }

    /// <summary>
    /// The order matters: fixed ids win first, then lifts, then exits to the outside, then floor
    /// comparisons. For example a portal on 1F to 3F reads "↑ 3楼". Portals from a map without a
    /// floor number fall back to id-based names.
    /// </summary>
    public string PortalCaption(GuanghuanPortal portal)
    {
        if (portal.id == "world-return") return "↓ 大地图";
        if (portal.id == "opened-road") return "↑ 对岸";
        if (portal.kind == "lift") return "电梯";
        if (portal.id == "computer-window") return "← 出窗";
        if (portal.targetMap == "光环大楼外部")
        {
            if (data.mapId == "光环大楼1F") return "↓ 出口";
            if (data.mapId == "光环大楼3F" && portal.id == "portal-3") return "↓ 西窗";
            if (data.mapId == "光环大楼3F" && portal.id == "portal-4") return "↓ 东窗";
            return "↓ 出窗";
        }
        if (TryFloor(portal.targetMap, out int target))
        {
            if (TryFloor(data.mapId, out int current)) return (target > current ? "↑ " : "↓ ") + target + "楼";
            if (portal.id == "portal-0") return "供电房";
            if (portal.id == "portal-1") return "西窗";
            if (portal.id == "portal-2") return "东窗";
            return target + "楼入口";
        }
        return "出入口";
    }

    private Font NavigationFont() => Resources.Load<Font>("Fonts/FMM1_VonwaonBitmap-Regular");

    private void Marker(Transform parent, string objectName, Vector3 position, string caption, Transform proximityAnchor = null)
    {
        // Markers are editor-only guides; at play time nothing is created.
        if (Application.isPlaying) return;
        var marker = new GameObject(objectName, typeof(RectTransform), typeof(Canvas));
        marker.transform.SetParent(parent, false);
        marker.transform.localPosition = position;
        // A scale of 1/32 makes 32 canvas units equal one world unit, matching the tile size.
        marker.transform.localScale = Vector3.one / 32f;
        RectTransform root = marker.GetComponent<RectTransform>();
        root.sizeDelta = new Vector2(90, 28);
        Canvas canvas = marker.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.sortingOrder = 100;
        canvas.enabled = !Application.isPlaying;
        var backdrop = new GameObject("指示底板", typeof(RectTransform), typeof(Image));
        backdrop.transform.SetParent(marker.transform, false);
        RectTransform panel = backdrop.GetComponent<RectTransform>();
        panel.anchorMin = Vector2.zero;
        panel.anchorMax = Vector2.one;
        panel.offsetMin = panel.offsetMax = Vector2.zero;
        Image image = backdrop.GetComponent<Image>();
        image.color = new Color(0, 0, 0, 0.9f);
        image.raycastTarget = false;
        var text = new GameObject("指示文字", typeof(RectTransform), typeof(Text));
        text.transform.SetParent(marker.transform, false);
        RectTransform textFrame = text.GetComponent<RectTransform>();
        textFrame.anchorMin = Vector2.zero;
        textFrame.anchorMax = Vector2.one;
        textFrame.offsetMin = new Vector2(4, 2);
        textFrame.offsetMax = new Vector2(-4, -2);
        Text label = text.GetComponent<Text>();
        label.font = NavigationFont();
        label.text = caption;
        label.fontSize = 16;
        label.alignment = TextAnchor.MiddleCenter;
        label.color = Color.white;
        label.raycastTarget = false;
        label.horizontalOverflow = HorizontalWrapMode.Overflow;
        // The width is fitted to the text plus 12 units of padding, never narrower than 48; for
        // example a preferred width of 50 gives 62.
        root.sizeDelta = new Vector2(Mathf.Max(48, Mathf.Ceil(label.preferredWidth + 12)), 28);
    }

    private Tilemap CreateTilemap(Transform parent, string objectName, bool collision)
    {
        var child = new GameObject(objectName, typeof(Tilemap)); child.transform.SetParent(parent, false);
        Tilemap map = child.GetComponent<Tilemap>();
        if (collision)
        {
            // The collision map goes on layer 6 and has no renderer, so only its colliders matter.
            child.layer = 6;
            child.AddComponent<TilemapCollider2D>();
        }
        else
        {
            TilemapRenderer renderer = child.AddComponent<TilemapRenderer>();
            // The floor draws at order -20, below the actor sprites at 20.
            renderer.sortingOrder = -20;
            renderer.mode = TilemapRenderer.Mode.Individual;
        }
        return map;
    }

    private GameObject CreateAt(string objectName, int col, int row)
    {
        var obj = new GameObject(objectName); obj.transform.SetParent(generated, false);
        // Cell (col, row) maps to the cell centre (col + 0.5, -row - 0.5); for example (3, 2) maps
        // to (3.5, -2.5).
        obj.transform.localPosition = new Vector3(col + 0.5f, -row - 0.5f, 0);
        return obj;
    }

    private void CreateActor(GuanghuanActor actor)
    {
        // Actors use layer 12 and an 0.8 box, slightly smaller than a cell.
        GameObject obj = CreateAt(actor.name, actor.col, actor.row); obj.layer = 12;
        obj.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        GuanghuanInteraction interaction = obj.AddComponent<GuanghuanInteraction>();
        interaction.kind = actor.kind; interaction.map = this;
        var image = new GameObject("Image", typeof(SpriteRenderer)); image.transform.SetParent(obj.transform, false);
        // The sprite child sits slightly up and at z -1, so it draws in front of the floor.
        image.transform.localPosition = new Vector3(0, 0.0625f, -1);
        SpriteRenderer sr = image.GetComponent<SpriteRenderer>(); sr.sortingOrder = 20;
        if (!string.IsNullOrEmpty(actor.spriteSet))
        {
            // Uses the first downward frame of the named move sprite set when it exists.
            ActorMoveSpriteSO set = Resources.Load<ActorMoveSpriteSO>("SO/ActorMoveSprite/" + actor.spriteSet);
            if (set != null && set.spriteArrDown != null && set.spriteArrDown.Length > 0) sr.sprite = set.spriteArrDown[0];
        }
        // Chests start on frame 0; RefreshMission switches to frame 1 when the chest's flag is 1.
        if (actor.kind.StartsWith("chest_"))
        {
            GameObject chest = Resources.Load<GameObject>("Prefab/EventObj/Chest"); if (chest != null)
                sr.sprite = chest.GetComponent<Event_Chest>().spriteArr[0];
        }
        else if (actor.kind == "boss")
        {
            GameObject enemy = Resources.Load<GameObject>("Prefab/EnemyConfig/Enemy_GHL_MUTANT"); if (enemy != null) sr.sprite = enemy.GetComponent<EnemyConfig>().GetSprite();
            // Scales the boss so its sprite is about 0.95 units tall; a 1.9-unit sprite gets scale
            // 0.5. The 0.1 floor bounds the scale.
            if (sr.sprite != null) image.transform.localScale = Vector3.one * (0.95f / Mathf.Max(0.1f, sr.sprite.bounds.size.y));
        }
        else if (actor.kind == "zima" && GuanghuanTowerMission.Flag("ghl-escape") == 0) image.transform.localRotation =
            Quaternion.Euler(0, 0, 90f);
        actors[actor.kind] = obj;
    }

    public void RefreshMission()
    {
        // Only runs in play mode with a layout, because it reads mission flags and actors built by
        // Build.
        if (!Application.isPlaying || data == null) return;
        GuanghuanTowerMission.RegisterContent();
        foreach (GuanghuanActor actor in data.actors)
        {
            if (actor.kind.StartsWith("chest_"))
            {
                GameObject chest = Resources.Load<GameObject>("Prefab/EventObj/Chest");
                actors[actor.kind].GetComponentInChildren<SpriteRenderer>().sprite =
                    chest.GetComponent<Event_Chest>().spriteArr[GuanghuanTowerMission.Flag(GuanghuanTowerMission.ChestFlag(actor.kind)) == 1 ? 1 : 0];
            }
            // A guide shows while it is walking out. Otherwise it shows only when entry is set,
            // the guide flag equals its guideStep, and power and clear are both 0.
            if (actor.kind.StartsWith("guide") && actors.TryGetValue(actor.kind, out GameObject guide))
                guide.SetActive(movingGuide == actor.kind || (GuanghuanTowerMission.Flag("ghl-entry") == 1 &&
                    GuanghuanTowerMission.Flag("ghl-guide") == actor.guideStep &&
                    GuanghuanTowerMission.Flag("ghl-power") == 0 && GuanghuanTowerMission.Flag("ghl-clear") == 0));
        }
        if (data.mapId == "光环大楼外部" && actors.TryGetValue("daughter", out GameObject a))
            a.SetActive(GuanghuanTowerMission.Flag("ghl-entry") == 0 || GuanghuanTowerMission.Flag("ghl-escape") == 1 || GuanghuanTowerMission.Flag("ghl-clear") == 1);
        // zima_exit shows during the escape before clear, until charges are planted, or for as
        // long as the 1F walk is still running.
        if (actors.TryGetValue("zima_exit", out GameObject b))
            b.SetActive(GuanghuanTowerMission.Flag("ghl-escape") == 1 && GuanghuanTowerMission.Flag("ghl-clear") == 0 &&
                (GuanghuanTowerMission.Flag("ghl-planted") == 0 || insideEscapeRunning));
        if (actors.TryGetValue("boss", out GameObject c))
            c.SetActive(GuanghuanTowerMission.Flag("ghl-zima") == 1 && GuanghuanTowerMission.Flag("ghl-boss") == 0 && GuanghuanTowerMission.Flag("ghl-clear") == 0);
        if (actors.TryGetValue("zima_after", out GameObject d))
            d.SetActive(GuanghuanTowerMission.Flag("ghl-escape") == 1 || GuanghuanTowerMission.Flag("ghl-clear") == 1);
        // After clear, the outside actors are placed on cells (14, 39) and (12, 39), the same
        // cells where RunOutsideEscape ends.
        if (data.mapId == "光环大楼外部" && GuanghuanTowerMission.Flag("ghl-clear") == 1)
        {
            if (d != null) d.transform.localPosition = new Vector3(14.5f, -39.5f, 0f);
            if (actors.TryGetValue("daughter", out GameObject finalDaughter))
                finalDaughter.transform.localPosition = new Vector3(12.5f, -39.5f, 0f);
        }
        // Each map has its own escape walk, and the guard starts it once per enable cycle. On 1F
        // it runs only if charges are not yet planted.
        if (GuanghuanTowerMission.Flag("ghl-escape") == 1 && GuanghuanTowerMission.Flag("ghl-clear") == 0 && !escapeStarted)
        {
            escapeStarted = true;
            if (data.mapId == "光环大楼1F")
            {
                if (GuanghuanTowerMission.Flag("ghl-planted") == 0)
                {
                    // Set before the coroutine starts, so a refresh in between still keeps
                    // zima_exit visible.
                    insideEscapeRunning = true;
                    StartCoroutine(RunInsideEscape());
                }
            }
            else if (data.mapId == "光环大楼21F") StartCoroutine(RunUpstairsEscape());
            else if (data.mapId == "光环大楼外部") StartCoroutine(RunOutsideEscape());
        }
        if (data.mapId == "光环大楼外部" && GuanghuanTowerMission.Flag("ghl-clear") == 1 && !rubbleApplied)
        {
            rubbleApplied = true;
            // The rubble repaint reads tile sprites from the layout's sample cells and reuses them
            // for new tiles.
            Tilemap wall = generated.Find("Grid/Wall").GetComponent<Tilemap>();
            var sample = ScriptableObject.CreateInstance<Tile>();
            var road = ScriptableObject.CreateInstance<Tile>();
            sample.sprite = ((Tile)floor.GetTile(new Vector3Int(data.rubbleSampleCol, -data.rubbleSampleRow - 1, 0))).sprite;
            road.sprite = ((Tile)floor.GetTile(new Vector3Int(data.roadSampleCol, -data.roadSampleRow - 1, 0))).sprite;
            transientAssets.Add(sample); transientAssets.Add(road);
            // Repaints columns 4 to 21 on rows 0 to 33. Columns 12 to 14 become open road with no
            // wall. The rest gets rubble plus the blocked tile copied from border cell (-1, -1).
            for (int y = 0; y < 34; y++) for (int x = 4; x < 22; x++)
            {
                Vector3Int cell = new Vector3Int(x, -y - 1, 0);
                bool openRoad = x >= 12 && x <= 14;
                floor.SetTile(cell, openRoad ? road : sample);
                wall.SetTile(cell, openRoad ? null : wall.GetTile(new Vector3Int(-1, -1, 0)));
            }
            // Portals into the tower's floors are switched off, leaving only exits that don't
            // target a tower floor.
            foreach (GuanghuanPortal p in data.portals)
                if (p.targetMap.StartsWith("光环大楼") && p.targetMap != "光环大楼外部")
                    generated.Find(p.id).gameObject.SetActive(false);
        }
    }

    private IEnumerator RunInsideEscape()
    {
        if (!actors.TryGetValue("zima_exit", out GameObject zima)) yield break;
        // Resets the lying pose and disables the collider, so the player can't interact with the
        // actor mid-walk.
        Transform image = zima.transform.Find("Image"); if (image != null) image.localRotation = Quaternion.identity;
        zima.GetComponent<BoxCollider2D>().enabled = false;
        // Axis-aligned waypoints, each awaited in turn. Charges are marked planted after the first
        // leg and a half-second pause.
        yield return MoveActor(zima, 10, 5);
        yield return new WaitForSeconds(0.5f);
        GuanghuanTowerMission.MarkChargesPlanted();
        yield return MoveActor(zima, 6, 5);
        yield return MoveActor(zima, 6, 14);
        yield return MoveActor(zima, 8, 14);
        yield return MoveActor(zima, 8, 16);
        insideEscapeRunning = false;
        zima.SetActive(false);
    }

    private IEnumerator RunUpstairsEscape()
    {
        // Same pattern as the inside escape: stand up, walk to cell (9, 5), pause, then disappear.
        if (!actors.TryGetValue("zima", out GameObject zima)) yield break;
        Transform image = zima.transform.Find("Image"); if (image != null) image.localRotation = Quaternion.identity;
        zima.GetComponent<BoxCollider2D>().enabled = false;
        yield return MoveActor(zima, 9, 5);
        yield return new WaitForSeconds(0.4f);
        zima.SetActive(false);
    }

    /// <summary>按 JSON 身份移动指定引导 NPC；离开后自然刷新显示逻辑。</summary>
    public void GuideDeparture(int step)
    {
        string kind = "guide" + step;
        // An unknown step is ignored, so no guide walk starts.
        if (!actors.ContainsKey(kind)) return;
        // Set before the walk starts, so RefreshMission calls during the walk keep this guide
        // visible.
        movingGuide = kind;
        StartCoroutine(RunGuideDeparture(kind));
    }

    private IEnumerator RunGuideDeparture(string kind)
    {
        GameObject girl = actors[kind];
        // The collider is disabled so the departing guide can't be talked to.
        girl.GetComponent<BoxCollider2D>().enabled = false;
        GuanghuanActor definition = data.actors.Find(a => a.kind == kind);
        GuanghuanPortal exit = data.portals.Find(portal => portal.id == definition.exitPortal);
        if (exit != null)
        {
            // Start cell derived from the current position, using the same floor conversion as the
            // player lookup.
            var start = new Vector2Int(Mathf.FloorToInt(girl.transform.localPosition.x), Mathf.FloorToInt(-girl.transform.localPosition.y));
            var target = new Vector2Int(exit.col, exit.row);
            var queue = new Queue<Vector2Int>();
            var parent = new Dictionary<Vector2Int, Vector2Int>();
            // Breadth-first search in which parent doubles as the visited set; the start points to
            // itself so the path walk-back stops there.
            queue.Enqueue(start); parent[start] = start;
            Vector2Int[] directions = { Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right };
            while (queue.Count > 0 && !parent.ContainsKey(target))
            {
                Vector2Int cell = queue.Dequeue();
                foreach (Vector2Int direction in directions)
                {
                    Vector2Int next = cell + direction;
                    // Neighbours off the grid, unwalkable or already seen are skipped, so a target
                    // on an unwalkable cell is never reached.
                    if (next.x < 0 || next.y < 0 || next.x >= data.width || next.y >= data.height || !data.walkable[next.y * data.width + next.x] || parent.ContainsKey(next)) continue;
                    parent[next] = cell; queue.Enqueue(next);
                }
            }
            if (parent.ContainsKey(target))
            {
                // Follows parents back from the target, then reverses; for start (2, 2) and target
                // (4, 2) the route is (3, 2), (4, 2).
                var route = new List<Vector2Int>(); Vector2Int current = target;
                while (current != start) { route.Add(current); current = parent[current]; }
                route.Reverse();
                // Moves one cell at a time, waiting for each step to finish.
                foreach (Vector2Int cell in route) yield return MoveActor(girl, cell.x, cell.y);
            }
        }
        // The guide is cleared and hidden whether or not a path was found, and its visibility
        // falls back to the flag rule.
        movingGuide = null;
        girl.SetActive(false);
    }

    private IEnumerator RunOutsideEscape()
    {
        if (!actors.TryGetValue("zima_after", out GameObject father) || !actors.TryGetValue("daughter", out GameObject daughter)) yield break;
        yield return new WaitForSeconds(0.4f);
        // The daughter's moves run as separate coroutines while the father's are awaited, so both
        // walk side by side at the same speed.
        StartCoroutine(MoveActor(daughter, 13, 36));
        yield return MoveActor(father, 13, 36);
        StartCoroutine(MoveActor(daughter, 13, 38));
        yield return MoveActor(father, 13, 38);
        StartCoroutine(MoveActor(daughter, 12, 39));
        yield return MoveActor(father, 14, 39);
        // Unlocks the blast-zone check in Update once both stand on their final cells.
        escapeReady = true;
    }

    private IEnumerator MoveActor(GameObject actor, int col, int row)
    {
        // Keeps the actor's own z, so sorting depth is unchanged by the walk.
        Vector3 destination = new Vector3(col + 0.5f, -row - 0.5f, actor.transform.localPosition.z);
        // Moves at 3.5 units per second until within 0.05 units (squared 0.0025), so one cell
        // takes about 0.29 seconds; a destroyed actor ends the loop.
        while (actor != null && (actor.transform.localPosition - destination).sqrMagnitude > 0.0025f)
        {
            actor.transform.localPosition = Vector3.MoveTowards(actor.transform.localPosition, destination, 3.5f * Time.deltaTime);
            yield return null;
        }
        // Snaps exactly onto the cell centre, so later floor conversions land on the intended
        // cell.
        if (actor != null) actor.transform.localPosition = destination;
    }

    private void OnDestroy()
    {
        foreach (UnityEngine.Object asset in transientAssets)
            if (asset != null) { if (Application.isPlaying) Destroy(asset); else DestroyImmediate(asset); }
        transientAssets.Clear();
    }
}
