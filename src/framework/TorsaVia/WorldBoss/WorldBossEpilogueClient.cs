/*
 * Builds a small walkable square reached from the world map, and plays a six-shot horizontal
 * volley for one vehicle skin. CreatorSquareScene's static helpers rewrite the square map's wall
 * tilemaps from a character layout and add a south exit back to the world map. Tick, called on the
 * world map, adds an entrance and a return anchor there once the spot is walkable. Its instances
 * animate an agent, show a chest only while the epilogue state allows it, and answer interaction
 * events with text or a choice panel. CrimsonSecondaryPresentation keeps its live instances in a
 * static list keyed by command and target, so Fire, Travel and Impact calls for the same pair
 * share one timeline. Each call's callback runs once elapsed time passes the launch, arrival or
 * end mark.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// One component type whose behaviour depends on kind: "agent" animates and opens the choice
    /// menu, "chest" follows the epilogue state, "statue" shows fixed text, and any other value
    /// also gets the choice menu.
    /// </summary>
    public sealed class CreatorSquareScene : MonoBehaviour, I_Event
    {
        public string kind;
        /// <summary>
        /// Four idle frames, filled only for an agent whose texture loads; OnDestroy frees them
        /// because sprites made with Sprite.Create are not released with the component.
        /// </summary>
        Sprite[] idle;

        void Start()
        {
            if (kind != "agent") return;
            var texture = Resources.Load<Texture2D>("WorldBoss/CreatorSquare/agent");
            if (texture == null) return;
            idle = new Sprite[4];
            // Frame i covers pixels i*32 to i*32+32 of the bottom row, and 32 pixels per unit
            // makes each frame one world unit wide.
            for (int i = 0; i < 4; i++)
                idle[i] = Sprite.Create(texture, new Rect(i * 32, 0, 32, 32), new Vector2(.5f, .5f), 32);
        }

        void OnDestroy()
        {
            if (idle != null)
                foreach (var sprite in idle) Destroy(sprite);
        }

        /// <summary>
        /// Sixteen rows of sixteen codes; row y, column x maps to tile (x, -y-1). 'B' goes on the
        /// Wall tilemap, 'T' and 'R' go on TankWall, and every other code places nothing.
        /// </summary>
        public static readonly string[] Layout = {
            "BBBBBBBBBBBBBBBB",
            "BB....::::::::::",
            "B.....RRRR::::::",
            "B..TTTbbbbTTT:::",
            "B..Two....woT:::",
            "B..To......wT:::",
            "B.Rb.......bbR::",
            "B:Rbb......bbR::",
            "B::Tw......oT:::",
            "B::Tow....owT:::",
            "B::TTTb..bTTT:::",
            "B::::Tb..bT:::::",
            "B:::::RRRR::::::",
            "B:::::::::::::::",
            "B:::::::::::::::",
            "B:::::::::::::::"
        };

        /// <summary>
        /// Centre of column 8, row 14 under that mapping, an open cell one row above the exit
        /// strip.
        /// </summary>
        public static readonly Vector3 EntryPosition = new Vector3(8.5f, -14.5f, 0);
        public static bool IsSolidTerrain(char code) { return code == 'B'; }
        public static bool IsPedestrianTerrain(char code) { return code == 'T' || code == 'R'; }
        /// <summary>
        /// Only the square's own return exit is restricted; any other site, or one not parented to
        /// the square map, is allowed. Example: feet at local (8.3, -15.2) give column 8, row 15
        /// and pass, while local y -14.9 gives row 14 and is refused.
        /// </summary>
        public static bool IsExitStepAllowed(TpsiteControl site, Vector3 feetPosition)
        {
            if (site.locId != "大地图" || site.tpId != "creator-square-return") return true;
            var map = site.transform.parent;
            if (map == null || (map.name != "共创者广场" && map.name != "共创者广场(Clone)")) return true;
            Vector3 local = map.InverseTransformPoint(feetPosition);
            int column = Mathf.FloorToInt(local.x), row = Mathf.FloorToInt(-local.y);
            return column >= 1 && column < 16 && row == 15;
        }

        /// <summary>
        /// Repeated calls on the same map reuse the TankWall and exit objects and rebuild their
        /// tiles, so nothing is duplicated.
        /// </summary>
        public static void EnsureSouthExit(GameObject map)
        {
            if (map == null || (map.name != "共创者广场" && map.name != "共创者广场(Clone)")) return;
            var entry = map.transform.Find("entry");
            if (entry != null) entry.localPosition = EntryPosition;

            var walls = map.transform.Find("Grid/Wall")?.GetComponent<Tilemap>();
            // Clear stale exit tiles along the southern rows.
            if (walls != null)
            {
                // Empties columns 1 to 15 of rows 12 to 15 (tile y -13 to -16) on Wall, then
                // refreshes the collider right away.
                for (int x = 1; x < 16; x++)
                    for (int y = 12; y < 16; y++)
                        walls.SetTile(new Vector3Int(x, -y - 1, 0), null);
                walls.GetComponent<TilemapCollider2D>()?.ProcessTilemapChanges();
            }

            var grid = map.transform.Find("Grid");
            var tank = grid.Find("TankWall");
            if (tank == null)
            {
                tank = new GameObject("TankWall", typeof(Tilemap), typeof(TilemapCollider2D)).transform;
                tank.SetParent(grid, false);
            }
            // Layer and tag are set on every call, so a reused TankWall ends up like a freshly
            // created one.
            tank.gameObject.layer = 14;
            tank.tag = "TankWall";
            var wall = tank.GetComponent<Tilemap>();
            // Clearing first removes pedestrian tiles left by an earlier call before the layout is
            // applied again.
            wall.ClearAllTiles();

            var tile = Resources.Load<Tile>("WorldBoss/CreatorSquare/MapTiles");
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                {
                    char code = Layout[y][x];
                    var position = new Vector3Int(x, -y - 1, 0);
                    // Every cell of the 16 by 16 area is rewritten on Wall, so any non-'B' cell
                    // loses its old tile; TankWall only gains the 'T' and 'R' cells.
                    walls.SetTile(position, IsSolidTerrain(code) ? tile : null);
                    if (IsPedestrianTerrain(code)) wall.SetTile(position, tile);
                }
            // Seal the east edge above the southern rows.
            for (int y = 0; y < 12; y++) walls.SetTile(new Vector3Int(16, -y - 1, 0), tile);

            // ProcessTilemapChanges applies the pending tile edits to the collider shapes
            // immediately rather than waiting for the next update.
            walls.GetComponent<TilemapCollider2D>().ProcessTilemapChanges();
            var collider = tank.GetComponent<TilemapCollider2D>();
            collider.ProcessTilemapChanges();
            // A trigger collider does not block, so 'T' and 'R' cells block movement only when a
            // save exists and its tank-human count is nonzero; this is read once per call and not
            // updated afterwards.
            collider.isTrigger = SaveManager.GetSavePlayer() == null || SaveManager.GetSavePlayer().GetOnTankHumanNum() == 0;

            // Reuse an existing exit or create the south exit.
            var oldExit = map.transform.Find("返回拉多") ?? map.transform.Find("南侧出口");
            if (oldExit == null)
            {
                oldExit = new GameObject("南侧出口", typeof(BoxCollider2D), typeof(TpsiteControl)).transform;
                oldExit.SetParent(map.transform, false);
            }
            oldExit.gameObject.layer = 10;
            oldExit.tag = "TP_START";
            // Centred on row 15; the 15 by 1 box spans x 1 to 16, the same strip IsExitStepAllowed
            // accepts.
            oldExit.localPosition = new Vector3(8.5f, -15.5f, 0);
            var box = oldExit.GetComponent<BoxCollider2D>();
            box.size = new Vector2(15, 1);
            box.isTrigger = true;
            var anchor = oldExit.GetComponent<TpsiteControl>();
            // This locId and tpId pair is what IsExitStepAllowed checks, and tpId names the anchor
            // that EnsureReturnAnchor creates on the world map.
            anchor.locId = "大地图";
            anchor.tpId = "creator-square-return";
        }

        public static void EnsureReturnAnchor(GameObject map)
        {
            // Returns without change when the anchor already exists, so repeated calls add only
            // one.
            if (map == null || (map.name != "大地图(Clone)" && map.name != "大地图") || map.transform.Find("creator-square-return") != null) return;
            var anchor = new GameObject("creator-square-return");
            anchor.transform.SetParent(map.transform, false);
            // One unit below the entrance at (56.5, -8.5), outside that entrance's 0.8 by 0.8
            // trigger box.
            anchor.transform.localPosition = new Vector3(56.5f, -9.5f, 0);
            anchor.layer = 11;
            anchor.tag = "TP_END";
        }

        /// <summary>
        /// Meant to be called repeatedly: once the entrance exists it only removes a TankWall under
        /// it, and until then it retries creation on each call until the spot is walkable.
        /// </summary>
        public static void Tick(GameManager game)
        {
            if (game == null || game.activeGameSceneId != "大地图") return;
            var world = game.gameSceneRoot.transform.Find("大地图");
            if (world == null) return;
            var doorway = world.Find("CreatorSquareEntrance");
            if (doorway != null)
            {
                var leftover = doorway.Find("TankWall");
                // Destroy takes effect only at the end of the frame, so deactivating first removes
                // the object's colliders at once.
                if (leftover != null) { leftover.gameObject.SetActive(false); Destroy(leftover.gameObject); }
                return;
            }
            var position = world.TransformPoint(new Vector3(56.5f, -8.5f, -1));
            if (!WorldBossPreludeScene.Walkable(world, position, null, false)) return;
            var tp = new GameObject("CreatorSquareEntrance"); tp.transform.SetParent(world, false);
            tp.transform.localPosition = new Vector3(56.5f, -8.5f, -1);
            EnsureReturnAnchor(world.gameObject);
            tp.layer = 10; tp.tag = "TP_START";
            var box = tp.AddComponent<BoxCollider2D>(); box.size = new Vector2(.8f, .8f); box.isTrigger = true;
            // Points at the square map's "entry" child, which EnsureSouthExit moves to
            // EntryPosition.
            var site = tp.AddComponent<TpsiteControl>(); site.locId = "共创者广场"; site.tpId = "entry";
            var art = Resources.Load<Texture2D>("WorldBoss/CreatorSquare/entrance");
            if (art != null)
            {
                var image = new GameObject("Image", typeof(SpriteRenderer));
                image.transform.SetParent(tp.transform, false);
                image.GetComponent<SpriteRenderer>().sortingOrder = 25;
                // Uses the texture's bottom-left 32-pixel square as one world unit, drawn at
                // sorting order 25.
                image.GetComponent<SpriteRenderer>().sprite = Sprite.Create(art, new Rect(0, 0, 32, 32), new Vector2(.5f, .5f), 32);
            }
        }

        void Update()
        {
            if (kind == "agent" && idle != null)
            {
                var image = transform.Find("Image");
                if (image != null)
                    image.GetComponent<SpriteRenderer>().sprite = idle[(int)(Time.unscaledTime * 5) % 4];
            }
            // Chest image and collider are polled every frame and stay on only while a state
            // exists, the agent has been talked to and the gift is unclaimed.
            if (kind != "chest") return;
            var state = WorldBossEpilogueClient.Current?.State;
            var child = transform.Find("Image");
            if (child != null) child.gameObject.SetActive(state != null && state.agentTalked && !state.giftClaimed);
            if (GetComponent<Collider2D>() is Collider2D collider) collider.enabled = state != null && state.agentTalked && !state.giftClaimed;
        }

        /// <summary>
        /// Every branch passes done on to whatever finishes the interaction, so the caller's event
        /// always gets its completion path.
        /// </summary>
        public void ExcuteEvent(UnityAction done)
        {
            var client = WorldBossEpilogueClient.Current;
            if (kind == "statue")
            {
                WorldBossEpilogueContent.Show("从旧荧屏亮起，就此开启废土的旅途。岁月流转，主机早已蒙尘，但战车引擎的轰鸣，永远会在热爱之人耳边回响。愿所有赏金猎人，永远保有奔赴未知的勇气。\n\n——首席共创者 白石川", done);
                return;
            }
            if (client == null) { WorldBossPreludeScene.Message("请先连接活动服务。", done); return; }
            if (kind == "chest") { client.Chest(done); return; }
            var game = GameManager.GetInstance();
            // The game stays paused while the panel is open; only "返回" unpauses here, and the
            // other options hand done to Show or Talk.
            if (game != null) game.isPause = true;
            var options = new List<ChoiceItem>
            {
                new ChoiceItem("关于共创者广场", () => { ChoicePanel.GetInstance().Close(); WorldBossEpilogueContent.Show("这里是共创者广场，是为了表彰那些对废土有杰出贡献的猎人修建的，在旁边的共创者雕像下，你还能看到他们对废土的寄语。\n\n我是共创者代理人，负责帮共创者传递信和打理废土事务。", done); })
            };
            // The null-coalescing guard covers a missing State; short-circuiting means State is
            // non-null by the time giftClaimed is read.
            if ((client.State?.letterRead ?? false) && !client.State.giftClaimed)
                options.Add(new ChoiceItem("关于断章之影·白石川", () => { ChoicePanel.GetInstance().Close(); client.Talk(done); }));
            options.Add(new ChoiceItem("返回", () => { ChoicePanel.GetInstance().Close(); if (game != null) game.isPause = false; done?.Invoke(); }));
            ChoicePanel.GetInstance().Open(options, 0);
        }
    }

    public sealed class CrimsonSecondaryPresentation : MonoBehaviour
    {
        /// <summary>
        /// Seconds on the presentation clock: Flight is each tracer's travel time, Arrival releases
        /// the arrived callback and End closes the presentation.
        /// </summary>
        public const float Flight = .18f, Arrival = .8f, End = 1.45f;
        /// <summary>
        /// Six shot start times about 0.12 s apart; the last impact begins at 0.62 + 0.18 = 0.80,
        /// which is exactly Arrival.
        /// </summary>
        static readonly float[] Emit = { .03f, .15f, .26f, .38f, .5f, .62f };
        /// <summary>
        /// Registry of live presentations, used by Find and emptied in OnDestroy.
        /// </summary>
        static readonly List<CrimsonSecondaryPresentation> active = new List<CrimsonSecondaryPresentation>();
        BattleCommand command; Battler target; Transform part;
        SpriteRenderer partRenderer;
        Vector3 position, scale; Quaternion rotation;
        AnimSpriteRenderer fireArt, hitArt; Sprite puff; Material material;
        AudioSource sound, actorSound; AudioClip clip;
        UnityAction launched, arrived, finished;
        Vector3[] origins = new Vector3[Emit.Length];
        SpriteRenderer[] flashes = new SpriteRenderer[Emit.Length], hits = new SpriteRenderer[Emit.Length], smoke = new SpriteRenderer[Emit.Length];
        LineRenderer[] trails = new LineRenderer[Emit.Length];
        float elapsed, size = 1f;
        int pausedSample;
        bool paused, audioStarted, travelClaimed, closed;
        /// <summary>
        /// Never below 1, so the presentation never plays slower than real time.
        /// </summary>
        static float Speed { get { return Mathf.Max(1f, BattleFxReplay.PresentationSpeed); } }
        public float Elapsed { get { return elapsed; } }

        public static bool Ready(BattleCommand value)
        {
            return WorldBossVehicleSkins.Selected(value)
                && WorldBossVehicleSkins.For(value.user)?.family == "crimson"
                && WorldBossVehicleSkins.Category(value) == 1;
        }
        /// <summary>
        /// Returns the newest matching instance that is not closed.
        /// </summary>
        static CrimsonSecondaryPresentation Find(BattleCommand value, Battler victim)
        {
            return active.LastOrDefault(x => x != null && !x.closed && x.command == value && x.target == victim);
        }
        /// <summary>
        /// Always reports handled; with no target, done runs immediately. Otherwise it starts the
        /// only instance that plays audio, at time 0, and done runs once elapsed reaches Emit[0].
        /// </summary>
        public static bool Fire(BattleCommand value, UnityAction done)
        {
            var victim = value.targets?.FirstOrDefault(t => t != null);
            if (victim == null) { if (done != null) done(); return true; }
            var presentation = Create(value, victim, 0, true);
            presentation.launched = done;
            return true;
        }
        /// <summary>
        /// Joins Fire's instance unless another Travel already claimed it, in which case a silent
        /// one starts at the first shot time; if arrival has already passed, done runs immediately.
        /// </summary>
        public static bool Travel(BattleCommand value, Battler victim, UnityAction done)
        {
            if (victim == null) { if (done != null) done(); return true; }
            var presentation = Find(value, victim);
            if (presentation == null || presentation.travelClaimed)
                presentation = Create(value, victim, Emit[0], false);
            presentation.travelClaimed = true;
            presentation.arrived = done;
            if (presentation.elapsed >= Arrival) presentation.Signal(ref presentation.arrived);
            return true;
        }
        /// <summary>
        /// Does not check travelClaimed, so it joins the instance a Travel is using, or starts a
        /// silent one at Arrival; done runs at End, or at once if End has already passed.
        /// </summary>
        public static bool Impact(BattleCommand value, Battler victim, UnityAction done)
        {
            if (victim == null) { if (done != null) done(); return true; }
            var presentation = Find(value, victim) ?? Create(value, victim, Arrival, false);
            presentation.finished = done;
            if (presentation.elapsed >= End) presentation.Signal(ref presentation.finished);
            return true;
        }

        static CrimsonSecondaryPresentation Create(BattleCommand value, Battler victim, float start, bool audio)
        {
            var owner = new GameObject("Crimson horizontal secondary presentation");
            // Moving the owner into the user's scene means it is unloaded along with that scene.
            UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(owner, value.user.gameObject.scene);
            var presentation = owner.AddComponent<CrimsonSecondaryPresentation>();
            presentation.command = value; presentation.target = victim; presentation.elapsed = start;
            var parts = WorldBossVehicleSkinFx.VisualParts(value, 1);
            // The first category-1 part receives the recoil; its rest pose is saved here so
            // ReleasePose can restore it.
            presentation.part = parts.Count > 0 ? parts[0].Item1 : null;
            if (presentation.part != null)
            {
                presentation.position = presentation.part.localPosition;
                presentation.rotation = presentation.part.localRotation;
                presentation.scale = presentation.part.localScale;
                presentation.partRenderer = presentation.part.GetComponent<SpriteRenderer>();
            }
            var sourceTank = value.user.transform.Find("TankInstance");
            if (sourceTank != null)
            {
                var renderers = sourceTank.GetComponentsInChildren<SpriteRenderer>();
                Bounds total = default(Bounds); bool found = false;
                foreach (var renderer in renderers)
                {
                    if (!renderer.enabled || renderer.sprite == null || !renderer.gameObject.activeInHierarchy) continue;
                    if (!found) { total = renderer.bounds; found = true; } else total.Encapsulate(renderer.bounds);
                }
                // Scales everything to the tank's width: a visible width of 3.15 gives size 0.5,
                // halving tracer widths, spread and smoke rise, with 0.05 as the floor.
                if (found) presentation.size = Mathf.Max(.05f, total.size.x / 6.3f);
            }
            // Use, do not copy, the existing effect assets and their current render state.
            presentation.fireArt = Resources.Load<GameObject>("Prefab/Anim/Anim_duanqiang").GetComponent<AnimSpriteRenderer>();
            presentation.hitArt = Resources.Load<GameObject>("Prefab/Anim/Anim_jupaoDEF").GetComponent<AnimSpriteRenderer>();
            var puffTexture = Resources.Load<Texture2D>("WorldBoss/NuclearV6/815SmokePuff");
            presentation.puff = Sprite.Create(puffTexture, new Rect(0, 0, puffTexture.width, puffTexture.height), new Vector2(.5f, .5f), 128);
            // Owned by this instance, shared by its six tracers, and destroyed in OnDestroy.
            presentation.material = new Material(Shader.Find("Sprites/Default"));
            for (int i = 0; i < Emit.Length; i++)
            {
                presentation.origins[i] = presentation.Muzzle();
                presentation.flashes[i] = presentation.SpriteNode("Original secondary muzzle", null, 100);
                presentation.hits[i] = presentation.SpriteNode("Small shell burst", null, 102);
                presentation.smoke[i] = presentation.SpriteNode("Small shell smoke", presentation.puff, 90);
                var trailOwner = new GameObject("Horizontal secondary tracer", typeof(LineRenderer));
                trailOwner.transform.SetParent(owner.transform, false);
                var trail = trailOwner.GetComponent<LineRenderer>();
                trail.sharedMaterial = presentation.material; trail.positionCount = 2; trail.sortingOrder = 99;
                trail.startWidth = .022f * presentation.size; trail.endWidth = .045f * presentation.size;
                // Position 0 is the transparent tail and position 1 the bright head.
                trail.startColor = new Color(1, .25f, .04f, 0); trail.endColor = new Color(1, .91f, .53f, 1);
                presentation.trails[i] = trail;
            }
            if (audio)
            {
                // Only Fire's instance has audio, so a volley plays one sound however many Travel
                // or Impact instances follow.
                presentation.clip = Resources.Load<AudioClip>("Audio/SE/duanqiang");
                presentation.actorSound = value.user.GetComponent<AudioSource>();
                presentation.sound = owner.AddComponent<AudioSource>();
                presentation.sound.playOnAwake = false; presentation.sound.clip = presentation.clip; presentation.sound.spatialBlend = 0;
                if (presentation.actorSound != null)
                {
                    presentation.sound.outputAudioMixerGroup = presentation.actorSound.outputAudioMixerGroup;
                    presentation.sound.volume = presentation.actorSound.volume;
                    presentation.sound.mute = presentation.actorSound.mute;
                    presentation.sound.priority = presentation.actorSound.priority;
                }
            }
            active.Add(presentation);
            // Sets every renderer for the starting time before the first Update runs.
            presentation.Evaluate(start);
            return presentation;
        }

        Vector3 Muzzle()
        {
            return part != null
                ? WorldBossVehicleSkinFx.PartMuzzle(command.user, "crimson", part, 1)
                : command.GetTankFirePos() + command.user.transform.position;
        }
        SpriteRenderer SpriteNode(string name, Sprite sprite, int order)
        {
            var owner = new GameObject(name, typeof(SpriteRenderer)); owner.transform.SetParent(transform, false);
            var renderer = owner.GetComponent<SpriteRenderer>(); renderer.sprite = sprite; renderer.sortingOrder = order; return renderer;
        }
        void Width(SpriteRenderer renderer, float width)
        {
            // Scales uniformly so the sprite's world width equals width * size; e.g. a 2-unit
            // sprite with width 0.45 and size 1 gets scale 0.225.
            if (renderer.sprite != null) renderer.transform.localScale = Vector3.one * (width * size / Mathf.Max(.01f, renderer.sprite.bounds.size.x));
        }

        /// <summary>
        /// Derives all visuals from the given time, so a late joiner can start mid-volley; the only
        /// other state it changes is origin capture and the part's recoil pose.
        /// </summary>
        internal void Evaluate(float time)
        {
            float flash = 0;
            Vector3 source = Muzzle();
            // The secondary fires horizontally toward the target's side.
            float direction = target != null && target.GetDefAnimPos(false).x < source.x ? -1 : 1;
            for (int i = 0; i < Emit.Length; i++)
            {
                float age = time - Emit[i];
                // Each origin follows the muzzle until its shot fires and is then frozen, so a
                // moving tank does not drag shots already in flight.
                if (age < 0) origins[i] = source;
                Vector3 origin = origins[i];
                // Spread (i % 3 - 1) * 0.36 * size gives -0.36, 0 and +0.36 in turn; y and z are
                // taken from the origin so the shot stays horizontal.
                Vector3 destination = new Vector3((target != null ? target.GetDefAnimPos(false).x : origin.x + direction * 5) + (i % 3 - 1) * .36f * size, origin.y, origin.z);
                Vector3 along = Vector3.right * direction;
                float progress = age / Flight;
                var trail = trails[i];
                trail.enabled = age >= 0 && progress < 1;
                if (trail.enabled)
                {
                    Vector3 head = Vector3.Lerp(origin, destination, progress);
                    // The tail trails the head by at most 0.66 * size, and by less early on while
                    // the head is still near the origin.
                    trail.SetPosition(0, head - along * Mathf.Min(.66f * size, Vector3.Distance(head, origin)));
                    trail.SetPosition(1, head);
                }
                // Negative ages give a negative frame, which keeps the flash hidden before its
                // shot fires.
                int frame = Mathf.FloorToInt(age / fireArt.deltaTime);
                flashes[i].enabled = frame >= 0 && frame < fireArt.spriteArr.Length;
                if (flashes[i].enabled) { flashes[i].sprite = fireArt.spriteArr[frame]; flashes[i].transform.position = source; flashes[i].transform.rotation = Quaternion.identity; Width(flashes[i], .45f); }
                float impactAge = age - Flight;
                int impactFrame = Mathf.FloorToInt(impactAge / hitArt.deltaTime);
                hits[i].enabled = impactFrame >= 0 && impactFrame < hitArt.spriteArr.Length;
                if (hits[i].enabled) { hits[i].sprite = hitArt.spriteArr[impactFrame]; hits[i].transform.position = destination; Width(hits[i], 1.12f); }
                // Smoke lasts 0.65 s, rising 0.28 * size while its alpha falls from 0.6 to 0 and
                // its width grows from 0.42 to 1.05.
                smoke[i].enabled = impactAge >= 0 && impactAge < .65f;
                if (smoke[i].enabled)
                {
                    float f = impactAge / .65f;
                    smoke[i].transform.position = destination + Vector3.up * f * .28f * size;
                    smoke[i].color = new Color(.65f, .63f, .6f, .6f * (1 - f));
                    Width(smoke[i], Mathf.Lerp(.42f, 1.05f, f));
                }
                // A sine pulse over 0.095 s that peaks at 0.0475 s; the strongest pulse across all
                // shots drives the recoil.
                if (age >= 0 && age < .095f) flash = Mathf.Max(flash, Mathf.Sin(age / .095f * Mathf.PI));
            }
            if (part != null)
            {
                // Kicks the part up to 0.036 * size world units away from the target, divided by
                // the parent's x scale to convert into local units.
                part.localPosition = position + new Vector3(-direction * .036f * size * flash / Mathf.Max(.001f, Mathf.Abs(part.parent.lossyScale.x)), 0, 0);
                part.localRotation = rotation;
            }
        }
        void Update()
        {
            // When the user or target is gone, all pending callbacks are cleared; Signal still
            // runs them only if the user exists and is active.
            if (command?.user == null || !command.user.gameObject.activeInHierarchy || target == null)
            {
                Signal(ref launched); Signal(ref arrived); Signal(ref finished); Destroy(gameObject); return;
            }
            float delta = Time.deltaTime * Speed;
            if (sound != null)
            {
                // Follow the actor's volume and the game's time scale.
                if (actorSound != null) { sound.volume = actorSound.volume; sound.mute = actorSound.mute; }
                // Returning here freezes the timeline while the game is paused; the sample
                // position is saved so playback resumes at the same point.
                if (Time.timeScale == 0f) { if (!paused && audioStarted) { pausedSample = sound.timeSamples; sound.Pause(); paused = true; } return; }
                sound.pitch = Mathf.Clamp(Time.timeScale * Speed, .01f, 3);
                // Restores the saved sample after unpausing so the audio and the timeline stay
                // aligned.
                if (paused) { sound.UnPause(); sound.timeSamples = pausedSample; paused = false; }
                if (!audioStarted) { audioStarted = true; sound.Play(); }
            }
            elapsed += delta;
            if (audioStarted && sound != null && sound.isPlaying)
                elapsed = Mathf.Max(elapsed - delta, (float)sound.timeSamples / clip.frequency);
            Evaluate(elapsed);
            // Each callback fires once, because Signal nulls its field.
            if (elapsed >= Emit[0]) Signal(ref launched);
            if (elapsed >= Arrival) Signal(ref arrived);
            if (elapsed >= End)
            {
                // Setting closed makes Find skip this instance for the rest of the frame, before
                // the deferred Destroy takes effect.
                closed = true; ReleasePose(); Signal(ref finished); Destroy(gameObject);
            }
        }
        void Signal(ref UnityAction callback)
        {
            // The field is cleared before the call, so re-entry or a later Signal cannot run the
            // same callback twice.
            var copy = callback; callback = null;
            if (command?.user != null && command.user.gameObject.activeInHierarchy && copy != null) copy();
        }
        void ReleasePose()
        {
            if (part != null) { part.localPosition = position; part.localRotation = rotation; part.localScale = scale; }
            if (sound != null) sound.Stop();
        }
        /// <summary>
        /// Restores the part when the component is disabled without being destroyed.
        /// </summary>
        void OnDisable() { ReleasePose(); }
        void OnDestroy()
        {
            // Leaves the registry and frees the material and puff sprite this instance created.
            closed = true; ReleasePose(); active.Remove(this);
            if (material != null) Destroy(material);
            if (puff != null) Destroy(puff);
        }
    }
}
