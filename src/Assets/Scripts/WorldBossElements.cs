/*
 * Works out which of the six attack elements (values 1 to 6) the save's items cover, keeping human
 * weapons and tank gear in separate sets, and turns the result into readable text. Scan fills an
 * Ownership from carried items, the warehouse, actors' equipped items and each tank, and Describe
 * formats those sets. The save is only read, never changed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    /// <summary>Scans the save inventory for the attack elements of owned human weapons and tank weapons, kept apart.</summary>
    public static class WorldBossElements
    {
        /// <summary>
        /// The carried and warehouse sets hold tank weapon and tank ammo elements; the human sets
        /// hold human weapon elements. All and HumanAll build a new union set on every read.
        /// </summary>
        public sealed class Ownership
        {
            public readonly HashSet<AttackProperty> carried = new HashSet<AttackProperty>();
            public readonly HashSet<AttackProperty> warehouse = new HashSet<AttackProperty>();
            public readonly HashSet<AttackProperty> humanCarried = new HashSet<AttackProperty>();
            public readonly HashSet<AttackProperty> humanWarehouse = new HashSet<AttackProperty>();
            public HashSet<AttackProperty> All { get { return new HashSet<AttackProperty>(carried.Concat(warehouse)); } }
            public HashSet<AttackProperty> HumanAll { get { return new HashSet<AttackProperty>(humanCarried.Concat(humanWarehouse)); } }
        }

        private static void Count(IEnumerable<ItemInstance> items, HashSet<AttackProperty> found)
        {
            if (items == null) return;
            foreach (var item in items) {
                ItemData data; if (item == null || item.num <= 0 || !DataUtil.TryGetItemData(item.id, out data)) continue;
                // Tank ammo counts alongside tank weapons. Items with a count of zero or less,
                // unknown ids, and elements outside 1 to 6 are skipped.
                if ((DataUtil.IsTankWeapon(data.itemType) || data.itemType == ItemType.TankAmmo) && ((int)data.attackProperty >= 1 && (int)data.attackProperty <= 6)) found.Add(data.attackProperty);
            }
        }

        private static void CountHuman(IEnumerable<ItemInstance> items, HashSet<AttackProperty> found)
        {
            foreach (var item in items ?? new ItemInstance[0]) {
                ItemData data;
                if (item != null && item.num > 0 && DataUtil.TryGetItemData(item.id, out data)
                    && data.itemType == ItemType.HumanWeapon && (int)data.attackProperty >= 1 && (int)data.attackProperty <= 6)
                    found.Add(data.attackProperty);
            }
        }

        public static Ownership Scan(SavePlayer save)
        {
            var owned = new Ownership();
            if (save == null) return owned;
            Count(save.items, owned.carried);
            Count(save.warehouseList, owned.warehouse);
            CountHuman(save.items, owned.humanCarried);
            CountHuman(save.warehouseList, owned.humanWarehouse);
            // Weapons equipped by actors count as carried human weapons.
            foreach (ActorStat actor in save.actors ?? new System.Collections.Generic.List<ActorStat>())
                if (actor != null) CountHuman(actor.equiped, owned.humanCarried);
            foreach (TankStat tank in save.tanks ?? new System.Collections.Generic.List<TankStat>()) {
                // A tank's items, holes and ammo all count as carried.
                if (tank == null) continue; Count(tank.items, owned.carried); Count(tank.holes, owned.carried); Count(tank.ammos, owned.carried);
            }
            return owned;
        }

        public static string Describe(SavePlayer save)
        {
            var owned = Scan(save);
            // The counts are distinct elements: a human fire weapon in the pack plus another in
            // the warehouse count once, giving "1/6".
            return "人员武器 " + owned.HumanAll.Count + "/6　战车武器 " + owned.All.Count + "/6\n\n"
                + string.Join("\n", Enumerable.Range(1, 6).Select(value => {
                    AttackProperty element = (AttackProperty)value;
                    // The per-element lines read only the tank sets, and "carried" is shown ahead
                    // of "warehouse".
                    return StringUtil.GetAttackProperty(element) + "：" + (owned.carried.Contains(element) ? "背包／车载已持有" : owned.warehouse.Contains(element) ? "仓库已持有" : "尚未持有");
                })) + "\n\n人员武器缺少：" + string.Join("、", Enumerable.Range(1, 6).Select(x => (AttackProperty)x).Where(p => !owned.HumanAll.Contains(p)).Select(StringUtil.GetAttackProperty))
                + "\n\n包括背包、穿戴／车载和仓库，只统计拥有，不扣除。两类各计六种，互不冒充；随机词条不当作武器属性。";
        }
    }
}
