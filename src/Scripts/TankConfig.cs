using UnityEngine;

public class TankConfig : MonoBehaviour
{

    public string id;
    public TankCEType tankCEType;
    public TankRace tankRace;

    public Sprite[] spriteArrUp = default;
    public Sprite[] spriteArrDown = default;
    public Sprite[] spriteArrLeft = default;
    public Sprite[] spriteArrRight = default;

    public Sprite lookLine;
    /// <summary>展示图片</summary>
    public Sprite lookChu;

    public int def = 15;
    public int defUpgradeMaxLevel = 20;
    public int repairValue = 3000;

    public float weight = 0.08f;//一步的耗量 AP消耗
    public int initItemMax = 6;//初始化笨器上限
    public int initAmmoMax = 6;//初始化笨器装弹上限

    /// <summary>改装选项 弹药容量上限</summary>
    public int ammoUpgradeTotalMax = 32;

    /// <summary>炮孔位類型</summary>
    public TankWeaponType[] tankWeaponTypes = new TankWeaponType[5];

    /// <summary>炮孔的上限 配置</summary>
    public TankHoleLimit[] tankHoleLimits = new TankHoleLimit[5];

    /// <summary>炮孔的上限 数量</summary>
    public int tankHoleMax = 5;

    /// <summary>炮台的id</summary>
    public string[] holes = new string[5];

    /// <summary>炮台词条星级</summary>
    public int[] holesAffixStar = new int[5];

    //----------------- CPU及引擎的词条配置 : start ------------
    /// <summary>CPU 配置的词条</summary>
    public string[] computer = new string[2];

    /// <summary>引擎 配置的词条</summary>
    public string[] engine = new string[2];

    /// <summary>Each affix star adds +2.5% to engine weight.</summary>
    internal const float EngineLoadRatePerStar = 0.025f;

    /// <summary>Maps an engine load affix to the chassis race it applies to.</summary>
    internal static System.Nullable<TankRace> GetEngineLoadAffixRace(string affixId)
    {
        // Affix ids other than these three map to null, and GetAffixWeight then returns the weight
        // unchanged.
        if (affixId == BuffID.affix_kongjiang) return TankRace.Airborne;
        if (affixId == BuffID.affix_lunshi) return TankRace.Wheeled;
        if (affixId == BuffID.affix_zhuangjia) return TankRace.Armored;
        return null;
    }

    /// <summary>Applies the advance engine load to Airborne, Wheeled, and Armored chassis.</summary>
    internal static float GetAffixWeight(string dipanId, float value, string affixId, int affixStar)
    {
        var race = GetEngineLoadAffixRace(affixId);
        // The weight also stays unchanged when the chassis config is not found, because the null
        // race never equals the affix race.
        if (race == null || DataUtil.GetTankConfigSafe(dipanId)?.tankRace != race.Value) return value;
        // For example, 0.08 at 4 stars gives 0.08 * (1 + 4 * 0.025) = 0.088.
        return value * (1f + affixStar * EngineLoadRatePerStar);
    }
    //----------------- CPU及引擎的词条配置 :  end  ------------

    /// <summary>当前 SpriteRenderer 的图片</summary>
    internal Sprite GetLookColor()
    {
        // This needs a SpriteRenderer on the same GameObject, or reading sprite throws.
        return this.gameObject.GetComponent<SpriteRenderer>().sprite;
    }

}

/// <summary>炮孔的上限配置</summary>
[System.Serializable]
public class TankHoleLimit
{
    public bool main;
    public bool second;
    public bool special;
}
