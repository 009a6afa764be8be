using UnityEngine;

public class ConstantSet
{
    // 存档版本
    // 人物最高级
    internal static readonly int SAVE_VERSION_LIMIT = 12;
    internal static readonly int MAX_ACTOR_LEVEL = 99;
    /// <summary>
    /// Used by ConveyerAnim as the minimum time between sprite steps. At 0.017 s that is about 59
    /// steps a second, and never more than one per frame.
    /// </summary>
    public static readonly float deltaTime = 0.017f;
    public static readonly Color selectedRed = new Color(0.86f, 0.31f, 0f);
    public static readonly string TEXT_COLOR_GREEN_TANKSIDUATION = "#96F0B4";
    public static readonly string TEXT_COLOR_YELLOW_TANKSIDUATION = "#ffa000";
    public static readonly string TEXT_COLOR_RED_TANKSIDUATION = "#dc0000";

    // 0：原文字颜色 FFFFFF 白色
	// 1：STRONG1 3DDC5A 草绿
	// 2：STRONG2 3FA9FF 亮蓝
	// 3：STRONG3 A855F7 紫色
	// 4：STRONG4 FFC02E 金黄
	// 5：STRONG5 FF7EB6 粉红
	// 6：STRONG6 FF3FB4 玫红
	// 7：STRONG7 FF8A00 橙红
	// 8：STRONG8 00E5FF 电蓝
	// 9：STRONG9 C77DFF 亮紫
	// 10：STRONG10 FF4646 朱红
	public static readonly string TEXT_COLOR_GREEN_NAMEPAGE = "#a0e646";
	public static readonly string TEXT_COLOR_ZONE_OPEN = "#3DDC5A";
	public static readonly string TEXT_COLOR_ZONE_MAINTENANCE = "#8C8C8C";
    // 品质上限
    public static readonly int QUALITY_MAX_STAR = 10;
    /// <summary>
    /// Indexed by quality star from 0 to QUALITY_MAX_STAR (10), so it holds 11 entries. Raising the
    /// star limit needs another colour here.
    /// </summary>
    public static readonly string[]	TEXT_COLOR_QUALITY = {"#FFFFFF", "#3DDC5A", "#3FA9FF", "#A855F7", "#FFC02E", "#FF7EB6", "#FF3FB4", "#FF8A00", "#00E5FF", "#C77DFF", "#FF4646"};
}
