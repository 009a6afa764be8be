/*
 * Holds the current battle's result in static properties and serves it as a hand-built JSON
 * string. MarkStart resets everything and clears the server flag, so a server override counts only
 * if it comes after MarkStart. Fill then keeps server exp and gold, and takes local drops only
 * when the server gave none.
 */
using System;
using System.Text;

/// <summary>
/// 联机战斗结算的中介层：记录本场结果（胜负、存活、经验、金币、掉落），
/// 可由服务端结算改写（`OverrideFromServer`），并以 JSON 形式供钩子读取。
/// </summary>
public static class BattleResult {
    /// <summary>当前这一局的标签。</summary>
    public static string Tag { get; private set; }

    /// <summary>本场是否已出了结果。
    /// 读一次就清（ConsumeJson），避免两处都读到。</summary>
    public static bool Ended { get; private set; }

    public static bool IsWin { get; private set; }
    /// <summary>
    /// Stays true from MarkStart until Fill records the real value.
    /// </summary>
    public static bool IsAlive { get; private set; }

    /// <summary>本场的经验/金币；服务端结算后以服务端的数为准。</summary>
    public static int Exp { get; private set; }
    public static int Gold { get; private set; }

    /// <summary>本场掉落文本：物品 key + 数量（getItem.num），条目用 `|` 隔开。</summary>
    public static string DropsText { get; private set; } = "";

    /// <summary>一局开始时清零。</summary>
    public static void MarkStart(string tag) {
        Tag = tag ?? "";
        _fromServer = false;
        Ended = false;
        IsWin = false;
        IsAlive = true;
        Exp = 0;
        Gold = 0;
        DropsText = "";
    }

    /// <summary>记下本场结果。</summary>
    public static void Fill(bool isAlive, bool isWin) {
        Ended = true;
        IsAlive = isAlive;
        IsWin = isWin;
        // 若服务端结算已就绪，exp/gold 不再取本地值。
        if (!_fromServer) {
            // Local values come from BattleParam at the moment Fill runs.
            Exp = BattleParam.exp;
            Gold = BattleParam.gold;
        }
        // After a server override, drops are rebuilt locally only if the server text was empty.
        if (!_fromServer || string.IsNullOrEmpty(DropsText)) DropsText = BuildDropsText();
        UnityEngine.Debug.Log($"[BattleResult] 本场结束 tag={Tag} 胜={isWin} 存活={isAlive} exp={Exp} gold={Gold} 掉落={(string.IsNullOrEmpty(DropsText) ? "无" : DropsText)}");
    }

    /// <summary>服务端是否已给本局出过结果。</summary>
    static bool _fromServer;

    /// <summary>用服务端给的结果改写本场结果；服务端未给掉落文本时保留原值。</summary>
    public static void OverrideFromServer(int exp, int gold, string dropsText) {
        _fromServer = true;
        // Zero or negative values become 0, for example -5 gives 0.
        Exp = exp > 0 ? exp : 0;
        Gold = gold > 0 ? gold : 0;
        if (!string.IsNullOrEmpty(dropsText)) DropsText = dropsText;
        UnityEngine.Debug.Log($"[BattleResult] 已按**服务端结算**改写本场结果：exp={Exp} gold={Gold} 掉落={(string.IsNullOrEmpty(DropsText) ? "无" : DropsText)}");
    }

    /// <summary>物品 key + `,` + 数量，条目用 `|` 隔开。</summary>
    static string BuildDropsText() {
        try {
            // For getItems {sword: num 2, potion: num 5} the text is "sword,2|potion,5"; null
            // entries are skipped without a separator, and any exception yields "".
            if (BattleParam.getItems == null || BattleParam.getItems.Count == 0) return "";
            var sb = new StringBuilder();
            foreach (var kv in BattleParam.getItems) {
                if (kv.Value == null) continue;
                // kv.Key 为物品 key；num 为数量
                if (sb.Length > 0) sb.Append('|');
                sb.Append(kv.Key).Append(',').Append(kv.Value.num);
            }
            return sb.ToString();
        } catch { return ""; }
    }

    /// <summary>读取当前结果（不清零，方便二次取读）。</summary>
    public static string PeekJson() {
        // exp and gold are written as raw numbers; tag and drops go through Esc.
        return "{"
            + "\"ended\":" + (Ended ? "true" : "false") + ","
            + "\"tag\":\"" + Esc(Tag) + "\","
            + "\"isWin\":" + (IsWin ? "true" : "false") + ","
            + "\"isAlive\":" + (IsAlive ? "true" : "false") + ","
            + "\"exp\":" + Exp + ","
            + "\"gold\":" + Gold + ","
            + "\"drops\":\"" + Esc(DropsText) + "\""
        + "}";
    }

    /// <summary>取走并清零（供钩子）。</summary>
    public static string ConsumeJson() {
        var j = PeekJson();
        // Only Ended and Tag are reset; a later PeekJson still shows the old win, exp, gold and
        // drops, with ended false.
        if (Ended) { Ended = false; Tag = ""; }
        return j;
    }

    static string Esc(string s) {
        if (string.IsNullOrEmpty(s)) return "";
        // Only backslashes and double quotes are escaped, for example a"b becomes a\"b.
        return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
