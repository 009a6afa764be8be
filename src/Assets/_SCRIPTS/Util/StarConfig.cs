/*
 * Holds the shared star-grade tables: a per-star color list for names, a rainbow palette for the
 * top grade, and per-level HP, attack and defense multiplier tables for monsters. Every table
 * lives in a static field that the Apply and Set methods can replace at runtime, so
 * ProfileGearText, HexOf and the Factor methods read whatever table is current at call time.
 * ApplyQualityColorsCsv also lowers MaxStar to fit a shorter color list, which keeps rainbow
 * checks made against MaxStar inside the table.
 */
using UnityEngine;

/// <summary>
/// 全游戏星级系统的数值 / 颜色中枢（依据《玩家指引》「星级」总附录 + 《通用数值公式》§6 怪物星级系数）。
/// 装备 / 服装 / 装甲 / 副武装 / 防卫武器 共用同一套表：满级 10★，10★ 为彩虹色，色值来自 ConstantSet.TEXT_COLOR_QUALITY。
/// 怪物不共用该表、各自有独立的 3 星上限与加成（见 StarUtil.SetMonsterStarLevel）。
/// </summary>
public static class StarConfig
{
    // —— 总附录基线（公式表外缺省用它兜底）——
    public const int DefaultMaxStar = 10;        // 装备/服装等满级星级
    public const int DefaultLegendMaxLevel = 3;  // 怪物传说上限（3星）

    /// <summary>
    /// 按星级把名字整段着色（shared_1.2 约定）。
    /// 0-5★（含）：纯色 = TEXT_COLOR_QUALITY[star]。
    /// 6★ 起一律加粗：纯色 + &lt;b&gt;；色表末档及以上彩虹加粗。
    /// </summary>
    public static string ProfileGearText(string value, int star)
    {
        // Null or empty input is returned as is, with no tags added.
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        string[] colors = _colors;
        // The rainbow threshold is the last index of the current color table, not MaxStar. With an
        // 11-entry table, star 10 and above go rainbow; with a 1-entry table every star does.
        if (star >= colors.Length - 1)
        {
            // Each character gets its own color tag, cycling through the palette by index, and the
            // whole run sits in one bold tag. A 9-character name with 6 palette colors reuses
            // colors 0 to 2 for characters 6 to 8.
            System.Text.StringBuilder rb = new System.Text.StringBuilder("<b>");
            for (int i = 0; i < value.Length; i++)
            {
                rb.Append("<color=").Append(_rainbow[i % _rainbow.Length])
                  .Append('>').Append(value[i]).Append("</color>");
            }
            return rb.Append("</b>").ToString();
        }
        // Below the threshold a negative star is clamped to index 0, so stars 0 to Length-2 each
        // map to their own entry.
        string pure = "<color=" + colors[System.Math.Max(0, star)] + ">" + value + "</color>";
        // Stars 6 and up are bolded; for example star 7 on an 11-entry table yields
        // <b><color=colors[7]>name</color></b>.
        return star >= 6 ? "<b>" + pure + "</b>" : pure;
    }

    // —— 色表（可被热覆盖）——
    //    默认值 = ConstantSet.TEXT_COLOR_QUALITY 的拷贝。
    private static string[] _colors = BuildDefaultColors();
    /// <summary>
    /// Copies entry by entry, so edits made through Colors never touch the ConstantSet array.
    /// </summary>
    private static string[] BuildDefaultColors()
    {
        string[] src = ConstantSet.TEXT_COLOR_QUALITY;
        string[] copy = new string[src.Length];
        for (int i = 0; i < src.Length; i++) { copy[i] = src[i]; }
        return copy;
    }

    /// <summary>读取色表（只读引用；数组本体可被热覆盖）。</summary>
    public static string[] Colors
    {
        // Returns the live array itself, so element edits by callers change what HexOf and
        // ProfileGearText produce.
        get { return _colors; }
    }

    /// <summary>读取彩虹色表（只读引用；可被热覆盖）。</summary>
    public static string[] Rainbow
    {
        get { return _rainbow; }
    }
    /// <summary>
    /// Declared before _rainbow because static initializers run in textual order, and _rainbow
    /// clones this array during class initialization.
    /// </summary>
    private static readonly string[] DefaultRainbow = new string[]
    {
        "#FF4646"  // 红
        ,"#FF8A00" // 橙
        ,"#FFC02E" // 黄
        ,"#3DDC5A" // 绿
        ,"#00E5FF" // 青
        ,"#B266FF" // 紫
    };
    /// <summary>
    /// A clone, so writes through the Rainbow getter never alter DefaultRainbow.
    /// </summary>
    private static string[] _rainbow = (string[])DefaultRainbow.Clone();

    /// <summary>满级星级（配色上限）；默认 10★。</summary>
    public static int MaxStar = 10;

    /// <summary>怪物传说上限（3 星封顶）。</summary>
    public static int LegendMaxLevel = 3;

    // —— 怪物星级系数（《通用数值公式》§6 怪物星级系数表）——
    //    档 0 = 1.0（不强化）。
    private static float[] _hpFactor = { 0f, 3f, 6f, 10f, 15f, 21f, 28f, 36f, 45f, 55f, 66f };
    private static float[] _atkFactor = { 0f, 2f, 3f, 5f, 7f, 9f, 12f, 15f, 19f, 23f, 28f };
    private static float[] _defFactor = { 0f, 1.2f, 1.5f, 2f, 2.5f, 3f, 3.6f, 4.3f, 5f, 6f, 7f };

    /// <summary>
    /// Replaces each factor table independently. A null array, or one with fewer than 2 entries,
    /// leaves that table unchanged, because FactorOf never reads index 0 and level 1 needs index 1.
    /// Arrays are stored by reference, so later changes to the caller's array show up in lookups.
    /// </summary>
    public static void SetLegendFactors(float[] hp, float[] atk, float[] def)
    {
        if (hp != null && hp.Length > 1) { _hpFactor = hp; }
        if (atk != null && atk.Length > 1) { _atkFactor = atk; }
        if (def != null && def.Length > 1) { _defFactor = def; }
    }

    // —— 热覆盖接口（颜色档 + 彩虹色）——
    //   统一做防御：解不出来就不动（返回 0），避免上游格式问题把色值抹掉。
    //   解析规则：按 ',' 分割 → 去前后空白 → 缺 '#' 自动补。空段丢弃。
    public static int ApplyQualityColorsCsv(string csv)
    {
        System.Collections.Generic.List<string> parsed = ParseCsv(csv);
        // An empty or all-blank CSV returns 0 and keeps the current table.
        if (parsed.Count == 0) { return 0; }
        _colors = parsed.ToArray();
        // MaxStar is only lowered, never raised. An 8-entry list caps it at 7, which keeps
        // GetQualityColorText's rainbow check within the table, while a longer list leaves MaxStar
        // as it was.
        if (MaxStar > _colors.Length - 1) { MaxStar = _colors.Length - 1; }
        return _colors.Length;
    }
    public static int ApplyRainbowCsv(string csv)
    {
        System.Collections.Generic.List<string> parsed = ParseCsv(csv);
        if (parsed.Count == 0) { return 0; }
        _rainbow = parsed.ToArray();
        return _rainbow.Length;
    }
    /// <summary>
    /// Splits on commas, trims each piece, drops blank pieces and adds a leading '#' where it is
    /// missing. For example "a1, ,#b2" becomes ["#a1", "#b2"], and null or empty input yields an
    /// empty list.
    /// </summary>
    private static System.Collections.Generic.List<string> ParseCsv(string csv)
    {
        System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
        if (string.IsNullOrEmpty(csv)) { return list; }
        string[] parts = csv.Split(',');
        foreach (string p in parts)
        {
            string x = p == null ? "" : p.Trim();
            if (x.Length == 0) { continue; }
            if (!x.StartsWith("#")) { x = "#" + x; }
            list.Add(x);
        }
        return list;
    }

    /// <summary>
    /// 取某档的色值（clamp 到表内）。0★=普通色值... MaxStar★=彩色。
    /// </summary>
    public static string HexOf(int star)
    {
        // Out-of-range stars clamp to the ends: -3 reads entry 0, and with 11 entries, 15 reads
        // entry 10.
        if (star < 0) { star = 0; }
        if (star >= _colors.Length) { star = _colors.Length - 1; }
        return _colors[star];
    }

    /// <summary>怪物已定型档 → HP 倍率。level 超表则从末档起逐档×1.25。</summary>
    public static float HpFactor(int legendLevel) { return FactorOf(_hpFactor, legendLevel); }
    public static float AtkFactor(int legendLevel) { return FactorOf(_atkFactor, legendLevel); }
    public static float DefFactor(int legendLevel) { return FactorOf(_defFactor, legendLevel); }

    /// <summary>超表增幅：每超一档 ×1.25。</summary>
    private const float OverTableGrowth = 1.25f;

    /// <summary>
    /// Levels at or below 0 return 1 without reading the table, so entry 0 is only a placeholder.
    /// Inside the table, the entry is returned directly.
    /// </summary>
    private static float FactorOf(float[] table, int legendLevel)
    {
        if (legendLevel <= 0) { return 1f; }
        if (legendLevel < table.Length) { return table[legendLevel]; }
        // 超表：从末档继续乘
        float last = table[table.Length - 1];
        // Past the table, the last entry is multiplied by 1.25 once per extra level. With the
        // 11-entry HP table, level 11 gives 66 × 1.25 = 82.5 and level 12 gives 103.125.
        for (int i = table.Length; i <= legendLevel; i++)
        {
            last *= OverTableGrowth;
        }
        return last;
    }

    /// <summary>
    /// Builds a one-line summary of the two table sizes and the two caps.
    /// </summary>
    public static string Describe()
    {
        return "色表档数=" + _colors.Length + " 彩虹色数=" + _rainbow.Length
            + " 配色上限=" + MaxStar + " 怪物星级上限=" + LegendMaxLevel;
    }
}
