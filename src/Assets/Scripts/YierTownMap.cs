/*
 * Builds a playable town scene from a JSON layout, both in the editor and at runtime. Build parses
 * and validates the layout, cuts or loads tiles, and fills four tilemaps; it then spawns anchors,
 * portals, NPCs and furniture under one generated root. Grid cells map to local positions through
 * CellCenter and back through CellOf. The actor walker (MoveActorTo) and the save-position snapper
 * both run breadth-first searches over the layout's walkable flags. The actors dictionary, filled
 * only during Build, lets story code find, show, move and animate NPCs; mission and story hooks
 * run in play mode after Start plus two frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;

/// <summary>
/// 城镇 JSON 场景生成器（伊尔镇、无歌村、索鲁章节的地图）：按 YierLayout 生成地面/墙体图块、入口锚点、
/// 出入口、NPC（原城镇服务、对话、剧情交互）与家具，并接入伊尔镇任务、无歌村剧情与索鲁章节运行时。
/// 格子 (col,row) 的地图坐标为 (col+0.5, -row-0.5)。
/// </summary>
[ExecuteAlways]
public sealed class YierTownMap : MonoBehaviour
{
    /// <summary>
    /// Layout JSON. Build does nothing while it is unassigned, and ValidateForArrival throws only
    /// when both this and the parsed data are missing.
    /// </summary>
    public TextAsset layout;
    /// <summary>
    /// Used only when the layout names no nativeTileSet; LoadTiles throws if it is needed and
    /// absent.
    /// </summary>
    public Texture2D atlasTexture;
    private YierLayout data;
    /// <summary>
    /// Root of everything Build creates. A non-null value marks the map as built, so Build and
    /// OnEnable skip rebuilding.
    /// </summary>
    private Transform generated;
    private Tilemap floor;
    /// <summary>
    /// Set once Start has run, so OnEnable re-runs Ready only on later re-enables; on the first
    /// enable Start makes that call instead, so it does not happen twice.
    /// </summary>
    private bool started;
    private bool danceRunning;
    private bool lastMoveCompleted;
    /// <summary>
    /// Sprites, tiles and art created at runtime; they are not scene objects, so OnDestroy destroys
    /// them by hand.
    /// </summary>
    private readonly List<UnityEngine.Object> transientAssets = new List<UnityEngine.Object>();
    /// <summary>
    /// Actor objects keyed by layout id. A repeated id overwrites the earlier entry, so only the
    /// last one is reachable through GetActor.
    /// </summary>
    private readonly Dictionary<string, GameObject> actors = new Dictionary<string, GameObject>();
    /// <summary>
    /// Number of cells the backdrop fill extends beyond each map edge.
    /// </summary>
    private const int BackdropMargin = 8;
    /// <summary>
    /// Four-neighbour moves shared by both breadth-first searches; there are no diagonals, so
    /// routes bend at right angles.
    /// </summary>
    private static readonly Vector2Int[] Steps = { Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right };

    public YierLayout Layout => data;
    public bool DanceRunning => danceRunning;
    /// <summary>最近一次 MoveActorTo 是否走到了终点（中途被打断、无路可走时为 false）。</summary>
    public bool LastActorMoveCompleted => lastMoveCompleted;

    private void OnEnable()
    {
        if (generated == null) Build();
        if (Application.isPlaying && started && data != null) StartCoroutine(Ready());
    }

    private IEnumerator Start()
    {
        // Edit-mode instances and maps without parsed data never run the mission hooks.
        if (!Application.isPlaying || data == null) yield break;
        started = true;
        yield return Ready();
    }

    // 等 GameManager 把本图登记为当前地图（activeGameSceneId 在实例化之后才设置）再接任务。
    private IEnumerator Ready()
    {
        yield return null;
        yield return null;
        // The map may have been disabled during the two frames, so the hooks run only if it is
        // still live.
        if (!isActiveAndEnabled || data == null || GameManager.GetInstance() == null) yield break;
        YierTownMission.OnMapReady(this);
        WugeVillageStory.OnReady(this);
    }

    private void OnDisable()
    {
        // Cleared here so that a dance interrupted by disabling does not leave DanceRunning stuck
        // at true.
        danceRunning = false;
        if (Application.isPlaying && data != null) YierTownMission.OnMapDisabled(this);
    }

    private static YierLayout Load(TextAsset asset)
    {
        YierLayout parsed = JsonConvert.DeserializeObject<YierLayout>(asset.text);
        if (parsed == null) throw new InvalidOperationException("城镇地图数据无效：" + asset.name);
        // Story fix-ups and chapter resolution run before validation, so the size checks apply to
        // the layout that is actually used.
        WugeVillageStory.FixOldSupplyLayout(parsed);
        parsed = SoluChapterRuntime.ResolveLayout(parsed);
        // cells and walkable must both hold exactly width*height row-major entries; for example, a
        // 20x15 map needs 300 of each.
        if (parsed.cells == null || parsed.width <= 0 || parsed.height <= 0 || parsed.cells.Length != parsed.width * parsed.height ||
            parsed.walkable == null || parsed.walkable.Length != parsed.cells.Length)
            throw new InvalidOperationException("城镇地图数据不完整：" + asset.name);
        return parsed;
    }

    public void Build()
    {
        // Building twice would duplicate the tilemaps, so an existing root or a missing layout
        // makes this a no-op.
        if (layout == null || generated != null) return;
        data = Load(layout);
        TileBase[] background, foreground;
        LoadTiles(out background, out foreground);
        var root = new GameObject("Town_Generated"); root.transform.SetParent(transform, false);
        // In the editor the generated root is not saved into the scene, so each load rebuilds it
        // from the JSON.
        if (!Application.isPlaying) root.hideFlags = HideFlags.DontSaveInEditor;
        generated = root.transform;
        var gridObject = new GameObject("Grid", typeof(Grid)); gridObject.transform.SetParent(generated, false);
        // Sorting orders -21, -20 and -19 stack backdrop, floor and foreground; the wall map gets
        // collision but no renderer.
        Tilemap backdrop = CreateTilemap(gridObject.transform, "Backdrop", false, -21);
        floor = CreateTilemap(gridObject.transform, "Floor", false, -20);
        Tilemap upper = CreateTilemap(gridObject.transform, "Foreground", false, -19);
        Tilemap wall = CreateTilemap(gridObject.transform, "Wall", true, 0);
        // A single invisible tile with a full-cell grid collider marks every blocked cell.
        Tile blocked = ScriptableObject.CreateInstance<Tile>();
        blocked.colliderType = Tile.ColliderType.Grid;
        transientAssets.Add(blocked);
        // An out-of-range backdropTile means no fill at all rather than an error.
        TileBase fill = data.backdropTile >= 0 && data.backdropTile < background.Length ? background[data.backdropTile] : null;
        // Scans the map plus the margin on every side; for a 20x15 map, x runs from -8 to 27 and y
        // from -8 to 22.
        for (int y = -BackdropMargin; y < data.height + BackdropMargin; y++) for (int x = -BackdropMargin; x < data.width + BackdropMargin; x++)
        {
            // Tilemap y is flipped so that row 0 sits just below the origin, matching CellCenter:
            // row 2 becomes tile y -3, whose centre is at -2.5.
            Vector3Int cell = new Vector3Int(x, -y - 1, 0);
            bool inside = x >= 0 && y >= 0 && x < data.width && y < data.height;
            // The one-cell ring just outside the map (x of -1 or width, y of -1 or height) is
            // always solid, which seals the border even where edge cells are walkable.
            if (!inside && x >= -1 && y >= -1 && x <= data.width && y <= data.height) wall.SetTile(cell, blocked);
            // Backdrop is drawn outside the map and under in-map cells whose tile index is
            // negative.
            if (fill != null && (!inside || data.cells[y * data.width + x] < 0)) backdrop.SetTile(cell, fill);
            if (!inside) continue;
            int index = y * data.width + x;
            int tile = data.cells[index];
            // Only the upper bound is checked here; negative indices mean an empty cell and skip
            // drawing below.
            if (tile >= background.Length) throw new InvalidOperationException("城镇图块索引越界：" + data.mapId);
            if (tile >= 0)
            {
                if (background[tile] != null) floor.SetTile(cell, background[tile]);
                if (foreground[tile] != null) upper.SetTile(cell, foreground[tile]);
            }
            // Walkability does not depend on the tile drawn: any cell flagged unwalkable gets the
            // blocked collider.
            if (!data.walkable[index]) wall.SetTile(cell, blocked);
        }
        // 西侧衬底：每行 k 格（westBackdrop 长度 = height*k，逐行），画在地图左边界外，只作画面。
        if (data.westBackdrop != null && data.westBackdrop.Length > 0 && data.westBackdrop.Length % data.height == 0)
        {
            // For example, height 15 with 45 entries gives 3 columns, drawn at x -3 to -1 and
            // overwriting the margin fill there.
            int columns = data.westBackdrop.Length / data.height;
            for (int y = 0; y < data.height; y++) for (int c = 0; c < columns; c++)
            {
                int tile = data.westBackdrop[y * columns + c];
                if (tile >= 0 && tile < background.Length && background[tile] != null)
                    backdrop.SetTile(new Vector3Int(c - columns, -y - 1, 0), background[tile]);
            }
        }
        GameSceneControl control = GetComponent<GameSceneControl>();
        // Replaces the flash list with the floor tilemap alone.
        if (control != null) control.flashObjs = new List<GameObject> { floor.gameObject };
        foreach (YierAnchor anchor in data.anchors)
        {
            GameObject point = CreateAt(anchor.id, anchor.col, anchor.row);
            // Anchors are empty markers that are found by name and the TP_END tag, as
            // ValidateForArrival does.
            point.tag = "TP_END"; point.layer = 11;
        }
        foreach (YierPortal portal in data.portals)
        {
            // Portals without an id all share the name portal, so a name lookup cannot tell them
            // apart.
            GameObject point = CreateAt(string.IsNullOrEmpty(portal.id) ? "portal" : portal.id, portal.col, portal.row);
            point.layer = 21;
            var collider = point.AddComponent<BoxCollider2D>();
            // Slightly smaller than one cell, so the trigger stays inside its own cell.
            collider.size = new Vector2(0.85f, 0.85f);
            collider.isTrigger = true;
            YierInteraction interaction = point.AddComponent<YierInteraction>();
            interaction.map = this; interaction.portal = portal; interaction.kind = "portal";
            if (YierTownMission.HumanDoor(portal))
            {
                // 门上的战车墙（同原城镇的门）：坐车走向门时在门前全体下车，车停在门前
                var tankWall = new GameObject("TankWall", typeof(BoxCollider2D)); tankWall.tag = "TankWall"; tankWall.layer = 14;
                tankWall.transform.SetParent(point.transform, false);
                // Left as a solid collider (not a trigger) with the same footprint as the portal
                // trigger.
                tankWall.GetComponent<BoxCollider2D>().size = collider.size;
            }
        }
        foreach (YierActor actor in data.actors) CreateActor(actor);
        NativeTownObjects.Build(this, generated);
        if (Application.isPlaying)
        {
            // Story and chapter runtimes are attached only in play mode, and only when not already
            // present.
            if (GetComponent<WugeVillageStory>() == null) WugeVillageStory.Attach(this);
            if (GetComponent<SoluChapterRuntime>() == null) SoluChapterRuntime.Attach(this);
        }
    }

    // 图块：nativeTileSet（原城镇图块配置，前景/背景两层）优先，否则从 atlasTexture 按 atlasColumns/atlasPadding/atlasStride 切 32px 图块。
    private void LoadTiles(out TileBase[] background, out TileBase[] foreground)
    {
        if (!string.IsNullOrEmpty(data.nativeTileSet))
        {
            NativeTownTileSet set = NativeTownTiles.Load(data.nativeTileSet);
            // Arrays match the set size. A null entry in the set leaves both slots null, which
            // Build treats as nothing to draw.
            background = new TileBase[set.tiles.Count];
            foreground = new TileBase[set.tiles.Count];
            for (int i = 0; i < set.tiles.Count; i++)
            {
                if (set.tiles[i] == null) continue;
                background[i] = NativeTownTiles.Create(set.tiles[i].background, transientAssets);
                foreground[i] = NativeTownTiles.Create(set.tiles[i].foreground, transientAssets);
            }
            return;
        }
        // Atlas path: tiles are cut in row-major order, starting from the top-left of the texture.
        if (atlasTexture == null || data.atlasColumns <= 0) throw new InvalidOperationException("城镇地图缺少图集：" + data.mapId);
        background = new TileBase[data.tileCount];
        foreground = new TileBase[data.tileCount];
        for (int i = 0; i < data.tileCount; i++)
        {
            // Texture rects start at the bottom-left, so rows are measured down from the top; for
            // example, padding 1, stride 33, 8 columns, height 512 and tile 9 give x 34 and y 446.
            Rect source = new Rect(data.atlasPadding + i % data.atlasColumns * data.atlasStride,
                atlasTexture.height - data.atlasPadding - i / data.atlasColumns * data.atlasStride - 32, 32, 32);
            if (source.x < 0 || source.y < 0 || source.xMax > atlasTexture.width)
                throw new InvalidOperationException("城镇图集图块越界：" + data.mapId);
            // At 32 pixels per unit, each tile covers exactly one grid cell.
            var sprite = Sprite.Create(atlasTexture, source, new Vector2(0.5f, 0.5f), 32);
            Tile tile = ScriptableObject.CreateInstance<Tile>();
            tile.sprite = sprite; tile.colliderType = Tile.ColliderType.None;
            // Atlas tiles fill only the background array; foreground stays all null, so atlas maps
            // draw nothing on the Foreground tilemap.
            transientAssets.Add(sprite); transientAssets.Add(tile); background[i] = tile;
        }
    }

    private Tilemap CreateTilemap(Transform parent, string objectName, bool collision, int order)
    {
        var child = new GameObject(objectName, typeof(Tilemap)); child.transform.SetParent(parent, false);
        Tilemap map = child.GetComponent<Tilemap>();
        // Collision maps go on layer 6 with a tilemap collider and no renderer, so their tiles are
        // never drawn.
        if (collision)
        {
            child.layer = 6;
            child.AddComponent<TilemapCollider2D>();
        }
        else
        {
            TilemapRenderer renderer = child.AddComponent<TilemapRenderer>();
            renderer.sortingOrder = order;
            // Each tile is rendered individually rather than batched into chunks.
            renderer.mode = TilemapRenderer.Mode.Individual;
        }
        return map;
    }

    private GameObject CreateAt(string objectName, int col, int row)
    {
        var obj = new GameObject(objectName); obj.transform.SetParent(generated, false);
        obj.transform.localPosition = CellCenter(col, row);
        return obj;
    }

    /// <summary>
    /// Centre of cell (col,row) in map-local space; for example, (3,2) becomes (3.5,-2.5).
    /// </summary>
    private static Vector3 CellCenter(int col, int row) { return new Vector3(col + 0.5f, -row - 0.5f, 0); }

    /// <summary>
    /// Inverse of CellCenter: (3.5,-2.5) gives (3,2). Points above the map's top edge give a
    /// negative row, which Walkable rejects.
    /// </summary>
    private Vector2Int CellOf(Vector3 worldPosition)
    {
        Vector3 local = transform.InverseTransformPoint(worldPosition);
        return new Vector2Int(Mathf.FloorToInt(local.x), Mathf.FloorToInt(-local.y));
    }

    private bool Walkable(Vector2Int cell)
    {
        // Anything off the map, or any cell before a layout is loaded, counts as blocked.
        return data != null && cell.x >= 0 && cell.y >= 0 && cell.x < data.width && cell.y < data.height &&
            data.walkable[cell.y * data.width + cell.x];
    }

    /// <summary>
    /// A named sprite-set resource wins; otherwise art is generated from spriteTexture and
    /// registered for cleanup. Returns null if neither exists.
    /// </summary>
    private ActorMoveSpriteSO ActorArt(YierActor actor)
    {
        if (!string.IsNullOrEmpty(actor.spriteSet))
        {
            ActorMoveSpriteSO set = Resources.Load<ActorMoveSpriteSO>("SO/ActorMoveSprite/" + actor.spriteSet);
            if (set != null) return set;
        }
        return string.IsNullOrEmpty(actor.spriteTexture) ? null : SoluChapterRuntime.CreateArt(actor.spriteTexture, transientAssets);
    }

    /// <summary>
    /// Defaults to Down for any other direction. Returns null for missing art or an empty array, so
    /// callers need only one null check.
    /// </summary>
    private static Sprite[] Frames(ActorMoveSpriteSO art, Direction direction)
    {
        if (art == null) return null;
        Sprite[] frames = direction == Direction.Up ? art.spriteArrUp : direction == Direction.Left ? art.spriteArrLeft
            : direction == Direction.Right ? art.spriteArrRight : art.spriteArrDown;
        return frames != null && frames.Length > 0 ? frames : null;
    }

    // NPC：原城镇服务（商店/旅馆/猎人中心…）、普通对话（talkList），其余按 kind/id 交给剧情交互（YierInteraction）。
    private void CreateActor(YierActor actor)
    {
        GameObject obj = CreateAt(actor.id, actor.col, actor.row);
        obj.layer = 7; obj.tag = "Npc";
        var collider = obj.AddComponent<BoxCollider2D>();
        collider.size = new Vector2(0.8f, 0.8f);
        // Walk-through actors get a trigger collider. Solid ones are counted as occupied by
        // MoveActorTo and as blocked by SnapSavedIfInvalid.
        collider.isTrigger = actor.walkThrough;
        var image = new GameObject("Image", typeof(SpriteRenderer)); image.transform.SetParent(obj.transform, false);
        // The sprite child sits 0.0625 units above the cell centre at z -1; PlayDance's hop and
        // reset use the same base offset.
        image.transform.localPosition = new Vector3(0, 0.0625f, -1);
        SpriteRenderer sr = image.GetComponent<SpriteRenderer>(); sr.sortingOrder = 20;
        ActorMoveSpriteSO art = ActorArt(actor);
        Sprite[] frames = Frames(art, actor.facing);
        if (frames != null) sr.sprite = frames[0];
        NpcControl npc = obj.AddComponent<NpcControl>();
        // Automatic positioning and sprite switching are off; MoveActorTo and PlayDance set
        // position and frames themselves.
        npc.enableAutoPos = npc.enableAutoChangeSprite = false;
        npc.spriteArr = art;
        npc.defaultDirection = actor.facing;
        // Facing the player during talk needs directional frames, so actors without art stay as
        // they are.
        npc.facePlayerOnTalk = frames != null;
        npc.talkName = actor.name;
        // NpcStep is added only when frames exist; MoveActorTo and PlayDance pause it while they
        // animate.
        if (frames != null) obj.AddComponent<NpcStep>().direction = actor.facing;
        // Behaviour precedence: a town service first, else plain talk lines, else a story
        // interaction keyed by kind and id.
        if (!string.IsNullOrEmpty(actor.service))
        {
            NativeTownServices.Attach(obj, actor, data);
        }
        else if (actor.talkList != null && actor.talkList.Count > 0)
        {
            // Copied so that the NPC does not share the layout's list.
            npc.talkList = new List<string>(actor.talkList);
        }
        else
        {
            YierInteraction interaction = obj.AddComponent<YierInteraction>();
            interaction.map = this; interaction.actorId = actor.id; interaction.kind = actor.kind;
        }
        // A counter needs both coordinates non-negative; a negative value means the actor has no
        // counter.
        if (actor.counterCol >= 0 && actor.counterRow >= 0)
        {
            // 柜台：玩家隔着柜台（层 20）与后面的 NPC 对话
            GameObject counter = CreateAt("Counter-" + actor.id, actor.counterCol, actor.counterRow);
            counter.layer = 20;
            var block = counter.AddComponent<BoxCollider2D>();
            block.size = new Vector2(0.8f, 0.8f);
            block.isTrigger = true;
        }
        actors[actor.id] = obj;
    }

    public GameObject GetActor(string id)
    {
        GameObject actor;
        // Returns null for a null id, an unknown id or an object that has since been destroyed.
        return id != null && actors.TryGetValue(id, out actor) && actor != null ? actor : null;
    }

    public void SetActorActive(string id, bool active)
    {
        GameObject actor = GetActor(id);
        // SetActive is called only when the state actually changes.
        if (actor != null && actor.activeSelf != active) actor.SetActive(active);
    }

    /// <summary>世界坐标所在格是否为本图可行走格（地图外一律不可走）。</summary>
    public bool IsWalkableWorld(Vector3 worldPosition)
    {
        return data != null && Walkable(CellOf(worldPosition));
    }

    /// <summary>任务状态变化后同步场景：隐藏的角色回到布局原位；无歌村/索鲁章节的角色按存档刷新。</summary>
    public void RefreshMission()
    {
        if (!Application.isPlaying || data == null) return;
        foreach (YierActor actor in data.actors)
        {
            GameObject go = GetActor(actor.id);
            // Only hidden actors are reset, so active ones stay wherever a story move left them; a
            // hidden actor reappears at its layout cell.
            if (go != null && !go.activeSelf) go.transform.localPosition = CellCenter(actor.col, actor.row);
        }
        WugeVillageStory.RefreshLocal(this);
        SoluChapterRuntime runtime = GetComponent<SoluChapterRuntime>();
        if (runtime != null) SoluChapterStory.Refresh(this, runtime.sourceId);
    }

    // 被占用的格：主角、队友、停放的战车、其他挡路的角色。
    private HashSet<Vector2Int> OccupiedCells(GameObject except)
    {
        // Cells blocked for MoveActorTo: the player, followers, parked vehicles, and solid active
        // actors other than the mover. Followers and vehicles are found scene-wide with
        // FindObjectsOfType.
        var cells = new HashSet<Vector2Int>();
        GameManager game = GameManager.GetInstance();
        if (game != null && game.player != null) cells.Add(CellOf(game.player.transform.position));
        foreach (TeamFollowerControl follower in UnityEngine.Object.FindObjectsOfType<TeamFollowerControl>()) cells.Add(CellOf(follower.transform.position));
        foreach (StopTankContorl tank in UnityEngine.Object.FindObjectsOfType<StopTankContorl>()) cells.Add(CellOf(tank.transform.position));
        foreach (GameObject other in actors.Values)
        {
            if (other == null || other == except || !other.activeInHierarchy) continue;
            BoxCollider2D box = other.GetComponent<BoxCollider2D>();
            if (box != null && !box.isTrigger) cells.Add(CellOf(other.transform.position));
        }
        return cells;
    }

    /// <summary>角色沿可行走格走到 (col,row)；结果见 LastActorMoveCompleted。</summary>
    public IEnumerator MoveActorTo(string id, int col, int row)
    {
        // Reset first so that every early exit below reports an incomplete move.
        lastMoveCompleted = false;
        GameObject actor = GetActor(id);
        if (actor == null || data == null || !actor.activeInHierarchy) yield break;
        Vector2Int start = CellOf(actor.transform.position), target = new Vector2Int(col, row);
        // An unwalkable or occupied target fails at once, without searching.
        if (!Walkable(target)) yield break;
        // Occupancy is a snapshot taken once; anything that moves onto the route during the walk
        // is not rechecked.
        HashSet<Vector2Int> occupied = OccupiedCells(actor);
        if (occupied.Contains(target)) yield break;
        // Breadth-first search. parent maps each reached cell to its predecessor, and start is its
        // own parent so the back-trace ends there. The loop stops as soon as the target is
        // reached, which yields a shortest four-neighbour route.
        var parent = new Dictionary<Vector2Int, Vector2Int> { [start] = start };
        var queue = new Queue<Vector2Int>(); queue.Enqueue(start);
        while (queue.Count > 0 && !parent.ContainsKey(target))
        {
            Vector2Int cell = queue.Dequeue();
            foreach (Vector2Int step in Steps)
            {
                Vector2Int next = cell + step;
                // The start cell itself is never tested, so an actor standing on a blocked cell
                // can still walk out.
                if (!Walkable(next) || occupied.Contains(next) || parent.ContainsKey(next)) continue;
                parent[next] = cell; queue.Enqueue(next);
            }
        }
        if (!parent.ContainsKey(target)) yield break;
        var route = new List<Vector2Int>();
        // Traces from target back to start, then reverses; start itself is excluded. When start
        // equals target the route is empty and the move counts as completed.
        for (Vector2Int current = target; current != start; current = parent[current]) route.Add(current);
        route.Reverse();
        NpcControl npc = actor.GetComponent<NpcControl>();
        NpcStep stepper = actor.GetComponent<NpcStep>();
        bool stepping = stepper != null && stepper.enabled;
        // NpcStep is paused for the walk and restored afterwards to its earlier enabled state, now
        // facing the last direction walked.
        if (stepper != null) stepper.enabled = false;
        SpriteRenderer sr = actor.GetComponentInChildren<SpriteRenderer>();
        Direction facing = npc != null ? npc.defaultDirection : Direction.Down;
        try
        {
            foreach (Vector2Int cell in route)
            {
                Vector3 destination = CellCenter(cell.x, cell.y);
                destination.z = actor.transform.localPosition.z;
                Vector3 delta = destination - actor.transform.localPosition;
                // Facing follows the dominant axis of the step; because rows grow toward negative
                // y, a negative y delta means Down.
                facing = Mathf.Abs(delta.x) > Mathf.Abs(delta.y) ? (delta.x < 0 ? Direction.Left : Direction.Right) : (delta.y < 0 ? Direction.Down : Direction.Up);
                Sprite[] frames = Frames(npc != null ? npc.spriteArr : null, facing);
                float walked = 0f;
                // Moves at 3.5 units per second until within 0.05 units (0.0025 squared); one cell
                // takes roughly 0.29 s, and the walk frame changes every 0.12 s.
                while ((actor.transform.localPosition - destination).sqrMagnitude > 0.0025f)
                {
                    actor.transform.localPosition = Vector3.MoveTowards(actor.transform.localPosition, destination, 3.5f * Time.deltaTime);
                    walked += Time.deltaTime;
                    if (frames != null && sr != null) sr.sprite = frames[(int)(walked / 0.12f) % frames.Length];
                    yield return null;
                    // Stops without completing if the map or actor is destroyed, disabled or
                    // hidden between frames; the finally block still resets the sprite.
                    if (this == null || !isActiveAndEnabled || actor == null || !actor.activeInHierarchy) yield break;
                }
                actor.transform.localPosition = destination;
            }
            lastMoveCompleted = true;
        }
        finally
        {
            if (actor != null)
            {
                // Leaves the actor on the first frame of its last facing, not its layout default.
                Sprite[] rest = Frames(npc != null ? npc.spriteArr : null, facing);
                if (rest != null && sr != null) sr.sprite = rest[0];
                if (stepper != null) { stepper.direction = facing; stepper.enabled = stepping; }
            }
        }
    }

    /// <summary>酒馆舞女（id 以 dancer 开头）跳舞若干秒；期间 DanceRunning 为真，交互不响应。</summary>
    public IEnumerator PlayDance(float seconds)
    {
        // Dancers are active actors whose id starts with dancer (ordinal, case-sensitive). The
        // list is fixed when the dance starts.
        var dancers = actors.Where(pair => pair.Key.StartsWith("dancer", StringComparison.Ordinal) && pair.Value != null && pair.Value.activeInHierarchy)
            .Select(pair => pair.Value).ToList();
        Direction[] turns = { Direction.Down, Direction.Left, Direction.Up, Direction.Right };
        // Only steppers that were enabled are paused, so only those are re-enabled in the finally
        // block.
        var steppers = dancers.Select(d => d.GetComponent<NpcStep>()).Where(s => s != null && s.enabled).ToList();
        foreach (NpcStep s in steppers) s.enabled = false;
        danceRunning = true;
        try
        {
            float begin = Time.time;
            // Elapsed time is checked before each 0.25 s beat, so seconds 2 gives about 8 beats
            // and 2.1 about 9.
            for (int beat = 0; Time.time - begin < seconds; beat++)
            {
                if (this == null || !isActiveAndEnabled) yield break;
                for (int i = 0; i < dancers.Count; i++)
                {
                    if (dancers[i] == null) continue;
                    NpcControl npc = dancers[i].GetComponent<NpcControl>();
                    // Each dancer turns through Down, Left, Up and Right, offset by its index so
                    // that neighbours face different ways.
                    Sprite[] frames = Frames(npc != null ? npc.spriteArr : null, turns[(beat + i) % turns.Length]);
                    SpriteRenderer sr = dancers[i].GetComponentInChildren<SpriteRenderer>();
                    if (sr == null) continue;
                    if (frames != null) sr.sprite = frames[beat % frames.Length];
                    // Even beats lift the image 0.125 units, giving a hop every other beat.
                    sr.transform.localPosition = new Vector3(0, 0.0625f + (beat % 2 == 0 ? 0.125f : 0f), -1);
                }
                yield return new WaitForSeconds(0.25f);
            }
        }
        finally
        {
            // Restores the default-facing first frame and the base image offset, even when the
            // dance is cut short.
            danceRunning = false;
            foreach (GameObject dancer in dancers)
            {
                if (dancer == null) continue;
                NpcControl npc = dancer.GetComponent<NpcControl>();
                SpriteRenderer sr = dancer.GetComponentInChildren<SpriteRenderer>();
                Sprite[] frames = Frames(npc != null ? npc.spriteArr : null, npc != null ? npc.defaultDirection : Direction.Down);
                if (sr != null)
                {
                    if (frames != null) sr.sprite = frames[0];
                    sr.transform.localPosition = new Vector3(0, 0.0625f, -1);
                }
            }
            foreach (NpcStep s in steppers) if (s != null) s.enabled = true;
        }
    }

    /// <summary>走出入口：入口处若有门（家具 kind=door）先开门，再传送到 portal 的目标地图/锚点。</summary>
    public void UsePortalWithDoor(YierPortal portal, UnityAction onFinish)
    {
        GameManager game = GameManager.GetInstance();
        // onFinish runs on every path, including when there is no portal or game manager.
        if (portal == null || game == null) { if (onFinish != null) onFinish(); return; }
        var opened = new List<SpriteRenderer>();
        if (generated != null && data != null && data.objects != null)
            foreach (YierRoomObject door in data.objects)
            {
                // Doors on the portal cell or an orthogonal neighbour count (Manhattan distance of
                // at most 1).
                if (door == null || door.kind != "door" || Mathf.Abs(door.col - portal.col) + Mathf.Abs(door.row - portal.row) > 1) continue;
                // Transform.Find with a plain name searches only the direct children of the
                // generated root.
                Transform found = generated.Find(door.id);
                if (found == null) continue;
                // Only renderers that were visible are hidden and remembered, so CloseDoors
                // re-shows exactly those.
                foreach (SpriteRenderer sr in found.GetComponentsInChildren<SpriteRenderer>())
                    if (sr.enabled) { sr.enabled = false; opened.Add(sr); }
            }
        AudioSEManager.GetInstance().OnPlayerTp();
        game.OnTP(portal.targetMap, portal.targetAnchor, true);
        // 传送被拒绝或同图传送时，门稍后关回
        if (opened.Count > 0 && isActiveAndEnabled) StartCoroutine(CloseDoors(opened));
        if (onFinish != null) onFinish();
    }

    private IEnumerator CloseDoors(List<SpriteRenderer> opened)
    {
        yield return new WaitForSeconds(1f);
        foreach (SpriteRenderer sr in opened) if (sr != null) sr.enabled = true;
    }

    /// <summary>主角存档位置落在不可走格/被挡住的格时，挪到最近的、从入口可到达的可走格并存档。</summary>
    public bool SnapSavedIfInvalid()
    {
        if (!Application.isPlaying || data == null) return false;
        GameManager manager = GameManager.GetInstance();
        // Runs only for the map that GameManager has registered as the current scene.
        if (manager == null || manager.player == null || manager.activeGameSceneId != data.mapId) return false;
        var blocked = new HashSet<Vector2Int>();
        foreach (GameObject actor in actors.Values)
        {
            if (actor == null || !actor.activeInHierarchy) continue;
            BoxCollider2D box = actor.GetComponent<BoxCollider2D>();
            if (box != null && !box.isTrigger) blocked.Add(CellOf(actor.transform.position));
        }
        Vector2Int here = CellOf(manager.player.transform.position);
        // A walkable, unblocked current cell needs no change, and nothing is saved.
        if (Walkable(here) && !blocked.Contains(here)) return false;
        // Portal cells are blocked only after the current-cell check, so the search never picks a
        // portal cell as the destination.
        foreach (YierPortal portal in data.portals) blocked.Add(new Vector2Int(portal.col, portal.row));
        var reachable = new HashSet<Vector2Int>();
        var queue = new Queue<Vector2Int>();
        // Search seeds are the walkable, unblocked anchors; cells cut off from every anchor are
        // never candidates.
        foreach (YierAnchor anchor in data.anchors)
        {
            var cell = new Vector2Int(anchor.col, anchor.row);
            if (Walkable(cell) && !blocked.Contains(cell) && reachable.Add(cell)) queue.Enqueue(cell);
        }
        while (queue.Count > 0)
        {
            Vector2Int cell = queue.Dequeue();
            foreach (Vector2Int step in Steps)
            {
                Vector2Int next = cell + step;
                if (Walkable(next) && !blocked.Contains(next) && reachable.Add(next)) queue.Enqueue(next);
            }
        }
        Vector3 local = transform.InverseTransformPoint(manager.player.transform.position);
        float best = float.PositiveInfinity;
        Vector2Int candidate = new Vector2Int(-1, -1);
        // Row-major scan for the reachable cell centre nearest the player's local position; on a
        // tie, the first cell found wins.
        for (int y = 0; y < data.height; y++) for (int x = 0; x < data.width; x++)
        {
            var cell = new Vector2Int(x, y);
            if (!reachable.Contains(cell)) continue;
            float distance = ((Vector2)(CellCenter(x, y) - local)).sqrMagnitude;
            if (distance < best) { best = distance; candidate = cell; }
        }
        // When no cell is reachable, the player is not moved and nothing is saved.
        if (candidate.x < 0) return false;
        // Teleports within the scene, applies the position sync to the save record, then writes
        // the save.
        manager.OnTPSameScene(transform.TransformPoint(CellCenter(candidate.x, candidate.y)));
        PositionSync.Apply(SaveManager.GetSavePlayer());
        SaveManager.Save();
        return true;
    }

    /// <summary>切图前在 prefab 上校验目标入口：布局里要有这个锚点且落在可走格（或 prefab 自带同名 TP_END）。</summary>
    public void ValidateForArrival(string tpId)
    {
        if (layout == null && data == null) throw new InvalidOperationException("城镇地图缺少布局：" + name);
        // Can run on an unbuilt prefab: the layout is then parsed on demand, with the same checks
        // as Build, and not kept.
        YierLayout target = data ?? Load(layout);
        YierAnchor anchor = target.anchors == null ? null : target.anchors.Find(a => a != null && a.id == tpId);
        if (anchor == null)
        {
            // Fallback: a child named tpId and tagged TP_END, searched including inactive objects.
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
                if (child.name == tpId && child.CompareTag("TP_END")) return;
            throw new InvalidOperationException("地图 " + target.mapId + " 没有入口 " + tpId);
        }
        // The anchor must lie within width x height and on a walkable cell.
        if (anchor.col < 0 || anchor.row < 0 || anchor.col >= target.width || anchor.row >= target.height ||
            !target.walkable[anchor.row * target.width + anchor.col])
            throw new InvalidOperationException("地图 " + target.mapId + " 的入口 " + tpId + " 不在可走格上");
    }

    private void OnDestroy()
    {
        // Destroy cannot be used in edit mode, so DestroyImmediate is used outside play.
        foreach (UnityEngine.Object asset in transientAssets)
            if (asset != null) { if (Application.isPlaying) Destroy(asset); else DestroyImmediate(asset); }
        transientAssets.Clear();
    }
}
