/*
 * Keeps at most one champion statue in the active game scene, on a fixed cell for each supported
 * map, and shows the champion's name and damage when a player interacts with it. Tick can run
 * repeatedly: the static current and identity fields remember the spawned object and its
 * scene/activity/account key. A repeated key does nothing, while invalid input or a new key
 * destroys the old statue before any rebuild. The statue carries its own component instance
 * holding the champion record that ExcuteEvent reads.
 */
using System;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossChampionScene : MonoBehaviour, I_Event
    {
        /// <summary>
        /// Static, so every Tick call and every instance share one statue; Clear resets both fields
        /// together.
        /// </summary>
        private static GameObject current;
        private static string identity;
        private WbChampion champion;
        public static void Clear() { if (current != null) Destroy(current); current = null; identity = null; }
        public static bool Cell(string map, out Vector2Int cell)
        {
            // Only these map ids have a cell; any other id makes Tick clear the statue and stop.
            switch (map) { case "拉多": cell = new Vector2Int(-2, -2); return true; case "麦基": cell = new Vector2Int(-7, 3); return true; case "波布": cell = new Vector2Int(-6, 0); return true; case "奥多C": cell = new Vector2Int(-3, 1); return true; case "罗克": cell = new Vector2Int(6, -3); return true; case "弗里": cell = new Vector2Int(-4, -10); return true; case "伊尔镇": cell = new Vector2Int(3, -18); return true; }
            cell = default(Vector2Int); return false;
        }
        public static void Tick(GameManager game, WbChampion value)
        {
            Vector2Int cell;
            // Each failed precondition tears down an existing statue, so a zero-damage or missing
            // champion removes it on the next tick.
            if (game == null || game.player == null || value == null || value.accountId <= 0 || value.damage <= 0 || !Cell(game.activeGameSceneId, out cell)) { Clear(); return; }
            string key = game.activeGameSceneId + ":" + value.activityId + ":" + value.accountId;
            // Same scene, activity and account with the object still alive returns early, so
            // per-frame calls don't rebuild it.
            if (current != null && key == identity) return;
            Clear();
            // Clear has already run, so no statue exists while paused or busy; a later tick
            // rebuilds it because identity is now null.
            if (game.isPause || game.BattleSceneBusy()) return;
            Transform root = game.gameSceneRoot.transform.Find(game.activeGameSceneId);
            if (root == null) return;
            // Cell (-2,-2) becomes local (-1.5,-1.5,-1), the centre of that cell, before
            // conversion to world space.
            Vector3 position = root.TransformPoint(new Vector3(cell.x + .5f, cell.y + .5f, -1));
            if (!WorldBossPlacement.SafeForNpc(root, position, null)) return;
            Sprite image = Resources.Load<Sprite>("WorldBoss/UI/ChampionStatue"); if (image == null) return;
            current = new GameObject("讨伐冠军纪念像"); current.transform.SetParent(root, true); current.transform.position = position; current.layer = 7; current.tag = "Npc";
            // Scales the sprite to about 2 units tall: a 4-unit-high image gets scale 0.5; the
            // 0.01 floor avoids dividing by zero.
            GameObject view = new GameObject("Image", typeof(SpriteRenderer)); view.transform.SetParent(current.transform, false); SpriteRenderer renderer = view.GetComponent<SpriteRenderer>(); renderer.sprite = image; renderer.sortingOrder = 25; view.transform.localPosition = new Vector3(0, .5f, 0); view.transform.localScale = Vector3.one * (2 / Math.Max(.01f, image.bounds.size.y));
            NpcControl state = current.AddComponent<NpcControl>(); state.enableAutoPos = state.enableAutoChangeSprite = state.facePlayerOnTalk = false; state.talkName = "查看讨伐冠军";
            // identity is set only after a successful build, so every earlier return leaves the
            // next tick free to retry.
            BoxCollider2D box = current.AddComponent<BoxCollider2D>(); box.size = new Vector2(.7f, .7f); box.isTrigger = true; current.AddComponent<WorldBossChampionScene>().champion = value; identity = key;
        }
        /// <summary>
        /// Uses the record stored at AddComponent; a null name falls back to a default label.
        /// </summary>
        public void ExcuteEvent(UnityAction done) { WorldBossPreludeScene.Message("断章之影·讨伐冠军\n" + (champion.name ?? "猎人") + "\n本场累计伤害 " + champion.damage.ToString("N0"), done); }
    }
}
