/// <summary>
/// 联机对局的规则开关。没有打开任何开关时，游戏行为与未联机时一样。
/// </summary>
public static class BattleRules {
    /// <summary>不掉落。</summary>
    public static bool NoDrop;

    /// <summary>不消耗。</summary>
    public static bool NoConsume;

    /// <summary>本场所有参与者处于同一阵营。</summary>
    public static bool Friendly;

    /// <summary>联机约战模式。</summary>
    public static bool PvpMode;

    /// <summary>联机约战里对手那一队的整份 JSON。</summary>
    public static string PvpOppTeamJson;

    /// <summary>对手的账号。</summary>
    public static long PvpOppAccount;

    /// <summary>对手是否已就绪。</summary>
    public static bool PvpOppReady;

    /// <summary>本机是否正处于竞技场对局中。</summary>
    internal static bool LocalArena {
        // Read fresh from HunterArenaPreview.InMatch on each access; nothing is stored here.
        get { return HunterArenaPreview.InMatch; }
    }

    /// <summary>
    /// Resets only NoDrop, NoConsume and Tag; Friendly and the PvP fields are reset by
    /// ClearFriendly.
    /// </summary>
    public static void Clear() {
        NoDrop      = false;
        NoConsume   = false;
        Tag         = "";
    }

    /// <summary>清除阵营与约战相关的状态。</summary>
    public static void ClearFriendly() {
        Friendly         = false;
        PvpMode          = false;
        PvpOppTeamJson   = null;
        PvpOppAccount    = 0;
        PvpOppReady      = false;
    }

    /// <summary>是否有任何一条生效。</summary>
    public static bool Any {
        // Only NoDrop, NoConsume, Friendly and a non-empty Tag count; PvpMode and the opponent
        // fields are not consulted.
        get { return NoDrop || NoConsume || Friendly || !string.IsNullOrEmpty(Tag); }
    }

    /// <summary>给诊断日志用的一行字符串。</summary>
    public static string Describe() {
        return "noDrop=" + (NoDrop ? 1 : 0)
            + "\u0001noConsume=" + (NoConsume ? 1 : 0)
            + "\u0001friendly=" + (Friendly ? 1 : 0)
            + "\u0001tag=" + Tag;
    }

    public static string Tag = "";
}
