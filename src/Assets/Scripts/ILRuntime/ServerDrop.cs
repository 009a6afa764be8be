/*
 * Applies tank affix effects to battle numbers and tracks hit points for a tank's parts. Attack
 * and defense changes read the current turn from BattleManager and cap how many turns they count.
 * Ammo charge is rolled once per shot by PrepareShot, stored on the BattleCommand, and added to
 * damage later by AmmoDamage. TankEquipHideSp wraps either one item instance or the tank itself
 * and sends situation reads and writes to whichever it wraps, so breakage recorded through it also
 * switches off that item's affix. StringIntConfig is a plain serializable id and count pair.
 */
using UnityEngine;

[System.Serializable]
public class StringIntConfig
{
    public string id;
    public int num;
}

public static class TankChargeAffixes
{
    /// <summary>
    /// The attack bonus counts at most this many turns, so four stars at turn 5 still count only 3
    /// turns, giving +12%.
    /// </summary>
    const int AttackChargeRounds = 3;
    /// <summary>
    /// The defense drop counts at most this many turns at 3% each, so the loss stops growing at
    /// 30%.
    /// </summary>
    const int DefenseDropRounds = 10;
    /// <summary>
    /// The current turn from BattleManager, clamped to at least 0, and 0 when there is no manager.
    /// </summary>
    static int Round
    {
        get
        {
            var m = BattleManager.GetInstance();
            return m == null ? 0 : Mathf.Max(0, m.turnNum);
        }
    }
    /// <summary>
    /// An affix counts only with the matching id, at least one star, and a part that is not Broken.
    /// </summary>
    static bool Equipped(ItemInstance item, string affix)
    {
        return item != null && item.affixId == affix && item.affixStar > 0 && item.tankSituation != TankEquipSituation.Broken;
    }
    /// <summary>
    /// Sums the stars of affix_xuli on engine items. The result is zero for actors outside
    /// UsesActorBattleRules or without a tankStat.
    /// </summary>
    static int EngineStars(Battler actor)
    {
        if (actor == null || !actor.UsesActorBattleRules || actor.tankStat == null) return 0;
        int total = 0;
        foreach (var item in actor.tankStat.engine)
            if (Equipped(item, "affix_xuli")) total += item.affixStar;
        return total;
    }
    /// <summary>
    /// Only tank main, second, special and ammo item types get the bonus. The product is computed
    /// in long and clamped to int.MaxValue. Example: attack 200 with 4 stars at turn 5 gives 200 *
    /// (100 + 4 * 3) / 100 = 224.
    /// </summary>
    internal static int WeaponAttack(int attack, BattleCommand command)
    {
        if (command == null || command.itemInstance == null) return attack;
        var type = command.itemInstance.itemType;
        if (type != ItemType.TankMain && type != ItemType.TankSecond
            && type != ItemType.TankSpecial && type != ItemType.TankAmmo) return attack;
        int stars = EngineStars(command.user);
        return (int)System.Math.Min(int.MaxValue,
            (long)attack * (100 + stars * System.Math.Min(Round, AttackChargeRounds)) / 100L);
    }
    /// <summary>
    /// Any engine star at all triggers the drop, and the star count does not change its size.
    /// Example: defense 100 at turn 4 gives 100 * 88 / 100 = 88; from turn 10 on it stays at 70.
    /// </summary>
    internal static int ChassisDefense(int defense, Battler actor)
    {
        if (EngineStars(actor) == 0) return defense;
        return (int)((long)defense * (100 - 3 * System.Math.Min(Round, DefenseDropRounds)) / 100L);
    }
    /// <summary>
    /// Applies only to player-team actors. Stars of affix_tanxu on computer items give 55% at one
    /// star and 5% more per star, capped at 100% from ten stars.
    /// </summary>
    internal static float AmmoChance(Battler actor)
    {
        if (actor == null || actor.battlerTeam != BattlerTeam.Player || actor.tankStat == null) return 0f;
        int stars = 0;
        foreach (var item in actor.tankStat.computer)
            if (Equipped(item, "affix_tanxu")) stars += item.affixStar;
        return stars == 0 ? 0f : Mathf.Min(1f, (50 + 5 * stars) / 100f);
    }
    /// <summary>
    /// The command must not be null. The charge is cleared on every call, then rolled once for main
    /// guns with ammo left; a hit stores twice the ammo count as a percent, so 7 rounds give 14.
    /// </summary>
    internal static void PrepareShot(BattleCommand command)
    {
        command.ammoChargePercent = 0;
        var item = command.itemInstance;
        if (item == null || item.itemType != ItemType.TankMain || item.ammoNum <= 0) return;
        float chance = AmmoChance(command.user);
        if (chance > 0f && Random.value < chance)
            command.ammoChargePercent = item.ammoNum * 2;
    }
    /// <summary>
    /// Adds the stored percent to positive damage and triggers the affix_tanxu combat text. The
    /// result is clamped to int.MaxValue. Example: 100 damage with 14 stored becomes 114.
    /// </summary>
    internal static int AmmoDamage(int damage, BattleCommand command)
    {
        if (damage <= 0 || command == null || command.ammoChargePercent == 0) return damage;
        BattleCombatText.Trigger(command.user, "affix_tanxu");
        return (int)System.Math.Min(int.MaxValue,
            (long)damage * (100L + command.ammoChargePercent) / 100L);
    }
}

[System.Serializable]
public class TankEquipHideSp
{
    /// <summary>
    /// True when the tank-only constructor built this object. Situation reads and writes then go to
    /// tankStat instead of itemInstance.
    /// </summary>
    public bool isDipan;

    /// <summary>
    /// Left null by the tank-only constructor.
    /// </summary>
    public ItemInstance itemInstance;

    public TankStat tankStat;

    /// <summary>
    /// Starts at the full computed hp for a part whose situation is OK, and at 0 otherwise.
    /// </summary>
    public int tehp;

    /// <summary>
    /// Set to the negative of the full hp.
    /// </summary>
    public int tebroken;
    public int preHitTehp = -1;

    public TankEquipHideSp(TankStat tankStat, ItemInstance itemInstance, int tankLevel)
    {
        this.tankStat = tankStat;
        this.itemInstance = itemInstance;
        isDipan = false;
        int engineDef;
        int maxHp;
        // Items missing from item data count as 0 engine defense, so their hp comes from tankLevel
        // alone.
        if (DataUtil.TryGetItemData(itemInstance.id, out _))
            engineDef = itemInstance.GetEngineDef();
        else
            engineDef = 0;
        // Example: engine defense 20, level 10 and scale 2 give 60 hp and tebroken -60. The Max
        // keeps the hp at least 1 even when the scale rounds the product down to 0.
        maxHp = Mathf.Max(1, (int)((engineDef + tankLevel) * BattleTuning.TankPartHpScale));
        tebroken = -maxHp;
        if (itemInstance.tankSituation == TankEquipSituation.OK) tehp = maxHp;
        else tehp = 0;
    }

    public TankEquipHideSp(TankStat tankStat, int tankLevel)
    {
        this.tankStat = tankStat;
        isDipan = true;
        // Uses the same formula with the tank's GetDipanDef and TankDipanHpScale.
        int maxHp = Mathf.Max(1, (int)((tankStat.GetDipanDef() + tankLevel) * BattleTuning.TankDipanHpScale));
        tebroken = -maxHp;
        if (tankStat.tankSituation == TankEquipSituation.OK) tehp = maxHp;
        else tehp = 0;
    }

    internal string GetMsgStr()
    {
        // The suffix depends only on whether the wrapped situation is Broken. The name part uses
        // the tank name plus either a fixed part label or the item name looked up by id.
        string msg = GetTankEquipSituation() == TankEquipSituation.Broken ? "被破坏了" : "受损了";

        string nameStr = StringUtil.GetTankName(tankStat.id);
        if (isDipan)
        {
            return $"{nameStr} 的 底盘 {msg}！";
        }
        else
        {
            string engineNameStr = StringUtil.GetNameById(itemInstance.id);
            return $"{nameStr} 的 {engineNameStr} {msg}！";
        }
    }

    /// <summary>
    /// Reads from the same target that SetTankEquipSituation writes to.
    /// </summary>
    internal TankEquipSituation GetTankEquipSituation()
    {
        if (isDipan)
            return tankStat.tankSituation;
        else
            return itemInstance.tankSituation;
    }

    internal void SetTankEquipSituation(TankEquipSituation tankEquipSituation)
    {
        if (isDipan)
            tankStat.tankSituation = tankEquipSituation;
        else
            itemInstance.tankSituation = tankEquipSituation;
    }

    public override string ToString()
    {
        string nameStr = StringUtil.GetTankName(tankStat.id);
        if (isDipan)
        {
            return $"{nameStr}的底盘";
        }
        else
        {
            string engineNameStr = StringUtil.GetNameById(itemInstance.id);
            return $"{nameStr}的{engineNameStr}";
        }
    }
}
