/*
 * Decomposes every legendary item the decompose panel can list, in one server request. Run
 * collects the items and their locations from the save, skips protected ones, and submits them one
 * unit each. When the reply arrives for the same save, it removes each item from where it was
 * recorded, or from wherever it has moved, counts it, and saves once. Failures only show a tip.
 */
using System.Collections.Generic;
using TorsaVia;
using TorsaVia.WorldBoss;

namespace GameHotfix
{
    /// <summary>
    /// 传说服务「一键分解」（界面请求 onekey_decompose）：把分解面板能列出的传说装备
    /// （SavePlayer.GetLegendItemByPage：背包、仓库、战车货仓）一次交给服务器分解（NpcSellCommit.SubmitDecompose，op 57 biz 2）。
    /// 受理后照原生卖出/分解的做法从各自所在处拿掉这些装备并存档；传说因子由服务器发到邮箱。
    /// </summary>
    static class OneKeyDecompose
    {
        public static void Run()
        {
            SavePlayer save = Native.Save();
            if (save == null)
            {
                HotfixBridge.Tip("存档尚未就绪，请稍后再试");
                return;
            }
            var picked = new List<(ItemInstance, string)>();
            foreach (var row in Native.LegendItems(save))
            {
                ItemInstance item = row.Item1;
                // 分解面板不让分解的：共创者礼物、光环塔任务道具
                if (item == null || WorldBossEpilogueClient.ProtectedGift(item.id) || GuanghuanTowerMission.IsProtectedItem(item.id)) continue;
                picked.Add(row);
            }
            if (picked.Count == 0)
            {
                HotfixBridge.Tip("没有可分解的传说装备");
                return;
            }
            var batch = new List<NpcSellEntry>();
            // Each legendary item is submitted as one entry with a count of 1.
            foreach (var row in picked) batch.Add(new NpcSellEntry(row.Item1, 1));

            // 同一批再提交一次时服务器按「已处理」拒收，不会重复分解
            NpcSellCommit.SubmitDecompose(batch, resp =>
            {
                if (!ReferenceEquals(Native.Save(), save)) return;   // 等回包期间换了存档
                int removed = 0;
                foreach (var row in picked)
                {
                    if (!Remove(save, row.Item1, row.Item2)) continue;
                    // The decompose counter grows only for items actually found and removed. Items
                    // no longer in the save are skipped.
                    save.legendDecomposeNum++;
                    removed++;
                }
                // The save is written once after all removals, not once per item.
                SaveManager.Save();
                HotfixBridge.Tip(NpcSellCommit.ComposeSuccessText(removed, 0, resp.legend, false));
            }, why =>
            {
                HotfixBridge.Tip(string.IsNullOrEmpty(why) ? "操作失败" : why);
            });
        }

        /// <summary>从装备所在处拿掉（等回包期间被挪过位置的，到别处找）。</summary>
        static bool Remove(SavePlayer save, ItemInstance item, string source)
        {
            // First try the recorded location: null or empty means the bag, "warehouse" means the
            // warehouse, and any other value is a tank id.
            if (string.IsNullOrEmpty(source) ? save.items.Remove(item)
                : source == "warehouse" ? save.warehouseList.Remove(item)
                : RemoveFromTank(save, item, source)) return true;
            // If the item is not at its recorded location, the bag, the warehouse and then each
            // tank are searched in that order.
            if (save.items.Remove(item) || save.warehouseList.Remove(item)) return true;
            foreach (TankStat tank in save.tanks)
                if (tank != null && tank.items != null && tank.items.Remove(item)) return true;
            return false;
        }

        static bool RemoveFromTank(SavePlayer save, ItemInstance item, string tankId)
        {
            foreach (TankStat tank in save.tanks)
                if (tank != null && tank.id == tankId) return tank.items != null && tank.items.Remove(item);
            return false;
        }
    }
}
