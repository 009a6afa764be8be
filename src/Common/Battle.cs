/// <summary>
/// 战斗事件：一条可写入事件日志、可回放的记录。
/// </summary>
public struct BattleEvent
{
    public BattleEventKind kind;
    public int turn;
    public string fromUnit;
    public string toUnit;
    public int value;
    public int hpAfter;
    /// <summary>
    /// Nullable, so an event can leave armor unset.
    /// </summary>
    public int? armorAfter;
    public string[] shotTargets;
    public bool isCrit;
    public bool isShieldBroken;
    public bool isPartBreak;
    public string note;
    public int actionKind;
    public string actionId;

    /// <summary>kind|turn|from|to|value|hpAfter|标记（暴击 C / 破盾 S / 部位破坏 P，无则 -）</summary>
    public string ToLine()
    {
        // Example: kind 3, turn 2, from "a", to "b", value 10, hpAfter 5, crit only gives
        // "3|2|a|b|10|5|C--". Armor, shot targets, note and action fields are left out of the
        // line.
        return (int)kind + "|" + turn + "|" + fromUnit + "|" + toUnit + "|" + value + "|" + hpAfter + "|" + (isCrit ? "C" : "-") + (isShieldBroken ? "S" : "-") + (isPartBreak ? "P" : "-");
    }
}
