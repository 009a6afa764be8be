/// <summary>
/// 战斗脚本用的常量与枚举汇总：Buff 编号、阵营、攻击范围集中在一处引用。
/// </summary>
public static class ConstEnumCompose
{
    // Buff 编号（沿用 BuffID 的全部常量）
    public class BuffID : global::BuffID
    {
    }

    // 阵营
    public static class Team
    {
        public const BattlerTeam Enemy = BattlerTeam.Enemy;
    }

    // 攻击范围
    public static class AttackRange
    {
        public const global::AttackRange SingleEnemy = global::AttackRange.SingleEnemy;
    }
}
