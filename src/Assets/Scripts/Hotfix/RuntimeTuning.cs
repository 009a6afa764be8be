/// <summary>
/// Holds process-wide tuning values as mutable static fields, several of them paired with an
/// Enabled flag that decides whether the value overrides default behaviour. ClampSaveToMaxLevel
/// applies the level cap to a save, and Describe reports every value as one status line, read at
/// call time.
/// </summary>
public static class RuntimeTuning {
    // ---------------- 1. 遇敌 / 读秒 / 系数 ----------------
    public static float EncounterRateScale = 1f;
    public static bool EncounterRateScaleEnabled = false;

    // ---------------- 2. 等级上限 ----------------
    public static int MaxLevel = 40;
    public static bool MaxLevelEnabled = true;

    // ---------------- 3.+4. 出招窗口 / 完全离线超时关闭 ----------------
    public static float BattleCommandTimeoutSec = 40f;
    public static bool BattleCommandTimeoutSecEnabled = true;
    public static bool SoloNoTimeoutEnabled = true;
    public static int AutoTakeoverStreak = 3;
    public static int LegendChallengeDailyLimit = 200;
    /// <summary>
    /// Set to 0 here, which Describe shows as no daily limit.
    /// </summary>
    public static int LianzhanDailyLimit = 0;
    public static bool GarvimexBanTeam = true;
    public static int LianzhanRewardLegend = 1000;
    /// <summary>当前玩家是否处于组队状态。</summary>
    public static bool InTeamNow;

    // ---------------- 5. 同战斗可靠性层 ----------------
    public static bool ReliableFramesEnabled = true;
    public static int ResendWindowFrames = 16;
    public static int ResendMaxPerBattle = 8;

    // ---------------- 6. 队列滞后告警阈值 ----------------
    public static int QueueWarnDepth = 8;

    // ---------------- 7. 追赶倍速 ----------------
    public static float CatchUpSpeed = 2f;
    public static bool CatchUpEnabled = false;

    // ======== 2. 等级上限执行入口 ========
    // 超过上限的角色等级夹到上限，达到上限的角色 exp 再夹到满级经验值。

    /// <summary>等级上限对应的满级经验值。</summary>
    public static int MaxLevelExpCap {
        get {
            // Caps at or below 1 give 0; otherwise the result is the experience limit of the level
            // below the cap, so a cap of 40 uses GetExpMax(39).
            int cap = MaxLevel;
            return cap <= 1 ? 0 : DataUtil.GetExpMax(cap - 1);
        }
    }

    /// <summary>把存档中超出等级上限的角色夹回上限。</summary>
    public static void ClampSaveToMaxLevel(SavePlayer sp) {
        // Does nothing while the cap is disabled or the save has no actor list; null actors are
        // skipped.
        if (!MaxLevelEnabled) return;
        if (sp == null || sp.actors == null) return;
        int cap = MaxLevel;
        int expCap = MaxLevelExpCap;
        for (int i = 0; i < sp.actors.Count; i++) {
            ActorStat actor = sp.actors[i];
            if (actor == null) continue;
            // Level is clamped first so the exp test sees the new level: an actor at 45 becomes 40
            // and then has exp cut to MaxLevelExpCap.
            if (actor.level > cap) actor.level = cap;
            if (actor.level >= cap && actor.exp > expCap) actor.exp = expCap;
        }
    }

    // ======== 介绍页 ========

    /// <summary>当前各参数取值的实时摘要。</summary>
    public static string Describe() {
        string s1 = EncounterRateScaleEnabled
            ? "遇敌倍率×" + EncounterRateScale.ToString("0.###") + "（启用中）"
            : "遇敌倍率=原版（未启用覆盖）";
        string s2 = MaxLevelEnabled
            ? "等级上限=" + MaxLevel + " 级"
            : "等级上限=原版（未启用覆盖）";
        string s3 = BattleCommandTimeoutSecEnabled
            ? "出招窗口=" + BattleCommandTimeoutSec.ToString("0.#") + "s"
            : "出招窗口=包内默认";
        // SoloNoTimeoutEnabled being true shows the solo countdown as off.
        string s4 = SoloNoTimeoutEnabled ? "单人读秒=关" : "单人读秒=开";
        string s5 = "托管阈值=" + AutoTakeoverStreak + " 次";
        string s6 = ReliableFramesEnabled
            ? "同战可靠性层=开（窗口" + ResendWindowFrames + " 配额" + ResendMaxPerBattle + "）"
            : "同战可靠性层=关";
        string s7 = CatchUpEnabled
            ? "追赶=" + CatchUpSpeed.ToString("0.#") + "×（水位" + QueueWarnDepth + "）"
            : "追赶=关";
        string scenario = " ｜ 每日次数：随机传说=" + DailyLimitText(LegendChallengeDailyLimit)
            + " 连战=" + DailyLimitText(LianzhanDailyLimit)
            + " ｜ 组队禁止挑战=" + (GarvimexBanTeam ? "开" : "关")
            + "（当前" + (InTeamNow ? "已组队" : "未组队") + "）"
            + "连战通关=" + LianzhanRewardLegend + " 因子";
        return s1 + " ｜ " + s2 + " ｜ " + s3 + " ｜ " + s4 + " ｜ " + s5 + " ｜ " + s6 + " ｜ " + s7 + scenario;
    }

    /// <summary>
    /// Formats a daily limit: 200 prints as 200 次, and 0 or below as 不限.
    /// </summary>
    private static string DailyLimitText(int limit) {
        return limit <= 0 ? "不限" : limit + " 次";
    }
}
