/// <summary>
/// Task identifiers as strings, each the same text as its field name, the Chinese identifiers
/// included, which C# accepts as names.
/// </summary>
public class TaskID
{
    static internal readonly string test1 = "test1";
    static internal readonly string test2 = "test2";

    // 主线
    static internal readonly string MQ001 = "MQ001";
    /// <summary>
    /// SQ001 sits among the MQ entries under the main-line heading but keeps its own prefix.
    /// </summary>
    static internal readonly string SQ001 = "SQ001";
    static internal readonly string MQ002 = "MQ002";
    static internal readonly string MQ003 = "MQ003";
    static internal readonly string MQ004 = "MQ004";
    // 支线 感冒的男朋友
    static internal readonly string 支线感冒的男朋友 = "支线感冒的男朋友";
    // 支线 滑溜溜特饮
    static internal readonly string 支线滑溜溜特饮 = "支线滑溜溜特饮";
    // 支线 花蜜业务
    static internal readonly string 支线花蜜业务 = "支线花蜜业务";
    // 支线 锄禾日当午
    static internal readonly string 支线锄禾日当午 = "支线锄禾日当午";
    // 支线 勤劳的标本
    static internal readonly string 支线勤劳的标本 = "支线勤劳的标本";
    // 支线 美味章鱼烧
    static internal readonly string 支线美味章鱼烧 = "支线美味章鱼烧";
}
