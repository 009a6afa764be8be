/// <summary>
/// 攻击属性
/// </summary>
public enum AttackProperty
{
    /// <summary>
    /// The order and values match the first seven members of DamageType.
    /// </summary>
    Normal,
    Fire,
    Ice,
    Electricity,
    Sound,
    Gas,
    Laser,
}
//战车武器射击范围
public enum AttackRange
{
    /// <summary>
    /// SingleEnemy through ThroughEnemy target enemies, and Self through AllFriend target the
    /// user's side.
    /// </summary>
    SingleEnemy,//单体敌人
    AllEnemy,//全体敌人
    SectorEnemy,//扇形敌人
    CircleEnemy,//圆形敌人
    ThroughEnemy,//直线敌人
    Self,//自己
    SingleFriend,//队友
    AllFriend,//所有队友
}
