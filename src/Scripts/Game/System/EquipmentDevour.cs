/*
 * Holds refinement rules as calculations over save and item data: level cost quotes, which items
 * qualify, where targets and materials come from, affordability, and stat scaling. Base stats grow
 * linearly, 3% per level for attack and 2.5% for defense, guard and ammo, with weight shrinking
 * 2.5% per level, and are rounded away from zero. Bonus points are computed by
 * EquipmentDevourGrowth. Stones and diamonds come from EquipmentDevourOnline, not from the save.
 */
using Hunter.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Stateless rules for cumulative equipment refinement.
/// </summary>
internal static class EquipmentDevourRules
{
    /// <summary>
    /// The cost of refining to a level. Gold, stones and factors grow linearly, while diamonds,
    /// success percent and material count come from the tables. Level 3 gives 300000 gold, 12
    /// stones, 1200 factors, 50 diamonds, 71% and 2 materials. The level must be 1 to 10, or the
    /// table lookups go out of range.
    /// </summary>
    internal readonly struct Quote
    {
        internal readonly int Gold;
        internal readonly int Stones;
        internal readonly int Factors;
        internal readonly int Diamonds;
        internal readonly int Success;
        internal readonly int Materials;
        internal readonly int Level;
        internal Quote(int level)
        {
            Level = level;
            Gold = 100000 * level;
            Stones = 4 * level;
            Factors = 400 * level;
            Diamonds = EquipmentDevourRules.Diamonds[level - 1];
            Success = Chances[level - 1];
            Materials = Portions[level - 1];
        }
    }
    internal const int MaxLevel = 10;
    internal static Quote Cost(int level) => new(level);
    internal static bool IsTank(ItemType type)
        => DataUtil.IsTankWeapon(type) || type == ItemType.TankComputer || type == ItemType.TankEngine;
    /// <summary>
    /// Requires a single-count instance with an instance id whose item data type matches its own
    /// type.
    /// </summary>
    internal static bool Supported(ItemInstance item)
        => item != null && item.num == 1 && !string.IsNullOrEmpty(item.instanceId)
           && DataUtil.TryGetItemData(item.id, out var data) && data.itemType == item.itemType
           && (item.itemType == ItemType.HumanWeapon || item.IsFangju() || IsTank(item.itemType));
    internal static IEnumerable<List<ItemInstance>> Stores(SavePlayer save)
        => new[] { save.items, save.warehouseList }.Concat(save.tanks.Select(tank => tank.items));
    static IEnumerable<ItemInstance> Equipped(SavePlayer save)
        => save.actors.SelectMany(x => x.equiped)
            .Concat(save.tanks.SelectMany(x => x.holes.Concat(x.computer).Concat(x.engine))).Where(x => x != null);
    /// <summary>
    /// Gathers the bag, equipped items, warehouse and tank cargo. Grouping by instance id keeps the
    /// first copy, so an instance found in two places is listed once, with the bag copy winning.
    /// </summary>
    internal static ItemInstance[] Targets(SavePlayer save)
        => save.items.Concat(Equipped(save)).Concat(save.warehouseList).Concat(save.tanks.SelectMany(x => x.items)).Where(Supported)
            .GroupBy(x => x.instanceId).Select(x => x.First()).ToArray();
    /// <summary>
    /// A material whose affix matches the main item counts 3 units and any other counts 1; a null
    /// affix is treated as empty.
    /// </summary>
    internal static int MaterialUnits(ItemInstance main, ItemInstance material)
        => string.Equals(main.affixId ?? "", material.affixId ?? "", StringComparison.Ordinal) ? 3 : 1;
    /// <summary>
    /// Excludes equipped items and the main item, and drops any instance id that occurs more than
    /// once across the stores. Online mode filters further. Results are ordered with more units
    /// first, then lower level, then lower star.
    /// </summary>
    internal static ItemInstance[] Materials(SavePlayer save, ItemInstance main)
    {
        var excluded = new HashSet<string>(Equipped(save).Select(item => item.instanceId)) { main.instanceId };
        return Stores(save).SelectMany(items => items)
            .Where(item => item != null && item.id == main.id && Supported(item) && !excluded.Contains(item.instanceId))
            .GroupBy(item => item.instanceId).Where(group => group.Count() == 1).Select(group => group.Single())
            .Where(item => !SaveManager.OnlineMode || EquipmentDevourOnline.MaterialAvailable(item))
            .OrderByDescending(item => MaterialUnits(main, item)).ThenBy(item => item.devourLevel).ThenBy(item => item.affixStar).ToArray();
    }
    private static readonly int[] Chances = { 90, 80, 71, 61, 52, 42, 33, 23, 14, 5 };
    private static readonly int[] Portions = { 1, 1, 2, 2, 3, 3, 4, 4, 4, 5 };
    private static readonly int[] Diamonds = { 20, 30, 50, 80, 100, 150, 240, 380, 580, 880 };
    internal static (int Stones, long Diamonds) Wallet(SavePlayer save)
        => (EquipmentDevourOnline.Stones, EquipmentDevourOnline.Diamonds);
    internal static bool CanAfford(SavePlayer save, Quote quote, bool paid)
    {
        var (stones, diamonds) = Wallet(save);
        // Diamonds are checked only for a paid attempt.
        return save.gold >= quote.Gold && stones >= quote.Stones && save.legend >= quote.Factors && (!paid || diamonds >= quote.Diamonds);
    }
    /// <summary>
    /// Yields one pair per growth stat name, computed from the stored level and steps toward the
    /// requested level. Yields nothing for unsupported items.
    /// </summary>
    internal static IEnumerable<KeyValuePair<string, decimal>> Bonuses(ItemInstance item, int level)
    {
        if (!Supported(item)) yield break;
        var type = (int)item.itemType;
        var names = EquipmentDevourGrowth.Stats(type);
        for (var i = 0; i < names.Length; i++)
            yield return new(names[i], EquipmentDevourGrowth.Points(item.instanceId, type, i, item.devourLevel, item.devourSteps, level));
    }
    /// <summary>
    /// Passes the given level as both current and target, with the supplied steps. A stat name that
    /// is not in the list returns 0.
    /// </summary>
    internal static decimal Points(ItemInstance item, string stat, int level, int[][] steps)
    {
        if (!Supported(item)) return 0;
        var type = (int)item.itemType;
        var index = Array.IndexOf(EquipmentDevourGrowth.Stats(type), stat);
        return index < 0 ? 0 : EquipmentDevourGrowth.Points(item.instanceId, type, index, level, steps, level);
    }
    /// <summary>
    /// Attack 100 at level 5 gives 115. Defense 100 at level 3 gives 107.5, which rounds to 108.
    /// </summary>
    internal static int Attack(ItemData data, int level) => Scale(data.value, 3, level);
    internal static int Defense(ItemData data, int level) => DefenseValue(data.value, level);
    internal static int DefenseValue(int value, int level)
        => (int)Math.Round(value * (1m + 0.025m * level), MidpointRounding.AwayFromZero);
    internal static int Guard(ItemData data, int level) => DefenseValue(data.def, level);
    /// <summary>
    /// A negative ammo count is returned unchanged.
    /// </summary>
    internal static int Ammo(ItemData data, int level)
        => data.ammoNum < 0 ? data.ammoNum : (int)Math.Round(data.ammoNum * (1m + 0.025m * level), MidpointRounding.AwayFromZero);
    internal static float Weight(ItemData data, int level) => (float)((decimal)data.weight * (1m - 0.025m * level));
    static int Scale(int white, int percent, int level)
        => (int)Math.Round(white * (1m + percent * 0.01m * level), MidpointRounding.AwayFromZero);
    /// <summary>
    /// Returns a one-line summary. It is empty when item data is missing and for tank computers and
    /// engines.
    /// </summary>
    internal static string BaseStats(ItemInstance item, int level)
    {
        if (!DataUtil.TryGetItemData(item.id, out var data)) return "";
        if (DataUtil.IsTankWeapon(item.itemType))
        {
            var ammo = data.ammoNum < 0 ? "" : "　弹仓 " + Ammo(data, level);
            return $"攻击 {Attack(data, level)}{ammo}　重量 {(decimal)data.weight * (1m - 0.025m * level):0.00} 吨";
        }
        if (item.itemType == ItemType.HumanWeapon) return "攻击 " + Attack(data, level);
        if (!item.IsFangju()) return "";
        return "防御 " + Defense(data, level);
    }
}
