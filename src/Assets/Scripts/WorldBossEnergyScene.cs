/*
 * Places invisible, talkable markers on the map for hidden energy points and handles investigating
 * them. Reveal creates one GameObject per point with a trigger collider, an NpcControl and this
 * component, and records it in a static map keyed by shadowKey:index so a point is not placed
 * twice. Each marker destroys itself in Update once its point is gone from the service's hidden
 * list or the event is no longer open, and OnDestroy removes its entry. ExcuteEvent sends the
 * investigation and shows the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossEnergyHiddenScene : MonoBehaviour, I_Event
    {
        /// <summary>
        /// Unity's overloaded == makes a destroyed marker compare equal to null, so Reveal places
        /// that key again.
        /// </summary>
        private static readonly Dictionary<string, WorldBossEnergyHiddenScene> revealed = new Dictionary<string, WorldBossEnergyHiddenScene>();
        private WorldBossOnlineServices owner;
        private WbEnergyHidden point;
        private bool working;
        private string Key { get { return point.shadowKey + ":" + point.index; } }

        public static void Reveal(WorldBossOnlineServices service, Transform map, WbEnergyHidden[] points)
        {
            // No markers are placed on the "琉球村" map, and Available is also false there.
            if (map == null || map.name == "琉球村") return;
            foreach (WbEnergyHidden p in points) {
                string key = p.shadowKey + ":" + p.index; WorldBossEnergyHiddenScene old;
                if (revealed.TryGetValue(key, out old) && old != null) continue;
                // Adding 0.5 centres the marker on the tile; ExcuteEvent uses the same formula for
                // its distance check.
                Vector3 position = map.TransformPoint(new Vector3(p.x + 0.5f, p.y + 0.5f, -1f));
                // Skips points that are too close to an exit, already occupied by a step object,
                // or not walkable.
                if (!WorldBossPlacement.AwayFromExit(map, position, 0.4f) || TransformUtil.GetKeyAStepObj(position) != null || !WorldBossPreludeScene.Walkable(map, position, null, true)) continue;
                GameObject marker = new GameObject("可调查的残念");
                marker.transform.SetParent(map, true); marker.transform.position = position; marker.layer = 17; marker.tag = "Npc";
                GameObject image = new GameObject("Image", typeof(SpriteRenderer));
                // The sprite renderer is disabled, so the marker cannot be seen.
                image.transform.SetParent(marker.transform, false); image.GetComponent<SpriteRenderer>().enabled = false;
                BoxCollider2D box = marker.AddComponent<BoxCollider2D>(); box.size = new Vector2(0.55f, 0.55f); box.isTrigger = true;
                NpcControl npc = marker.AddComponent<NpcControl>(); npc.talkName = "调查残念"; npc.enableAutoPos = npc.enableAutoChangeSprite = npc.facePlayerOnTalk = false;
                WorldBossEnergyHiddenScene marker2 = marker.AddComponent<WorldBossEnergyHiddenScene>(); marker2.owner = service; marker2.point = p;
                revealed[key] = marker2;
                WorldBossMapMarker.Attach(marker);
            }
        }

        private bool Available
        {
            get {
                if (GameManager.GetInstance()?.activeGameSceneId == "琉球村" || owner == null || !owner.Live || owner.Energy?.open != 1) return false;
                foreach (WbEnergyHidden item in owner.Shadows?.hidden ?? new WbEnergyHidden[0])
                    if (item != null && item.shadowKey == point.shadowKey && item.index == point.index && item.mapId == point.mapId && item.x == point.x && item.y == point.y) return true;
                return false;
            }
        }

        /// <summary>
        /// While working, the marker stays alive even if the point disappears during the request.
        /// </summary>
        private void Update() { if (!working && !Available) Destroy(gameObject); }
        /// <summary>
        /// The entry is removed only if it still refers to this instance, so a newer marker with
        /// the same key survives.
        /// </summary>
        private void OnDestroy() { WorldBossEnergyHiddenScene old; if (point != null && revealed.TryGetValue(Key, out old) && old == this) revealed.Remove(Key); }

        public async void ExcuteEvent(UnityAction done)
        {
            if (working || !Available) { done?.Invoke(); return; }
            GameManager gm = GameManager.GetInstance();
            Transform currentMap = gm?.gameSceneRoot?.transform.Find(gm.activeGameSceneId);
            // The player must be on the point's map and within 0.2 units of the tile centre.
            if (gm?.player == null || currentMap == null || gm.activeGameSceneId != point.mapId || Vector2.Distance(gm.player.transform.position, currentMap.TransformPoint(new Vector3(point.x + 0.5f, point.y + 0.5f, -1f))) > 0.2f) { done?.Invoke(); return; }
            // The earlier pause state is saved so it can be restored afterwards.
            working = true; bool paused = gm.isPause; gm.isPause = true; string text = null;
            try { await owner.InvestigateHidden(point); if (owner.Live) text = owner.Message; }
            catch (Exception exception) { if (owner.Live) text = exception.GetBaseException().Message; }
            finally {
                working = false;
                // The pause state is restored only if the same GameManager is still current and no
                // battle is busy.
                if (GameManager.GetInstance() == gm && !gm.BattleSceneBusy()) gm.isPause = paused;
                // Calls done before the result message appears.
                done?.Invoke();
            }
            if (owner.Live && !string.IsNullOrEmpty(text)) WorldBossPreludeScene.Message(text, null);
        }
    }
}
