/// <summary>
/// Carries a damage outcome between two string-named units: hit flags, final amount, pending heal,
/// and two DamageType fields.
/// </summary>
public struct DamageResult
{
    public string fromUnit;
    public string toUnit;
    public bool isMiss;
    public bool isCrit;
    public bool isShieldBroken;
    public bool isSuperCritical;
    public bool forcePartBreak;
    public int finalDamage;
    public int healPending;
    public DamageType damageType;
    public DamageType originType;
}
