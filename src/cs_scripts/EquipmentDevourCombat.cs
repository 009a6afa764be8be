/*
 * Applies equipment devour bonuses in combat: replaced attack, defense, ammo and weight values,
 * and small capped shifts to hit, crit, resistance, initiative and combo chances. Every public
 * method falls back to the item's base data, or to 0, when Active is false. Active is false in
 * PvP, local arena, mirror battles and remote-sync mode. In a party battle with a remote mate,
 * levels and points come from party-synced rights; otherwise they come from the item's own
 * devourLevel. Sum totals these points over a battler's weapon and equipment.
 */
using Hunter.Core.Services;
using UnityEngine;

internal static class EquipmentDevourCombat {
    /// <summary>
    /// The final clause picks the source: party rights during party combat, otherwise the online
    /// bonus state.
    /// </summary>
    internal static bool Active => !BattleRules.PvpMode &&
                                  !BattleRules.LocalArena &&
                                  !HunterMirrorBattle.MirrorBattleGate.Active &&
                                  !TeamBattleClient.RemoteSyncMode &&
                                  (PartyCombat ? EquipmentDevourParty.Active : EquipmentDevourOnline.BonusesActive);

    private static bool PartyCombat => !BattleRules.LocalArena && TeamBattleClient.InBattleNow && TeamBattleClient.HasRemoteMate;

    /// <summary>
    /// In party combat, an item with no synced entry counts as level 0, whatever its local
    /// devourLevel.
    /// </summary>
    internal static int Level(ItemInstance item) => PartyCombat ? EquipmentDevourParty.Find(item)?.level ?? 0 :
                                                    item == null ? 0 :
                                                    item.devourLevel;

    internal static int Attack(ItemData data, ItemInstance item) {
        return !Active || !EquipmentDevourRules.Supported(item) ? data.value : EquipmentDevourRules.Attack(data, Level(item));
    }

    internal static int Defense(ItemData data, ItemInstance item) {
        // Defense changes only for items that pass IsFangju; Ammo below needs a tank weapon and
        // Weight needs a tank item.
        return !Active || !EquipmentDevourRules.Supported(item) || !item.IsFangju() ?
                   data.value : EquipmentDevourRules.Defense(data, Level(item));
    }

    internal static int Ammo(ItemData data, ItemInstance item) {
        return !Active || !EquipmentDevourRules.Supported(item) || !DataUtil.IsTankWeapon(item.itemType) ? data.ammoNum : EquipmentDevourRules.Ammo(data, Level(item));
    }

    internal static float Weight(ItemData data, ItemInstance item) {
        return !Active || !EquipmentDevourRules.Supported(item) || !EquipmentDevourRules.IsTank(item.itemType) ?
                   data.weight : EquipmentDevourRules.Weight(data, Level(item));
    }

    /// <summary>
    /// The party path reads level and steps from the synced entry. The solo path returns the first
    /// bonus whose key matches type. An unknown key gives 0.
    /// </summary>
    internal static float Points(ItemInstance item, string type) {
        if (PartyCombat) {
            var member =
                EquipmentDevourParty.Find(item);
            return member == null
                ? 0
                : (float)EquipmentDevourRules.Points(
                    item, type, member.level, member.steps);
        }
        foreach (var bonus in EquipmentDevourRules.Bonuses(item, item != null ? item.devourLevel : 0)) {
            if (bonus.Key == type) {
                return (float)bonus.Value;
            }
        }
        return 0;
    }

    /// <summary>
    /// The weapon's points are added first, then equipment. Any failed gate returns 0 before
    /// anything is looked up.
    /// </summary>
    private static float Sum(Battler battler, string type, ItemInstance weapon = null) {
        if (!Active || battler == null || !battler.UsesActorBattleRules || battler.actorStat == null) {
            return 0;
        }
        var points = Points(weapon, type);
        // Tanks add computer and engine items, skipping broken ones. Actors add equipment from
        // slot 3 up, skipping slot 4 while the silver armor is broken.
        if (battler.tankStat != null) {
            foreach (var item in battler.tankStat.computer) {
                points += Usable(item) ? Points(item, type) : 0;
            }
            foreach (var item in battler.tankStat.engine) {
                points += Usable(item) ? Points(item, type) : 0;
            }
            return points;
        }
        for (var slot = 3; slot < battler.actorStat.equiped.Length; slot++) {
            if (slot != 4 || !battler.IsSilverArmorBroken) {
                points += Points(battler.actorStat.equiped[slot], type);
            }
        }
        return points;
    }

    private static bool Usable(ItemInstance item) => item != null && !(item.tankSituation == TankEquipSituation.Broken);

    /// <summary>
    /// Names the item credited as the weapon. Tank-ammo commands use the first hole if it is
    /// usable. Human weapons always count, tank weapons only when not broken, and anything else
    /// gives null, which adds no weapon points.
    /// </summary>
    private static ItemInstance Weapon(BattleCommand command) {
        if (command?.itemInstance == null) {
            return null;
        }
        if (command.originType == BattleCommanType.TankAmmo) {
            var holes = command.user?.tankStat?.holes;
            return holes != null && holes.Length > 0 && Usable(holes[0]) ? holes[0] : null;
        }
        var item = command.itemInstance;
        return item.itemType == ItemType.HumanWeapon ||
               DataUtil.IsTankWeapon(item.itemType) && Usable(item) ? item : null;
    }

    internal static float Hit(Battler attacker, Battler target, BattleCommand command) {
        // Each point is worth 0.004. The attacker side caps at 0.2 (50 points) and the target side
        // at 0.15 (37.5 points). Attacker 30 and target 10 give 0.12 minus 0.04, which is +0.08.
        // The result can be negative.
        return Mathf.Min(0.2f, 0.004f * Sum(attacker, "命中", Weapon(command))) -
               Mathf.Min(0.15f, 0.004f * Sum(target, "回避"));
    }

    internal static float Crit(Battler attacker, Battler target, BattleCommand command) {
        return Mathf.Min(0.2f, 0.004f * Sum(attacker, "暴击", Weapon(command))) -
               Mathf.Min(0.2f, 0.004f * Sum(target, "暴抗"));
    }

    internal static float Resistance(Battler target, DamageType type) {
        // Maps six damage types to their keys. Any other type gives 0. Each point is worth 0.005,
        // capped at 0.25 (50 points).
        var key = type == DamageType.Fire ? "火抗" :
                  type == DamageType.Ice ? "冰抗" :
                  type == DamageType.Electricity ? "电抗" :
                  type == DamageType.Gas ? "毒抗" :
                  type == DamageType.Sound ? "音波抗" :
                  type == DamageType.Laser ? "激光抗" : null;
        return key == null ? 0 : Mathf.Min(0.25f, 0.005f * Sum(target, key));
    }

    internal static float Initiative(Battler battler, BattleCommand command) {
        // Raw points are used as the initiative bonus, capped at 25.
        return Mathf.Min(25, Sum(battler, "速度", Weapon(command)));
    }

    internal static bool TryCombo(DamageInput hit) {
        var command = hit.bc;
        // Only landed weapon hits of at least 2 damage qualify, with a credited weapon, no earlier
        // roll on this command, and no barrage-extra flag.
        if (!Active || hit.isMiss || hit.damage < 2 || command == null ||
            command.devourComboRolled || command.wbBarrageExtra ||
            command.originType != BattleCommanType.HumanWeapon &&
            command.originType != BattleCommanType.TankWeapon ||
            Weapon(command) == null) {
            return false;
        }
        // Marked before the roll, so each command gets at most one combo roll, even when the
        // chance works out to 0 or less.
        command.devourComboRolled = true;
        // Attacker 20 points (0.1) and defender 8 points (0.04) give a 0.06 chance.
        var chance = Mathf.Min(0.2f, 0.005f * Sum(hit.atker, "连击", Weapon(command))) -
                     Mathf.Min(0.2f, 0.005f * Sum(hit.defer, "连抗"));
        return chance > 0 && Random.value < chance;
    }
}
