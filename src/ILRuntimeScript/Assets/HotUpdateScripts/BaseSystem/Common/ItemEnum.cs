/// <summary>
/// Lists item categories, human ones 0 to 11 then tank ones 12 to 19, followed by weapon distance
/// types.
/// </summary>
public enum ItemType
{
    HumanNormal,
    HumanImportant,
    HumanTool,
    HumanRecover,
    HumanBattle,
    HumanWeapon,
    HumanHelmet,
    HumanArmor,
    HumanCloth,
    HumanGlove,
    HumanShoe,
    HumanJewelry,
    TankArmor,
    TankTool,
    TankMain,
    TankSecond,
    TankSpecial,
    TankComputer,
    TankEngine,
    TankAmmo
}

public enum WeaponDistanceType
{
    NearDistance,
    MediumDistance,
    LongDistance,
    AntiAir,
    AntiWater,
    AntiEarth
}
