/*
 * Shows a world boss cosmetics menu, either the skins page (815 cannon skins and three attack
 * effects) or the titles page, chosen when the instance is built. The static Open methods create a
 * new instance and call Load, which fetches data from the current online service only when the
 * cache is empty and then draws pages through Show. Every page and action rechecks Live, so a menu
 * whose session or service changed stops acting. Server actions go through Change, which uses the
 * busy flag to refuse a second request while one is running. Close runs once and then either calls
 * the caller's callback or unpauses the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossCosmeticMenu
    {
        /// <summary>
        /// The order matters because Titles, Title and the cursor handler all index this array as
        /// 0, 1 and 2, matching the three title choices; the first line of each entry is the
        /// title's name.
        /// </summary>
        private static readonly string[] TitleDetails =
        {
            "钓鱼佬\n虽然没有鱼，但你依然乐此不疲。\n在讨伐断章之影·陆青鱼活动中收集残影能量的贡献证明\n己方全队角色六种属性抗性各提高20点。\n（火、冰、电、声波、毒、激光）",
            "最后一击\n你开了最后一枪，并且活了下来。\n在讨伐断章之影·陆青鱼活动中给与BOSS最终一击的证明\n全队基础攻击暴击+5%",
            "灾难的重组\n2026年11月3日，服务器故障让这片废土一度沉寂。猎人们没有离开，以信念与陪伴撑起新的世界。为铭记这次重生，诞生了绝版纪念称号「灾难的重组」\n外观称号，无属性加成"
        };
        /// <summary>
        /// The service and account are captured once here; Live compares them with the current
        /// values on every check.
        /// </summary>
        private readonly WorldBossOnlineServices service;
        private readonly long account;
        /// <summary>
        /// Close calls this when the account has not changed; when it is null, Close unpauses the
        /// game instead.
        /// </summary>
        private readonly UnityAction returned;
        /// <summary>
        /// This chooses the page, and Show also wraps all text in a size-36 tag when it is set.
        /// </summary>
        private readonly bool titles;
        /// <summary>
        /// Set while a request is awaited; Change returns at once while it is true.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Set only by Close, and it makes Live false, so awaits that finish later do nothing.
        /// </summary>
        private bool closed;

        private WorldBossCosmeticMenu(bool titlePage, UnityAction done)
        {
            titles = titlePage;
            returned = done;
            service = WorldBossOnlineServices.Current;
            account = NetSession.AccountId;
        }

        public static void OpenSkins(UnityAction done = null)
        {
            // When vehicle skins are enabled, another menu takes over and this class is never
            // constructed for skins.
            if (WorldBossVehicleSkins.Enabled) {
                WorldBossVehicleSkinMenu.Open(done);
                return;
            }
            new WorldBossCosmeticMenu(false, done).Load();
        }

        public static void OpenTitles(UnityAction done = null)
        {
            new WorldBossCosmeticMenu(true, done).Load();
        }

        private bool Live
        {
            // For example, if the player switches accounts or the service is replaced while a
            // request is pending, the callback finds Live false and stops.
            get { return !closed && service != null && service.Live && account == NetSession.AccountId && ReferenceEquals(service, WorldBossOnlineServices.Current); }
        }

        private void Show(string text, List<ChoiceItem> choices)
        {
            // Clears the menu panel's active UI and pauses the game before drawing the text and
            // the choices.
            MenuPanel.GetInstance().activeUI = null;
            GameManager gm = GameManager.GetInstance();
            if (gm != null) gm.isPause = true;
            AsidePanel.GetInstance().OpenImmediate(titles ? "<size=36>" + text + "</size>" : text);
            ChoicePanel.GetInstance().Open(choices, 0);
        }

        private void Info(string text, UnityAction next = null)
        {
            // A single "返回" (back) choice leads to Main unless the caller passes another target.
            Show(text, new List<ChoiceItem> { new ChoiceItem("返回", next ?? Main) });
        }

        /// <summary>
        /// This is async void, so every exception is caught inside; nothing above can observe a
        /// failure.
        /// </summary>
        private async void Load()
        {
            if (!Live) { Info("请连接游戏后查看。", Close); return; }
            // Uses the cache when it is enough: the titles page needs only Energy, while the skins
            // page also needs Inventory.
            if (service.Energy != null && (titles || service.Inventory != null)) { Main(); return; }
            busy = true;
            // An empty choice list leaves a loading text on screen with nothing to pick during the
            // request.
            Show("正在读取…", new List<ChoiceItem>());
            // Live is checked again after the await because the menu may have closed, or the
            // session changed, during the request.
            try { await service.RefreshCosmetics(titles); if (Live) Main(); }
            catch (Exception exception) { if (Live) Info(exception.GetBaseException().Message, Close); }
            finally { busy = false; }
        }

        private void Main()
        {
            if (!Live) { Close(); return; }
            if (titles) { Titles(); return; }
            var choices = new List<ChoiceItem>();
            // Counts inventory skins whose itemId is "skin_boss_01"; a null list counts as zero.
            int held = ((service.Inventory?.skins) ?? new WbSkin[0])
                .Count(x => x != null && x.itemId == "skin_boss_01");
            choices.Add(new ChoiceItem("815核爆（" + held + "）", () => Cannons(0)));
            foreach (string id in new[] { "wb_effect_electric", "wb_effect_ice", "wb_effect_laser" })
            {
                string fx = id;
                // Only the equipped attack effect's id matches, so at most one of the three labels
                // shows 1.
                bool on = service.Energy?.attackEffect?.id == fx;
                choices.Add(new ChoiceItem(WorldBossActivityRewards.Name(fx) + "（" + (on ? 1 : 0) + "）", () => Effect(fx)));
            }
            choices.Add(new ChoiceItem("返回", Close));
            Show("皮肤", choices);
        }

        /// <summary>Carried, tank, warehouse and equipped items whose instance id occurs exactly once.</summary>
        private static List<ItemInstance> Items()
        {
            SavePlayer save = SaveManager.GetSavePlayer();
            var found = new List<ItemInstance>();
            if (save == null) return found;
            // Gathers carried items, warehouse items, each tank's items and holes, and each
            // actor's equipped items.
            found.AddRange(save.items ?? new List<ItemInstance>());
            found.AddRange(save.warehouseList ?? new List<ItemInstance>());
            foreach (TankStat tank in save.tanks ?? new List<TankStat>()) {
                found.AddRange(tank?.items ?? new List<ItemInstance>());
                if (tank?.holes != null) found.AddRange(tank.holes);
            }
            foreach (ActorStat actor in save.actors ?? new List<ActorStat>()) {
                if (actor?.equiped != null) found.AddRange(actor.equiped);
            }
            // For example, if instance id "A" appears both in the warehouse and in a tank hole,
            // its group has two entries and is dropped completely.
            return found.Where(x => x != null && !string.IsNullOrEmpty(x.instanceId))
                .GroupBy(x => x.instanceId).Where(g => g.Count() == 1).Select(g => g.First())
                .ToList();
        }

        private void Cannons(int page)
        {
            if (!Live) return;
            string[] ids = service.Inventory?.cannons ?? new string[0];
            // Lists only local items that are cannons and whose instance id is also in the
            // server's cannon list.
            var held = Items().Where(x => WorldBossSkinItemMenu.IsCannon(x) && ids.Contains(x.instanceId)).ToArray();
            var choices = new List<ChoiceItem>();
            // Clamps the page number. With 9 items the last page is (9-1)/4 = 2, so a request for
            // page 5 becomes page 2 and shows item 8 only; with no items it is page 0.
            page = Math.Max(0, Math.Min(page, Math.Max(0, (held.Length - 1) / 4)));
            for (int i = page * 4; i < Math.Min(held.Length, page * 4 + 4); i++) {
                var weapon = held[i];
                // Both panels close before the item menu opens; when that menu finishes, Load runs
                // again and returns to Main if the data is still cached.
                choices.Add(new ChoiceItem(WeaponName(weapon), () => { ChoicePanel.GetInstance().Close(); AsidePanel.GetInstance().Close(); WorldBossSkinItemMenu.Open(weapon, () => Load()); }));
            }
            // "下一页" (next page) appears only when items remain. With 9 items on page 1, 2*4 = 8 <
            // 9, so it is shown.
            if ((page + 1) * 4 < held.Length) choices.Add(new ChoiceItem("下一页", () => Cannons(page + 1)));
            if (page > 0) choices.Add(new ChoiceItem("上一页", () => Cannons(page - 1)));
            choices.Add(new ChoiceItem("返回", Main));
            Show(held.Length == 0 ? "尚未持有815炮。" : "选择815炮", choices);
        }

        private static string WeaponName(ItemInstance item)
        {
            return item.GetShowNamePlain();
        }

        private void Effect(string id)
        {
            if (!Live) return;
            var skin = service.Energy?.attackEffect;
            // An effect other than the one held, or no effect at all, falls into this branch.
            if (skin == null || skin.id != id) {
                // A free pick is offered only when no effect is held yet and the server reports
                // remaining effect choices; otherwise the effect is shown as not obtained.
                if (service.Energy != null && service.Energy.effectChoicesAvailable > 0 && skin == null) {
                    string label = WorldBossActivityRewards.Name(id);
                    Show("选择" + label + "？", new List<ChoiceItem> { new ChoiceItem("确定", () => Change("open-reward", "wb_effect_choice", id, Main)), new ChoiceItem("返回", Main) });
                    return;
                }
                Info("尚未获得" + WorldBossActivityRewards.Name(id) + "皮肤。");
                return;
            }
            // The equipped status depends only on whether the effect is bound to a weapon
            // instance.
            string equipped = WorldBossActivityRewards.Name(id) + (string.IsNullOrEmpty(skin.weaponInstanceId) ? "（未装备）" : "（已装备）");
            Show(equipped, new List<ChoiceItem>
            {
                new ChoiceItem("选择武器", () => Weapons(id, 0)),
                new ChoiceItem("卸下特效", () => Change("effect-unequip", "", id, () => Effect(id))),
                new ChoiceItem("返回", Main)
            });
        }

        private void Weapons(string id, int page)
        {
            if (!Live) return;
            int element = WorldBossActivityRewards.Element(id);
            // Keeps items whose data element matches the effect's element and whose type is a
            // human weapon or a main, second or special tank weapon.
            var held = Items().Where(w => { ItemData d; return DataUtil.TryGetItemData(w.id, out d) && (int)d.attackProperty == element && (d.itemType == ItemType.HumanWeapon || d.itemType == ItemType.TankMain || d.itemType == ItemType.TankSecond || d.itemType == ItemType.TankSpecial); }).ToArray();
            var choices = new List<ChoiceItem>();
            page = Math.Max(0, Math.Min(page, Math.Max(0, (held.Length - 1) / 4)));
            for (int i = page * 4; i < Math.Min(held.Length, page * 4 + 4); i++) {
                var weapon = held[i];
                // Binds the effect to the chosen instance, then goes back to the effect page to
                // show the new status.
                choices.Add(new ChoiceItem(WeaponName(weapon), () => Change("effect-equip", weapon.instanceId, id, () => Effect(id))));
            }
            if ((page + 1) * 4 < held.Length) choices.Add(new ChoiceItem("下一页", () => Weapons(id, page + 1)));
            if (page > 0) choices.Add(new ChoiceItem("上一页", () => Weapons(id, page - 1)));
            choices.Add(new ChoiceItem("返回", () => Effect(id)));
            Show(held.Length == 0 ? "尚无对应属性的武器。" : "选择对应属性的武器", choices);
        }

        private static bool FisherAvailable(WbEnergy energy)
        {
            // An owned title is never unlockable again. Otherwise a positive count in a version-1
            // reward bag is enough; failing that, the carried, warehouse and tank item lists are
            // searched.
            if (energy != null && energy.fishingTitleOwned) return false;
            if (energy != null && energy.rewardBagVersion == 1 && energy.rewardBag != null
                && energy.rewardBag.Any(x => x != null && x.id == "wb_title_fisher" && x.num > 0)) return true;
            SavePlayer save = SaveManager.GetSavePlayer();
            if (save == null) return false;
            return new[] { save.items, save.warehouseList }
                .Concat((save.tanks ?? new List<TankStat>()).Where(t => t != null).Select(t => t.items))
                .Where(x => x != null).SelectMany(x => x)
                .Any(x => x != null && x.id == "wb_title_fisher" && x.num > 0);
        }

        private void Titles()
        {
            WbEnergy energy = service.Energy;
            // The cursor starts at index 0, so the first title's details are shown at first.
            Show(TitleDetails[0], new List<ChoiceItem> {
                new ChoiceItem("钓鱼佬" + (energy.fishingTitleOwned ? "（已获得）" : FisherAvailable(energy) ? "（可解锁）" : "（未获得）"), () => Title(0)),
                new ChoiceItem("最后一击" + (energy.finalHitTitleOwned ? "（已获得）" : "（未获得）"), () => Title(1)),
                new ChoiceItem("灾难的重组" + (energy.disasterTitleOwned ? "（已获得）" : "（未获得）"), () => Title(2)),
                new ChoiceItem("返回", Close)
            });
            // Updates the details as the cursor moves; index 3, the back choice, shows the generic
            // "称号" (title) label.
            ChoicePanel.GetInstance().onCursorChanged = idx => AsidePanel.GetInstance().OpenImmediate("<size=36>" + (idx < TitleDetails.Length ? TitleDetails[idx] : "称号") + "</size>");
        }

        private void Title(int index)
        {
            if (!Live) return;
            WbEnergy energy = service.Energy;
            // Any index other than 0 or 1 reads the third title's flags.
            bool owned = index == 0 ? energy.fishingTitleOwned : index == 1 ? energy.finalHitTitleOwned : energy.disasterTitleOwned;
            if (!owned) {
                // Only title 0 can be unlocked here. After the reward opens, Title(index) runs
                // again and shows it as owned.
                if (index == 0 && FisherAvailable(energy)) Show(TitleDetails[index], new List<ChoiceItem> { new ChoiceItem("解锁", () => Change("open-reward", "wb_title_fisher", "", () => Title(index))), new ChoiceItem("返回", Titles) });
                else Info(TitleDetails[index] + "\n未获得", Titles);
                return;
            }
            string actorId = index == 0 ? energy.fishingTitleActorId : index == 1 ? energy.finalHitTitleActorId : energy.disasterTitleActorId;
            // The prefix is joined with "equip" or "unequip"; for example, index 1 equip sends
            // "final-title-equip" with the target "main1".
            string action = index == 0 ? "title-" : index == 1 ? "final-title-" : "disaster-title-";
            var actions = new List<ChoiceItem> { new ChoiceItem("穿戴", () => Change(action + "equip", "main1", "", () => Title(index))) };
            // Unequip is offered only when an actor id is recorded as wearing the title.
            if (!string.IsNullOrEmpty(actorId)) actions.Add(new ChoiceItem("卸下", () => Change(action + "unequip", "", "", () => Title(index))));
            actions.Add(new ChoiceItem("返回", Titles));
            Show(TitleDetails[index] + "\n" + (string.IsNullOrEmpty(actorId) ? "未穿戴" : "已穿戴"), actions);
        }

        private async void Change(string action, string target, string item, UnityAction next)
        {
            if (busy || !Live) return;
            busy = true;
            // Closing the choice panel first stops another pick during the request.
            ChoicePanel.GetInstance().Close();
            // "open-reward" skips the server message and goes straight to next; other actions show
            // service.Message with next as the return target.
            try { await service.TestAction(action, target, 0, 0, item); if (Live) { if (action == "open-reward") { next(); return; } Info(service.Message, next); } }
            catch (Exception exception) { if (Live) Info(exception.GetBaseException().Message, next); }
            finally { busy = false; }
        }

        private void Close()
        {
            if (closed) return;
            closed = true;
            ChoicePanel.GetInstance().Close();
            AsidePanel.GetInstance().Close();
            // If the account changed since the menu opened, the panels still close but no callback
            // or unpause runs.
            if (account != NetSession.AccountId) return;
            // With no callback, the game unpauses only when the battle scene is not busy.
            if (returned != null) returned();
            else { GameManager gm = GameManager.GetInstance(); if (gm != null && !gm.BattleSceneBusy()) gm.isPause = false; }
        }
    }
}
