/*
 * Handles world boss items used from the bag. TryUse claims an item only when Handles matches its
 * id. It then checks that the item is still held and that no team battle is running, and hands the
 * item to the reward bag, a picture panel or the detector scan. Outcomes that are not handed off
 * end in Notice, whose cancel callback closes the AsidePanel and then calls the caller's returned
 * action. Scan refreshes online energy points before searching for hidden points near the player.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// Use actions for world boss items. Messages go through the AsidePanel
    /// confirm/cancel pair: confirm does nothing, cancel dismisses and returns.
    /// </summary>
    public static class WorldBossBagActions
    {
        public const string DetectorItem = "wb_residue_detector";

        public static bool Handles(string id)
        {
            // A true result here makes TryUse claim the item, so any listed id without its own
            // branch below falls through to the description notice.
            return id == "wb_shadow_treasure_map" || id == DetectorItem || WorldBossPhaseTwoBag.IsBagItem(id) ||
                WorldBossRewardBag.Handles(id);
        }

        /// <summary>Intercepts ONLY world boss items, before the generic text box.</summary>
        public static bool TryUse(ItemInstance item, UnityEngine.Events.UnityAction returned)
        {
            // Returning false lets the caller go on to its generic handling; every later path
            // returns true.
            if (item == null || !Handles(item.id)) return false;

            // Stale/duplicate references: acting on one would read as
            // "using a nonexistent item".
            SavePlayer p = SaveManager.GetSavePlayer();
            // The item must be this very instance in the save's item list and have a positive
            // count.
            if (item.num <= 0 || p == null || p.items == null || !p.items.Contains(item))
            {
                Notice("未持有这件道具。", returned);
                return true;
            }

            if (TeamBattleClient.InBattleNow)
            {
                Notice("战斗中无法使用。", returned);
                return true;
            }

            // The reward bag is checked before the specific ids below, so its Handles result takes
            // precedence over them.
            if (WorldBossRewardBag.Handles(item.id))
            {
                WorldBossRewardBag.Use(item, returned);
                return true;
            }

            if (item.id == "wb_shadow_treasure_map")
            {
                WorldBossPicturePanel.OpenTreasure(returned);
                return true;
            }

            if (item.id == DetectorItem)
            {
                Scan(returned);
                return true;
            }
            if (item.id == "wb_phase2_wanted")
            {
                WorldBossPicturePanel.OpenWanted(returned);
                return true;
            }

            if (item.id == "wb_phase2_intel")
            {
                WorldBossPicturePanel.OpenIntel(returned);
                return true;
            }

            // No real effect defined: identify, never consume.
            Notice(DataUtil.itemDataDic[item.id].description, returned);
            return true;
        }

        // One AsidePanel dialog; the cancel button closes it and returns.
        private static void Notice(string text, UnityEngine.Events.UnityAction returned)
        {
            var menu = MenuPanel.GetInstance();
            if (menu != null) menu.activeUI = null;
            AsidePanel.GetInstance().Open(text, () => { }, () =>
            {
                AsidePanel.GetInstance().Close();
                if (returned != null) returned();
            }, true);
        }

        private static async void Scan(UnityEngine.Events.UnityAction returned)
        {
            var svc = WorldBossOnlineServices.Current;
            if (svc == null || !svc.Live)
            {
                Notice("请连接活动服务器后探测残念。", returned);
                return;
            }
            var menu = MenuPanel.GetInstance();
            if (menu != null) menu.activeUI = null;
            try
            {
                await svc.RefreshEnergyPoints();
                // If the service dropped during the await, Scan exits without any dialog and
                // without calling returned.
                if (!svc.Live) return;
                var gm = GameManager.GetInstance();
                var map = gm == null || gm.gameSceneRoot == null ?
                    null : gm.gameSceneRoot.transform.Find(gm.activeGameSceneId);
                if (gm == null || gm.player == null || map == null ||
                    svc.Energy == null || svc.Energy.open != 1)
                {
                    Notice("当前没有可探测的活动残念。", returned);
                    return;
                }
                // The player position is converted into the map's local space, where the hidden
                // points' x and y are compared.
                Vector3 p = map.InverseTransformPoint(gm.player.transform.position);
                // The filter keeps points on the active map whose cell centre (x + 0.5) lies
                // within 3.01 of the player on both axes, a square three cells out each way, and
                // sorts them nearest first by summed axis distance.
                var hits = (svc.Shadows?.hidden ?? new WbEnergyHidden[0]).Where(h =>
                    h != null && h.mapId == gm.activeGameSceneId &&
                    Mathf.Abs(h.x + 0.5f - p.x) <= 3.01f &&
                    Mathf.Abs(h.y + 0.5f - p.y) <= 3.01f)
                    .OrderBy(h => Mathf.Abs(h.x + 0.5f - p.x) + Mathf.Abs(h.y + 0.5f - p.y))
                    .ToArray();
                if (hits.Length == 0)
                {
                    Notice("附近没有探测到残念。请在已消散残影附近寻找。", returned);
                    return;
                }
                // Every hit is revealed, not only the nearest one reported in the message.
                WorldBossEnergyHiddenScene.Reveal(svc, map, hits);
                var n = hits[0];
                // For example, with n.x = 2 and p.x = 5.5, the offset 2.5 - 5.5 rounds to dx = -3,
                // giving west 3 cells; if both offsets round to zero, the message says the point
                // is underfoot.
                int dx = Mathf.RoundToInt(n.x + 0.5f - p.x), dy = Mathf.RoundToInt(n.y + 0.5f - p.y);
                string dir = dx == 0 ? "" : (dx < 0 ? "向西" : "向东") +
                    Mathf.Abs(dx) + "格";
                if (dy != 0) dir += (dir.Length > 0 ? "，" : "") + (dy < 0 ? "向南" : "向北") + Mathf.Abs(dy) + "格";
                Notice("发现" + hits.Length + "处残念。\n最近：" + (dir.Length == 0 ? "就在脚下，按A调查" : dir) + "。\n走到地面闪光点上按A调查，与朝向无关。", returned);
            }
            catch (Exception ex) { if (svc.Live) Notice(ex.GetBaseException().Message, returned); }
        }

    }
}
