/*
 * Manages world boss reward items in the player's save. EnsureNames registers display names for
 * the reward ids and makes sure each has an ItemData entry, building a hidden placeholder object
 * when none exists. Accept reconciles the local save with the server's reward bag: any id whose
 * local count or stacking differs is rewritten into the main item list in stacks of at most 999.
 * Use routes an item to the letter reader, the chest or effect-choice menus, the cosmetic menus,
 * or a plain open request. The async helpers send the request and show the result or the error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TorsaVia.WorldBoss
{
    public static class WorldBossRewardBag
    {
        public const string Chest = "wb_activity_chest", Choice = "wb_effect_choice";
        public const string Fisher = "wb_title_fisher", Final = "wb_title_final_hit";
        public const string Card = "wb_commemorative_card";
        /// <summary>
        /// Accept expects exactly one server row per entry here. Names is read at the same index,
        /// so the two arrays must keep the same length and order.
        /// </summary>
        public static readonly string[] Ids = new[] { Chest, Choice, Fisher, Final, Card, "skin_boss_01" };
        static readonly string[] Names = { "活动宝箱", "攻击特效三选一", "钓鱼佬称号", "最终一击称号", "活动纪念名片", "815核爆皮肤" };
        /// <summary>
        /// The association letter is handled too but isn't in Ids, so EnsureNames never creates it
        /// and Accept filters it out.
        /// </summary>
        public static bool Handles(string id) { return id == "wb_association_letter" || Ids.Contains(id); }
        public static void EnsureNames()
        {
            for (int i = 0; i < Ids.Length; i++)
            {
                string id = Ids[i];
                // When vehicle skins are enabled, two ids get alternate names; every other id uses
                // Names at the same index.
                string show = WorldBossVehicleSkins.Enabled
                    ? (id == "skin_boss_01" ? "血色浪漫·战车皮肤"
                     : id == Choice ? "6号车主题三选一" : Names[i])
                    : Names[i];
                DataUtil.nameDataDic[id] = new NameXmlData(id, show);
                ItemData item;
                // An existing item keeps its other data but is forced to the HumanImportant type,
                // a stack of 999 and no use in battle.
                if (DataUtil.itemDataDic.TryGetValue(id, out item) && item != null)
                {
                    item.itemType = ItemType.HumanImportant;
                    item.stack = 999;
                    item.canUseInBattle = false;
                    continue;
                }
                // Otherwise a new GameObject carries the ItemData. DontDestroyOnLoad keeps it
                // across scene loads, and SetActive(false) keeps it hidden.
                UnityEngine.GameObject go = new UnityEngine.GameObject("RewardItem_" + id,
                    typeof(UnityEngine.SpriteRenderer), typeof(ItemData));
                UnityEngine.Object.DontDestroyOnLoad(go);
                ItemData data = go.GetComponent<ItemData>();
                data.id = id;
                data.itemType = ItemType.HumanImportant;
                data.stack = 999;
                data.description = show;
                data.canUseInBattle = false;
                // Fisher gets its title sprite, Final gets the EnergyReward5 image, and every
                // other id gets EnergyReward4.
                go.GetComponent<UnityEngine.SpriteRenderer>().sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(
                    id == Fisher ? "WorldBoss/Titles/Fisher" : "WorldBoss/UI/" + (id == Final ? "EnergyReward5" : "EnergyReward4"));
                go.SetActive(false);
                DataUtil.itemDataDic[id] = data;
            }
        }
        /// <summary>
        /// Yields each item list of the save in turn: the bag, the warehouse, then each tank's
        /// items, skipping any that are null.
        /// </summary>
        static IEnumerable<List<ItemInstance>> Lists(SavePlayer save)
        {
            if (save.items != null) yield return save.items;
            if (save.warehouseList != null) yield return save.warehouseList;
            foreach (TankStat tank in save.tanks ?? new List<TankStat>())
                if (tank?.items != null) yield return tank.items;
        }
        /// <summary>
        /// Only reward bags at version 1 are applied; null inputs or any other version return with
        /// nothing changed.
        /// </summary>
        public static void Accept(SavePlayer save, WbEnergy energy, Action persist)
        {
            if (save == null || energy == null || energy.rewardBagVersion != 1) return;
            EnsureNames();
            // The letter row is removed before validation, so this method never writes it into the
            // save.
            DzBagItem[] rows = energy.rewardBag == null ? null
                : energy.rewardBag.Where(delegate (DzBagItem x) { return x == null || x.id != "wb_association_letter"; }).ToArray();
            // All or nothing: the remaining rows must be exactly one per Ids entry, each with a
            // handled id and a count from 0 to 9990000. Otherwise nothing changes and code -3 asks
            // for a refresh.
            if (rows == null || rows.Length != Ids.Length || rows.Any(delegate (DzBagItem x) { return x == null || !Handles(x.id) || x.num < 0 || x.num > 9990000; })
                || rows.Select(delegate (DzBagItem x) { return x.id; }).Distinct().Count() != Ids.Length)
                throw new WbException(-3, "活动奖励物品尚未同步，请刷新");
            bool changed = false;
            foreach (DzBagItem row in rows)
            {
                // Matching entries are gathered from every list, so copies in the warehouse or on
                // a tank count toward the total.
                ItemInstance[] local = Lists(save).SelectMany(delegate (List<ItemInstance> x) { return x; })
                    .Where(delegate (ItemInstance x) { return x != null && x.id == row.id; }).ToArray();
                // A row is left alone only when the summed local count equals the server count and
                // every stack holds 1 to 999 of type HumanImportant. The sum is taken as long so
                // it can't overflow. A server count of 0 with no local copies also matches.
                if (local.Sum(delegate (ItemInstance x) { return (long)x.num; }) == row.num
                    && local.All(delegate (ItemInstance x) { return x.num > 0 && x.num <= 999 && x.itemType == ItemType.HumanImportant; }))
                    continue;
                // Otherwise every copy is removed from every list and rebuilt in the main bag. For
                // example, a count of 2100 becomes stacks of 999, 999 and 102, and a count of 0
                // adds nothing, which removes the item.
                foreach (List<ItemInstance> list in Lists(save)) list.RemoveAll(delegate (ItemInstance x) { return x != null && x.id == row.id; });
                if (save.items == null) save.items = new List<ItemInstance>();
                for (int left = row.num; left > 0; left -= 999)
                    save.items.Add(new ItemInstance(row.id, Math.Min(999, left), false, 0, 0));
                changed = true;
            }
            // persist runs once, and only if at least one row was rewritten.
            if (changed && persist != null) persist();
        }
        /// <summary>
        /// Clears the menu's active UI, then opens the aside text with the given choices; Done
        /// below closes both panels again.
        /// </summary>
        static void Show(string text, List<ChoiceItem> choices)
        {
            MenuPanel.GetInstance().activeUI = null;
            AsidePanel.GetInstance().OpenImmediate(text);
            ChoicePanel.GetInstance().Open(choices, 0);
        }
        /// <summary>
        /// Closes the choice and aside panels, then runs the callback when one is given.
        /// </summary>
        static void Done(UnityEngine.Events.UnityAction returned)
        {
            ChoicePanel.GetInstance().Close();
            AsidePanel.GetInstance().Close();
            if (returned != null) returned();
        }
        public static void Use(ItemInstance item, UnityEngine.Events.UnityAction returned)
        {
            // The letter doesn't need a live service and goes to the epilogue client. When Current
            // is null the call is skipped, and returned is not called either.
            if (item.id == "wb_association_letter") { WorldBossEpilogueClient.Current?.ReadLetter(returned); return; }
            WorldBossOnlineServices service = WorldBossOnlineServices.Current;
            // Every other item needs a connected, live service; without one, only a back option is
            // shown.
            if (service == null || !service.Live)
            {
                Show("请连接游戏后使用。", new List<ChoiceItem> { new ChoiceItem("返回", () => Done(returned)) });
                return;
            }
            if (item.id == Chest)
            {
                // Chests are opened either one or ten at a time through OpenChest.
                Show("活动宝箱", new List<ChoiceItem>
                {
                    new ChoiceItem("打开1箱", () => OpenChest(service, 1, returned)),
                    new ChoiceItem("打开10箱", () => OpenChest(service, 10, returned)),
                    new ChoiceItem("返回", () => Done(returned))
                });
                return;
            }
            // With vehicle skins enabled, Choice opens the skin menu instead. The panels close
            // first with no callback, and the menu receives returned.
            if (item.id == Choice && WorldBossVehicleSkins.Enabled)
            {
                Done(null);
                WorldBossVehicleSkinMenu.Open(returned);
                return;
            }
            if (item.id == Choice)
            {
                List<ChoiceItem> choices = new List<ChoiceItem>();
                foreach (string fx in new[] { "wb_effect_electric", "wb_effect_ice", "wb_effect_laser" })
                {
                    // Each effect asks for confirmation before anything is sent, and backing out
                    // runs Use again on the same item, which rebuilds this menu. fx is the foreach
                    // variable, so each lambda captures its own value.
                    choices.Add(new ChoiceItem(WorldBossActivityRewards.Name(fx) + "特效", () =>
                    {
                        string text = "选择后只能用于对应属性武器，确定选择" + WorldBossActivityRewards.Name(fx) + "特效？";
                        Show(text, new List<ChoiceItem>
                        {
                            new ChoiceItem("确定", () => OpenItem(service, item.id, fx, returned)),
                            new ChoiceItem("返回", () => Use(item, returned))
                        });
                    }));
                }
                choices.Add(new ChoiceItem("返回", () => Done(returned)));
                Show("攻击特效三选一", choices);
                return;
            }
            // The skin item opens the cosmetic skin menu after the panels close.
            if (item.id == "skin_boss_01")
            {
                Done(null);
                WorldBossCosmeticMenu.OpenSkins(returned);
                return;
            }
            // Every remaining id, such as Fisher, Final or Card, goes straight to an open-reward
            // request with an empty choice.
            OpenItem(service, item.id, "", returned);
        }
        /// <summary>
        /// async void, so callers don't wait and every exception is caught here. The result or the
        /// error message is shown only if the service is still live afterward; otherwise nothing
        /// more is shown.
        /// </summary>
        static async void OpenItem(WorldBossOnlineServices service, string id, string choice, UnityEngine.Events.UnityAction returned)
        {
            ChoicePanel.GetInstance().Close();
            try
            {
                // Sends the open-reward action with the item id, two zeros, and the chosen effect
                // id or an empty string.
                await service.TestAction("open-reward", id, 0, 0, choice);
                if (service.Live) Show(service.Message, new List<ChoiceItem> { new ChoiceItem("返回", () => Done(returned)) });
            }
            catch (Exception e)
            {
                // GetBaseException unwraps nested exceptions, so the innermost message is the one
                // shown.
                if (service.Live) Show(e.GetBaseException().Message, new List<ChoiceItem> { new ChoiceItem("返回", () => Done(returned)) });
            }
        }
        /// <summary>
        /// Same flow as OpenItem, but asks the service to open count chests.
        /// </summary>
        static async void OpenChest(WorldBossOnlineServices service, int count, UnityEngine.Events.UnityAction returned)
        {
            ChoicePanel.GetInstance().Close();
            try
            {
                await service.OpenChests(count);
                if (service.Live) Show(service.Message, new List<ChoiceItem> { new ChoiceItem("返回", () => Done(returned)) });
            }
            catch (Exception e)
            {
                if (service.Live) Show(e.GetBaseException().Message, new List<ChoiceItem> { new ChoiceItem("返回", () => Done(returned)) });
            }
        }
    }
}
