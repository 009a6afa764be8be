/*
 * Places a single interactive boss NPC at a server-sent marker and routes interaction to a
 * supplied open callback. Tick clears the NPC unless the markers are visible on the active map and
 * hold exactly one entry. It keeps the existing NPC while the map, boss and cell key is unchanged.
 * Otherwise it rebuilds the NPC when the game is neither paused nor in battle, the cell is safe
 * and the hunter visuals are loaded.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossTrueBodyScene : MonoBehaviour, I_Event
    {
        static GameObject current;
        /// <summary>
        /// Set only after a full build, so a build that stops early leaves it null and the next
        /// Tick retries.
        /// </summary>
        static string identity;
        Action<UnityEngine.Events.UnityAction> open;

        public static void Clear()
        {
            if (current != null) UnityEngine.Object.Destroy(current);
            current = null; identity = null;
        }

        public static void Tick(GameManager game, WbMarkers markers, Action<UnityEngine.Events.UnityAction> open)
        {
            WbMarker[] list = markers != null ? markers.markers : null;
            if (game == null || game.player == null || markers == null || markers.visible != 1 ||
                string.IsNullOrEmpty(markers.mapName) || game.activeGameSceneId != markers.mapName ||
                list == null || list.Length != 1) { Clear(); return; }
            WbMarker marker = list[0];
            // Map "m", boss 3 and cell 4,7 give the key "m:3:4:7".
            string key = markers.mapName + ":" + marker.bossId + ":" + marker.x + ":" + marker.y;
            if (current != null && identity == key) return;
            // A changed key or a destroyed NPC removes the old object before the rebuild.
            Clear();
            if (game.isPause || game.BattleSceneBusy()) return;
            Transform map = game.gameSceneRoot.transform.Find(markers.mapName);
            if (map == null) return;
            // Adding 0.5 centres the NPC in its grid cell: cell 4,7 becomes local 4.5,7.5.
            Vector3 point = map.TransformPoint(new Vector3(marker.x + .5f, marker.y + .5f, -1));
            if (!WorldBossPlacement.SafeForNpc(map, point)) return;
            // Without the hunter sprites, no NPC is built and identity stays null.
            if (WorldBossHunterVisual.MapSprite == null || WorldBossHunterVisual.Movement == null) return;
            current = new GameObject("断章之影·真身"); current.transform.SetParent(map, true);
            current.transform.position = point; current.layer = 7; current.tag = "Npc";
            GameObject image = new GameObject("Image", typeof(SpriteRenderer)); image.transform.SetParent(current.transform, false);
            image.transform.localPosition = new Vector3(0, .0625f, -1); WorldBossHunterVisual.Map(image.GetComponent<SpriteRenderer>());
            NpcControl npc = current.AddComponent<NpcControl>(); npc.enableAutoPos = npc.enableAutoChangeSprite = npc.facePlayerOnTalk = false;
            npc.talkName = "讨伐断章之影"; npc.spriteArr = WorldBossHunterVisual.Movement;
            current.AddComponent<BoxCollider2D>().size = new Vector2(.8f, .8f);
            WorldBossHunterVisual.Label(current);
            WorldBossTrueBodyScene scene = current.AddComponent<WorldBossTrueBodyScene>(); scene.open = open;
            identity = key;
        }

        /// <summary>
        /// Without an open callback, done is called directly, so the interaction is not left
        /// waiting.
        /// </summary>
        public void ExcuteEvent(UnityEngine.Events.UnityAction done) { if (open != null) open(done); else if (done != null) done(); }
    }
}
