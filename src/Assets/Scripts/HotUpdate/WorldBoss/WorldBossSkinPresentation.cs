/*
 * Builds the display text for a world-boss skin panel by finding each item with id lqc_pao815 in
 * the player's save and ranking it by where it sits. Places scans the save once per call and feeds
 * both Order and Describe. Format combines those results with the inventory's skins and bindings
 * into one multi-line string. No state is kept between calls, so every call rereads the save.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorsaVia.WorldBoss
{
    public static class WorldBossSkinPresentation
    {
        /// <summary>
        /// One located cannon: the item, a readable location label, and a rank where lower means
        /// closer to battle use (0 weapon slot, 1 inside a tank, 2 backpack, 3 warehouse).
        /// </summary>
        private sealed class Place { public ItemInstance item; public string where; public int rank; }

        private static List<Place> Places(SavePlayer save)
        {
            var places = new List<Place>();
            if (save == null) return places;
            for (int i = 0; i < (save.tanks?.Count ?? 0); i++)
            {
                var tank = save.tanks[i]; if (tank == null) continue;
                string tankName = null;
                if (save.nameDic != null) save.nameDic.TryGetValue(tank.id ?? "", out tankName);
                // Name lookup falls back in order: nameDic by tank id (a null id is looked up as
                // empty), then the name for dipanId, then a 1-based index label, so the tank at
                // index 0 gets 战车1.
                if (string.IsNullOrWhiteSpace(tankName))
                {
                    tankName = StringUtil.GetNameById(tank.dipanId);
                    if (string.IsNullOrWhiteSpace(tankName) || tankName == tank.dipanId) tankName = "战车" + (i + 1);
                }
                for (int hole = 0; hole < (tank.holes?.Length ?? 0); hole++) Add(places, tank.holes[hole], tankName + "·武器槽" + (hole + 1), 0);
                for (int slot = 0; slot < (tank.items?.Count ?? 0); slot++) Add(places, tank.items[slot], tankName + "·车内第" + (slot + 1) + "件（尚未装入武器槽）", 1);
            }
            for (int i = 0; i < (save.items?.Count ?? 0); i++) Add(places, save.items[i], "背包第" + (i + 1) + "件（尚未装车）", 2);
            for (int i = 0; i < (save.warehouseList?.Count ?? 0); i++) Add(places, save.warehouseList[i], "仓库第" + (i + 1) + "件（尚未装车）", 3);
            return places;
        }
        private static void Add(List<Place> list, ItemInstance item, string where, int rank)
        {
            // Items without an instanceId are skipped, since instanceId is the key that Order,
            // Describe and bindings match on.
            if (item != null && item.id == "lqc_pao815" && !string.IsNullOrEmpty(item.instanceId)) list.Add(new Place { item = item, where = where, rank = rank });
        }
        public static string[] Order(WbSkinInventory inventory, SavePlayer save)
        {
            var places = Places(save);
            // Blank and duplicate ids are dropped, then ids are sorted by their lowest rank, with
            // 9 for ids not found in the save; OrderBy is stable, so ties keep inventory order.
            // Example: cannons [a, b, a, ""] with b in a weapon slot and a in the warehouse give
            // [b, a].
            return (inventory?.cannons ?? new string[0]).Where(id => !string.IsNullOrEmpty(id)).Distinct().OrderBy(id => places.Where(p => p.item.instanceId == id).Select(p => p.rank).DefaultIfEmpty(9).Min()).ToArray();
        }
        public static string Describe(SavePlayer save, string weapon)
        {
            var matches = Places(save).Where(p => p.item.instanceId == weapon).ToArray();
            // Zero matches and several matches both yield the not-synced message, so a location is
            // shown only when the instance id is unique in the save.
            if (matches.Length != 1) return "炮的位置尚未同步，请返回地图后刷新";
            var place = matches[0];
            var name = place.item.GetShowNamePlain(); if (string.IsNullOrEmpty(name) || name.Contains("lqc_pao815")) name = "815炮";
            return name + "\n位置：" + place.where;
        }
        public static string Format(WbSkinInventory inv, SavePlayer save, int skinIndex, int weaponIndex, string result, string pending)
        {
            if (inv == null) return "815核爆皮肤\n\n正在读取皮肤库存，请刷新";
            var skins = inv.skins ?? new WbSkin[0];
            var weapons = Order(inv, save);
            var sb = new System.Text.StringBuilder("815核爆皮肤\n永久／账号绑定，每门炮单独装备一份。\n装备此皮肤的炮：会心一发概率+8%。\n\n");
            if (inv.open != 1) sb.Append("皮肤功能尚未开放\n");
            sb.Append("皮肤共").Append(skins.Length).Append("份，未装备").Append(skins.Count(s => s != null && s.state == 0)).Append("份\n");
            if (skins.Length > 0)
            {
                // The index is clamped, so -1 picks the first skin and an index past the end picks
                // the last.
                var skin = skins[System.Math.Max(0, System.Math.Min(skinIndex, skins.Length - 1))];
                sb.Append("\n选中皮肤 ").Append(skinIndex + 1).Append("/").Append(skins.Length).Append("\n");
                sb.Append(skin.state == 1 ? "已装备在：\n" + Describe(save, skin.weaponInstanceId) : "尚未装备");
                sb.Append("\n");
            }
            if (weapons.Length > 0)
            {
                weaponIndex = System.Math.Max(0, System.Math.Min(weaponIndex, weapons.Length - 1));
                var weapon = weapons[weaponIndex];
                // The effect reads as the skin whenever some non-null binding carries this
                // weapon's instance id.
                var binding = (inv.bindings ?? new WbSkinBinding[0]).FirstOrDefault(x => x != null && x.weaponInstanceId == weapon);
                sb.Append("\n目标815炮 ").Append(weaponIndex + 1).Append("/").Append(weapons.Length).Append("\n")
                  .Append(Describe(save, weapon)).Append("\n当前特效：").Append(binding == null ? "原装" : "核爆皮肤").Append("\n");
            }
            else sb.Append("\n目前没有815炮，请先领取或取得815炮。\n");
            sb.Append("\n操作：选皮肤 → 换一门炮 → 装备皮肤。\n皮肤装在仓库或车内的炮上时，要先把该炮装入战车武器槽，战斗才会使用这份特效。");
            if (!string.IsNullOrEmpty(result)) sb.Append("\n\n").Append(result);
            if (!string.IsNullOrEmpty(pending)) sb.Append("\n\n").Append(pending);
            return sb.ToString();
        }
    }
}
