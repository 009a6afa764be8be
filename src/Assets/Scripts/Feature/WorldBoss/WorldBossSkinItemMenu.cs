/*
 * Shows a text-and-choice menu for one 815 cannon instance, where the player equips or removes a
 * skin through the online service. Open builds an instance that refreshes skins and then shows
 * Main. Main leads to Choose, which pages through free skins, and to Change, which sends the equip
 * or unequip request. The service and account are captured at construction, and each async
 * continuation checks Current before touching the UI. A closed menu, a different account or a
 * replaced service stops the flow. busy blocks a second request while one is awaiting.
 */
using System;
using System.Linq;
using TorsaVia;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    /// <summary>Skin management for one 815 cannon instance.</summary>
    public sealed class WorldBossSkinItemMenu
    {
        private readonly WorldBossOnlineServices service;
        private readonly ItemInstance cannon;
        private readonly UnityAction returned;
        private readonly long account;
        private readonly string weaponId;
        private bool closed;
        private bool busy;
        private int page;

        /// <summary>
        /// Captures the service and account at open time so that Current can compare against them
        /// later.
        /// </summary>
        private WorldBossSkinItemMenu(ItemInstance item, UnityAction returnTo)
        {
            cannon = item;
            weaponId = item.instanceId;
            returned = returnTo;
            service = WorldBossOnlineServices.Current;
            account = NetSession.AccountId;
        }

        public static bool IsCannon(ItemInstance item)
        {
            return item != null && item.id == "lqc_pao815" &&
                   !string.IsNullOrEmpty(item.instanceId);
        }

        /// <summary>
        /// When vehicle skins are enabled, the vehicle skin menu opens instead and the item is not
        /// checked. Otherwise an item that fails IsCannon is ignored and returned is never called.
        /// </summary>
        public static void Open(ItemInstance item, UnityAction returned)
        {
            if (WorldBossVehicleSkins.Enabled)
            {
                WorldBossVehicleSkinMenu.Open(returned);
                return;
            }
            if (!IsCannon(item))
            {
                return;
            }
            new WorldBossSkinItemMenu(item, returned).Load();
        }

        /// <summary>
        /// False once Close has run, after the account changes, or when the captured service is no
        /// longer live or no longer the current one.
        /// </summary>
        private bool Current
        {
            get
            {
                return !closed && account == NetSession.AccountId &&
                       service != null && service.Live &&
                       WorldBossOnlineServices.Current == service;
            }
        }

        /// <summary>
        /// Clears the menu panel's active UI before showing the text in the aside panel.
        /// </summary>
        private void Text(string value)
        {
            var menu = MenuPanel.GetInstance();
            if (menu != null)
            {
                menu.activeUI = null;
            }
            AsidePanel.GetInstance().OpenImmediate(value);
        }

        /// <summary>
        /// Without a live service only the info message is shown. Otherwise skins are refreshed
        /// first, and the result or the error is shown only if the menu is still current.
        /// </summary>
        private async void Load()
        {
            if (service == null || !service.Live)
            {
                Info("请先连接活动服务器，再查看皮肤。");
                return;
            }
            busy = true;
            Text("正在读取这门815炮的皮肤…");
            try
            {
                await service.RefreshSkins();
                if (Current)
                {
                    Main();
                }
            }
            catch (Exception error)
            {
                if (Current)
                {
                    Info(error.GetBaseException().Message);
                }
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>
        /// Runs before every screen and request. A stale menu is closed outright. A message with a
        /// return button appears instead in these cases: the cannon's id or instance id changed,
        /// the inventory is missing or not open, or the cannon is absent from the inventory's
        /// cannon list.
        /// </summary>
        private bool Validate()
        {
            if (!Current)
            {
                Close();
                return false;
            }
            var inv = service.Inventory;
            if (cannon.id != "lqc_pao815" ||
                cannon.instanceId != weaponId ||
                inv == null || inv.open != 1 ||
                !(inv.cannons ?? new string[0]).Contains(weaponId))
            {
                Info("这门815炮或皮肤功能尚未同步，请返回后重试。");
                return false;
            }
            return true;
        }

        private void Main()
        {
            if (!Validate())
            {
                return;
            }
            var inv = service.Inventory;
            // The binding for this weapon picks the skin label: the first label when there is
            // none, the second otherwise.
            var binding = (inv.bindings ?? new WbSkinBinding[0])
                .FirstOrDefault(b => b != null && b.weaponInstanceId == weaponId);
            Text(WorldBossSkinPresentation.Describe(
                SaveManager.GetSavePlayer(), weaponId) + "\n当前皮肤：" +
                (binding == null ? "原装" : "815核爆") +
                "\n逐炮装备，会心一发概率+8%。\n" +
                service.PendingSkin);
            var panel = ChoicePanel.GetInstance();
            panel.Open(new System.Collections.Generic.List<ChoiceItem>
            {
                new ChoiceItem("选择皮肤", Choose),
                new ChoiceItem("卸下皮肤", delegate
                {
                    if (binding == null)
                    {
                        Info("这门炮当前使用原装效果。", Main);
                        return;
                    }
                    // Unequip sends the bound skin's instance id with the unequip flag set.
                    Change(binding.skinInstanceId, true);
                }),
                new ChoiceItem("返回", Close)
            });
        }

        private void Choose()
        {
            if (!Validate())
            {
                return;
            }
            // Only skins in state 0 with this item id are offered.
            var local = (service.Inventory.skins ?? new WbSkin[0])
                .Where(delegate(WbSkin s)
                {
                    return s != null && s.state == 0 &&
                           s.itemId == "skin_boss_01";
                }).ToArray();
            const int perPage = 4;
            // Ceiling division: 9 skins give (9 + 3) / 4 = 3 pages, and page 2 then shows only
            // index 8, labeled 9.
            var pages = (local.Length + perPage - 1) / perPage;
            if (local.Length == 0)
            {
                Info("没有未装备的815核爆皮肤。已装备在其他炮上的皮肤，请先从原炮卸下。", Main);
                return;
            }
            // The stored page is clamped because the list can shrink between visits.
            page = Math.Max(0, Math.Min(page, pages - 1));
            Text(WorldBossSkinPresentation.Describe(
                SaveManager.GetSavePlayer(), weaponId) +
                "\n选择皮肤（" + (page + 1).ToString() + "/" +
                pages.ToString() + "页）");
            var choices = new System.Collections.Generic.List<ChoiceItem>();
            var first = page * perPage;
            for (var i = first; i < Math.Min(local.Length, first + perPage); i++)
            {
                // skin is declared inside the loop, so each delegate captures its own entry.
                var skin = local[i];
                choices.Add(new ChoiceItem("815核爆皮肤 " +
                    (i + 1), delegate { Change(skin.skinInstanceId, false); }));
            }
            if (pages > 1)
            {
                choices.Add(new ChoiceItem("下一页", delegate
                {
                    // The next-page choice wraps from the last page back to the first.
                    page = (page + 1) % pages;
                    Choose();
                }));
            }
            choices.Add(new ChoiceItem("返回", Main));
            ChoicePanel.GetInstance().Open(choices);
        }

        private async void Change(string skin, bool unequip)
        {
            // busy makes a second tap during a pending request do nothing.
            if (busy || !Validate())
            {
                return;
            }
            busy = true;
            ChoicePanel.GetInstance().Close();
            Text("正在确认皮肤操作…");
            try
            {
                // After the await, the outcome is shown only if the menu is still current, and its
                // return button leads back to Main.
                await service.Equip(skin, weaponId, unequip);
                if (Current)
                {
                    Info(service.Message + "\n" +
                        WorldBossSkinPresentation.Describe(
                        SaveManager.GetSavePlayer(), weaponId), Main);
                }
            }
            catch (Exception error)
            {
                if (Current)
                {
                    Info(error.GetBaseException().Message, Main);
                }
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>
        /// Shows text with a single return button that goes to next, or closes the menu when next
        /// is null.
        /// </summary>
        private void Info(string value, UnityAction next = null)
        {
            Text(value);
            ChoicePanel.GetInstance().Open(new System.Collections.Generic.List<ChoiceItem>
            {
                new ChoiceItem("返回", next ?? Close)
            });
        }

        /// <summary>
        /// Runs only once; later calls return at once. returned is invoked only if
        /// NetSession.AccountId still matches the account captured at open.
        /// </summary>
        private void Close()
        {
            if (closed)
            {
                return;
            }
            closed = true;
            ChoicePanel.GetInstance().Close();
            AsidePanel.GetInstance().Close();
            if (account == NetSession.AccountId)
            {
                returned?.Invoke();
            }
        }
    }
}
