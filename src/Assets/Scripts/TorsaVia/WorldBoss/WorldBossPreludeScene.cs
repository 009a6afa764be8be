/*
 * Runs the world-boss prelude quest as static state. Configure binds a model to the current save,
 * along with save and reward callbacks. Tick takes the game manager and spawns or removes a
 * remnant NPC on the marsh or hospital map, and an administrator NPC at headquarters. Activity
 * choices are injected into NPC dialogue, either as a standalone panel or merged into native
 * choices, and they lead to TalkAt. TalkAt advances steps, takes submitted items or claims a
 * reward. Investigating a remnant starts a battle through BattleParam callbacks, and CleanupBattle
 * restores the battle rules saved before it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    public static class WorldBossPreludeScene
    {
        /// <summary>
        /// Scene id of the map where the offline marsh remnant is placed; Tick compares it with the
        /// active scene id.
        /// </summary>
        public const string MarshMap = "大地图";
        /// <summary>
        /// Id of the task entry that SaveProgress creates or rewrites in the owner's task list to
        /// mirror the prelude step.
        /// </summary>
        public const string TaskId = "WB_DUANZHANG_PHASE1";
        /// <summary>
        /// Item id that EnsureNames registers with a display name.
        /// </summary>
        public const string SonicId = "tb_wb_sonic";
        /// <summary>
        /// Local map coordinates used as the offline marsh spawn seed; TransformPoint converts them
        /// to world space before the placement search runs around the result.
        /// </summary>
        public static readonly Vector3 MarshAnchor = new Vector3(83.5f, 31.5f, -1f);
        /// <summary>
        /// Save the model was configured against. Active turns false once the current save differs,
        /// and the battle and claim callbacks compare against it to drop results after a save
        /// switch.
        /// </summary>
        private static SavePlayer owner;
        /// <summary>
        /// Invoked by SaveProgress after every task write.
        /// </summary>
        private static System.Action persist;
        /// <summary>
        /// Handed to the model's ClaimSonic to fetch the reward item.
        /// </summary>
        private static System.Func<System.Threading.Tasks.Task<WbPreludeReward>> claim;
        /// <summary>
        /// shadow is the spawned remnant NPC and administrator the headquarters NPC; group and
        /// config hold the battle enemy group and enemy config objects, which CleanupBattle
        /// destroys.
        /// </summary>
        private static GameObject shadow, group, config, administrator;
        /// <summary>
        /// Scene ids on which shadow and administrator were spawned; each object is destroyed once
        /// the active scene differs.
        /// </summary>
        private static string administratorMap, shadowMap;
        /// <summary>
        /// battlePending is set while an investigation battle is in flight; the prior values hold
        /// BattleRules.NoDrop and BattleParam.banEscape so CleanupBattle can restore them.
        /// </summary>
        private static bool battlePending, priorNoDrop, priorBanEscape;
        private static string priorTag;
        /// <summary>
        /// Delegates installed into BattleParam. They are kept so CleanupBattle clears only the
        /// BattleParam slots that still hold these exact delegates, leaving hooks set by other code
        /// in place.
        /// </summary>
        private static UnityEngine.Events.UnityAction win, returned, loss;
        /// <summary>
        /// pendingNativeNpc marks an NPC whose native dialogue should receive activity choices.
        /// nativeRootNpc and nativeRootChoices remember the last merged native list, so reopening
        /// that same list object finds its NPC again.
        /// </summary>
        private static NpcControl pendingNativeNpc, nativeRootNpc;
        /// <summary>
        /// decoratedNpcChoices is the list currently shown with activity entries;
        /// nativeChoicesOnExpiry is the plain native list to reopen if the activity becomes
        /// unavailable while that list is open.
        /// </summary>
        private static System.Collections.Generic.List<ChoiceItem> nativeRootChoices,
            decoratedNpcChoices, nativeChoicesOnExpiry;

        public static WorldBossPrelude Model { get; private set; }
        /// <summary>
        /// Set by Tick when it attempts a marsh spawn, before the placement search, so it records
        /// the map even when no free spot is found.
        /// </summary>
        public static string SwampMap { get; private set; }
        /// <summary>
        /// True only while a model is configured for the current save and its config is enabled. In
        /// addition, either no online energy room exists, or the room is open and its campaign has
        /// not ended.
        /// </summary>
        public static bool Active => Model != null && owner == SaveManager.GetSavePlayer()
            && Model.Config.enabled && (WorldBossOnlineServices.Current?.Energy == null
                || WorldBossOnlineServices.Current.Energy.open == 1 && !WorldBossOnlineServices.Current.Energy.campaignEnded);
        /// <summary>
        /// Reset runs first, so NPCs, battle hooks and pending choices from a previous model are
        /// cleared. The closing SaveProgress writes the task entry immediately, but only if Active
        /// already holds for the new model.
        /// </summary>
        public static void Configure(WorldBossPrelude model, System.Action save,
                System.Func<System.Threading.Tasks.Task<WbPreludeReward>> reward)
        {
            Reset();
            Model = model;
            owner = SaveManager.GetSavePlayer();
            persist = save;
            claim = reward;
            EnsureNames();
            SaveProgress();
        }
        /// <summary>
        /// Writes display names for the prelude's item and equipment ids into the shared name
        /// dictionary; each call overwrites the same entries.
        /// </summary>
        public static void EnsureNames()
        {
            WorldBossRewardBag.EnsureNames();
            WorldBossActivityRewardMenu.EnsureNames();
            DataUtil.nameDataDic[SonicId] = new NameXmlData(SonicId, "定向高分贝喇叭");
            DataUtil.nameDataDic["wb_remnant_weak"] = new NameXmlData("wb_remnant_weak", "无力之残念");
            DataUtil.nameDataDic["wb_remnant_anger"] = new NameXmlData("wb_remnant_anger", "愤怒之残念");
            DataUtil.nameDataDic["wb_shadow_treasure_map"] = new NameXmlData("wb_shadow_treasure_map", "藏宝图");
            DataUtil.nameDataDic["wb_residue_detector"] = new NameXmlData("wb_residue_detector", "残念探测器");
            DataUtil.nameDataDic["se_wb_old_laser"] = new NameXmlData("se_wb_old_laser", "陈旧的激光发射器");
        }
        /// <summary>
        /// Clears pending choices and battle hooks, destroys both spawned NPCs and nulls every
        /// reference, which leaves Active false until Configure runs again.
        /// </summary>
        public static void Reset()
        {
            ClearPendingNpcChoices();
            CleanupBattle();
            if (shadow != null) Object.Destroy(shadow);
            if (administrator != null) Object.Destroy(administrator);
            administrator = null; administratorMap = null; shadow = null; shadowMap = null;
            Model = null; owner = null; persist = null; claim = null;
        }
        public static void Tick(GameManager gm)
        {
            if (gm == null || gm.player == null) return;
            // Tavern NPC adjustment runs even when the event is inactive; it runs again after the
            // administrator setup.
            EnsureTavern(gm);
            WorldBossOnlineServices service;
            bool onlineActive = (service = WorldBossOnlineServices.Current) != null
                && service.Energy?.open == 1;
            // With neither the local prelude nor the online room active, the remnant is only
            // deactivated, while the administrator is destroyed and its map forgotten.
            if (!Active && !onlineActive)
            {
                if (shadow != null) shadow.SetActive(false);
                if (administrator != null) Object.Destroy(administrator);
                administrator = null;
                administratorMap = null;
                return;
            }
            EnsureAdministrator(gm);
            EnsureTavern(gm);
            // Treasure ticking and the administrator and tavern setup also run for the online room
            // alone; everything after the next check needs the local prelude.
            WorldBossTreasure.Tick(gm);
            if (!Active) return;
            // Nothing spawns while a prelude battle is pending; once the battle scene is no longer
            // busy, the hooks are cleaned up and this tick continues.
            if (battlePending)
            {
                if (!gm.BattleSceneBusy()) CleanupBattle();
                else return;
            }
            bool marsh = Model.Step == WbPreludeStep.Swamp;
            bool hospital = Model.Step == WbPreludeStep.Hospital;
            // The remnant lives only on the map it was spawned on and only during the Swamp or
            // Hospital step; breaking either condition destroys it, so a later tick spawns a fresh
            // one.
            if (shadow != null && (shadowMap != gm.activeGameSceneId || (!marsh && !hospital))) { Object.Destroy(shadow); shadow = null; }
            // Online, the server's shadow record decides whether the remnant exists: a missing
            // record or a non-zero state removes the local NPC.
            if (shadow != null && SaveManager.OnlineMode)
            {
                var candidate = WorldBossPreludeNetwork.Current?.Shadow(hospital);
                if (candidate == null || candidate.state != 0)
                { Object.Destroy(shadow); shadow = null; }
            }
            // At most one remnant exists at a time; spawning is also skipped while paused or while
            // a battle scene is busy.
            if (shadow != null || ((!marsh && !hospital) || gm.isPause || gm.BattleSceneBusy())) return;
            Transform map = gm.gameSceneRoot.transform.Find(gm.activeGameSceneId);
            if (map == null) return;
            Vector3 seed;
            // Online mode spawns only on the map the server names, converting its local x and y to
            // world space; offline mode uses fixed maps and fixed local seeds.
            if (SaveManager.OnlineMode)
            {
                var candidate = WorldBossPreludeNetwork.Current?.Shadow(hospital);
                if (candidate == null || candidate.state != 0 || string.IsNullOrEmpty(candidate.mapId)
                    || candidate.mapId != gm.activeGameSceneId) return;
                seed = map.TransformPoint(new Vector3(candidate.x, candidate.y, 0));
            }
            else if ((marsh && gm.activeGameSceneId != MarshMap) || (hospital && gm.activeGameSceneId != "无敌医院B1")) return;
            else seed = map.TransformPoint(marsh ? MarshAnchor : new Vector3(-5.5f, -9.5f, 0f));
            if (marsh) SwampMap = gm.activeGameSceneId;
            // Hospital placement needs a cell connected to the player's position by a flood fill;
            // marsh placement searches a small diamond around the seed.
            if (!(hospital ? FindReachableFree(map, seed, gm.player.transform.position, out Vector3 pos)
                : FindMarshPosition(map, seed, out pos))) return;
            string npcName = hospital ? "陆青鱼残影·怒火" : "陆青鱼残影·衰毒";
            shadow = new GameObject(npcName);
            shadow.transform.SetParent(map, true); shadow.transform.position = pos;
            shadow.layer = 7; shadow.tag = "Npc";
            GameObject image = new GameObject("Image", typeof(SpriteRenderer)); image.transform.SetParent(shadow.transform, false);
            image.transform.localPosition = new Vector3(0f, 0.0625f, -1f);
            var move = WorldBossHunterVisual.Movement;
            ApplyRemnantMapArt(image.GetComponent<SpriteRenderer>());
            // Automatic positioning and sprite switching are turned off, so the NPC keeps the
            // hunter movement sprites and the added components control it.
            var npc = shadow.AddComponent<NpcControl>(); npc.enableAutoPos = npc.enableAutoChangeSprite = false;
            npc.spriteArr = move; npc.facePlayerOnTalk = false; npc.talkName = npcName;
            shadow.AddComponent<BoxCollider2D>().size = new Vector2(.75f, .75f);
            var ai = shadow.AddComponent<WorldBossPreludeShadow>(); ai.hospital = hospital;
            if (marsh)
            {
                // The bounds form a 4.1-unit square around the world seed: a seed x of 84.5 gives
                // x from 82.5 to 86.6.
                ai.bounds = new Rect(seed.x - 2.0f, seed.y - 2.0f, 4.1f, 4.1f);
                var roam = new System.Collections.Generic.List<WbEnergyCell>();
                // Roam cells form a diamond of Manhattan radius 2, which is 13 cells. Offline, g
                // equals MarshAnchor (83.5, 31.5), which floors to (83, 31), so the cells run from
                // (81, 31) to (85, 31) along x.
                Vector3 g = map.InverseTransformPoint(seed);
                for (int dx = -2; dx <= 2; dx++) for (int dy = -2; dy <= 2; dy++)
                        if (Mathf.Abs(dx) + Mathf.Abs(dy) <= 2)
                            roam.Add(new WbEnergyCell { x = Mathf.FloorToInt(g.x) + dx, y = Mathf.FloorToInt(g.y) + dy });
                // Passes the roam region, a region id, and a predicate that is true only while the
                // prelude is active at the Swamp step.
                shadow.AddComponent<WorldBossEnergyRoam>().Configure(
                    new WbEnergyRegion { roam = roam.ToArray() }, "prelude-marsh",
                    () => Active && Model.Step == WbPreludeStep.Swamp);
            }
            WorldBossHunterVisual.Label(shadow);
            // Recording the map comes last, after the spawn is complete; later ticks compare it
            // with the active scene.
            shadowMap = gm.activeGameSceneId;
        }
        /// <summary>
        /// Returns false and leaves the renderer untouched when no map sprite is loaded, so the
        /// remnant gets no sprite from here.
        /// </summary>
        internal static bool ApplyRemnantMapArt(SpriteRenderer image)
        {
            if (WorldBossHunterVisual.MapSprite == null) return false;
            WorldBossHunterVisual.Map(image);
            return true;
        }
        /// <summary>
        /// The headquarters map comes from the loaded settings, falling back to a fixed id when
        /// none load. The administrator is destroyed when the player leaves and recreated on the
        /// next tick spent on that map.
        /// </summary>
        private static void EnsureAdministrator(GameManager gm)
        {
            var settings = WorldBossPreludeSettings.Load();
            string map = settings == null ? "猎人协会"
                : settings.headquartersMap;
            if (administrator != null && administratorMap != gm.activeGameSceneId)
            { Object.Destroy(administrator); administrator = null; }
            if (administrator != null || gm.activeGameSceneId != map) return;
            Transform root = gm.gameSceneRoot.transform.Find(map);
            if (root == null) return;
            Vector3 preferred = root.TransformPoint(new Vector3(-5.5f, -9.5f, -1f));
            Vector3 pos;
            // The preferred point is used directly if it is walkable; otherwise FindFree searches
            // around it, and if nothing fits, this tick gives up.
            if (Walkable(root, preferred)) pos = preferred;
            else if (!FindFree(root, preferred, out pos)) return;
            administrator = new GameObject("猎人协会总部管理员");
            administrator.transform.SetParent(root, true);
            administrator.transform.position = pos;
            administrator.layer = 7; administrator.tag = "Npc";
            // The resource is loaded on each spawn, and its first right-facing frame is used as
            // the static image.
            var move = Resources.Load<ActorMoveSpriteSO>("SO/ActorMoveSprite/main1");
            GameObject image = new GameObject("Image", typeof(SpriteRenderer));
            image.transform.SetParent(administrator.transform, false);
            image.GetComponent<SpriteRenderer>().sprite = move.spriteArrRight[0];
            image.GetComponent<SpriteRenderer>().sortingOrder = 20;
            var npc = administrator.AddComponent<NpcControl>();
            npc.enableAutoPos = npc.enableAutoChangeSprite = false;
            npc.talkName = "总部管理员"; npc.spriteArr = move;
            npc.defaultDirection = Direction.Right; npc.facePlayerOnTalk = false;
            administrator.AddComponent<NpcStep>().direction = Direction.Right;
            administrator.AddComponent<BoxCollider2D>().size = new Vector2(.75f, .75f);
            // WorldBossGuildAdmin is what ActivityChoices and TryTalk check to treat this NPC as
            // headquarters.
            administrator.AddComponent<WorldBossGuildAdmin>();
            administratorMap = gm.activeGameSceneId;
        }
        /// <summary>
        /// A water tile under the point rejects it first. If a town map component is present, it
        /// decides alone. Otherwise, any tile on a tilemap that is neither wall nor water counts as
        /// ground. Failing that, any large sprite whose bounds contain the point counts.
        /// </summary>
        private static bool HasGround(Transform map, Vector3 point)
        {
            foreach (var tm in map.GetComponentsInChildren<UnityEngine.Tilemaps.Tilemap>())
                if (tm.name.ToLowerInvariant().Contains("water"))
                {
                    // The cell z is zeroed, so the water lookup ignores the point's depth.
                    var c = tm.WorldToCell(point); c.z = 0;
                    if (tm.HasTile(c)) return false;
                }
            var town = map.GetComponent<YierTownMap>();
            if (town != null) return town.IsWalkableWorld(point);
            foreach (var tm in map.GetComponentsInChildren<UnityEngine.Tilemaps.Tilemap>())
            {
                string name = tm.name.ToLowerInvariant();
                if (name.Contains("wall") || name.Contains("water")) continue;
                // The point is projected to each tilemap's own z before it is converted to a cell.
                if (tm.HasTile(tm.WorldToCell(new Vector3(point.x, point.y, tm.transform.position.z))))
                    return true;
            }
            foreach (var renderer in map.GetComponentsInChildren<SpriteRenderer>())
            {
                var bounds = renderer.bounds;
                // Sprites with a bounds area under 16 are skipped: a 3x5 sprite (15) is ignored,
                // while a 4x4 one counts as floor.
                if (renderer.sprite == null || bounds.size.x * bounds.size.y < 16f) continue;
                // The point is moved to the sprite's depth, so the bounds check only compares x
                // and y.
                Vector3 p = point; p.z = bounds.center.z;
                if (bounds.Contains(p)) return true;
            }
            return false;
        }
        /// <summary>
        /// Adds a 0.7-unit box overlap to the ground check. Any enabled non-trigger collider blocks
        /// the point unless it belongs to self. With ignoreParty set, colliders on layers 3 and 5
        /// are skipped.
        /// </summary>
        public static bool Walkable(Transform map, Vector3 point, GameObject self = null, bool ignoreParty = false)
        {
            if (!HasGround(map, point)) return false;
            foreach (var hit in Physics2D.OverlapBoxAll(point, new Vector2(.7f, .7f), 0f))
            {
                if (ignoreParty && (hit.gameObject.layer == 3 || hit.gameObject.layer == 5)) continue;
                if (!hit.isTrigger && hit.enabled && (self == null || !hit.transform.IsChildOf(self.transform))) return false;
            }
            return true;
        }
        /// <summary>
        /// Flood-fills breadth-first from the arrival cell over grounded cells that the movement
        /// check allows. Then it scans rings around the seed cell, Chebyshev radius 0 to 8, and
        /// returns the centre of the first reachable, walkable cell.
        /// </summary>
        internal static bool FindReachableFree(Transform map, Vector3 seed, Vector3 arrival, out Vector3 position)
        {
            var start = new Vector2Int(Mathf.FloorToInt(arrival.x), Mathf.FloorToInt(arrival.y));
            var focus = new Vector2Int(Mathf.FloorToInt(seed.x), Mathf.FloorToInt(seed.y));
            var queue = new System.Collections.Generic.Queue<Vector2Int>();
            var reachable = new System.Collections.Generic.HashSet<Vector2Int> { start };
            queue.Enqueue(start);
            // The fill is boxed to both cells plus a margin of 8: an arrival cell of (0, 0) and a
            // seed cell of (10, 3) give x from -8 to 18 and y from -8 to 11.
            int minX = Mathf.Min(start.x, focus.x) - 8, maxX = Mathf.Max(start.x, focus.x) + 8;
            int minY = Mathf.Min(start.y, focus.y) - 8, maxY = Mathf.Max(start.y, focus.y) + 8;
            // The 4096-cell cap can stop the fill before the whole box is explored.
            while (queue.Count > 0 && reachable.Count < 4096)
            {
                var cell = queue.Dequeue();
                foreach (var step in new[] { Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left })
                {
                    var next = cell + step;
                    if (next.x < minX || next.x > maxX || next.y < minY || next.y > maxY || reachable.Contains(next)) continue;
                    var center = new Vector3(next.x + .5f, next.y + .5f, -1f);
                    // A neighbour is accepted only if it has ground and TransformUtil.CanMove
                    // approves the step direction from its centre, with layers 3 and 5 passed as
                    // the last argument.
                    if (!HasGround(map, center) || !TransformUtil.CanMove(center, new Vector2(step.x, step.y), new[] { 3, 5 })) continue;
                    reachable.Add(next); queue.Enqueue(next);
                }
            }
            // Ring r holds the 8r cells at Chebyshev distance r (ring 0 is the seed cell alone).
            // Being reachable is not enough: the cell centre must also pass Walkable.
            for (int ring = 0; ring <= 8; ring++)
                for (int x = -ring; x <= ring; x++) for (int y = -ring; y <= ring; y++)
                    if (Mathf.Max(Mathf.Abs(x), Mathf.Abs(y)) != ring) continue;
                    else
                    {
                        var cell = focus + new Vector2Int(x, y);
                        var point = new Vector3(cell.x + .5f, cell.y + .5f, -1f);
                        if (!reachable.Contains(cell) || !Walkable(map, point)) continue;
                        position = point; return true;
                    }
            // On failure the position is the unchanged seed, and Tick skips the spawn.
            position = seed; return false;
        }
        /// <summary>
        /// Snaps the seed to a cell centre, so (84.2, 32.9) becomes (84.5, 32.5). It then tries
        /// Manhattan rings 0 to 2, 13 points in all, and takes the first that
        /// WorldBossPlacement.SafeForNpc approves.
        /// </summary>
        internal static bool FindMarshPosition(Transform map, Vector3 seed, out Vector3 position)
        {
            seed = new Vector3(Mathf.Floor(seed.x) + .5f, Mathf.Floor(seed.y) + .5f, -1f);
            for (int ring = 0; ring <= 2; ring++)
                for (int x = -ring; x <= ring; x++) for (int y = -ring; y <= ring; y++)
                    if (Mathf.Abs(x) + Mathf.Abs(y) != ring) continue;
                    else
                    {
                        var point = seed + new Vector3(x, y, 0);
                        if (!WorldBossPlacement.SafeForNpc(map, point, null)) continue;
                        position = point; return true;
                    }
            position = seed; return false;
        }
        /// <summary>
        /// Starts at ring 1, so the snapped seed itself is never returned; rings 1 to 5 by
        /// Chebyshev distance give 8+16+24+32+40 = 120 candidates.
        /// </summary>
        public static bool FindFree(Transform map, Vector3 seed, out Vector3 position)
        {
            seed = new Vector3(Mathf.Floor(seed.x) + .5f, Mathf.Floor(seed.y) + .5f, -1f);
            for (int ring = 1; ring <= 5; ring++)
                for (int x = -ring; x <= ring; x++) for (int y = -ring; y <= ring; y++)
                    if (Mathf.Max(Mathf.Abs(x), Mathf.Abs(y)) != ring) continue;
                    else
                    {
                        var point = seed + new Vector3(x, y, 0);
                        if (!Walkable(map, point)) continue;
                        position = point; return true;
                    }
            position = seed; return false;
        }
        /// <summary>
        /// Does nothing while inactive. Otherwise it creates the task on first save and replaces
        /// its item list with one entry named after the raw step value. The entry and the task are
        /// marked finished at Complete, and then the persist callback runs.
        /// </summary>
        public static void SaveProgress()
        {
            if (!Active) return;
            var task = owner.tasks.Find(t => t.id == TaskId);
            if (task == null) { task = new TaskInstance { id = TaskId, taskName = "断章残影" }; owner.tasks.Add(task); }
            task.taskList = new System.Collections.Generic.List<TaskItemInstance> {
                new TaskItemInstance { id = Model.State.step.ToString(), isFinished = Model.Step == WbPreludeStep.Complete }
            };
            task.taskStat = (Model.Step == WbPreludeStep.Complete) ? TaskStat.Finished : TaskStat.Normal;
            persist?.Invoke();
        }
        /// <summary>
        /// When an online energy room exists, its open flag and campaign state decide alone;
        /// without one, this falls back to Active.
        /// </summary>
        public static bool DialogueAvailable => WorldBossOnlineServices.Current?.Energy is { } room
            ? room.open == 1 && !room.campaignEnded : Active;
        public static void ClearPendingNpcChoices()
        {
            nativeRootNpc = null; pendingNativeNpc = null; nativeRootChoices = null;
            nativeChoicesOnExpiry = null; decoratedNpcChoices = null;
        }
        /// <summary>
        /// Headquarters and hunter-service NPCs count as office, a tavern NPC overrides office, and
        /// every other NPC gets no entries. Returns an empty list, never null.
        /// </summary>
        private static System.Collections.Generic.List<ChoiceItem> ActivityChoices(NpcControl npc)
        {
            var choices = new System.Collections.Generic.List<ChoiceItem>();
            var gm = GameManager.GetInstance();
            if (npc == null || gm == null || !DialogueAvailable) return choices;
            bool headquarters = npc.GetComponent<WorldBossGuildAdmin>() != null;
            bool office = headquarters || npc.GetComponent<NpcHunterService>() != null
                || npc.GetComponent<TalkHunterService>() != null;
            bool tavern = IsTavernNpc(npc, gm.activeGameSceneId);
            // An NPC that is both a hunter-service NPC and a tavern NPC is treated as tavern only.
            if (tavern) office = false;
            bool rock = tavern && gm.activeGameSceneId == "罗克旅馆";
            if (!office && !tavern) return choices;
            // Each activity entry first closes the choice, talk and text panels, then re-checks
            // availability at click time; an entry that went stale while open only unpauses.
            System.Action<UnityEngine.Events.UnityAction> add = action =>
            {
                ChoicePanel.GetInstance().Close(); TalkBase.Current?.OnTalkEnd(); TalkPanel.GetInstance()?.Close();
                if (DialogueAvailable) { gm.isPause = true; action(); }
                else gm.isPause = false;
            };
            // The investigation entry needs the local prelude; office NPCs also need the current
            // step to allow office visits, while tavern NPCs always get it.
            if (Active && (!office || WorldBossPrelude.OfficeAvailable(Model.Step)))
                choices.Add(new ChoiceItem(office ? "神秘事件调查" : "打听怪事",
                    () => add(() => TalkAt(office, rock, headquarters))));
            var service = WorldBossOnlineServices.Current;
            if (headquarters && service?.Energy?.open == 1 && service.Energy.preludeUnlocked)
            {
                // From stage 2 on, the phase-two entry is placed first in the list.
                if (service.Energy.stage >= 2)
                    choices.Insert(0, new ChoiceItem("讨伐断章之影",
                        () => add(WorldBossGuildPhaseTwo.Open)));
                if (Active)
                    choices.Add(new ChoiceItem("残念兑换",
                        () => add(() => WorldBossActivityRewardMenu.Exchange(service, true))));
            }
            if (headquarters && (service?.Live ?? false))
            {
                choices.Add(new ChoiceItem("退还破影弹",
                    () => add(() => WorldBossPoyingWallet.Open(true))));
            }
            return choices;
        }
        /// <summary>
        /// Returns true only when it opened its own panel, which happens only for the headquarters
        /// administrator. Other eligible NPCs are recorded as pending and false is returned, so
        /// native dialogue proceeds and MergeNativeChoices or PrepareNativeTalk add the entries.
        /// </summary>
        public static bool TryTalk(NpcControl npc)
        {
            pendingNativeNpc = null;
            // pendingNativeNpc was cleared above, so a blocked or choiceless talk leaves no stale
            // pending NPC.
            if (battlePending || npc == null) return false;
            var choices = ActivityChoices(npc);
            if (choices.Count == 0) return false;
            if (npc.GetComponent<WorldBossGuildAdmin>() == null)
            {
                pendingNativeNpc = npc;
                return false;
            }
            var gm = GameManager.GetInstance(); gm.isPause = true;
            // The leave entry goes last and unpauses; there is no native list to fall back to on
            // expiry.
            choices.Add(new ChoiceItem("离开", () => { ChoicePanel.GetInstance().Close(); gm.isPause = false; }));
            decoratedNpcChoices = choices; nativeChoicesOnExpiry = null;
            ChoicePanel.GetInstance().Open(choices, 0); return true;
        }
        /// <summary>
        /// Consumes the pending NPC. If there is none but the same native list object comes back,
        /// the remembered root NPC is reused. Activity entries go before the last native entry: [A,
        /// B, Leave] becomes [A, B, activity..., Leave], and a single [X] becomes [activity..., X].
        /// </summary>
        public static System.Collections.Generic.List<ChoiceItem>
            MergeNativeChoices(System.Collections.Generic.List<ChoiceItem> native)
        {
            var npc = pendingNativeNpc; pendingNativeNpc = null;
            if (npc == null && ReferenceEquals(native, nativeRootChoices)) npc = nativeRootNpc;
            // A null or empty native list is returned unchanged.
            if (npc == null || native == null || native.Count == 0) return native;
            nativeRootNpc = npc; nativeRootChoices = native;
            var activity = ActivityChoices(npc); if (activity.Count == 0) return native;
            var merged = new System.Collections.Generic.List<ChoiceItem>(native);
            merged.InsertRange(System.Math.Max(0, merged.Count - 1), activity);
            // Only the copy carries the activity entries; the untouched native list is kept as the
            // fallback for expiry.
            decoratedNpcChoices = merged; nativeChoicesOnExpiry = native; return merged;
        }
        /// <summary>
        /// Follows nextTalkId from startId to the last plain line and attaches the activity entries
        /// and a leave entry there. It exits with no change on a missing id, a loop, or a line that
        /// already branches or runs an action; pendingNativeNpc then stays set for
        /// MergeNativeChoices.
        /// </summary>
        public static void PrepareNativeTalk(TalkBase talk, string startId)
        {
            if (pendingNativeNpc == null || talk == null) return;
            var seen = new System.Collections.Generic.HashSet<string>();
            string id = startId;
            TalkItem item;
            while (true)
            {
                if (id == null || !seen.Add(id) || !talk.talkDic.TryGetValue(id, out item)) return;
                if (item.choiceList != null || item.handleAction != null) return;
                // A null or unknown next id means item is the last line of the chain.
                if (item.nextTalkId == null || !talk.talkDic.ContainsKey(item.nextTalkId)) break;
                id = item.nextTalkId;
            }
            var npc = pendingNativeNpc; pendingNativeNpc = null;
            var choices = ActivityChoices(npc);
            if (choices.Count == 0) return;
            choices.Add(new ChoiceItem("离开", () => { ChoicePanel.GetInstance().Close(); talk.OnTalkEnd(); }));
            item.choiceList = choices; decoratedNpcChoices = choices; nativeChoicesOnExpiry = null;
        }
        /// <summary>
        /// Acts only when the activity has become unavailable and the given list is the decorated
        /// one. It then reopens the native list if there is one; otherwise it closes the panel,
        /// ends the talk and unpauses. Returns true when it handled the panel.
        /// </summary>
        public static bool ExpireNpcChoices(
            ChoicePanel panel, System.Collections.Generic.List<ChoiceItem> choices)
        {
            if (DialogueAvailable || choices == null || !ReferenceEquals(choices, decoratedNpcChoices)) return false;
            var native = nativeChoicesOnExpiry; ClearPendingNpcChoices();
            if (native != null && native.Count > 0) panel.Open(native, 0);
            else { panel.Close(); TalkBase.Current?.OnTalkEnd();
                var gm = GameManager.GetInstance();
                if (gm != null) gm.isPause = false; }
            return true;
        }
        /// <summary>
        /// Guards run in order. Unavailable only unpauses, and inactive does nothing. Headquarters
        /// talk off the headquarters map shows a redirect, online mode hands the talk to the
        /// network, and the SonicReward step at headquarters claims.
        /// </summary>
        public static void TalkAt(bool office, bool rock, bool headquarters = false)
        {
            if (!DialogueAvailable)
            {
                var closing = GameManager.GetInstance();
                if (closing != null) closing.isPause = false;
                return;
            }
            if (!Active) return;
            WbPreludeStep step = Model.Step;
            var guild = WorldBossPreludeSettings.Load();
            if (headquarters && GameManager.GetInstance().activeGameSceneId
                != (guild == null ? "猎人协会" : guild.headquartersMap))
            { Message("请前往猎人协会总部找管理员"); return; }
            if (SaveManager.OnlineMode)
            { WorldBossPreludeNetwork.Current?.Talk(office, rock, headquarters); return; }
            if (headquarters && step == WbPreludeStep.SonicReward) { Claim(); return; }
            // Office matches Association and both report steps, taverns match Rumor, and the rock
            // tavern also matches RockTavern; the next line limits HospitalReport to headquarters.
            bool matching = (office && (step == WbPreludeStep.Association
                || step == WbPreludeStep.SwampReport || step == WbPreludeStep.HospitalReport))
                || (!office && step == WbPreludeStep.Rumor) || (rock && step == WbPreludeStep.RockTavern);
            if (step == WbPreludeStep.HospitalReport && !headquarters) matching = false;
            // Runs after the dialogue pages and re-checks Active, since the dialogue can outlast
            // the session. It advances by NPC kind, and if the step is then CollectElements, it
            // calls FinishCollection before saving.
            UnityEngine.Events.UnityAction advanceDialogue = () =>
            {
                if (!Active) return;
                if (matching)
                {
                    if (office) Model.Association();
                    else if (rock && step == WbPreludeStep.RockTavern) Model.RockTavern();
                    else Model.HearRumor();
                }
                if (Model.Step == WbPreludeStep.CollectElements) Model.FinishCollection(owner);
                SaveProgress();
            };
            // Report steps need one remnant item handed in first. Submission decrements its count
            // and calls AfterUseItem before the dialogue advances; without the item, a message is
            // shown and the step stays.
            if (matching && (step == WbPreludeStep.SwampReport || step == WbPreludeStep.HospitalReport))
            {
                string id = step == WbPreludeStep.SwampReport ? "wb_remnant_weak" : "wb_remnant_anger";
                SubmitChoice(step, () =>
                {
                    var item = System.Linq.Enumerable.FirstOrDefault(owner.items, i => i != null && i.id == id && i.num > 0);
                    if (item == null) { Message("没有携带「" + StringUtil.GetNameById(id) + "」。"); return; }
                    item.num--; owner.AfterUseItem(item);
                    MessageDialogue(step, advanceDialogue);
                });
                return;
            }
            // A non-matching talk shows collection progress at headquarters from CollectElements
            // onward, as two counts out of 6; otherwise it shows the step's repeat line.
            if (matching) MessageDialogue(step, advanceDialogue);
            else if (headquarters && step >= WbPreludeStep.CollectElements)
                Message("收集进度：人员 " + WorldBossElements.Scan(owner).HumanAll.Count + "/6　战车 " + WorldBossElements.Scan(owner).All.Count + "/6");
            else Message(WorldBossPrelude.RepeatDialogue(step, office, rock));
        }
        /// <summary>
        /// Shows a question, then a two-entry panel: submit runs only from the first entry, and the
        /// second closes and unpauses.
        /// </summary>
        public static void SubmitChoice(WbPreludeStep step, UnityEngine.Events.UnityAction submit)
        {
            bool hospital = step == WbPreludeStep.HospitalReport;
            Message(hospital ? "这次有什么收获？" : "有什么发现么？", () =>
            {
                var gm = GameManager.GetInstance(); if (gm != null) gm.isPause = true;
                ChoicePanel.GetInstance().Open(new System.Collections.Generic.List<ChoiceItem> {
                    new ChoiceItem(hospital ? "提交「愤怒之残念」" : "提交「无力之残念」",
                        () => { ChoicePanel.GetInstance().Close(); submit?.Invoke(); }),
                    new ChoiceItem("暂不提交", () => { ChoicePanel.GetInstance().Close(); if (gm != null) gm.isPause = false; })
                }, 0);
            });
        }
        /// <summary>
        /// One map accepts its cook directly. Otherwise the map id must contain a fixed substring
        /// or be one of three listed maps. The NPC's talk name, treated as empty when null, must
        /// then contain one of three role words, or the NPC must carry a specific talk component.
        /// </summary>
        internal static bool IsTavernNpc(NpcControl npc, string map)
        {
            if (npc == null) return false;
            if (map == "伊尔镇酒馆" && npc.talkName == "厨师") return true;
            if (!map.Contains("酒") && map != "罗克旅馆" && map != "奥多CB1" && map != "弗里大楼4F") return false;
            string name = npc.talkName ?? "";
            return name.Contains("酒保") || name.Contains("服务员") || name.Contains("老板")
                || npc.GetComponent<Talk支线滑溜溜特饮>() != null;
        }
        /// <summary>
        /// On two tavern maps, each tavern NPC with an enabled wandering component has it disabled
        /// and is moved to local (-2.5, -2.5), keeping its z; later calls skip it while the
        /// component stays disabled.
        /// </summary>
        private static void EnsureTavern(GameManager gm)
        {
            if (gm.gameSceneRoot == null || (gm.activeGameSceneId != "罗克旅馆"
                && gm.activeGameSceneId != "奥多CB1")) return;
            Transform map = gm.gameSceneRoot.transform.Find(gm.activeGameSceneId);
            if (map == null) return;
            foreach (var npc in map.GetComponentsInChildren<NpcControl>())
                if (IsTavernNpc(npc, gm.activeGameSceneId))
                {
                    var move = npc.GetComponent<NpcMoveAround>();
                    if (move != null && move.enabled)
                    {
                        move.enabled = false;
                        npc.transform.localPosition = new Vector3(-2.5f, -2.5f,
                            npc.transform.localPosition.z);
                    }
                }
        }
        /// <summary>
        /// async void: the model and save are captured before the await, and the result is dropped
        /// if either changed or the prelude became inactive. The item is added only if no owned
        /// item shares its instance id. An error is shown as a message only while the same model is
        /// active.
        /// </summary>
        private static async void Claim()
        {
            var current = Model; var save = owner;
            try
            {
                var item = await current.ClaimSonic(claim); if (!Active || Model != current || owner != save) return;
                if (!System.Linq.Enumerable.Any(owner.items, i => i.instanceId == item.instanceId)) owner.items.Add(item);
                SaveProgress(); Message("获得了定向高分贝喇叭！\n" + WorldBossPrelude.Goal(Model.Step));
            }
            catch (System.Exception exception) { if (Active && Model == current) Message(exception.Message); }
        }
        /// <summary>
        /// Chains one message per page, where each close callback opens the next page, and done
        /// runs after the last; an empty page array calls done at once.
        /// </summary>
        public static void MessageDialogue(WbPreludeStep step, UnityEngine.Events.UnityAction done = null)
        {
            var lines = WorldBossPrelude.DialoguePages(step);
            int page = 0;
            void Next()
            {
                if (page >= lines.Length) { done?.Invoke(); return; }
                Message(lines[page++], Next);
            }
            Next();
        }
        /// <summary>
        /// Blank or whitespace pages are skipped: ["a", " ", "b"] shows two messages, then runs
        /// done.
        /// </summary>
        public static void MessagePages(string[] pages, UnityEngine.Events.UnityAction done = null)
        {
            int page = 0; void Next()
            { while (page < pages.Length && string.IsNullOrWhiteSpace(pages[page])) ++page;
                if (page >= pages.Length) done?.Invoke();
                else Message(pages[page++], Next); }
            Next();
        }
        /// <summary>
        /// Pauses the game, and closing unpauses before invoking done; without a game manager
        /// nothing is shown and done never runs.
        /// </summary>
        public static void Message(string content, UnityEngine.Events.UnityAction done = null)
        {
            var gm = GameManager.GetInstance();
            if (gm == null) return;
            gm.isPause = true;
            AsidePanel.GetInstance().Open(WorldBossPhaseTwoRules.PlayerText(content),
                () => { }, () => { AsidePanel.GetInstance().Close(); gm.isPause = false; done?.Invoke(); }, true);
        }
        /// <summary>
        /// Valid only at the step matching the remnant kind, with no battle pending; after the
        /// intro message, online defers to the network and offline starts the battle locally.
        /// </summary>
        public static void Investigate(bool hospital)
        {
            if (!Active || battlePending || Model.Step != (hospital ? WbPreludeStep.Hospital : WbPreludeStep.Swamp)) return;
            Message(WorldBossPrelude.Dialogue(Model.Step), () =>
            {
                if (SaveManager.OnlineMode) WorldBossPreludeNetwork.Current?.Investigate(hospital);
                else StartInvestigation(hospital);
            });
        }
        /// <summary>
        /// Refuses if any battle hook is already set, a battle scene or world-boss battle is
        /// active, or a remote teammate exists; online it also needs a report callback. Returns
        /// true once the battle has been requested.
        /// </summary>
        public static bool StartInvestigation(bool hospital,
            System.Action<bool, int> report = null)
        {
            var gm = GameManager.GetInstance();
            if (!Active || gm == null || gm.BattleSceneBusy() || WorldBossBattle.Active
                || TeamBattleClient.HasRemoteMate || BattleParam.onWinBattleAction != null
                || BattleParam.onLoseBattleAction != null || BattleParam.onWinBattleActionAfterChangeScene != null) return false;
            if (SaveManager.OnlineMode && report == null)
            { Message("残影战配置正在对齐，暂不可挑战"); return false; }
            EnemyConfig enemy;
            // A WbException from building the enemy is shown as a message and nothing is started.
            try { enemy = WorldBossRemnant.Build(hospital); } catch (WbException error) { Message(error.Message); return false; }
            if (WorldBossLocalTest.Active) WorldBossLocalTest.PrepareBattle();
            config = enemy.gameObject;
            group = RuntimeEnemyGroup.Build(BattleSpec.New().Add(enemy.id, 0, 0f, 0f));
            // If the group cannot be built, the enemy config object created above is destroyed by
            // CleanupBattle.
            if (group == null) { CleanupBattle(); return false; }
            group.GetComponent<EnemyGroupConfig>().isBoss = enemy.isBoss;
            battlePending = true;
            // The prior rule values are captured before they are overridden: no-drop follows
            // online mode, and escape is banned for this fight.
            priorNoDrop = BattleRules.NoDrop; priorTag = BattleRules.Tag; priorBanEscape = BattleParam.banEscape;
            BattleRules.NoDrop = SaveManager.OnlineMode;
            BattleRules.Tag = "worldboss-prelude"; BattleParam.banEscape = true;
            // Session and save are captured so that a win arriving after a reset or a save switch
            // is ignored.
            var session = Model; var save = owner;
            win = () =>
            {
                if (!Active || Model != session || owner != save) return;
                // Online, the win is reported with the remnant's round, or 1 if no remnant is
                // found. Offline, if the model accepts the investigation under a unique id, one
                // remnant item is granted, plus the treasure map on the first hospital win.
                if (SaveManager.OnlineMode)
                {
                    report?.Invoke(true, Object.FindObjectOfType<WorldBossRemnant>()?.Round ?? 1);
                } else if (Model.Investigation(hospital, true, false,
                    "prelude-" + System.Guid.NewGuid().ToString("N")))
                {
                    owner.items.Add(new ItemInstance(hospital ? "wb_remnant_anger" : "wb_remnant_weak", 1, false, 0, 0));
                    if (hospital && !Model.State.treasureFound)
                    {
                        Model.State.treasureFound = true;
                        owner.items.Add(new ItemInstance("wb_shadow_treasure_map", 1, false, 0, 0));
                    }
                    SaveProgress();
                }
            };
            var ownedGroup = group;
            // Comparing against the captured group stops an old callback from cleaning up a later
            // battle's objects.
            returned = () => { if (group == ownedGroup) CleanupBattle(); };
            // An offline loss does nothing here; Tick cleans up once the battle scene is no longer
            // busy.
            loss = () =>
            {
                if (SaveManager.OnlineMode)
                {
                    report?.Invoke(false, Object.FindObjectOfType<WorldBossRemnant>()?.Round ?? 1);
                }
            };
            BattleParam.onWinBattleAction = win;
            BattleParam.onWinBattleActionAfterChangeScene = returned;
            BattleParam.onLoseBattleAction = loss;
            // If starting the battle throws, hooks and objects are cleaned up before rethrowing,
            // so battlePending does not stay set.
            try { gm.OnBattleForEnemyGroup(group); } catch { CleanupBattle(); throw; }
            return true;
        }
        /// <summary>
        /// Can run more than once. It clears only the BattleParam slots still holding this class's
        /// delegates and restores the rules only if a battle was pending. It removes both remnant
        /// enemy ids from the shared config dictionary, then destroys the enemy objects.
        /// </summary>
        private static void CleanupBattle()
        {
            if (BattleParam.onWinBattleAction == win) BattleParam.onWinBattleAction = null;
            if (BattleParam.onWinBattleActionAfterChangeScene == returned) BattleParam.onWinBattleActionAfterChangeScene = null;
            if (BattleParam.onLoseBattleAction == loss) BattleParam.onLoseBattleAction = null;
            if (battlePending) { BattleRules.NoDrop = priorNoDrop; BattleRules.Tag = priorTag; BattleParam.banEscape = priorBanEscape; }
            battlePending = false; loss = returned = win = null;
            // The loop variable is a string id; the check below uses the static config object.
            foreach (var config in new[] { "WB_PRELUDE_MARSH_V2", "WB_PRELUDE_HOSPITAL_V2" })
                DataUtil.enemyConfigDic.Remove(config);
            if (config != null) Object.Destroy(config); if (group != null) Object.Destroy(group);
            group = null; config = null;
        }
    }
}
