/// <summary>
/// Enumerates tank CE kinds, equipment condition, tank classes and weapon slots; TankWeaponType
/// None is 0.
/// </summary>
public enum TankCEType
{
    CE,
    CEE,
    CCE
}

public enum TankEquipSituation
{
    OK,
    Injure,
    Broken
}

public enum TankRace
{
    Airborne,
    Wheeled,
    Armored,
    Light,
    Medium,
    Heavy,
    Biochemical
}

public enum TankWeaponType
{
    None,
    Main,
    Second,
    Special
}
