/*
 * Connects a chapter map, described by JSON resources, to a YierTownMap. Attach builds the runtime
 * and loads the map, tileset and link data. It then spawns event actors, counter blockers and
 * encounter areas, and records itself in the static current field. While that instance is active,
 * the static CanStep and DismountBeforeHumanDoor read the map layers and tileset tables to gate
 * movement, and OnPlayerArrived resets the tracked cell after a transfer. Each Update rebuilds a
 * flag bitmask to trigger story refreshes and checks links through Evaluate when the player enters
 * a new cell. Talk and RefreshActors both pick the last event page whose Condition holds.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// 将完整 J 章的地图事件、传送和 A 章遇敌区接入玩家控制流程。
/// </summary>
public sealed class SoluChapterRuntime : MonoBehaviour
{
    /// <summary>
    /// The one runtime the static movement and arrival hooks use. Attach and OnEnable set it, and
    /// OnDisable clears it only while it still points at this instance.
    /// </summary>
    private static SoluChapterRuntime current;
    /// <summary>
    /// Numeric map id taken from the manifest entry. It picks the map JSON and the special cases
    /// for 168, 169 and 1001.
    /// </summary>
    public int sourceId;

    private YierTownMap town;
    /// <summary>
    /// Parsed map JSON holding width, height, a flat layers array (three layers of width*height
    /// each) and the events.
    /// </summary>
    private JObject source;
    /// <summary>
    /// Tileset tables whose raw arrays are indexed by the tile value plus 5.
    /// </summary>
    private JObject tiles;
    /// <summary>
    /// Link records with source, target, an optional targetMap, an anchor and a list of condition
    /// strings.
    /// </summary>
    private JArray links;
    /// <summary>
    /// Last cell the player was seen in. int.MinValue marks it unknown, so the next Update adopts
    /// the current cell without firing any link.
    /// </summary>
    private Vector2Int lastCell;
    /// <summary>
    /// True while a portal or reload is under way; Update returns early until OnPlayerArrived or
    /// the portal callback clears it.
    /// </summary>
    private bool transferring;

    /// <summary>
    /// Bitmask of DisplayFlags last passed to the story refresh. A computed mask is never negative,
    /// so -1 forces a refresh on the first Update.
    /// </summary>
    private int displayedState = -1;
    /// <summary>
    /// Records whether the sewer map was built from the drained variant; it is compared with the
    /// live flag to detect when a reload is needed.
    /// </summary>
    private bool drainedLayout;
    /// <summary>
    /// Parsed VehicleAccess JSON, loaded lazily once and shared by every instance.
    /// </summary>
    private static JObject vehicleAccess;

    /// <summary>
    /// Each flag's position in this array becomes its bit in the state mask that Update builds.
    /// </summary>
    private static readonly string[] DisplayFlags =
        {
            "kill:varu", "kill:crocodile", "kill:mystery", "pump", "car-claim", "chest-6", "chest-8"
        };

    /// <summary>
    /// Sprites and ScriptableObjects created at runtime; OnDestroy destroys them.
    /// </summary>
    private readonly System.Collections.Generic.List<Object> eventAssets =
        new System.Collections.Generic.List<Object>();

    /// <summary>
    /// Actors spawned by AddObjects, keyed by actor id. FindSourceActor consults them after the
    /// map's own registry.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, GameObject> tileActors =
        new System.Collections.Generic.Dictionary<string, GameObject>();

    /// <summary>
    /// Caches one sprite per tile id, so each tile texture is cut only once.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<int, Sprite> tileArt =
        new System.Collections.Generic.Dictionary<int, Sprite>();

    /// <summary>
    /// Caches character sheets by character name, so RefreshActors builds each sheet once.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, ActorMoveSpriteSO> artCache =
        new System.Collections.Generic.Dictionary<string, ActorMoveSpriteSO>();

    /// <summary>保存、返回或账号切换已发送的 J 章 NPC 使用同样的确定源物体身份。</summary>
    public static GameObject FindSourceActor(YierTownMap map, string id)
    {
        // Lookup order is the map's actor registry, then this runtime's tile actors, then the
        // presentation component by numeric suffix.
        GameObject actor = map.GetActor(id);
        if (actor != null) return actor;
        SoluChapterRuntime runtime = map.GetComponent<SoluChapterRuntime>();
        if (runtime != null && runtime.tileActors.TryGetValue(id, out actor)) return actor;
        SoluChapterPresentation presentation =
            map.GetComponent<SoluChapterPresentation>();
        // Parses the text after the last hyphen, so "solu-168-3" gives 3. With no hyphen the whole
        // id is parsed, and a non-numeric suffix throws.
        return presentation == null
            ? null
            : presentation.SourceActor(int.Parse(id[(id.LastIndexOf('-') + 1)..]));
    }

    /// <summary>
    /// Does nothing unless the manifest lists this layout's mapId. The source must be loaded before
    /// AddObjects, AddCounters and AddEncounterAreas read it, and current must be set before the
    /// story and client refreshes run.
    /// </summary>
    public static void Attach(YierTownMap map)
    {
        TextAsset manifestAsset = Resources.Load<TextAsset>("SoluChapter/Manifest");
        if (manifestAsset == null) return;
        // Matches the manifest's maps array against the layout's mapId by name; the first match
        // wins.
        JToken entry = JObject.Parse(manifestAsset.text)["maps"]
            .FirstOrDefault(x => (string)x["name"] == map.Layout.mapId);
        if (entry == null) return;

        SoluChapterRuntime runtime =
            map.gameObject.AddComponent<SoluChapterRuntime>();
        runtime.town = map;
        runtime.sourceId = (int)entry["id"];
        runtime.drainedLayout = runtime.sourceId == 169 &&
            SoluChapterStory.Flag("solu-var-317") > 0;
        // For map 169 in play mode with the flag positive, the path becomes
        // "SoluChapter/Maps/169-drained"; in every other case it is the plain id, such as
        // "SoluChapter/Maps/168".
        runtime.source = JObject.Parse(Resources.Load<TextAsset>(
            "SoluChapter/Maps/" + runtime.sourceId + (runtime.sourceId == 169 &&
            Application.isPlaying && SoluChapterStory.Flag("solu-var-317") > 0
                ? "-drained" : "")).text);
        // Zeroes barrier tiles in the parsed source before AddCounters, Pass or VehicleBlocked
        // read the layers.
        ClearGarageApproaches(runtime.source, runtime.sourceId);
        runtime.tiles = JObject.Parse(Resources.Load<TextAsset>(
            "SoluChapter/Tileset").text);
        runtime.links = JArray.Parse(Resources.Load<TextAsset>(
            "SoluChapter/Links").text);
        runtime.lastCell = new Vector2Int(int.MinValue, int.MinValue);
        current = runtime;

        // In edit mode only the data is loaded; actors, colliders and refreshes are created only
        // while playing.
        if (Application.isPlaying)
        {
            SoluChapterContent.Register();
            runtime.AddObjects();
            runtime.AddCounters();
            // The story refresh runs after AddObjects so the tile actors already exist for
            // FindSourceActor.
            SoluChapterStory.Refresh(map, runtime.sourceId);
            runtime.AddEncounterAreas();
            SoluChapterClient.Refresh(map, null);
            // On map 168, covers 2 and 3 become triggers on layer 12. Each gets a child trigger on
            // layer 17 whose interaction carries the same actor id, so stepping onto the cover
            // goes through the same "solu-source" handling as talking to it.
            if (runtime.sourceId == 168)
                foreach (int hatchId in new[] { 2, 3 })
                {
                    GameObject cover = map.GetActor("solu-168-" + hatchId);
                    // Covers absent from the map are skipped.
                    if (cover == null) continue;
                    cover.layer = 12;
                    cover.GetComponent<BoxCollider2D>().isTrigger = true;
                    GameObject hole = new GameObject("HatchUnderfoot");
                    hole.transform.SetParent(cover.transform, false);
                    hole.layer = 17;
                    BoxCollider2D area = hole.AddComponent<BoxCollider2D>();
                    area.size = Vector2.one * 0.8f;
                    area.isTrigger = true;
                    YierInteraction step = hole.AddComponent<YierInteraction>();
                    step.map = map;
                    step.actorId = "solu-168-" + hatchId;
                    step.kind = "solu-source";
                }
        }
    }

    /// <summary>
    /// Converts the world position to a map cell. x is floored, and y is negated because rows grow
    /// downward while local y decreases: local (3.5, -4.5) gives cell (3, 4). Setting lastCell here
    /// stops the arrival cell from firing a link on the next Update.
    /// </summary>
    public static void OnPlayerArrived(Vector3 position)
    {
        if (current == null) return;
        Vector3 local = current.transform.InverseTransformPoint(position);
        current.lastCell = new Vector2Int(
            Mathf.FloorToInt(local.x), Mathf.FloorToInt(-local.y));
        current.transferring = false;
    }
    /// <summary>
    /// True only when the destination names this same scene, the scene carries a runtime for 169,
    /// and its drained layout no longer matches the flag.
    /// </summary>
    public static bool RequiresSceneReload(GameObject scene, string destination)
    {
        if (scene == null || scene.name != destination) return false;
        SoluChapterRuntime runtime = scene.GetComponent<SoluChapterRuntime>();
        return runtime != null && runtime.sourceId == 169 &&
            runtime.drainedLayout != (SoluChapterStory.Flag("solu-var-317") > 0);
    }

    private static JObject VehicleAccess =>
        vehicleAccess ??= JObject.Parse(Resources.Load<TextAsset>(
            "SoluChapter/VehicleAccess").text);
    /// <summary>
    /// Finds the VehicleAccess rule with this numeric map id. For each cell in clearBarriers and
    /// flattenSteps, any barrierTiles value on any of the three layers is set to 0. The index is
    /// layer*width*height + y*width + x: width 20, height 15, cell (4,2) on layer 1 gives
    /// 300+44=344.
    /// </summary>
    private static void ClearGarageApproaches(JObject map, int id)
    {
        JToken rule = VehicleAccess["maps"].FirstOrDefault(
            rule => (int)rule["map"] == id);
        if (rule == null) return;
        int width = (int)map["width"];
        int height = (int)map["height"];
        foreach (JToken cell in rule["clearBarriers"].Concat(
            rule["flattenSteps"] ?? new JArray()))
        {
            int x = (int)cell[0], y = (int)cell[1];
            for (int layer = 0; layer < 3; layer++)
            {
                int index = layer * width * height + y * width + x;
                if (VehicleAccess["barrierTiles"].Any(t => (int)t ==
                    (int)map["layers"][index])) map["layers"][index] = 0;
            }
        }
    }
    /// <summary>
    /// Applies the rule matched by mapName to the layout. Each listed cell copies cells and
    /// walkable from a reference cell, and steps use stepsGroundReference when present, otherwise
    /// groundReference. For the sewer in play mode with the flag set, a drained layout loaded from
    /// resources is returned in place of data.
    /// </summary>
    public static YierLayout ResolveLayout(YierLayout data)
    {
        JToken rule = VehicleAccess["maps"].FirstOrDefault(
            rule => (string)rule["mapName"] == data.mapId);
        if (rule != null)
        {
            void Erase(JToken cells, JToken reference)
            {
                if (cells == null) return;
                // Row-major reference index: width 30 and reference (2,5) give 5*30+2=152.
                int reference_index = (int)reference[1] * data.width + (int)reference[0];
                foreach (JToken cell in cells)
                {
                    int index = (int)cell[1] * data.width + (int)cell[0];
                    // Mutates data in place, so the caller's layout object carries the edits.
                    data.cells[index] = data.cells[reference_index];
                    data.walkable[index] = data.walkable[reference_index];
                }
            }
            Erase(rule["clearBarriers"], rule["groundReference"]);
            Erase(rule["flattenSteps"],
                rule["stepsGroundReference"] ?? rule["groundReference"]);
        }
        if (Application.isPlaying &&
            data.mapId == "索鲁镇下水道" && SoluChapterStory.Flag("solu-var-317") > 0)
        {
            TextAsset drained = Resources.Load<TextAsset>(
                "SoluChapter/Layouts/169-drained");
            if (drained != null)
                return Newtonsoft.Json.JsonConvert.DeserializeObject<YierLayout>(
                    drained.text);
        }
        return data;
    }
    /// <summary>
    /// Creates one actor per event whose first page shows a tile id above 0; other events get no
    /// actor here. Event (x,y) sits at the cell centre (x+0.5, -y-0.5). Automatic sprite, position
    /// and face-player behaviour are disabled, so the tile image stays fixed.
    /// </summary>
    private void AddObjects()
    {
        foreach (JToken evt in source["events"])
        {
            int tile = (int)evt["pages"][0]["graphic"]["tile_id"];
            if (tile <= 0) continue;
            GameObject actor = new GameObject((string)evt["name"]);
            actor.transform.SetParent(transform, false);
            actor.transform.localPosition = new Vector3(
                (int)evt["x"] + 0.5f, -(int)evt["y"] - 0.5f, 0);
            actor.layer = 7;
            actor.tag = "Npc";
            BoxCollider2D collider = actor.AddComponent<BoxCollider2D>();
            collider.size = Vector2.one * 0.8f;
            // A missing or null through value leaves the collider solid.
            collider.isTrigger = (bool?)evt["pages"][0]["through"] == true;
            GameObject image = new GameObject("Image", typeof(SpriteRenderer));
            image.transform.SetParent(actor.transform, false);
            image.GetComponent<SpriteRenderer>().sprite = TileArt(tile);
            image.GetComponent<SpriteRenderer>().sortingOrder = 20;
            NpcControl npc = actor.AddComponent<NpcControl>();
            npc.enableAutoChangeSprite = npc.enableAutoPos =
                npc.facePlayerOnTalk = false;
            npc.talkName = (string)evt["name"];
            YierInteraction interaction = actor.AddComponent<YierInteraction>();
            interaction.map = town;
            interaction.actorId = "solu-" + sourceId + "-" + evt["id"];
            interaction.kind = "solu-source";
            // Registers the actor so FindSourceActor and RefreshActors can reach it by id.
            tileActors[interaction.actorId] = actor;
        }
    }
    /// <summary>
    /// A cell gets a trigger box on layer 20 when the tile on any of its three layers has bit 128
    /// set in its passage entry; the entry is read at tile value plus 5.
    /// </summary>
    private void AddCounters()
    {
        int width = (int)source["width"];
        int height = (int)source["height"];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                bool counter = false;
                for (int layer = 0; layer < 3; layer++)
                {
                    int value = (int)source["layers"][layer * width * height +
                        y * width + x];
                    if (((int)tiles["passages"]["raw"][value + 5] & 128) != 0)
                        counter = true;
                }
                if (!counter) continue;
                GameObject c = new GameObject("SourceCounter");
                c.transform.SetParent(transform, false);
                c.transform.localPosition = new Vector3(x + 0.5f, -y - 0.5f, 0);
                c.layer = 20;
                BoxCollider2D block = c.AddComponent<BoxCollider2D>();
                block.size = Vector2.one * 0.8f;
                block.isTrigger = true;
            }
    }
    /// <summary>
    /// Loads the texture for this tile id and cuts a 32x32 sprite from its bottom-left corner at 32
    /// pixels per unit, so one tile spans one world unit. Throws when the texture is missing.
    /// </summary>
    private Sprite TileArt(int tile)
    {
        if (tileArt.TryGetValue(tile, out Sprite cached)) return cached;
        Texture2D texture = Resources.Load<Texture2D>(
            "SoluChapter/Art/EventTiles/" + tile);
        if (texture == null)
            throw new System.InvalidOperationException(
                "Missing event tile " + tile);
        Sprite sprite = Sprite.Create(
            texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32);
        tileArt[tile] = sprite;
        eventAssets.Add(sprite);
        return sprite;
    }
    /// <summary>
    /// AddComponent runs OnEnable before Attach fills source, so the null check keeps a half-built
    /// instance from becoming current.
    /// </summary>
    private void OnEnable()
    {
        if (source != null) current = this;
    }
    /// <summary>
    /// Also cancels story activity for the town whenever the component is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (current == this) current = null;
        SoluChapterStory.Cancel(town);
    }
    private void OnDestroy()
    {
        foreach (Object asset in eventAssets)
            if (asset != null) Destroy(asset);
    }
    /// <summary>
    /// For each event with a reachable actor, uses the last page whose condition holds. Tile pages
    /// show the tile sprite. Other pages show a character sheet, and the actor is hidden when there
    /// is no page or no character name. The collider's trigger state follows the page's through
    /// value.
    /// </summary>
    public void RefreshActors()
    {
        if (town == null || source == null) return;
        foreach (JToken evt in source["events"])
        {
            int id = (int)evt["id"];
            GameObject actor = FindSourceActor(
                town, "solu-" + sourceId + "-" + id);
            if (actor == null) continue;
            // Takes the last match, so later pages override earlier ones.
            JToken page = evt["pages"].LastOrDefault(
                p => Condition(p["condition"], sourceId, id));
            int tile = page == null
                ? 0 : (int)page["graphic"]["tile_id"];
            if (tile > 0)
            {
                actor.SetActive(true);
                actor.GetComponentInChildren<SpriteRenderer>().sprite =
                    TileArt(tile);
                BoxCollider2D tileCollider =
                    actor.GetComponent<BoxCollider2D>();
                if (tileCollider != null)
                    tileCollider.isTrigger =
                        (bool?)page["through"] == true;
            }
            else
            {
                string character = page == null
                    ? "" : (string)page["graphic"]["character_name"];
                actor.SetActive(!string.IsNullOrEmpty(character));
                if (string.IsNullOrEmpty(character)) continue;
                if (!artCache.TryGetValue(character, out ActorMoveSpriteSO art))
                {
                    art = CreateArt(
                        "SoluChapter/Art/Characters/" + character, eventAssets);
                    artCache[character] = art;
                }
                NpcControl npc = actor.GetComponent<NpcControl>();
                npc.spriteArr = art;
                // Direction 8 maps to Up, 4 to Left and 6 to Right, and any other value to Down.
                // The first frame of that row is displayed.
                int direction = (int)page["graphic"]["direction"];
                npc.defaultDirection = direction == 8 ? Direction.Up
                    : direction == 4 ? Direction.Left
                    : direction == 6 ? Direction.Right : Direction.Down;
                Sprite[] frames = direction == 8 ? art.spriteArrUp
                    : direction == 4 ? art.spriteArrLeft
                    : direction == 6 ? art.spriteArrRight : art.spriteArrDown;
                npc.GetSpriteRenderer().sprite = frames[0];
                BoxCollider2D actorCollider =
                    actor.GetComponent<BoxCollider2D>();
                if (actorCollider != null)
                    actorCollider.isTrigger =
                        (bool?)page["through"] == true;
            }
        }
    }
    /// <summary>
    /// Runs only for maps 1001 and 169. A whole-map area with priority 1000 gives every group
    /// weight 1. The centre (width/2, -height/2) covers the map because the map extends downward:
    /// width 40 and height 30 give centre (20,-15) and size 40x30, spanning y from -30 to 0.
    /// </summary>
    private void AddEncounterAreas()
    {
        if (sourceId != 1001 && sourceId != 169) return;
        System.Collections.Generic.List<string> ids = sourceId == 1001
            ? SoluChapterContent.Definition.worldGroups
            : SoluChapterContent.Definition.sewerGroups;
        void Area(string name, Vector2 center, Vector2 size,
            int priority, bool mystery)
        {
            GameObject area = new GameObject(name);
            area.transform.SetParent(transform, false);
            area.layer = 15;
            BoxCollider2D collider = area.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
            collider.offset = center;
            collider.size = size;
            AreaConfig config = area.AddComponent<AreaConfig>();
            config.areaName = name;
            config.sort = priority;
            config.enemyGroupList = new System.Collections.Generic.List<AreaEnemyConfig>();
            foreach (string groupId in ids)
                config.enemyGroupList.Add(new AreaEnemyConfig
                {
                    weight = 1, enemyGroup = SoluChapterContent.Group(groupId)
                });
            if (mystery)
                config.enemyGroupList.Add(new AreaEnemyConfig
                {
                    weight = 3,
                    enemyGroup = SoluChapterContent.Group("EG_SOLU_MYSTERY"),
                    hideEventId = "solu-mystery-hidden",
                    hideEventValue = 1
                });
        }
        float width = (int)source["width"], height = (int)source["height"];
        Area(sourceId == 1001 ? "索鲁镇周边" : "索鲁镇下水道",
            new Vector2(width / 2f, -height / 2f),
            new Vector2(width, height), 1000, false);
        // On map 1001 an extra 8x13 area at (17,-65.5) with priority 1001 also adds the mystery
        // group at weight 3, tied to a hide event.
        if (sourceId == 1001)
            Area("神秘人出没地带", new Vector2(17f, -65.5f), new Vector2(8f, 13f),
                1001, true);
    }
    /// <summary>
    /// Splits the sheet into a 4x4 grid whose rows, from the top, are down, left, right and up.
    /// Rect y is measured from the bottom, so row r starts at height-(r+1)*h: a 128x192 sheet gives
    /// w 32 and h 48, and row 1 frame 2 sits at (64, 96). Every created object goes into owned for
    /// the caller to destroy.
    /// </summary>
    public static ActorMoveSpriteSO CreateArt(string path,
        System.Collections.Generic.List<Object> owned)
    {
        Texture2D tex = Resources.Load<Texture2D>(path);
        if (tex == null)
            throw new System.InvalidOperationException(
                "人物素材缺失：" + path);
        int w = tex.width / 4, h = tex.height / 4;
        Sprite[] Frames(int row)
        {
            Sprite[] frames = new Sprite[4];
            for (int i = 0; i < 4; i++)
            {
                frames[i] = Sprite.Create(tex, new Rect(
                    i * w, tex.height - (row + 1) * h, w, h),
                    new Vector2(0.5f, 0.5f), 32);
                owned.Add(frames[i]);
            }
            return frames;
        }
        ActorMoveSpriteSO art = ScriptableObject.CreateInstance<ActorMoveSpriteSO>();
        owned.Add(art);
        art.spriteArrDown = Frames(0);
        art.spriteArrLeft = Frames(1);
        art.spriteArrRight = Frames(2);
        art.spriteArrUp = Frames(3);
        return art;
    }
    /// <summary>
    /// Out-of-bounds cells are blocked. Layers are scanned from top to bottom, skipping empty
    /// tiles. A tile whose passage entry has the bit set blocks. A tile with priority 0 ends the
    /// scan as passable. If no tile decides, the cell is passable.
    /// </summary>
    private bool Pass(int x, int y, int bit)
    {
        int width = (int)source["width"];
        int height = (int)source["height"];
        if (x < 0 || y < 0 || x >= width || y >= height) return false;
        for (int layer = 2; layer >= 0; layer--)
        {
            int index = layer * width * height + y * width + x;
            int value = (int)source["layers"][index];
            if (value == 0) continue;
            if (((int)tiles["passages"]["raw"][value + 5] & bit) != 0)
                return false;
            if ((int)tiles["priorities"]["raw"][value + 5] == 0) return true;
        }
        return true;
    }

    /// <summary>
    /// Out-of-bounds cells are blocked. Any layer value from 4272 to 4735 blocks. Otherwise the
    /// topmost positive terrain tag decides, and the cell is blocked only when that tag is 1.
    /// </summary>
    private bool VehicleBlocked(int x, int y)
    {
        int width = (int)source["width"];
        int height = (int)source["height"];
        if (x < 0 || y < 0 || x >= width || y >= height) return true;
        int terrain = 0;
        for (int layer = 2; layer >= 0; layer--)
        {
            int value = (int)source["layers"][layer * width * height +
                y * width + x];
            if (value is >= 4272 and <= 4735) return true;
            int tag = (int)tiles["terrain_tags"]["raw"][value + 5];
            if (terrain == 0 && tag > 0) terrain = tag;
        }
        return terrain == 1;
    }

    /// <summary>V 章场景载入点按角色位置处理；J 地图必须先下车再落点。</summary>
    public static bool DismountBeforeHumanDoor(Vector3 destination)
    {
        if (current == null || !current.isActiveAndEnabled ||
            SaveManager.GetSavePlayer().GetOnTankHumanNum() == 0) return false;
        Vector3 local = current.transform.InverseTransformPoint(destination);
        int x = Mathf.FloorToInt(local.x), y = Mathf.FloorToInt(-local.y);
        bool doorway = current.sourceId == 168 && current.links.Any(link =>
            (int)link["source"] == 168 &&
            !VehicleAccess["garageMaps"].Any(id => (int)id == (int)link["target"]) &&
            (int)link["target"] != 1001 &&
            link["conditions"].All(c => Evaluate((string)c, x, y)));
        if (!doorway)
        {
            if (!current.VehicleBlocked(x, y)) return false;
            Vector3 vehicle = current.transform.InverseTransformPoint(
                GameManager.GetInstance().player.transform.position);
            int from_x = Mathf.FloorToInt(vehicle.x), from_y = Mathf.FloorToInt(-vehicle.y);
            int dx = x - from_x, dy = y - from_y;
            if (Mathf.Abs(dx) + Mathf.Abs(dy) != 1) return false;
            // Direction bits: dx=-1 gives exit 2 and enter 4, dx=+1 gives 4 and 2, dy=-1 gives 8
            // and 1, and dy=+1 gives 1 and 8.
            int exit = dx < 0 ? 2 : dx > 0 ? 4 : dy < 0 ? 8 : 1;
            int enter = dx < 0 ? 4 : dx > 0 ? 2 : dy < 0 ? 1 : 8;
            if (!current.Pass(from_x, from_y, exit) ||
                !current.Pass(x, y, enter)) return false;
        }
        GameManager.GetInstance().DoAllActorDownTank();
        return true;
    }

    /// <summary>
    /// Steps are allowed when no runtime is active or the rounded move is not exactly one
    /// orthogonal cell. Because dy is a.y-b.y, moving from (2.5,-3.5) to (2.5,-4.5) gives dy=1, a
    /// move one row down. While anyone is in a tank, a vehicle-blocked target is refused.
    /// </summary>
    public static bool CanStep(Vector3 from, Vector3 to)
    {
        if (current == null || !current.isActiveAndEnabled) return true;
        Vector3 a = current.transform.InverseTransformPoint(from);
        Vector3 b = current.transform.InverseTransformPoint(to);
        int x = Mathf.FloorToInt(a.x), y = Mathf.FloorToInt(-a.y);
        int dx = Mathf.RoundToInt(b.x - a.x);
        int dy = Mathf.RoundToInt(a.y - b.y);
        if (Mathf.Abs(dx) + Mathf.Abs(dy) != 1) return true;
        int exit = dx < 0 ? 2 : dx > 0 ? 4 : dy < 0 ? 8 : 1;
        int enter = dx < 0 ? 4 : dx > 0 ? 2 : dy < 0 ? 1 : 8;
        SavePlayer save = SaveManager.GetSavePlayer();
        if (save != null && save.GetOnTankHumanNum() > 0 &&
            current.VehicleBlocked(x + dx, y + dy)) return false;
        return current.Pass(x, y, exit) && current.Pass(x + dx, y + dy, enter);
    }
    private void Update()
    {
        GameManager game = GameManager.GetInstance();
        // Stops while another scene is active, the game is paused, a battle is busy, or a transfer
        // is pending.
        if (town == null || game == null || game.player == null ||
            game.activeGameSceneId != town.Layout.mapId ||
            game.isPause || game.BattleSceneBusy() || transferring) return;

        // Only "pump" (bit 3) and "chest-8" (bit 6) set gives 8+64=72, and any change in the mask
        // triggers one story refresh.
        int state = 0;
        int bit = 0;
        foreach (string flag in DisplayFlags)
        {
            if (SoluChapterClient.Flag(flag) > 0) state |= 1 << bit;
            bit++;
        }
        if (state != displayedState)
        {
            displayedState = state;
            SoluChapterStory.Refresh(town, sourceId);
        }
        SoluChapterClient.Poll(town);
        // A mismatch between the drained layout and the flag reloads the same map at the
        // "pump-return" anchor.
        if (sourceId == 169 && drainedLayout !=
            (SoluChapterStory.Flag("solu-var-317") > 0))
        {
            transferring = true;
            game.OnTP(town.Layout.mapId, "pump-return", true);
            return;
        }
        PlayerContorlNew player = game.player.GetComponent<PlayerContorlNew>();
        if (player == null || player.isMovingFlag ||
            !player.MoveableNow || !player.canOperate) return;
        Vector3 local = transform.InverseTransformPoint(game.player.transform.position);
        Vector2Int cell = new Vector2Int(
            Mathf.FloorToInt(local.x), Mathf.FloorToInt(-local.y));
        // On first sight the current cell is adopted, so spawning onto a link cell does not fire
        // it.
        if (lastCell.x == int.MinValue) lastCell = cell;
        if (cell == lastCell) return;
        lastCell = cell;
        if (sourceId == 1001) WugeVillageStory.TryMine(town, cell);
        // The first link from this map whose conditions all hold for the cell is handled, and
        // Update then returns.
        foreach (JToken link in links)
        {
            if ((int)link["source"] != sourceId ||
                !link["conditions"].All(c =>
                    Evaluate((string)c, cell.x, cell.y))) continue;
            bool restrictedDoor = sourceId == 168 &&
                !VehicleAccess["garageMaps"].Any(id => (int)id == (int)link["target"]) &&
                (int)link["target"] != 1001;
            // On map 168 a restricted door does nothing while a saved tank is parked on this cell.
            if (restrictedDoor && SaveManager.GetSavePlayer().tanks.Any(t =>
                t.locId == town.Layout.mapId &&
                Mathf.FloorToInt(t.locX) == cell.x &&
                Mathf.FloorToInt(-t.locY) == cell.y)) return;
            JObject manifest = JObject.Parse(Resources.Load<TextAsset>(
                "SoluChapter/Manifest").text);
            // Uses the explicit targetMap, otherwise looks up the target id's name in the
            // manifest; First throws when the id is absent.
            string targetMap = (string)link["targetMap"] ?? (string)manifest["maps"].First(
                r => (int)r["id"] == (int)link["target"])["name"];
            string anchor = (string)link["anchor"];
            YierPortal portal = new YierPortal
            {
                targetMap = targetMap,
                targetAnchor = anchor,
                kind = "door"
            };
            // With crew in a tank the actors only dismount. Because lastCell already equals this
            // cell, the door fires only after the player leaves the cell and comes back.
            if (restrictedDoor && SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0)
            {
                game.DoAllActorDownTank();
                return;
            }
            transferring = true;
            // The portal callback clears transferring once the transfer completes.
            town.UsePortalWithDoor(portal, () => transferring = false);
            return;
        }
    }
    /// <summary>
    /// First rewrites each comparison of $game_player.x or .y with an integer literal as true or
    /// false: "$game_player.x &gt;= 3 and $game_player.y == 7" at (4,7) becomes "true and true".
    /// Any text other than those keywords, parentheses and whitespace throws. A recursive descent
    /// parser then gives not the tightest binding, then and, then or, and evaluates every operand.
    /// </summary>
    public static bool Evaluate(string expression, int x, int y)
    {
        string text = Regex.Replace(expression, @"\$game_player\.([xy])\s*(==|>=|<=|>|<)\s*(-?\d+)",
            m =>
            {
                int value = m.Groups[1].Value == "x" ? x : y;
                int literal = int.Parse(m.Groups[3].Value);
                string op = m.Groups[2].Value;
                bool result = op == "==" ? value == literal :
                    op == ">=" ? value >= literal : op == "<=" ? value <= literal :
                    op == ">" ? value > literal : value < literal;
                return result ? "true" : "false";
            });
        string[] tokens = Regex.Matches(text,
            @"true|false|and|or|not|\(|\)").Cast<Match>().Select(m => m.Value).ToArray();
        // An empty or whitespace-only expression passes this check but yields no tokens, so
        // Primary reading tokens[0] throws.
        if (Regex.Replace(text, @"true|false|and|or|not|\(|\)|\s", "") != "")
            throw new System.InvalidOperationException(
                "不支持的原地图条件：" + expression);
        int at = 0;
        bool Primary()
        {
            if (tokens[at] == "not") { at++; return !Primary(); }
            if (tokens[at] == "(")
            {
                at++;
                bool inner = Or();
                if (tokens[at++] != ")") throw new System.FormatException();
                return inner;
            }
            // Any other token counts as false and is consumed.
            return tokens[at++] == "true";
        }
        bool And()
        {
            bool value = Primary();
            while (at < tokens.Length && tokens[at] == "and")
            {
                at++;
                value &= Primary();
            }
            return value;
        }
        bool Or()
        {
            bool value = And();
            while (at < tokens.Length && tokens[at] == "or")
            {
                at++;
                value |= And();
            }
            return value;
        }
        bool result = Or();
        // Leftover tokens, such as an unmatched ")", throw.
        if (at != tokens.Length) throw new System.FormatException(expression);
        return result;
    }
    /// <summary>
    /// Every enabled check must pass. Switches need a nonzero flag, the variable must reach its
    /// value, and self switches are keyed by map, event and channel. With no save, every flag reads
    /// 0: variable 12 with value 3 needs "solu-var-12" &gt;= 3.
    /// </summary>
    private static bool Condition(JToken c, int map, int evt)
    {
        SavePlayer save = SaveManager.GetSavePlayer();
        int Flag(string id) { return save == null ? 0 : save.GetEventStat(id); }
        if ((bool)c["switch1_valid"] && Flag("solu-sw-" + c["switch1_id"]) == 0) return false;
        if ((bool)c["switch2_valid"] && Flag("solu-sw-" + c["switch2_id"]) == 0) return false;
        if ((bool)c["variable_valid"] && Flag("solu-var-" + c["variable_id"]) < (int)c["variable_value"]) return false;
        if ((bool)c["self_switch_valid"] && Flag("solu-self-" + map + "-" + evt + "-" +
            c["self_switch_ch"]) == 0) return false;
        return true;
    }
    /// <summary>
    /// With no runtime the call finishes at once. First throws when no event has the parsed id. The
    /// story handler gets the first chance, then the last matching page is played as plain
    /// dialogue.
    /// </summary>
    public static void Talk(YierTownMap map, string id, UnityEngine.Events.UnityAction onFinish)
    {
        SoluChapterRuntime runtime = map.GetComponent<SoluChapterRuntime>();
        if (runtime == null) { onFinish?.Invoke(); return; }
        int eventId = int.Parse(id[(id.LastIndexOf('-') + 1)..]);
        JToken evt = runtime.source["events"].First(e => (int)e["id"] == eventId);
        if (SoluChapterStory.TryTalk(map, runtime.sourceId, evt, onFinish)) return;
        JToken page = evt["pages"].LastOrDefault(
            p => Condition(p["condition"], runtime.sourceId, eventId));
        if (page == null) { onFinish?.Invoke(); return; }
        // 书店等老地图的分支命令仍可共享 event 变量；这些界面须由该章节的专属演出接管。
        var allowed = new System.Collections.Generic.HashSet<int>
        {
            0, 101, 401, 108, 408, 121, 122, 123, 250, 249, 241, 106
        };
        // A page with any command code outside the allowed set ends the talk without showing
        // dialogue.
        if (page["commands"].Any(c => !allowed.Contains((int)c["code"]))) { onFinish?.Invoke(); return; }
        // Strips \pn and \ps sequences, trims each line and drops blank ones. With zero lines
        // left, the first Next call closes straight away.
        string[] lines = page["dialogue"].Select(
            t => Regex.Replace((string)t, @"\\p[ns]", "").Trim())
            .Where(t => !string.IsNullOrWhiteSpace(t)).ToArray();
        int index = 0;
        GameManager game = GameManager.GetInstance();
        // The game stays paused until the last line closes, even if the map is disabled midway.
        game.isPause = true;
        // Each panel's continue callback shows the next line. When the lines run out or the map is
        // disabled, the panel closes, the pause lifts and onFinish runs.
        void Next()
        {
            if (!map.isActiveAndEnabled || index >= lines.Length)
            {
                AsidePanel.GetInstance().Close();
                game.isPause = false;
                onFinish?.Invoke();
                return;
            }
            AsidePanel.GetInstance().Open(lines[index++],
                () => { }, () => Next(), true);
        }
        Next();
    }
}
