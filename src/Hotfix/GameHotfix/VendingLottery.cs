/*
 * Plays vending-machine draws one after another. Draw checks that the panel is open and runs at
 * least one draw. Each DrawOnce picks a cell, checks the win rule, and on a win asks the server to
 * grant the prize before the spin plays. The next draw starts from the callback of PlayServerSpin,
 * so the draws never overlap.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GameHotfix
{
    /// <summary>
    /// 售货机抽奖（界面请求 lotteryDraw {times}）：规则同 AutoSellPanel 原生的 HandleChoujiangCoroutine——
    /// 中间 16 格转一圈，停在 7 或 15 号格且这台售货机的奖品是人类装备才算中奖，奖品经服务器签发（ItemUtil.GrantEquipment "autosell"）后放进包裹。
    /// 停在哪一格先定好，再交给 AutoSellPanel.PlayServerSpin 演出；targetCell < 0 = 这次没抽成。演完面板恢复操作。
    /// </summary>
    static class VendingLottery
    {
        const int CellCount = 16;

        public static void Draw(int times)
        {
            AutoSellPanel panel = AutoSellPanel.GetInstance();
            if (panel == null || !panel.IsOpenNow)
            {
                TorsaVia.HotfixBridge.Log("售货机面板没开，抽奖取消");
                return;
            }
            // times values of 0 or below still give one draw.
            DrawOnce(panel, Mathf.Max(1, times));
        }

        static void DrawOnce(AutoSellPanel panel, int left)
        {
            // Every draw except the last passes a callback that starts the next one, and the last
            // passes null, so times = 3 plays three chained spins.
            UnityAction next = left > 1 ? () => DrawOnce(panel, left - 1) : (UnityAction)null;
            // Random.Range with ints excludes the upper bound, giving cells 0 to 15.
            int target = Random.Range(0, CellCount);
            string award = Native.AwardItemId(panel);
            ItemData data;
            // A win needs cell 7 or 15, a non-empty award id, an entry in the item table, and a
            // human item type. Any other case plays a losing spin.
            bool win = (target == 7 || target == 15) && !string.IsNullOrEmpty(award)
                && DataUtil.itemDataDic.TryGetValue(award, out data) && data != null && Native.IsHumanItem(data.itemType);
            if (!win)
            {
                panel.PlayServerSpin(target, "哎呀！就差一点！", next);
                return;
            }
            ItemUtil.GrantEquipment("autosell", new ItemInstance(award, 1), granted =>
            {
                foreach (ItemInstance ins in granted) ItemUtil.AddItemInstanceToPlayer(ins);
                panel.PlayServerSpin(target, "恭喜中奖了！\n" + Native.ItemName(award) + "放进了包裹", next);
            }, () =>
            {
                // A failed grant plays spin -1 with the error message and still passes next, so
                // the remaining draws go on.
                panel.PlayServerSpin(-1, "网络异常，未能取得奖品，请稍后再试", next);
            });
        }
    }
}
