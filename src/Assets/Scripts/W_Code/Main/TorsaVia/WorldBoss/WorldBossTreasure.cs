/*
 * Places and handles a one-time treasure dig spot in the world-boss prelude. Tick creates a
 * trigger NPC at the configured map position while the spot should be visible, and destroys it
 * otherwise; a single static object holds the spot. Interacting with the spot calls ExcuteEvent,
 * which runs Dig. Online, Dig asks the online services to dig. Offline, it checks the claim, the
 * items and the player position, and grants a laser item through TryDigLocal only in local test
 * mode. A claim is recorded as an event stat and as a receipt on the prelude state.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossTreasure : MonoBehaviour, I_Event
    {
        public const string MapItem = "wb_shadow_treasure_map";
        public const string ClaimEvent = "wb_shadow_treasure_claimed";
        /// <summary>
        /// Shared across all instances; Tick creates at most one spot, and Clear or Tick's hidden
        /// branch destroys it.
        /// </summary>
        static GameObject spot;
        /// <summary>
        /// Guards DigOnline against starting a second dig while the first is still awaiting the
        /// service.
        /// </summary>
        static bool digging;

        /// <summary>
        /// Either signal counts as claimed, a positive event stat or a non-empty receipt; a null
        /// save is never claimed.
        /// </summary>
        public static bool HasClaimed(SavePlayer save, WbPreludeState state)
            => save != null && (save.GetEventStat(ClaimEvent) > 0 ||
               !string.IsNullOrEmpty(state != null ? state.treasureReceipt : null));

        /// <summary>
        /// Marks the save as claimed from a stored receipt, but only offline in local test mode for
        /// owner account 999000001.
        /// </summary>
        public static void ImportLocalClaim(SavePlayer save, WbPreludeState state)
        {
            if (WorldBossLocalTest.Active && !SaveManager.OnlineMode && save != null && state != null &&
                state.ownerAccountId == 999000001L && !string.IsNullOrEmpty(state.treasureReceipt))
                save.UpdateEventStat(ClaimEvent, 1);
        }

        public static void Tick(GameManager gm)
        {
            // Without a player or scene root, any existing spot is removed.
            if (gm == null || gm.player == null || gm.gameSceneRoot == null) { Clear(); return; }
            WorldBossPrelude model = WorldBossPreludeScene.Model; WorldBossPreludeSettings settings = WorldBossPreludeSettings.Load();
            WorldBossOnlineServices services = WorldBossOnlineServices.Current;
            WbTreasureStatus status = services != null ? services.Treasure : null;
            // Online visibility needs live services, a status that is open and unclaimed at grid
            // 90,15, and at least one of the status's map item in the save.
            bool online = SaveManager.OnlineMode && services != null && services.Live && status != null && status.open == 1 &&
                status.claimed == 0 && status.gridX == 90 && status.gridY == 15 && SaveManager.GetSavePlayer() != null &&
                SaveManager.GetSavePlayer().items.Any(i => i != null && i.id == status.mapItemId && i.num > 0);
            // Offline visibility needs the prelude active, the treasure found and no claim; both
            // paths also need configured settings and the player on the treasure map.
            bool visible = (online || (!SaveManager.OnlineMode && WorldBossPreludeScene.Active && model.State.treasureFound &&
                !HasClaimed(SaveManager.GetSavePlayer(), model.State))) && settings != null && settings.treasureConfigured &&
                !string.IsNullOrEmpty(settings.treasureMap) && gm.activeGameSceneId == settings.treasureMap;
            if (!visible) { if (spot != null) Object.Destroy(spot); return; }
            // An existing spot is kept as it is; a new one is built only after the old one is
            // gone.
            if (spot != null) return;
            Transform map = gm.gameSceneRoot.transform.Find(settings.treasureMap); if (map == null) return;
            Vector3 point = map.TransformPoint(new Vector3(settings.treasurePosition.x, settings.treasurePosition.y, -1f));
            // If the point is not walkable, nothing is created and the next Tick tries again.
            if (!WorldBossPreludeScene.Walkable(map, point, null, true)) return;
            spot = new GameObject("断章藏宝地点"); spot.transform.SetParent(map, true); spot.transform.position = point;
            spot.layer = 17; spot.tag = "Npc";
            GameObject image = new GameObject("Image", typeof(SpriteRenderer)); image.transform.SetParent(spot.transform, false);
            // The renderer is hidden, so the spot is invisible; the loaded sprite set only feeds
            // NpcControl.
            ActorMoveSpriteSO sprite = Resources.Load<ActorMoveSpriteSO>("SO/ActorMoveSprite/main1"); image.GetComponent<SpriteRenderer>().enabled = false;
            NpcControl npc = spot.AddComponent<NpcControl>(); npc.talkName = "挖掘藏宝地点"; npc.enableAutoPos = npc.enableAutoChangeSprite = false; npc.spriteArr = sprite;
            BoxCollider2D collider = spot.AddComponent<BoxCollider2D>(); collider.size = new Vector2(.6f, .6f); collider.isTrigger = true;
            // This component makes the spot an I_Event, so interacting with it reaches
            // ExcuteEvent.
            spot.AddComponent<WorldBossTreasure>();
        }

        /// <summary>
        /// For online digs, done runs as soon as the request starts, not when it finishes.
        /// </summary>
        public void ExcuteEvent(UnityAction done) { Dig(); if (done != null) done(); }

        /// <summary>
        /// Needs configured settings, a found and unclaimed treasure, and at least one MapItem and
        /// one "chanzi" with a positive count.
        /// </summary>
        public static bool CanDig(SavePlayer save, WbPreludeState state, WorldBossPreludeSettings settings)
            => save != null && state != null && settings != null && settings.treasureConfigured &&
               !string.IsNullOrEmpty(settings.treasureMap) && state.treasureFound && !HasClaimed(save, state) &&
               save.items.Any(i => i != null && i.num > 0 && i.id == MapItem) &&
               save.items.Any(i => i != null && i.num > 0 && i.id == "chanzi");

        /// <summary>
        /// Grants only offline in local test mode for account 999000001, and only if the laser item
        /// is TankSpecial with a non-empty affix pool.
        /// </summary>
        public static bool TryDigLocal(SavePlayer save, WbPreludeState state, WorldBossPreludeSettings settings)
        {
            if (!WorldBossLocalTest.Active || SaveManager.OnlineMode || state == null || state.ownerAccountId != 999000001L ||
                !CanDig(save, state, settings)) return false;
            ItemData item; System.Collections.Generic.List<string> affixes;
            if (!DataUtil.TryGetItemData(settings.laserItemId, out item) || item.itemType != ItemType.TankSpecial ||
                !DataUtil.affixPool.TryGetValue(ItemType.TankSpecial, out affixes) || affixes.Count == 0) return false;
            ItemInstance reward = new ItemInstance(settings.laserItemId, 1, false, 0, 0)
            { instanceId = "local-preview-treasure-" + System.Guid.NewGuid().ToString("N"), affixId = DataUtil.GetRandomAffixId(ItemType.TankSpecial), affixStar = 1 };
            // A rolled affix outside the pool aborts before any item is consumed.
            if (string.IsNullOrEmpty(reward.affixId) || !affixes.Contains(reward.affixId)) return false;
            ItemInstance map = save.items.First(i => i != null && i.num > 0 && i.id == MapItem); ItemInstance tool = save.items.First(i => i != null && i.num > 0 && i.id == "chanzi");
            // Consumes one map and one "chanzi", adds the reward, and records the claim as both an
            // event stat and a receipt.
            map.num--; tool.num--; save.AfterUseItem(map); save.AfterUseItem(tool); save.items.Add(reward);
            save.UpdateEventStat(ClaimEvent, 1); state.treasureReceipt = reward.instanceId; return true;
        }

        public static void Clear() { if (spot != null) Object.Destroy(spot); spot = null; }

        async static void DigOnline()
        {
            WorldBossOnlineServices services = WorldBossOnlineServices.Current; GameManager gm = GameManager.GetInstance();
            WorldBossPreludeSettings settings = WorldBossPreludeSettings.Load();
            // Returns silently while a dig is running, services are not live, or a battle scene is
            // busy.
            if (digging || services == null || !services.Live || gm == null || gm.player == null || gm.BattleSceneBusy() || settings == null) return;
            Transform map = gm.gameSceneRoot.transform.Find(settings.treasureMap);
            if (gm.activeGameSceneId != settings.treasureMap || map == null ||
                Vector2.Distance(gm.player.transform.position, map.TransformPoint(settings.treasurePosition)) > .2f)
            { WorldBossPreludeScene.Message("还没有到藏宝图标记的位置"); return; }
            SavePlayer save = SaveManager.GetSavePlayer();
            if (save == null || save.items == null || !save.items.Any(i => i != null && i.id == "chanzi" && i.num > 0))
            { WorldBossPreludeScene.Message("需要一把铲子才能挖掘。"); return; }
            // Pauses the game during the request and remembers the earlier pause state.
            bool priorPause = gm.isPause; digging = true; gm.isPause = true; string result = null;
            try { await services.Dig(); if (services.Live) result = services.Message; }
            catch (System.Exception exception) { if (services.Live) result = exception.Message; }
            finally { digging = false; if (GameManager.GetInstance() == gm && !gm.BattleSceneBusy()) gm.isPause = priorPause; }
            // The result, from services.Message or the exception text, is shown only while the
            // services are still live.
            if (services.Live && !string.IsNullOrEmpty(result)) WorldBossPreludeScene.Message(result);
        }

        public static void Dig()
        {
            // Online play goes straight to DigOnline; the checks below run only offline.
            if (SaveManager.OnlineMode) { DigOnline(); return; }
            if (!WorldBossPreludeScene.Active) return;
            WorldBossPreludeSettings settings = WorldBossPreludeSettings.Load(); SavePlayer save = SaveManager.GetSavePlayer(); WorldBossPrelude model = WorldBossPreludeScene.Model;
            if (HasClaimed(save, model.State)) { WorldBossPreludeScene.Message("每个账号只能挖掘一次"); return; }
            if (!CanDig(save, model.State, settings)) { WorldBossPreludeScene.Message("需要藏宝图和铲子，才能在标记地点挖掘"); return; }
            GameManager gm = GameManager.GetInstance();
            Transform map = gm.gameSceneRoot.transform.Find(settings.treasureMap);
            if (gm.activeGameSceneId != settings.treasureMap || map == null ||
                Vector2.Distance(gm.player.transform.position, map.TransformPoint(settings.treasurePosition)) > .2f)
            { WorldBossPreludeScene.Message("还没有到藏宝图标记的位置"); return; }
            // Offline play outside local test mode only shows a message and grants nothing.
            if (!WorldBossLocalTest.Active || SaveManager.OnlineMode)
            { WorldBossPreludeScene.Message("寻宝奖励正在准备，请稍后再来"); return; }
            if (!TryDigLocal(save, model.State, settings)) { WorldBossPreludeScene.Message("寻宝奖励尚未准备好"); return; }
            // Progress is saved only after a successful local grant.
            WorldBossPreludeScene.SaveProgress(); WorldBossPreludeScene.Message("挖到了陈旧的激光发射器！");
        }
    }
}
