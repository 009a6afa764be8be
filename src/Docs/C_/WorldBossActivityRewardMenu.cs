/*
 * Builds the world-boss reward menus on the shared aside and choice panels: energy tier claims,
 * residue exchange and detector use, and fitting the attack effect or titles. Each screen is a
 * list of ChoiceItems whose callbacks open the next screen, and the service and a return callback
 * are passed along each step. Server actions go through Do, which lets only one request run at a
 * time through the static working flag and then shows the service message with a button back to a
 * chosen screen. Show pauses the game, and Close or the detector callback unpauses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// The element is compared with an item's attackProperty cast to int when weapons are listed,
    /// and an empty weaponInstanceId is shown as not fitted.
    /// </summary>
    [Serializable] public sealed class WbAttackEffect { public string id; public string weaponInstanceId; public int element; }
    [Serializable] public sealed class WbTitleRight { public long ownerAccountId; public string actorId; public string titleId; }
    // 固定世界BOSS菜单：档位/称号/特效。
    public static class WorldBossActivityRewardMenu
    {
        /// <summary>
        /// EventIds and EventNames are parallel arrays read by the same index in EnsureNames and
        /// Exchange, so both must keep the same length and order.
        /// </summary>
        public static readonly string[] EventIds = { "ea_wb_residue_electric", "ea_wb_residue_gas", "ta_wb_residue_electric", "se_wb_residue_ice", "ea_wb_residue_sonic_dog" };
        static readonly string[] EventNames = { "残念电击枪", "残念怨毒弩", "残念雷击炮", "残念寒冰射线", "残念兽吼放大器" };
        /// <summary>
        /// Writes display names straight into DataUtil.nameDataDic, replacing any entries already
        /// there, after the phase-two bag has registered its own names.
        /// </summary>
        public static void EnsureNames()
        {
            WorldBossPhaseTwoBag.EnsureNames();
            DataUtil.nameDataDic["am_wb_shadow"] = new NameXmlData("am_wb_shadow", "破影弹");
            for (int i = 0; i < EventIds.Length; i++) DataUtil.nameDataDic[EventIds[i]] = new NameXmlData(EventIds[i], EventNames[i]);
        }

        /// <summary>
        /// Set while a Do request is pending so that a second tap cannot send a second request. It
        /// is cleared in finally, so a failed request still releases it.
        /// </summary>
        static bool working;
        /// <summary>
        /// A service counts as usable only when it is live and its activity rules have loaded.
        /// Every public entry point checks this first and silently does nothing otherwise.
        /// </summary>
        static bool Valid(WorldBossOnlineServices service) { return service != null && service.Live && service.ActivityRulesReady; }
        /// <summary>
        /// Pauses the game and clears the menu panel's active UI before opening both panels. The
        /// aside panel gets empty callbacks, so only the choices can move the player on, and the
        /// choice cursor starts on the first item.
        /// </summary>
        static void Show(string text, List<ChoiceItem> choices)
        {
            var gm = GameManager.GetInstance(); if (gm != null) gm.isPause = true;
            MenuPanel.GetInstance().activeUI = null;
            AsidePanel.GetInstance().Open(text, delegate { return; }, delegate { return; }, false);
            ChoicePanel.GetInstance().Open(choices, 0);
        }
        static void Close() { ChoicePanel.GetInstance().Close(); AsidePanel.GetInstance().Close(); var gm = GameManager.GetInstance(); if (gm != null) gm.isPause = false; }
        /// <summary>
        /// The choice panel closes before the await so that no option can be picked mid-request.
        /// The result is shown only if the service is still live. The return button runs next, or
        /// Close when next is null, and errors show the innermost exception's message the same way.
        /// </summary>
        static async void Do(WorldBossOnlineServices service, string action, UnityAction next, string item = "", int tier = 0, string target = "")
        {
            if (working || !Valid(service)) return; working = true; ChoicePanel.GetInstance().Close();
            try { await service.TestAction(action, target, 0, tier, item); if (service.Live) Show(service.Message, new List<ChoiceItem> { new ChoiceItem("返回", next ?? Close) }); }
            catch (Exception e) { if (service.Live) Show(e.GetBaseException().Message, new List<ChoiceItem> { new ChoiceItem("返回", next ?? Close) }); }
            finally { working = false; }
        }

        /// <summary>
        /// Tier and equipment screens here lead back to this entry, which hands off to the energy
        /// reward panel with its last flag false.
        /// </summary>
        public static void Open(WorldBossOnlineServices service, UnityAction returned = null)
        {
            if (!Valid(service)) return;
            WorldBossEnergyRewardPanel.Open(service, returned, false);
        }

        public static void ClaimTier(WorldBossOnlineServices service, int tier, UnityAction returned)
        {
            // Tiers outside 0 to 4 are dropped before any request is made. A successful claim
            // returns to the reward panel.
            if (!Valid(service) || tier < 0 || tier >= 5) return;
            Do(service, "claim", () => Open(service, returned), "", tier);
        }

        public static void EquipmentMenu(WorldBossOnlineServices service, UnityAction returned) { Manage(service, returned); }

        public static void OpenText(WorldBossOnlineServices service, UnityAction returned = null)
        {
            // Lists one option per personal threshold. Bit i of personalMask marks tier i as
            // claimed, so a mask of 5 (binary 101) shows tiers 0 and 2 as claimed.
            if (!Valid(service)) return; var e = service.Energy;
            var choices = new List<ChoiceItem>();
            for (int i = 0; i < (e.personalThresholds?.Length ?? 0); i++)
            {
                // tier copies i so each delegate keeps its own index rather than the loop
                // variable.
                int tier = i; bool claimed = (e.personalMask & (1 << i)) != 0;
                string name = new[] { "金币8万", "因子1000", "波奇汽车", "攻击特效三选一", "钓鱼佬称号" }[i];
                choices.Add(new ChoiceItem(e.personalThresholds[i] + "：" + name + (claimed ? "（已领）" : ""), delegate
                {
                    // Refuses locally when the tier is already claimed or contribution is below
                    // its threshold. Only otherwise does it send a claim, so the server sees just
                    // the eligible taps.
                    if (claimed || e.myContribution < e.personalThresholds[tier]) Show(claimed ? "这档奖励已经领取。" : "个人贡献尚未达到这档。", new List<ChoiceItem> { new ChoiceItem("返回", () => Open(service, returned)) });
                    else Do(service, "claim", () => Open(service, returned), "", tier);
                }));
            }
            choices.Add(new ChoiceItem("返回", () => { Close(); if (returned != null) returned(); }));
            Show("个人贡献：" + e.myContribution + "\n奖励由邮件发放；称号、特效和纪念名片按账号保存。", choices);
        }

        static void ChooseEffect(WorldBossOnlineServices service, UnityAction returned)
        {
            // The chosen effect id is sent as the item with tier 3, and a confirmation screen
            // comes before the claim.
            var choices = new List<ChoiceItem>(); string[] ids = { "wb_effect_electric", "wb_effect_ice", "wb_effect_laser" };
            foreach (var id in ids)
            {
                string effect = id;
                choices.Add(new ChoiceItem(WorldBossActivityRewards.Name(effect) + "特效", delegate
                {
                    Show("确定选择" + WorldBossActivityRewards.Name(effect) + "？领取后只能装在对应属性的武器上。", new List<ChoiceItem> { new ChoiceItem("确定", () => Do(service, "claim", () => Open(service, returned), effect, 3)), new ChoiceItem("返回", () => ChooseEffect(service, returned)) });
                }));
            }
            choices.Add(new ChoiceItem("返回", () => Open(service, returned)));
            Show("三种攻击特效只能选择一份，不改变武器数值。", choices);
        }

        public static void Exchange(WorldBossOnlineServices service, bool guildOnly = false)
        {
            // The campaign-ended check runs before Valid and uses null-conditional access, so the
            // closing notice still shows when the service is null or not live.
            if (service?.Energy?.campaignEnded == true) { WorldBossPreludeScene.Message("本期兑换已结束。"); return; }
            if (!Valid(service)) return;
            if (!service.Energy.preludeUnlocked) { WorldBossPreludeScene.Message("请先向猎人协会总部提交愤怒之残念。"); return; }
            var choices = new List<ChoiceItem>();
            for (int i = 0; i < EventIds.Length; i++)
            {
                int n = i;
                // The price shows weaponResidueCost, or 160 when that cost is zero or negative.
                // guildOnly picks the guild exchange action, and after the request the exchange
                // screen reopens with the same flag.
                choices.Add(new ChoiceItem(EventNames[i] + "：" + (service.Energy.weaponResidueCost > 0 ? service.Energy.weaponResidueCost : 160) + "残念", delegate { Do(service, guildOnly ? "guild-exchange" : "exchange", () => Exchange(service, guildOnly), EventIds[n]); }));
            }
            if (service.Energy.ammoUnlocked)
            {
                // Both ammo options open the same wallet screen, whose opening flag is false; only
                // the residue price label uses the 40 fallback.
                choices.Add(new ChoiceItem("破影弹：" + (service.Energy.ammoResidueCost > 0 ? service.Energy.ammoResidueCost : 40) + "残念", () => { WorldBossPoyingWallet.Open(false); }));
                choices.Add(new ChoiceItem("破影弹：3钻", () => { WorldBossPoyingWallet.Open(false); }));
            }
            choices.Add(new ChoiceItem("获取残念", () => AcquireResidue(service)));
            choices.Add(new ChoiceItem("返回", Close));
            Show("可兑换残念：" + service.Energy.material.ToString("N0") + "\n个人贡献用于领取档位奖励，残念用于兑换。\n残念武器永久保留，可用于普通战斗。", choices);
        }

        public static void AcquireResidue(WorldBossOnlineServices service, UnityAction returned = null)
        {
            if (!Valid(service)) return;
            var save = SaveManager.GetSavePlayer();
            // Only a detector in the bag with a positive count counts as held. The choice label,
            // its action and the help text all change on this.
            bool held = save?.items?.Any(i => i != null && i.id == "wb_residue_detector" && i.num > 0) == true;
            var choices = new List<ChoiceItem>();
            // With a detector it goes straight to scanning; without one it asks the server for the
            // detector and then rebuilds this screen so the new item is found.
            choices.Add(new ChoiceItem(held ? "使用残念探测器" : "领取探测器用品", delegate { if (held) ScanResidue(service, returned); else Do(service, "detector", () => AcquireResidue(service, returned)); }));
            choices.Add(new ChoiceItem("残念兑换", () => Exchange(service)));
            choices.Add(new ChoiceItem("返回", () => { Close(); if (returned != null) returned(); }));
            Show("可兑换残念：" + service.Energy.material.ToString("N0") + "\n" +
                (held ? "残影消散后，在附近使用探测器，站到闪光点上按A，每点获得8～12残念。\n请在闪光点消失前调查，残念发到邮箱，领取后可兑换。" :
                    (service.Energy.stage == 1 ? "向猎人协会总部提交愤怒之残念后，探测器直接进入包裹。" : "向猎人协会总部提交愤怒之残念后，探测器直接进入包裹；已存仓库的请先取出。") + "\n在消散残影附近使用探测器，站到闪光点上按A获得残念。"), choices);
        }

        /// <summary>
        /// Falls back to the acquire screen when no usable detector is found. Otherwise it closes
        /// the menu but keeps the game paused while the item is used. Its callback unpauses only
        /// when the battle scene is not busy, then runs returned.
        /// </summary>
        public static void ScanResidue(WorldBossOnlineServices service, UnityAction returned = null)
        {
            if (!Valid(service)) return;
            var save = SaveManager.GetSavePlayer();
            var item = save?.items?.FirstOrDefault(i => i != null && i.id == "wb_residue_detector" && i.num > 0);
            if (item == null) { AcquireResidue(service, returned); return; }
            Close();
            var gm = GameManager.GetInstance();
            if (gm != null) gm.isPause = true;
            WorldBossBagActions.TryUse(item, delegate { if (gm != null && !gm.BattleSceneBusy()) gm.isPause = false; if (returned != null) returned(); });
        }

        /// <summary>
        /// Collects items from the bag, the warehouse, actor equipment and tank slots and tank
        /// items. Any instance id seen more than once is dropped entirely, not reduced to one copy,
        /// and items without an instance id are skipped.
        /// </summary>
        static List<ItemInstance> Weapons(SavePlayer s)
        {
            var list = new List<ItemInstance>();
            if (s == null) return list;
            list.AddRange(s.items ?? new List<ItemInstance>());
            list.AddRange(s.warehouseList ?? new List<ItemInstance>());
            foreach (var a in s.actors ?? new List<ActorStat>()) if (a?.equiped != null) list.AddRange(a.equiped);
            foreach (var tank in s.tanks ?? new List<TankStat>()) { if (tank?.holes != null) list.AddRange(tank.holes); if (tank?.items != null) list.AddRange(tank.items); }
            return list.Where(x => x != null && !string.IsNullOrEmpty(x.instanceId)).GroupBy(x => x.instanceId).Where(g => g.Count() == 1).Select(g => g.First()).ToList();
        }

        static void Manage(WorldBossOnlineServices service, UnityAction returned)
        {
            // Equip and remove options appear only for rewards that are owned. Each request
            // returns here so the status text refreshes.
            if (!Valid(service)) return; var e = service.Energy; var choices = new List<ChoiceItem>();
            if (e.attackEffect != null)
            {
                choices.Add(new ChoiceItem("装备" + WorldBossActivityRewards.Name(e.attackEffect.id) + "特效", () => ChooseWeapon(service, returned, 0)));
                choices.Add(new ChoiceItem("卸下攻击特效", () => Do(service, "effect-unequip", () => Manage(service, returned), e.attackEffect.id)));
            }
            if (e.fishingTitleOwned)
            {
                choices.Add(new ChoiceItem("装备钓鱼佬称号", () => ChooseActor(service, returned)));
                choices.Add(new ChoiceItem("卸下称号", () => Do(service, "title-unequip", () => Manage(service, returned))));
            }
            if (e.finalHitTitleOwned)
            {
                choices.Add(new ChoiceItem("装备最终一击称号", () => ChooseFinalActor(service, returned)));
                choices.Add(new ChoiceItem("卸下最终一击", () => Do(service, "final-title-unequip", () => Manage(service, returned))));
            }
            choices.Add(new ChoiceItem("返回", () => Open(service, returned)));
            Show("攻击特效：" + (e.attackEffect == null ? "未获得" : WorldBossActivityRewards.Name(e.attackEffect.id) + (string.IsNullOrEmpty(e.attackEffect.weaponInstanceId) ? "（未装备）" : "（已装备）")) +
                "\n钓鱼佬：" + (e.fishingTitleOwned ? (string.IsNullOrEmpty(e.fishingTitleActorId) ? "未装备" : ActorNameLookup.Of(e.fishingTitleActorId)) : "未获得") +
                "\n最终一击：" + (e.finalHitTitleOwned ? (string.IsNullOrEmpty(e.finalHitTitleActorId) ? "未装备" : ActorNameLookup.Of(e.finalHitTitleActorId)) : "未获得") +
                "\n活动纪念名片：" + (e.commemorativeCardOwned ? "已获得" : "未获得"), choices);
        }

        static void ChooseWeapon(WorldBossOnlineServices service, UnityAction returned, int page)
        {
            if (!Valid(service) || service.Energy.attackEffect == null) return; var effect = service.Energy.attackEffect;
            // Only weapons whose attack property matches the effect's element and whose type is a
            // human weapon or a tank main, second or special slot are listed.
            var weapons = Weapons(SaveManager.GetSavePlayer()).Where(w => { ItemData d; return DataUtil.TryGetItemData(w.id, out d) && (int)d.attackProperty == effect.element && (d.itemType == ItemType.HumanWeapon || d.itemType == ItemType.TankMain || d.itemType == ItemType.TankSecond || d.itemType == ItemType.TankSpecial); }).ToArray();
            // Four weapons per page, with the page clamped to the last one. For example, 9 weapons
            // give a last page of (9-1)/4 = 2, so a page of 5 becomes 2 and shows only index 8.
            // next is then 3, and since 12 is not below 9 there is no next-page option.
            page = Math.Max(0, Math.Min(page, Math.Max(0, (weapons.Length - 1) / 4)));
            var choices = new List<ChoiceItem>();
            for (int i = page * 4; i < Math.Min(weapons.Length, page * 4 + 4); i++)
            {
                // weapon is declared inside the loop, so each delegate sends its own instance id
                // as the target.
                var weapon = weapons[i]; choices.Add(new ChoiceItem(weapon.GetShowNamePlain(), () => Do(service, "effect-equip", () => Manage(service, returned), effect.id, 0, weapon.instanceId)));
            }
            int next = page + 1; if (next * 4 < weapons.Length) choices.Add(new ChoiceItem("下一页", () => ChooseWeapon(service, returned, next))); choices.Add(new ChoiceItem("返回", () => Manage(service, returned)));
            Show(weapons.Length == 0 ? "尚无可装备的对应属性武器。" : "选择具体武器，特效不会套用到其他同名武器。", choices);
        }

        static void ChooseFinalActor(WorldBossOnlineServices service, UnityAction returned)
        {
            var choices = new List<ChoiceItem>();
            // Lists every non-null actor in the save with no filter, and sends the chosen actor's
            // id as the target.
            foreach (var actor in SaveManager.GetSavePlayer().actors) if (actor != null) choices.Add(new ChoiceItem(actor.GetActorName(), () => Do(service, "final-title-equip", () => Manage(service, returned), "", 0, actor.id)));
            choices.Add(new ChoiceItem("返回", () => Manage(service, returned)));
            Show("选择佩戴最终一击的队员。\n佩戴者攻击时基础暴击概率额外+5个百分点。\n同一队员同时佩戴一个称号。", choices);
        }

        static void ChooseActor(WorldBossOnlineServices service, UnityAction returned)
        {
            // Works like the final-hit chooser but sends the title-equip action instead.
            var choices = new List<ChoiceItem>(); foreach (var a in SaveManager.GetSavePlayer().actors) if (a != null) choices.Add(new ChoiceItem(a.GetActorName(), () => Do(service, "title-equip", () => Manage(service, returned), "", 0, a.id)));
            choices.Add(new ChoiceItem("返回", () => Manage(service, returned)));
            Show("选择装备钓鱼佬称号的队员。\n己方全队角色六种属性抗性各提高20点。\n（火、冰、电、声波、毒、激光）", choices);
        }
    }
}
