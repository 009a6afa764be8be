/*
 * The two public entry points filter a selection the same way and differ only in the mode they
 * pass on. Every outcome, including local rejections, reaches the caller through the callbacks
 * rather than a return value. A rejection before the client call sends nothing to the server.
 */
using System;
using System.Collections.Generic;

// 「NPC 卖出 / 分解」提交服务器的共用入口：
//   1. 把 NpcSellEntry 列表转成协议字段
//   2. 交给 NpcTradeClient.CommitAsync（mode 1 = 卖出，2 = 分解）
//   3. 失败时把文案交给 UI
public class NpcSellEntry
{
    public ItemInstance Item;
    public int Num;

    /// <summary>
    /// The constructor checks nothing. Submit and SubmitDecompose drop entries with a null item or
    /// a count of 0 or less.
    /// </summary>
    public NpcSellEntry(ItemInstance item, int num)
    {
        Item = item;
        Num = num;
    }
}

public static class NpcSellCommit
{
    /// <summary>NPC 卖出流程。</summary>
    public static void Submit(List<NpcSellEntry> entries,
                              Action<NpcTradeClient.TradeResp> onAccepted,
                              Action<string> onRejected)
    {
        if (entries == null || entries.Count == 0)
        {
            onRejected?.Invoke("没有选中任何东西");
            return;
        }

        var items = new List<NpcTradeClient.TradeItem>();
        foreach (var e in entries)
        {
            // Bad entries are skipped silently rather than rejecting the batch.
            if (e == null || e.Item == null || e.Num <= 0) continue;
            // One protected item cancels the whole batch, so nothing is sent, even for valid items
            // listed before it.
            if (GuanghuanTowerMission.IsProtectedItem(e.Item.id))
            {
                onRejected?.Invoke("任务道具不能出售或分解");
                return;
            }
            items.Add(new NpcTradeClient.TradeItem
            {
                id          = e.Item.id,
                num         = e.Num,
                star        = e.Item.affixStar,
                instanceId  = e.Item.instanceId,
            });
        }
        // If every entry was skipped, the player sees the same message as for an empty list.
        if (items.Count == 0)
        {
            onRejected?.Invoke("没有选中任何东西");
            return;
        }

        var client = NpcTradeClient.GetInstance();
        // A missing client ends the call with a warning and a rejection instead of a commit.
        if (client == null)
        {
            UnityEngine.Debug.LogWarning("[NPC卖出] 拿不到 NpcTradeClient（场景未就绪），本次未处理");
            onRejected?.Invoke("功能正在初始化，请稍后再试");
            return;
        }
        // Both callbacks are forwarded unchanged. From here, any result comes from NpcTradeClient.
        client.CommitAsync(1, items, onAccepted, onRejected);
    }

    /// <summary>NPC 分解流程。字段布局与出售完全一致，只是 mode 为 2。</summary>
    public static void SubmitDecompose(List<NpcSellEntry> entries,
                                       Action<NpcTradeClient.TradeResp> onAccepted,
                                       Action<string> onRejected)
    {
        if (entries == null || entries.Count == 0)
        {
            onRejected?.Invoke("没有选中任何东西");
            return;
        }

        var items = new List<NpcTradeClient.TradeItem>();
        foreach (var e in entries)
        {
            // Filtering, the protection check and empty handling match Submit exactly.
            if (e == null || e.Item == null || e.Num <= 0) continue;
            if (GuanghuanTowerMission.IsProtectedItem(e.Item.id))
            {
                onRejected?.Invoke("任务道具不能出售或分解");
                return;
            }
            items.Add(new NpcTradeClient.TradeItem
            {
                id          = e.Item.id,
                num         = e.Num,
                star        = e.Item.affixStar,
                instanceId  = e.Item.instanceId,
            });
        }
        if (items.Count == 0)
        {
            onRejected?.Invoke("没有选中任何东西");
            return;
        }

        var client = NpcTradeClient.GetInstance();
        if (client == null)
        {
            UnityEngine.Debug.LogWarning("[NPC分解] 拿不到 NpcTradeClient（场景未就绪），本次未处理");
            onRejected?.Invoke("功能正在初始化，请稍后再试");
            return;
        }
        client.CommitAsync(2, items, onAccepted, onRejected);
    }

    /// <summary>
    /// 拼一段给玩家看的"成功弹窗"文案：卖出显示金币，分解显示传说因子。
    /// </summary>
    public static string ComposeSuccessText(int count, long gold, long legend, bool sell)
    {
        // Only one amount is used: gold when sell is true, legend otherwise. The count is shown as
        // given.
        if (sell)
            return $"卖出 {count} 件！\n金币 {gold} 已发到邮箱，去领取吧";
        else
            return $"分解 {count} 件！\n传说因子 {legend} 已发到邮箱，去领取吧";
    }
}
