/// <summary>
/// Holds the enums for battle commands and their menu pages, event kinds, damage and property
/// types, skills, buffs, battler sides and kinds, and the modes in which item, tank and list panels
/// open. Members without explicit values count up from 0 in declaration order. Inserting or
/// reordering a member therefore shifts every later value wherever these are stored as numbers.
/// </summary>
public enum BattleCommanType
{
    HumanWeapon,
    TankWeapon,
    TankFeature,
    HumanSkill,
    HumanItem,
    Fangyu,
    Yanhu,
    Escape,
    TankAmmo,
    Idel,
    TankComputer
}

public enum BattleCommandPanelType
{
    Atk,
    Skill,
    Item,
    Other,
    Escape,
    Ammo,
    SecondTankWeapon,
    SecondBattleItem
}

public enum BattleCommandSecondMenuType
{
    None,
    TankWeapon,
    BattleItem
}

public enum BattleEventKind
{
    /// <summary>
    /// Numbering starts at 1, so Heal is 2 and Shot is 11, and default(BattleEventKind), value 0,
    /// names no member.
    /// </summary>
    Damage = 1,
    Heal,
    Miss,
    Buff,
    Death,
    Summon,
    Escape,
    Auto,
    Window,
    Act,
    Shot
}

/// <summary>
/// Normal through Laser take 0 to 6, the same names and values as AttackProperty, and Heal adds 7,
/// so a cast from AttackProperty keeps the name.
/// </summary>
public enum DamageType
{
    Normal,
    Fire,
    Ice,
    Electricity,
    Sound,
    Gas,
    Laser,
    Heal
}

public enum PropertyType
{
    HP,
    ATK,
    DEF
}

public enum SkillType
{
    Move,
    Tank,
    Repair,
    Human,
    Auto,
    Recover
}

public enum BattlerTeam
{
    Player,
    Enemy,
}
public enum BattlerType
{
    Creature,//生物
    Mechanical,//机械
    CreatureAndMechanical,//生物兼机械
    Tank,//战车
}
/// <summary>
/// None is 1 here, so an unset BuffRemoveType field defaults to BigTurnEnd.
/// </summary>
public enum BuffRemoveType
{ 
    BigTurnEnd,
    None
}
public enum BuffType
{ 
     None,
     GoodBuff,
     BadBuff
}
public enum BuffOriginType
{ 
    Normal,
    Equip,
    Skill
}
public enum SkillRenderType
{
    Normal,//可用
    NotNow,//不可用
    TimesOut,//次数用完
}

public enum SkillUseLimit
{
    None,
    Move,
    Battle,
    Any
}
/// <summary>
/// None sits at 2, so default(CompareType) is HumanWeapon rather than None.
/// </summary>
public enum CompareType
{
    HumanWeapon,
    HumanFangju,
    None,
    TankWeapon,
    TankComputer,
    TankEngine
}

public enum UpdownBtnType
{
    AllDown,
    AllUp,
    OK
}

public enum TankSelectPanelOpenType
{
    UseArmor,
    GiveItem,
    WarehouseLoadPanel,
    Shila
}


/// <summary>
/// 物品详情面板打开类型
/// </summary>
public enum ItemDetailPanelOpenType
{
    HumanItemList,
    TankItemList,
    HumanEquip,
    HumanToEquipFangju,
    HumanToEquipWeapon,
    TankEquip ,
    TankToEquipWeapon ,
    TankToEquipCE,
    WarehouseSavePanel,
    WarehouseLoadPanel,
    TankItemSellPanel,
    HumanShopBuyPanel,
    TankShopBuyPanel,
    HumanItemSellPanel,
    TankAmmoBuyPanel,
    LegendDecomposePanel,
    LegendSmithPanel,
    LegendComposePanel,
    TankEquipListPanel,
    TankAmmoSellPanel
}
public enum HumanItemSellType
{
    Normal,
    Recover,
    Battle,
    Equip
}
public enum ItemLsitOpenType
{
    BaoguoItem,
    BaoguoRecover,
    BaoguoBattle,
    BaoguoEquip
}

public enum ItemMenuPanelOpenType
{
    HumanItemList,
    TankItemList,
    TankEquipPanel
}

public enum EnemyLsitOpenType
{
    Liewudeqixi,
    Youdi
}
public enum RepairListOpenType
{
    Posunxiuli
}
public enum TankEquipListPanelOpenType
{
    Engine
}
public enum TankItemSellType
{
 Warehouse,
 TankItem
}
