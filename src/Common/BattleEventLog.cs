/*
 * Keeps one process-wide, ordered list of battle events behind a lock, capped at Capacity by
 * dropping the oldest entries on insert. Add writes to the list, and AddAct builds an Act event
 * from a battle command and passes it to Add. Snapshot hands out a copy, and Clear empties the
 * list.
 */
using System.Collections.Generic;

/// <summary>
/// 战斗事件日志：按发生顺序记下伤害/闪避/状态/出手/指令窗口等 <see cref="BattleEvent"/>。
/// 竞技场执行端每回合开打前 Clear，回合结束时 Snapshot 整份写进回合帧，供对战双方回放。
/// 普通战斗也会写入：只保留最近 <see cref="Capacity"/> 条，旧的先丢。
/// </summary>
public static class BattleEventLog
{
    public const int Capacity = 4096;

    private static readonly List<BattleEvent> events = new List<BattleEvent>();
    private static readonly object gate = new object();

    public static void Add(BattleEvent battleEvent)
    {
        lock (gate)
        {
            // Trims enough from the front to leave room for one entry: at 4096 entries one is
            // removed, so the count is 4096 again after the add.
            if (events.Count >= Capacity)
            {
                events.RemoveRange(0, events.Count - Capacity + 1);
            }
            events.Add(battleEvent);
        }
    }

    /// <summary>记一条出手：谁、用的什么（指令种类 + 物品/技能 id）、这一口打谁。</summary>
    public static void AddAct(BattleCommand bc)
    {
        if (bc == null)
        {
            return;
        }
        // Stays null when the command has no target list; then toUnit is empty and shotTargets is
        // null.
        string[] shots = null;
        if (bc.targets != null)
        {
            shots = new string[bc.targets.Count];
            for (int i = 0; i < bc.targets.Count; i++)
            {
                shots[i] = BattleUnitId.KeyOf(bc.targets[i]);
            }
        }
        // With no battle manager, the turn is recorded as 0.
        BattleManager battle = BattleManager.GetInstance();
        Add(new BattleEvent
        {
            kind = BattleEventKind.Act,
            turn = battle != null ? battle.turnNum : 0,
            fromUnit = BattleUnitId.KeyOf(bc.user),
            toUnit = shots != null && shots.Length > 0 ? shots[0] : "",
            value = bc.originTimes,
            hpAfter = bc.user != null ? bc.user.GetHp() : 0,
            shotTargets = shots,
            actionKind = (int)bc.originType,
            actionId = bc.itemInstance != null ? bc.itemInstance.id : bc.originId
        });
    }

    /// <summary>按顺序拷出当前日志（拷贝，调用方可以往里追加）。</summary>
    public static List<BattleEvent> Snapshot()
    {
        lock (gate)
        {
            return new List<BattleEvent>(events);
        }
    }

    public static void Clear()
    {
        lock (gate)
        {
            events.Clear();
        }
    }
}
