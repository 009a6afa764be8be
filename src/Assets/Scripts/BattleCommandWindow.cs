/*
 * Tracks whether the command window is open in each turn, driven by cmdOpen and cmdClose frames
 * that Apply routes to OpenFor and Close. It counts opens and closes per turn and warns when
 * either goes above one, and each open and close is also written to BattleEventLog as a Window
 * event. All state is static, so Reset must run at battle start or counts and turns carry over
 * from the previous battle.
 */
using TorsaVia.WorldBoss;
using UnityEngine;

/// <summary>
/// 命令窗口开/关计数器与事件登记。<br/>
/// 给窗口的开/关计数：正常每轮 开1 关1；一旦同一轮开了两次或关了两次，
/// 控制台立刻告警，并且进事件日志（回放可见）。
/// </summary>
public static class BattleCommandWindow
{
    /// <summary>当前是否开着（按收到的 cmdOpen/cmdClose 复原）</summary>
    public static bool IsOpen { get; private set; }

    /// <summary>上一次打开是在哪一轮</summary>
    public static int Turn { get; private set; }

    /// <summary>本轮打开的次数。&gt;1 = 开了两次</summary>
    public static int OpensThisTurn { get; private set; }

    /// <summary>本轮关闭的次数。&gt;1 = 关了两次</summary>
    public static int ClosesThisTurn { get; private set; }

    public static string LastNote { get; private set; } = "";
    /// <summary>
    /// Close keeps its own turn marker apart from Turn, so closes are counted per turn even in
    /// turns where no open arrived.
    /// </summary>
    private static int _closeTurn;

    /// <summary>一场战斗开始时清零</summary>
    public static void Reset()
    {
        IsOpen = false; Turn = 0; OpensThisTurn = 0; ClosesThisTurn = 0; LastNote = ""; _closeTurn = 0;
    }

    public static void OpenFor(string whoKey, int turn, string note)
    {
        // The count goes up only while the window is still open in the same turn. A close in
        // between means the next open resets it to 1, so only back-to-back opens reach 2 or more.
        if (IsOpen && Turn == turn)
        {
            OpensThisTurn++;
        }
        else
        {
            IsOpen = true;
            Turn = turn;
            OpensThisTurn = 1;
        }
        LastNote = note ?? "";
        if (OpensThisTurn > 1)
        {
            // 同一轮次里第二次打开：只记录
            Debug.LogWarning("[Battle] ★命令窗口本轮第 " + OpensThisTurn + " 次打开（turn=" + turn + " who=" + whoKey + " note=" + LastNote + "）");
        }
        // In Window events, value is 1 for an open and 0 for a close, and hpAfter carries the
        // current open count instead of HP.
        BattleEventLog.Add(new BattleEvent
        {
            kind = BattleEventKind.Window,
            turn = turn,
            fromUnit = "",
            toUnit = whoKey ?? "",
            value = 1,
            hpAfter = OpensThisTurn,
            note = LastNote
        });
    }

    public static void Close(int turn, string note)
    {
        // Example: closes in turn 4, then turn 4 again give ClosesThisTurn 2 and a warning; a
        // close in turn 5 then resets it to 1.
        if (_closeTurn == turn) ClosesThisTurn++;
        else { _closeTurn = turn; ClosesThisTurn = 1; }
        if (ClosesThisTurn > 1)
        {
            Debug.LogWarning("[Battle] ★命令窗口本轮第 " + ClosesThisTurn + " 次关闭（turn=" + turn + " note=" + note + "）—— 与“开窗即被关”那一族有关，留意");
        }
        else if (!IsOpen)
        {
            // 本轮没开过就收到"关"——托管/自动出招时会正常出现
            Debug.Log("[Battle] 命令窗口：本轮未开过窗即收尾（turn=" + turn + " note=" + note + "，托管/自动出招时正常）");
        }
        // Every close marks the window shut, even a repeated close or one with no open before it.
        IsOpen = false;
        BattleEventLog.Add(new BattleEvent
        {
            kind = BattleEventKind.Window,
            turn = turn,
            fromUnit = "",
            toUnit = "",
            value = 0,
            hpAfter = OpensThisTurn,
            note = note ?? ""
        });
    }

    /// <summary>按 kind 分流。<br/>
    /// <b>cmdProgress</b>：只记一行日志、不动 IsOpen。</summary>
    public static void Apply(string kind, string payload, int turn, string note)
    {
        // Kinds are matched by exact, case-sensitive string comparison; payload is passed to
        // OpenFor as the unit key only for cmdOpen.
        if (kind == "cmdOpen")
        {
            OpenFor(payload, turn, note);
            return;
        }
        if (kind == "cmdClose")
        {
            Close(turn, note);
            return;
        }
        if (kind == "cmdProgress")
        {
            // 故意不触发开窗
            Debug.Log("[Battle] 命令窗口：收到进度帧（不动窗口状态）：" + payload);
            return;
        }
        Debug.LogWarning("[Battle] 命令窗口：收到不认识的 kind=" + kind + "（已忽略；note=" + note + "）");
    }
}
