/// <summary>
/// 战斗流程的根状态：记录当前处于哪个战斗阶段（一次伤害结算收尾后回到 BattleTurnStart）。
/// 纯数据单例，不挂在场景上，任何时候 GetInstance 都有值。
/// </summary>
public class BattleRoot
{
    private static BattleRoot instance;

    internal BattleStatus bs = BattleStatus.None;

    internal static BattleRoot GetInstance()
    {
        if (instance == null)
        {
            instance = new BattleRoot();
        }
        return instance;
    }
}

/// <summary>战斗阶段。</summary>
public enum BattleStatus
{
    None,
    BattleTurnStart
}
