// Part of the game-server stand-in: the world-boss energy phase and everything the account keeps for the event
// (TorsaVia.WorldBoss.WorldBossOnlineApi / WorldBossOnlineServices, WorldBossEpilogueClient, WorldBossPoyingWallet).
// Op 104 is one op with four shapes, told apart by the body:
//   {} (or null)                      -> WbEnergy (the account's view of the campaign; storyFlowVersion 3, so the client
//                                        runs the "activity rules" flow: engage ticket -> 105 with the ticket)
//   {test, reqId, shadowKey, index, tier, itemId}
//                                     -> WbTestReceipt{ok, ticket, expiresAt, message, material, materialRevision,
//                                        personalMask, suppliesGranted, campaignEnded, activeShadowCount, maxActiveShadows,
//                                        nextShadowReadyAt, energyState, shadowState, goldBalance}; test = engage (ticket
//                                        for shadowKey, 10 min) | hidden (shadowKey, index: a hidden point, 8-12 残念 by
//                                        mail, credited when the mail is claimed; 20% +10 energy) | claim (tier 0-4 personal
//                                        reward; tier 3 may carry itemId = an effect) | open-reward (shadowKey = reward-bag
//                                        id: wb_title_fisher, wb_title_final_hit, wb_commemorative_card, wb_effect_choice
//                                        with itemId = effect) | effect-equip (shadowKey = weapon instanceId, itemId =
//                                        effect) | effect-unequip | title-/final-title-/disaster-title-equip (shadowKey =
//                                        actor id) | ...-unequip | detector | phase2-intro | exchange / guild-exchange
//                                        (itemId = residue weapon, 160 残念, by mail) | buy (itemId shenbao 10 diamonds |
//                                        tb_wb_sonic 2800 gold, by mail, daily stock). Same reqId = same receipt.
//   {action: "epilogue-state|seen|read|talk|gift"}
//                                     -> WbEpilogue{ok, eligible, animationSeen, letterClaimed, letterRead, agentTalked,
//                                        giftConfigured, giftClaimed, giftMailId, localPreview, normal, extra} for the
//                                        latest ended campaign the account took part in (normal = solo record, extra =
//                                        team record: {available, activityId, damage, rank}); seen gives the letter,
//                                        gift mails ea_wb_luminous_pulse once (giftClaimed = that mail is claimed).
//   WbPoyingRequest{action: ammo-state|ammo-buy|ammo-refund|ammo-exchange|ammo-use, itemId, count, battleId, reqId,
//                   ownerAccountId}
//                                     -> WbPoyingState{ok, replay, paidItemId am_wb_shadow_paid, residueItemId
//                                        am_wb_shadow_residue, ownerAccountId, revision, paid, residue, refundable,
//                                        refundDiamondPerAmmo 3, refundDays 7, refundUntil, expiresAt, consumed,
//                                        refundDiamond, message, serverTime}; buy 3 diamonds each, refund 3 each, exchange
//                                        40 残念 each (residue ammo ends with the campaign), use spends in a boss session
//                                        (the session's reporter may spend a member's ammo).
// 105 {reqId, shadowKey, type, win, ticket} -> WbEnergyReceipt{ok, replay, gain, energy, fullEnergy, percent, expGranted
//     (100 for a won battle), bossSummoned, bossId, message, energyState, shadowState, serverTime}: talk 40-60 energy,
//     won battle 80-120, lost battle 0 (the shadow stays); the shadow then respawns after its region's time (600 s).
// 106 {} -> WbEnergyShadows{open, sessionId, serverTime, shadows[{shadowKey "<session>:<region>", typeName, mapId, type
//     1 talk | 2 battle, x, y, state 0 here | 1 respawning, respawnIn, generation}], hidden[{shadowKey, mapId, index, x, y}]}
// 89 {reqId, shadowKey} -> WbEnergyBattleReceipt{ok, token, expireAt}; 90 {reqId, shadowKey, token, win, rounds} ->
//    {ok, win, token, resultToken}; 108 {reqId, shadowKey, talkNode, battleToken} -> WbInvestigationReceipt{ok, ticket,
//    shadowType, shadowRound, expireAt, serverTime} (the older ticket path; its tickets are taken by 105 as well).
// 97 {x, y} -> WbTreasureStatus (grid 90,15; costs wb_shadow_treasure_map + chanzi; reward se_wb_old_laser by mail, once
//    per account); 98 {reqId, mapId, x, y} -> WbTreasureReceipt; 99 {reqId} -> the receipt of that request (found=false
//    when unknown).
// Regions of the shadows: WorldBoss/EnergyRegions.json of the game's resources folder (the client's layout, 42 regions);
// without it the server lays 42 regions of its own around the seven towns (the client shows no shadow it cannot place).
// Energy: one server-wide total per campaign (PROGRAM_WB_FULL_ENERGY, default 100 000); tiers at 25/50/75/100% give every
// account that has unlocked the event chests, gold, factors and the card (push 9422 WbEnergyPush on every change).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const string PaidAmmo = "am_wb_shadow_paid", ResidueAmmo = "am_wb_shadow_residue", ResidueItem = "wb_residue_material",
            MapItem = "wb_shadow_treasure_map", ShovelItem = "chanzi", TreasureReward = "se_wb_old_laser", SonicItem = "tb_wb_sonic",
            GiftItem = "ea_wb_luminous_pulse";
        const int WbStoryFlow = 3, WeaponResidueCost = 160, AmmoResidueCost = 40, AmmoDiamond = 3, MaxActiveShadows = 28;
        /// <summary>The 7 story items the server keeps for the prelude and phase two (WorldBossPreludeInventory, version 3).</summary>
        static readonly string[] WbStoryItems =
        {
            "wb_remnant_weak", "wb_remnant_anger", "wb_residue_detector", MapItem, "wb_negative_collector", "wb_phase2_intel", "wb_phase2_wanted"
        };
        static readonly string[] WbRewardBagItems = { ChestItem, ChoiceItem, FisherItem, FinalItem, CardItem, SkinItem };
        static readonly long[] WbThresholds = { 1500, 4500, 9000, 14500, 21000 };
        static readonly string[] WbTierNames = { "金币8万", "因子1000", "波奇汽车", "攻击特效三选一", "钓鱼佬称号" };
        /// <summary>No item id for the 9000-point reward exists in the client code: this id is the server's choice.</summary>
        const string PochiCarItem = "wb_pochi_car";
        static readonly string[] WbEffects = { "wb_effect_electric", "wb_effect_ice", "wb_effect_laser" };
        static readonly string[] WbResidueWeapons = { "ea_wb_residue_electric", "ea_wb_residue_gas", "ta_wb_residue_electric", "se_wb_residue_ice", "ea_wb_residue_sonic_dog" };
        readonly long m_WbFullEnergy = Math.Max(1, LongSetting("PROGRAM_WB_FULL_ENERGY", 100000));
        static readonly long DisasterBefore = new DateTimeOffset(2026, 11, 4, 0, 0, 0, TimeSpan.FromHours(8)).ToUnixTimeMilliseconds();

        void RegisterWorldBossEnergyOps()
        {
            m_Ops[104] = (s, d) => WbGuard(s, () => WbMulti(s, d), d["test"] != null || !(((string)d["action"] ?? "") is "" or "epilogue-state" or "ammo-state"));
            m_Ops[105] = (s, d) => WbGuard(s, () => WbContribute(s.Account, d));
            m_Ops[106] = (s, d) => WbGuard(s, () => Reply.Ok(WbShadowState(s.Account, WbCurrent)), false);
            m_Ops[89] = (s, d) => WbGuard(s, () => WbBeginEnergyBattle(s.Account, d));
            m_Ops[90] = (s, d) => WbGuard(s, () => WbFinishEnergyBattle(s.Account, d));
            m_Ops[108] = (s, d) => WbGuard(s, () => WbInvestigation(s.Account, d));
            m_Ops[97] = (s, d) => WbGuard(s, () => Reply.Ok(WbTreasureStatus(s.Account)), false);
            m_Ops[98] = (s, d) => WbGuard(s, () => WbDig(s.Account, d));
            m_Ops[99] = (s, d) => WbGuard(s, () => WbTreasureResult(s.Account, d), false);
        }

        Reply WbMulti(Session s, JToken d)
        {
            var a = s.Account;
            if (d is JObject o && o["test"] != null) return WbTestAction(a, o);
            string action = (string)d["action"] ?? "";
            if (action.StartsWith("epilogue-")) return WbEpilogue(a, action);
            if (action.StartsWith("ammo-")) return WbPoying(a, (JObject)d);
            if (action.Length > 0) return Reply.Err(1301, "未知的活动操作 " + action);
            return Reply.Ok(WbEnergyState(a, WbCurrent));
        }

        // ---------------- account state ----------------

        JObject Wb(Account a)
        {
            var w = State(a, "wb");
            foreach (var key in new[] { "bag", "titles", "receipts", "treasure", "epilogue", "poying" })
                if (!(w[key] is JObject)) w[key] = new JObject();
            foreach (var key in new[] { "skins815", "vskins" })
                if (!(w[key] is JArray)) w[key] = new JArray();
            return w;
        }

        /// <summary>What the account keeps for one campaign (story step and items, energy, shadows, merchant stock ...).</summary>
        JObject WbC(Account a, long cid)
        {
            var w = Wb(a);
            string key = "c" + cid;
            if (w[key] is JObject c) return c;
            // the story bag's revision goes on from the account's earlier campaigns (the client keeps the highest it applied)
            long bagRev = (w.Properties().Select(p => p.Value is JObject o ? (long?)o["bagRev"] : null).Max() ?? 0L) + 1;
            c = new JObject
            {
                ["step"] = 0, ["hospitalClue"] = false, ["bag"] = new JObject(WbStoryItems.Select(i => new JProperty(i, 0))), ["bagRev"] = bagRev,
                ["granted"] = new JArray(), ["contribution"] = 0L, ["material"] = 0L, ["materialRev"] = 1L, ["personalMask"] = 0, ["tiersGranted"] = 0,
                ["shadows"] = new JObject(), ["hidden"] = new JObject(), ["tickets"] = new JObject(), ["battles"] = new JObject(),
                ["phase2"] = false, ["supplies"] = false, ["residueAmmo"] = 0, ["prelude"] = new JObject { ["results"] = new JObject() },
                ["merchant"] = new JObject(), ["swept"] = false
            };
            w[key] = c;
            // only the latest campaigns are kept per account
            foreach (var old in w.Properties().Where(p => p.Name.StartsWith("c") && long.TryParse(p.Name.Substring(1), out var n) && n < cid - 3).ToList())
                old.Remove();
            return c;
        }

        int WbBagCount(Account a, string id)
        {
            var w = Wb(a);
            return id == SkinItem ? ((JArray)w["skins815"]).Count : (int?)w["bag"][id] ?? 0;
        }

        void WbAddBag(Account a, string id, int n) { var bag = (JObject)Wb(a)["bag"]; bag[id] = Math.Max(0, ((int?)bag[id] ?? 0) + n); }

        void WbAddSkin815(Account a, int source)
        {
            ((JArray)Wb(a)["skins815"]).Add(new JObject
            {
                ["skinInstanceId"] = "SK-" + Store.NewToken(), ["itemId"] = SkinItem, ["weaponInstanceId"] = "", ["source"] = source, ["atMs"] = Store.NowMs()
            });
        }

        JObject WbReceipt(Account a, string key)
        {
            if (!(Wb(a)["receipts"][key] is JObject r)) return null;
            r = (JObject)r.DeepClone();
            r["replay"] = true;
            return r;
        }

        void WbKeepReceipt(Account a, string key, JObject reply)
        {
            var all = (JObject)Wb(a)["receipts"];
            all[key] = reply.DeepClone();
            Trim(all, 500);
        }

        /// <summary>ItemType of an item: the game data's, else by the id's prefix (the event's items are not all in the data).</summary>
        int WbItemType(string id)
        {
            int t = Data.TypeOf(id);
            if (t >= 0) return t;
            if (id.StartsWith("ea_")) return Catalog.HumanWeapon;
            if (id.StartsWith("ta_")) return Catalog.TankMain;
            if (id.StartsWith("tb_")) return Catalog.TankMain + 1;
            if (id.StartsWith("se_")) return Catalog.TankSpecial;
            if (id.StartsWith("td_")) return Catalog.TankComputer;
            if (id.StartsWith("te_") || id.StartsWith("ee_")) return Catalog.TankEngine;
            if (id.StartsWith("am_")) return 19;
            if (id == "solu_glasses") return 6;
            if (id == "solu_iron_boots") return 10;
            return 1;
        }

        /// <summary>An affix of the item type's pool (DataUtil.affixPool); without game data a weapon affix the code names.</summary>
        string WbAffix(int type)
        {
            var pool = Data.AffixPool(type);
            if (pool != null && pool.Count > 0) return pool[m_Random.Next(pool.Count)];
            return type == Catalog.HumanWeapon || (type >= Catalog.TankMain && type <= Catalog.TankSpecial) ? "affix_zhongzhan" : "affix_xietong";
        }

        JObject WbItem(string id, int num)
        {
            return new JObject { ["id"] = id, ["instanceId"] = "", ["dropToken"] = "", ["itemType"] = WbItemType(id), ["num"] = num, ["ammoNum"] = -1, ["affixId"] = "", ["affixStar"] = 0 };
        }

        /// <summary>A fresh equipment piece (instance id, a pool affix at 1 star, a drop token), registered to the account.</summary>
        JObject WbEquipment(Account a, string id, string src)
        {
            int type = WbItemType(id);
            string instanceId = NewInstanceId(), affix = WbAffix(type), token = "dt-" + Store.NewToken();
            RegisterInstance(a, instanceId, id, affix, 1, src);
            ((JObject)World("equipment")[instanceId])["dropToken"] = token;
            return ItemJson(id, type, instanceId, affix, 1, token);
        }

        long WbLastMailId(Account a) { return (long?)Mails(a).LastOrDefault()?["id"] ?? 0; }

        /// <summary>残念 sent by mail count once the mail is claimed (the client puts them in the bag when it claims).</summary>
        void WbCollectCredits(Account a)
        {
            foreach (var m in Mails(a).Where(m => m["wbCredit"] is JObject && (bool)m["claimed"] && m["wbCredited"] == null))
            {
                var credit = (JObject)m["wbCredit"];
                var ac = WbC(a, (long)credit["campaign"]);
                ac["material"] = (long)ac["material"] + (long)credit["material"];
                ac["materialRev"] = (long)ac["materialRev"] + 1;
                m["wbCredited"] = true;
            }
        }

        bool WbUnlocked(JObject ac) { return (int)ac["step"] >= 6; }

        /// <summary>When a campaign has ended the items that expire with it are taken back once.</summary>
        void WbSweep(JObject c, JObject ac)
        {
            if ((bool)ac["swept"] || !WbEnded(c, UnixNow)) return;
            var bag = (JObject)ac["bag"];
            foreach (var id in new[] { "wb_residue_detector", "wb_negative_collector" }) bag[id] = 0;
            ac["bagRev"] = (long)ac["bagRev"] + 1;
            ac["material"] = 0L;
            ac["materialRev"] = (long)ac["materialRev"] + 1;
            ac["residueAmmo"] = 0;
            ac["swept"] = true;
        }

        // ---------------- regions and shadows ----------------

        sealed class WbRegion { public string id, mapId, kind; public int respawn; public int x, y; public (int x, int y)[] hidden; }
        List<WbRegion> m_WbRegions;

        static string ResourcesRoot()
        {
            var res = Environment.GetEnvironmentVariable("PROGRAM_SERVER_RESOURCES") ?? Environment.GetEnvironmentVariable("UNITY_RESOURCES");
            if (res != null) return res;
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Program.sln"))) return Path.Combine(dir.FullName, "src", "Assets", "Resources");
            return null;
        }

        List<WbRegion> WbRegions
        {
            get
            {
                if (m_WbRegions != null) return m_WbRegions;
                var list = new List<WbRegion>();
                string file = ResourcesRoot() == null ? null : Path.Combine(ResourcesRoot(), "WorldBoss", "EnergyRegions.json");
                if (file != null && File.Exists(file))
                {
                    try
                    {
                        foreach (var r in (JObject.Parse(File.ReadAllText(file))["regions"] as JArray) ?? new JArray())
                            list.Add(new WbRegion
                            {
                                id = (string)r["id"], mapId = (string)r["mapId"], kind = (string)r["kind"] ?? "", respawn = (int?)r["respawnSeconds"] ?? 0,
                                x = (int)r["spawn"]["x"], y = (int)r["spawn"]["y"],
                                hidden = ((JArray)r["hidden"]).Select(h => ((int)h["x"], (int)h["y"])).ToArray()
                            });
                    }
                    catch (Exception e) { Console.WriteLine("world boss: " + file + ": " + e.Message); list.Clear(); }
                }
                if (list.Count == 0)
                {
                    // no layout: six regions around each of the seven towns
                    foreach (var t in WbTowns)
                        for (int i = 0; i < 6; i++)
                        {
                            int x = t.x + (i % 3 - 1) * 6, y = t.y + (i / 3 == 0 ? 5 : -5);
                            list.Add(new WbRegion
                            {
                                id = t.map + "-" + (i + 1), mapId = t.map, kind = "town", respawn = 0, x = x, y = y,
                                hidden = new[] { (x + 1, y), (x - 1, y), (x, y + 1), (x, y - 1), (x + 1, y + 1) }
                            });
                        }
                }
                foreach (var r in list) if (r.respawn <= 0) r.respawn = r.kind == "teleport-town" ? 900 : 600;
                return m_WbRegions = list;
            }
        }

        /// <summary>28 of the regions hold a shadow; the set changes every hour.</summary>
        List<WbRegion> WbActiveRegions(long cid, long now)
        {
            var rng = new Random((int)(cid * 7919 + now / 3600));
            return WbRegions.OrderBy(_ => rng.Next()).Take(Math.Min(MaxActiveShadows, WbRegions.Count)).ToList();
        }

        static int WbShadowType(long cid, string region, int gen, long account)
        {
            return new Random((int)((cid * 31 + account) * 31 + gen) ^ region.GetHashCode()).Next(2) + 1;
        }

        /// <summary>The account's shadow in a region: respawned when its time is up (a new generation).</summary>
        JObject WbShadow(Account a, JObject ac, long cid, WbRegion r, long now)
        {
            var all = (JObject)ac["shadows"];
            if (!(all[r.id] is JObject sh)) all[r.id] = sh = new JObject { ["gen"] = 0, ["consumedAt"] = 0L };
            if ((long)sh["consumedAt"] > 0 && now >= (long)sh["consumedAt"] + r.respawn)
            {
                sh["gen"] = (int)sh["gen"] + 1;
                sh["consumedAt"] = 0L;
            }
            sh["type"] = WbShadowType(cid, r.id, (int)sh["gen"], a.id);
            return sh;
        }

        JObject WbShadowState(Account a, JObject c)
        {
            long now = UnixNow, cid = (long)c["id"];
            var ac = WbC(a, cid);
            bool open = WbOpen(c, now);
            var shadows = new JArray();
            var hidden = new JArray();
            if (WbCollecting(c, ac, now))
            {
                foreach (var r in WbActiveRegions(cid, now))
                {
                    var sh = WbShadow(a, ac, cid, r, now);
                    long consumed = (long)sh["consumedAt"];
                    shadows.Add(new JObject
                    {
                        ["shadowKey"] = cid + ":" + r.id, ["typeName"] = (int)sh["type"] == 1 ? "对话" : "战斗", ["mapId"] = r.mapId,
                        ["type"] = sh["type"], ["x"] = r.x, ["y"] = r.y, ["state"] = consumed > 0 ? 1 : 0,
                        ["respawnIn"] = consumed > 0 ? Math.Max(0, consumed + r.respawn - now) : 0, ["generation"] = sh["gen"]
                    });
                }
                foreach (var p in ((JObject)ac["hidden"]).Properties().ToList())
                {
                    var h = (JObject)p.Value;
                    var r = WbRegions.FirstOrDefault(x => x.id == p.Name);
                    if (r == null || now >= (long)h["until"]) { p.Remove(); continue; }
                    var taken = ((JArray)h["taken"]).Select(x => (int)x).ToList();
                    foreach (int i in ((JArray)h["points"]).Select(x => (int)x).Where(i => !taken.Contains(i)))
                        hidden.Add(new JObject { ["shadowKey"] = cid + ":" + r.id, ["mapId"] = r.mapId, ["index"] = i, ["x"] = r.hidden[i].x, ["y"] = r.hidden[i].y });
                }
            }
            return new JObject { ["open"] = open ? 1 : 0, ["sessionId"] = cid, ["serverTime"] = now, ["shadows"] = shadows, ["hidden"] = hidden };
        }

        /// <summary>The event is open while the campaign runs (prelude and hunt); the prelude's unlock is its own field.</summary>
        static bool WbOpen(JObject c, long now)
        {
            int stage = WbStage(c, now);
            return stage == 1 || stage == 2;
        }

        /// <summary>Energy collection is open while the campaign runs, for accounts past the headquarters report.</summary>
        bool WbCollecting(JObject c, JObject ac, long now) { return WbOpen(c, now) && WbUnlocked(ac); }

        /// <summary>The shadow a key names for this account, when it is here now; null otherwise.</summary>
        (WbRegion region, JObject shadow) WbFindShadow(Account a, JObject ac, long cid, string key, long now)
        {
            var parts = (key ?? "").Split(':', 2);
            if (parts.Length != 2 || parts[0] != cid.ToString()) return (null, null);
            var r = WbActiveRegions(cid, now).FirstOrDefault(x => x.id == parts[1]) ?? WbRegions.FirstOrDefault(x => x.id == parts[1]);
            if (r == null) return (null, null);
            return (r, WbShadow(a, ac, cid, r, now));
        }

        void WbConsumeShadow(JObject ac, WbRegion r, JObject sh, long now)
        {
            sh["consumedAt"] = now;
            var rng = new Random();
            int first = rng.Next(r.hidden.Length), second = rng.Next(r.hidden.Length - 1);
            if (second >= first) second++;
            ((JObject)ac["hidden"])[r.id] = new JObject { ["gen"] = sh["gen"], ["points"] = new JArray(first, second), ["taken"] = new JArray(), ["until"] = now + r.respawn };
        }

        // ---------------- energy ----------------

        int WbPercent(JObject c) { return (int)Math.Min(100, (long)c["energy"] * 100 / m_WbFullEnergy); }

        /// <summary>Adds energy to the server-wide total and the account's contribution; tier crossings are announced.</summary>
        void WbAddEnergy(Account a, JObject c, JObject ac, long gain, int reason)
        {
            if (gain <= 0) return;
            int before = WbPercent(c) / 25;
            c["energy"] = Math.Min(m_WbFullEnergy, (long)c["energy"] + gain);
            ac["contribution"] = (long)ac["contribution"] + gain;
            int after = WbPercent(c) / 25;
            WbBroadcast(9422, new JObject
            {
                ["sessionId"] = c["id"], ["energy"] = c["energy"], ["fullEnergy"] = m_WbFullEnergy, ["percent"] = WbPercent(c),
                ["bossSummoned"] = WbStage(c, UnixNow) >= 2 ? 1 : 0, ["reason"] = reason, ["bossId"] = WbBossId
            });
            for (int t = before + 1; t <= after; t++)
            {
                c["tiers"] = t;
                WbNotice(1, "全服能量达到" + t * 25 + "%！全员对断章之影伤害+" + t * 25 + "%，阶段奖励已发放。", (long)c["id"]);
            }
        }

        /// <summary>Server-wide tier rewards reach every account that has unlocked the event: chests, gold, factors, the card.</summary>
        void WbGrantTiers(Account a, JObject c, JObject ac)
        {
            if (!WbUnlocked(ac)) return;
            int reached = WbPercent(c) / 25;
            for (int t = (int)ac["tiersGranted"] + 1; t <= reached; t++)
            {
                WbAddBag(a, ChestItem, 5);
                if (t == 4) WbAddBag(a, CardItem, 1);
                long gold = t >= 2 ? 80000 : 0, legend = t >= 3 ? 500 : 0;
                SendMail(a, "全服能量达到" + t * 25 + "%", "活动宝箱×5已放入活动背包" + (gold > 0 ? "；金币" + gold : "") + (legend > 0 ? "、因子" + legend : "")
                    + (t == 4 ? "；活动纪念名片已放入活动背包" : ""), new JObject { ["gold"] = gold, ["legend"] = legend });
                ac["tiersGranted"] = t;
            }
        }

        JArray WbStoryBag(Account a, JObject ac)
        {
            var save = ArchiveJson(a);
            var stored = new HashSet<string>((save?["warehouseList"] as JArray ?? new JArray()).Select(x => (string)(x as JObject)?["id"] ?? ""));
            var carried = new HashSet<string>((save?["items"] as JArray ?? new JArray()).Select(x => (string)(x as JObject)?["id"] ?? ""));
            var bag = (JObject)ac["bag"];
            return new JArray(WbStoryItems.Select(id => new JObject
            {
                ["id"] = id, ["num"] = Math.Clamp((int?)bag[id] ?? 0, 0, 1), ["location"] = stored.Contains(id) && !carried.Contains(id) ? "warehouse" : "bag"
            }));
        }

        /// <summary>Issued pieces the archive does not hold yet (the client adds each once).</summary>
        JArray WbGrantedInstances(Account a, JObject ac)
        {
            var save = ArchiveJson(a);
            var held = new HashSet<string>(ArchiveItems(save).Select(x => (string)x.item["instanceId"] ?? ""));
            return new JArray(((JArray)ac["granted"]).Where(x => !held.Contains((string)x["instanceId"])).Select(x => x.DeepClone()));
        }

        JObject WbMerchant(Account a, JObject ac, long now)
        {
            long day = WbDayOf(now, 3);
            var m = (JObject)ac["merchant"];
            if ((long?)m["day"] != day) { m["day"] = day; m["shenbao"] = 3; m["sonic"] = 2; }
            var town = WbTowns[(int)(day % WbTowns.Length)];
            return new JObject
            {
                ["mapId"] = town.map, ["stockScope"] = "account", ["x"] = town.x - 2, ["y"] = town.y + 1,
                ["sonicLeft"] = m["sonic"], ["shenbaoLeft"] = m["shenbao"], ["refreshHour"] = 3
            };
        }

        JObject WbEnergyState(Account a, JObject c)
        {
            long now = UnixNow, cid = (long)c["id"];
            var ac = WbC(a, cid);
            var w = Wb(a);
            WbCollectCredits(a);
            WbSweep(c, ac);
            WbGrantTiers(a, c, ac);
            int stage = WbStage(c, now);
            bool ended = WbEnded(c, now), open = WbOpen(c, now), collecting = WbCollecting(c, ac, now);
            var shadows = WbShadowState(a, c);
            var live = ((JArray)shadows["shadows"]).Where(x => (int)x["state"] == 0).Count();
            var waiting = ((JArray)shadows["shadows"]).Where(x => (int)x["state"] == 1).Select(x => now + (long)x["respawnIn"]).DefaultIfEmpty(0).Min();
            var titles = (JObject)w["titles"];
            long goldBalance = -1;
            if ((bool?)w["goldDirty"] == true && a.archive != null) { goldBalance = Gold(a); w["goldDirty"] = false; }
            var rewardBag = new JArray(WbRewardBagItems.Select(id => new JObject { ["id"] = id, ["num"] = WbBagCount(a, id), ["location"] = "bag" }));
            return new JObject
            {
                ["sessionId"] = cid, ["open"] = open ? 1 : 0, ["stage"] = Math.Clamp(stage, 1, 2), ["energy"] = c["energy"], ["fullEnergy"] = m_WbFullEnergy,
                ["percent"] = WbPercent(c), ["summonedAt"] = c["phase2"], ["sessionEndAt"] = c["end"], ["bossSummoned"] = stage >= 2 ? 1 : 0,
                ["canInvestigate"] = collecting && !ended ? 1 : 0, ["preludeUnlocked"] = WbUnlocked(ac), ["phaseTwoIntroduced"] = (bool)ac["phase2"],
                ["ammoUnlocked"] = WbUnlocked(ac) && stage >= 2 && !ended, ["phaseTwoStartsAt"] = c["phase2"], ["phaseTwoDurationDays"] = 5,
                ["weaponResidueCost"] = WeaponResidueCost, ["ammoResidueCost"] = AmmoResidueCost, ["effectChoicesAvailable"] = WbBagCount(a, ChoiceItem),
                ["storyFlowVersion"] = WbStoryFlow, ["rewardBagVersion"] = 1, ["energyBattleVersion"] = 1, ["inventoryRevision"] = ac["bagRev"],
                ["bagItems"] = WbStoryBag(a, ac), ["rewardBag"] = rewardBag, ["grantedInstances"] = WbGrantedInstances(a, ac),
                ["goldBalance"] = goldBalance, ["myContribution"] = ac["contribution"], ["serverTime"] = now, ["bossId"] = WbBossId,
                ["testProfileLabel"] = "", ["profileId"] = "standard", ["campaignResult"] = (string)c["result"] ?? "", ["missingParams"] = new JArray(),
                ["campaignEnded"] = ended, ["suppliesGranted"] = (bool)ac["supplies"], ["materialRevision"] = ac["materialRev"],
                ["activeShadowCount"] = live, ["maxActiveShadows"] = MaxActiveShadows, ["nextShadowReadyAt"] = waiting, ["material"] = ac["material"],
                ["personalMask"] = ac["personalMask"], ["personalThresholds"] = new JArray(WbThresholds), ["personalGold"] = new JArray(80000, 0, 0, 0, 0),
                ["personalRewardNames"] = new JArray(WbTierNames), ["attackEffect"] = w["effect"]?.DeepClone() ?? JValue.CreateNull(),
                ["merchant"] = collecting && !ended ? WbMerchant(a, ac, now) : JValue.CreateNull(),
                ["finalHitTitleOwned"] = (bool?)titles["final"] == true, ["finalHitTitleActorId"] = (string)titles["finalActor"] ?? "",
                ["fishingTitleOwned"] = (bool?)titles["fisher"] == true, ["fishingTitleActorId"] = (string)titles["fisherActor"] ?? "",
                ["disasterTitleOwned"] = a.createdMs > 0 && a.createdMs < DisasterBefore, ["disasterTitleActorId"] = (string)titles["disasterActor"] ?? "",
                ["commemorativeCardOwned"] = (bool?)w["card"] == true
            };
        }

        JObject WbTestReceipt(Account a, JObject c, JObject ac, string message, string ticket = "", long expiresAt = 0, bool withState = false)
        {
            var energy = withState ? WbEnergyState(a, c) : null;
            var shadows = withState ? WbShadowState(a, c) : null;
            return new JObject
            {
                ["ok"] = true, ["ticket"] = ticket, ["message"] = message, ["expiresAt"] = expiresAt, ["campaignEnded"] = WbEnded(c, UnixNow),
                ["suppliesGranted"] = (bool)ac["supplies"], ["materialRevision"] = ac["materialRev"], ["material"] = ac["material"],
                ["personalMask"] = ac["personalMask"], ["activeShadowCount"] = energy?["activeShadowCount"] ?? 0, ["maxActiveShadows"] = MaxActiveShadows,
                ["nextShadowReadyAt"] = energy?["nextShadowReadyAt"] ?? 0, ["energyState"] = (JToken)energy ?? JValue.CreateNull(),
                ["shadowState"] = (JToken)shadows ?? JValue.CreateNull(), ["goldBalance"] = -1
            };
        }

        // ---------------- 104 test actions ----------------

        Reply WbTestAction(Account a, JObject d)
        {
            string test = (string)d["test"] ?? "", reqId = (string)d["reqId"] ?? "";
            if (reqId.Length == 0) return Reply.Err(1301, "缺少请求编号");
            var done = WbReceipt(a, "104:" + reqId);
            if (done != null) return Reply.Ok(done);
            long now = UnixNow;
            var c = WbCurrent;
            long cid = (long)c["id"];
            var ac = WbC(a, cid);
            WbCollectCredits(a);
            WbSweep(c, ac);
            string key = (string)d["shadowKey"] ?? "", itemId = (string)d["itemId"] ?? "";
            int index = (int?)d["index"] ?? 0, tier = (int?)d["tier"] ?? 0;
            var w = Wb(a);
            var titles = (JObject)w["titles"];
            JObject reply;
            switch (test)
            {
                case "engage":
                {
                    if (!WbCollecting(c, ac, now) || WbEnded(c, now)) return Reply.Err(2121, "残影调查尚未开放");
                    var (r, sh) = WbFindShadow(a, ac, cid, key, now);
                    if (r == null || (long)sh["consumedAt"] > 0) return Reply.Err(2122, "残影已消散，请等待刷新");
                    string ticket = "tk-" + Store.NewToken();
                    long expires = now + 600;
                    ((JObject)ac["tickets"])[ticket] = new JObject { ["shadowKey"] = key, ["gen"] = sh["gen"], ["type"] = sh["type"], ["expiresAt"] = expires, ["used"] = false };
                    Trim((JObject)ac["tickets"], 200);
                    reply = WbTestReceipt(a, c, ac, "开始调查残影", ticket, expires);
                    break;
                }
                case "hidden":
                {
                    if (!WbCollecting(c, ac, now) || WbEnded(c, now)) return Reply.Err(2121, "残念探测尚未开放");
                    if (((JObject)ac["bag"])["wb_residue_detector"].Value<int>() <= 0) return Reply.Err(2123, "没有残念探测器");
                    var parts = key.Split(':', 2);
                    if (parts.Length != 2 || parts[0] != cid.ToString() || !(((JObject)ac["hidden"])[parts[1]] is JObject h) || now >= (long)h["until"])
                        return Reply.Err(2124, "残念位置已变化或已领取，请重新探测");
                    var taken = (JArray)h["taken"];
                    if (!((JArray)h["points"]).Any(x => (int)x == index) || taken.Any(x => (int)x == index))
                        return Reply.Err(2124, "残念位置已变化或已领取，请重新探测");
                    taken.Add(index);
                    int residue = m_Random.Next(8, 13);
                    var residueItem = WbItem(ResidueItem, residue);
                    SendMail(a, "残念", "探测到残念×" + residue + "，领取后可在猎人协会兑换", new JObject { ["items"] = new JArray(residueItem) });
                    Mails(a).Last()["wbCredit"] = new JObject { ["campaign"] = cid, ["material"] = residue };
                    string text = "找到残念×" + residue + "，已发到邮箱，领取后可兑换。";
                    if (m_Random.Next(5) == 0) { WbAddEnergy(a, c, ac, 10, 2); text += "\n额外收集残影能量 +10。"; }
                    reply = WbTestReceipt(a, c, ac, text, "", 0, true);
                    break;
                }
                case "claim":
                {
                    if (tier < 0 || tier >= WbThresholds.Length) return Reply.Err(1301, "奖励档位无效");
                    if (!(WbCollecting(c, ac, now) || WbEnded(c, now))) return Reply.Err(2121, "活动尚未开放");
                    int mask = (int)ac["personalMask"];
                    if ((mask & (1 << tier)) != 0) return Reply.Err(2125, "这档奖励已经领取");
                    if ((long)ac["contribution"] < WbThresholds[tier]) return Reply.Err(2126, "个人贡献尚未达到这档");
                    string text;
                    if (tier == 0) { SendMail(a, "个人能量奖励", "个人贡献" + WbThresholds[0] + "：金币80000", new JObject { ["gold"] = 80000 }); text = "金币80000已发到邮箱"; }
                    else if (tier == 1) { SendMail(a, "个人能量奖励", "个人贡献" + WbThresholds[1] + "：因子1000", new JObject { ["legend"] = 1000 }); text = "因子1000已发到邮箱"; }
                    else if (tier == 2)
                    {
                        SendMail(a, "个人能量奖励", "个人贡献" + WbThresholds[2] + "：波奇汽车", new JObject { ["items"] = new JArray(WbItem(PochiCarItem, 1)) });
                        text = "波奇汽车已发到邮箱";
                    }
                    else if (tier == 3)
                    {
                        if (WbEffects.Contains(itemId) && w["effect"] == null)
                        {
                            w["effect"] = new JObject { ["id"] = itemId, ["element"] = WbElement(itemId), ["weaponInstanceId"] = "" };
                            text = "已获得" + WbEffectName(itemId) + "攻击特效";
                        }
                        else { WbAddBag(a, ChoiceItem, 1); text = "攻击特效三选一已放入活动背包"; }
                    }
                    else { WbAddBag(a, FisherItem, 1); text = "钓鱼佬称号已放入活动背包，使用后解锁"; }
                    ac["personalMask"] = mask | (1 << tier);
                    reply = WbTestReceipt(a, c, ac, text, "", 0, true);
                    break;
                }
                case "open-reward":
                {
                    string id = key;
                    if (WbBagCount(a, id) <= 0) return Reply.Err(2127, "活动背包里没有这件奖励");
                    string text;
                    if (id == FisherItem) { titles["fisher"] = true; text = "已解锁钓鱼佬称号"; }
                    else if (id == FinalItem) { titles["final"] = true; text = "已解锁最终一击称号"; }
                    else if (id == CardItem) { w["card"] = true; text = "已获得活动纪念名片"; }
                    else if (id == ChoiceItem)
                    {
                        if (!WbEffects.Contains(itemId)) return Reply.Err(1301, "请选择一种攻击特效");
                        if (w["effect"] is JObject) return Reply.Err(2128, "三种攻击特效只能选择一份");
                        w["effect"] = new JObject { ["id"] = itemId, ["element"] = WbElement(itemId), ["weaponInstanceId"] = "" };
                        text = "已获得" + WbEffectName(itemId) + "攻击特效";
                    }
                    else return Reply.Err(1301, "这件奖励不能直接打开");
                    WbAddBag(a, id, -1);
                    reply = WbTestReceipt(a, c, ac, text);
                    break;
                }
                case "effect-equip":
                case "effect-unequip":
                {
                    if (!(w["effect"] is JObject effect) || (itemId.Length > 0 && (string)effect["id"] != itemId)) return Reply.Err(2129, "尚未获得这种攻击特效");
                    if (test == "effect-equip")
                    {
                        if (key.Length == 0) return Reply.Err(1301, "请选择武器");
                        var held = FindInstance(ArchiveJson(a), key);
                        if (held == null && !(World("equipment")[key] is JObject reg && (long)reg["owner"] == a.id))
                            return Reply.Err(2130, "这件武器不在存档里，请先同步存档");
                        effect["weaponInstanceId"] = key;
                    }
                    else effect["weaponInstanceId"] = "";
                    reply = WbTestReceipt(a, c, ac, test == "effect-equip" ? "攻击特效已装备" : "攻击特效已卸下");
                    break;
                }
                case "title-equip":
                case "final-title-equip":
                case "disaster-title-equip":
                {
                    string slot = test == "title-equip" ? "fisher" : test == "final-title-equip" ? "final" : "disaster";
                    bool owned = slot == "disaster" ? a.createdMs > 0 && a.createdMs < DisasterBefore : (bool?)titles[slot] == true;
                    if (!owned) return Reply.Err(2131, "尚未获得这个称号");
                    if (key.Length == 0) return Reply.Err(1301, "请选择队员");
                    // one title per member
                    foreach (var other in new[] { "fisherActor", "finalActor", "disasterActor" })
                        if ((string)titles[other] == key) titles[other] = "";
                    titles[slot + "Actor"] = key;
                    reply = WbTestReceipt(a, c, ac, "称号已穿戴");
                    break;
                }
                case "title-unequip":
                case "final-title-unequip":
                case "disaster-title-unequip":
                {
                    string slot = test == "title-unequip" ? "fisher" : test == "final-title-unequip" ? "final" : "disaster";
                    titles[slot + "Actor"] = "";
                    reply = WbTestReceipt(a, c, ac, "称号已卸下");
                    break;
                }
                case "detector":
                {
                    if (!WbUnlocked(ac)) return Reply.Err(2132, "请先向猎人协会总部提交愤怒之残念");
                    if (WbEnded(c, now)) return Reply.Err(2133, "本期活动已结束");
                    var bag = (JObject)ac["bag"];
                    string text = "残念探测器已在包裹中";
                    if ((int)bag["wb_residue_detector"] == 0) { bag["wb_residue_detector"] = 1; ac["bagRev"] = (long)ac["bagRev"] + 1; text = "已领取残念探测器"; }
                    reply = WbTestReceipt(a, c, ac, text);
                    break;
                }
                case "phase2-intro":
                {
                    if (!WbUnlocked(ac)) return Reply.Err(2132, "请先向猎人协会总部提交愤怒之残念");
                    if (WbStage(c, now) < 2) return Reply.Err(2134, "讨伐尚未开始");
                    var bag = (JObject)ac["bag"];
                    var given = new List<string>();
                    foreach (var (id, name) in new[] { ("wb_phase2_intel", "断章之影·陆青鱼 情报"), ("wb_phase2_wanted", "断章之影·陆青鱼 通缉令"), ("wb_negative_collector", "负面能量收集器") })
                        if ((int)bag[id] == 0 && !WbEnded(c, now)) { bag[id] = 1; given.Add(name); }
                    if (given.Count > 0) ac["bagRev"] = (long)ac["bagRev"] + 1;
                    ac["phase2"] = true;
                    ac["supplies"] = true;
                    reply = WbTestReceipt(a, c, ac, given.Count > 0 ? "已领取讨伐用品：" + string.Join("、", given) : "讨伐用品已领取");
                    break;
                }
                case "exchange":
                case "guild-exchange":
                {
                    if (WbEnded(c, now)) return Reply.Err(2133, "本期兑换已结束");
                    if (!WbUnlocked(ac)) return Reply.Err(2132, "请先向猎人协会总部提交愤怒之残念");
                    if (!WbResidueWeapons.Contains(itemId)) return Reply.Err(1301, "不能兑换这件物品");
                    if ((long)ac["material"] < WeaponResidueCost) return Reply.Err(2135, "残念不足（需要" + WeaponResidueCost + "）");
                    ac["material"] = (long)ac["material"] - WeaponResidueCost;
                    ac["materialRev"] = (long)ac["materialRev"] + 1;
                    SendMail(a, "残念兑换", "兑换所得武器", new JObject { ["items"] = new JArray(WbEquipment(a, itemId, "worldboss:exchange")) });
                    reply = WbTestReceipt(a, c, ac, "兑换成功，武器已发到邮箱。");
                    break;
                }
                case "buy":
                {
                    if (!WbCollecting(c, ac, now) || WbEnded(c, now)) return Reply.Err(2136, "云游商人不在");
                    var m = (JObject)ac["merchant"];
                    WbMerchant(a, ac, now);
                    if (itemId == "shenbao")
                    {
                        if ((int)m["shenbao"] <= 0) return Reply.Err(2137, "肾宝已售罄，明天凌晨3点补货");
                        if (Diamonds(a) < 10) return Reply.Err(1322, "钻石不足");
                        AddDiamonds(a, -10);
                        m["shenbao"] = (int)m["shenbao"] - 1;
                        SendMail(a, "云游商人", "购买肾宝×1", new JObject { ["items"] = new JArray(WbItem("shenbao", 1)) });
                    }
                    else if (itemId == SonicItem)
                    {
                        if ((int)m["sonic"] <= 0) return Reply.Err(2137, "声波喇叭已售罄，明天凌晨3点补货");
                        if (a.archive == null || Gold(a) < 2800) return Reply.Err(2138, "金币不足");
                        Change(a, -2800, 0, 0, "worldboss:merchant");
                        w["goldDirty"] = true;
                        m["sonic"] = (int)m["sonic"] - 1;
                        SendMail(a, "云游商人", "购买声波喇叭×1", new JObject { ["items"] = new JArray(WbEquipment(a, SonicItem, "worldboss:merchant")) });
                    }
                    else return Reply.Err(1301, "商人没有这件商品");
                    reply = WbTestReceipt(a, c, ac, "购买成功，商品已发到邮箱。");
                    break;
                }
                default:
                    return Reply.Err(1301, "未知的活动操作 " + test);
            }
            WbKeepReceipt(a, "104:" + reqId, reply);
            return Reply.Ok(reply);
        }

        static int WbElement(string effect) { return effect == "wb_effect_electric" ? 3 : effect == "wb_effect_ice" ? 2 : effect == "wb_effect_laser" ? 6 : -1; }
        static string WbEffectName(string effect) { return effect == "wb_effect_electric" ? "电光" : effect == "wb_effect_ice" ? "冰冻" : "激光"; }

        // ---------------- 105, 89, 90, 108 ----------------

        Reply WbContribute(Account a, JToken d)
        {
            string reqId = (string)d["reqId"] ?? "", key = (string)d["shadowKey"] ?? "", ticket = (string)d["ticket"] ?? "";
            if (reqId.Length == 0) return Reply.Err(1301, "缺少请求编号");
            var done = WbReceipt(a, "105:" + reqId);
            if (done != null) return Reply.Ok(done);
            long now = UnixNow;
            var c = WbCurrent;
            long cid = (long)c["id"];
            var ac = WbC(a, cid);
            if (!WbCollecting(c, ac, now) || WbEnded(c, now)) return Reply.Err(2121, "残影调查尚未开放");
            if (!(((JObject)ac["tickets"])[ticket] is JObject t) || (string)t["shadowKey"] != key || (bool)t["used"] || (long)t["expiresAt"] < now)
                return Reply.Err(2140, "调查凭据无效或已过期，请重新调查");
            var (r, sh) = WbFindShadow(a, ac, cid, key, now);
            if (r == null || (long)sh["consumedAt"] > 0 || (int)sh["gen"] != (int)t["gen"]) return Reply.Err(2122, "残影已消散，请等待刷新");
            int type = (int)t["type"];
            if (((int?)d["type"] ?? type) != type) return Reply.Err(2141, "残影类型不符");
            bool win = (bool?)d["win"] ?? false;
            t["used"] = true;
            long gain = type == 1 ? m_Random.Next(40, 61) : win ? m_Random.Next(80, 121) : 0;
            long exp = type == 2 && win ? 100 : 0;
            if (type == 1 || win)
            {
                WbConsumeShadow(ac, r, sh, now);
                WbAddEnergy(a, c, ac, gain, 1);
            }
            var reply = new JObject
            {
                ["ok"] = true, ["replay"] = false, ["gain"] = gain, ["energy"] = c["energy"], ["fullEnergy"] = m_WbFullEnergy, ["serverTime"] = now,
                ["expGranted"] = exp, ["percent"] = WbPercent(c), ["bossSummoned"] = WbStage(c, now) >= 2 ? 1 : 0, ["bossId"] = WbBossId,
                ["message"] = gain > 0 ? "收集残影能量 +" + gain + (exp > 0 ? "，经验 +" + exp : "") : "战斗失败，本次未获得能量。",
                ["energyState"] = WbEnergyState(a, c), ["shadowState"] = WbShadowState(a, c)
            };
            WbKeepReceipt(a, "105:" + reqId, reply);
            return Reply.Ok(reply);
        }

        Reply WbBeginEnergyBattle(Account a, JToken d)
        {
            string reqId = (string)d["reqId"] ?? "", key = (string)d["shadowKey"] ?? "";
            var done = WbReceipt(a, "89:" + reqId);
            if (done != null) return Reply.Ok(done);
            long now = UnixNow;
            var c = WbCurrent;
            long cid = (long)c["id"];
            var ac = WbC(a, cid);
            if (!WbCollecting(c, ac, now) || WbEnded(c, now)) return Reply.Err(2121, "残影调查尚未开放");
            var (r, sh) = WbFindShadow(a, ac, cid, key, now);
            if (r == null || (long)sh["consumedAt"] > 0) return Reply.Err(2122, "残影已消散，请等待刷新");
            if ((int)sh["type"] != 2) return Reply.Err(2141, "这只残影不会战斗");
            string token = "bt-" + Store.NewToken();
            long expires = now + 1800;
            ((JObject)ac["battles"])[token] = new JObject { ["shadowKey"] = key, ["gen"] = sh["gen"], ["expiresAt"] = expires };
            Trim((JObject)ac["battles"], 100);
            var reply = new JObject { ["ok"] = true, ["replay"] = false, ["win"] = false, ["token"] = token, ["resultToken"] = "", ["expireAt"] = expires };
            WbKeepReceipt(a, "89:" + reqId, reply);
            return Reply.Ok(reply);
        }

        Reply WbFinishEnergyBattle(Account a, JToken d)
        {
            string reqId = (string)d["reqId"] ?? "", key = (string)d["shadowKey"] ?? "", token = (string)d["token"] ?? "";
            var done = WbReceipt(a, "90:" + reqId);
            if (done != null) return Reply.Ok(done);
            var ac = WbC(a, (long)WbCurrent["id"]);
            if (!(((JObject)ac["battles"])[token] is JObject b) || (string)b["shadowKey"] != key || b["win"] != null)
                return Reply.Err(2140, "战斗凭据无效");
            bool win = (bool?)d["win"] ?? false;
            b["win"] = win;
            b["resultToken"] = "br-" + Store.NewToken();
            var reply = new JObject { ["ok"] = true, ["replay"] = false, ["win"] = win, ["token"] = token, ["resultToken"] = b["resultToken"], ["expireAt"] = b["expiresAt"] };
            WbKeepReceipt(a, "90:" + reqId, reply);
            return Reply.Ok(reply);
        }

        Reply WbInvestigation(Account a, JToken d)
        {
            string reqId = (string)d["reqId"] ?? "", key = (string)d["shadowKey"] ?? "";
            string talk = (string)d["talkNode"] ?? "", battle = (string)d["battleToken"] ?? "";
            var done = WbReceipt(a, "108:" + reqId);
            if (done != null) return Reply.Ok(done);
            long now = UnixNow;
            var c = WbCurrent;
            long cid = (long)c["id"];
            var ac = WbC(a, cid);
            if (!WbCollecting(c, ac, now) || WbEnded(c, now)) return Reply.Err(2121, "残影调查尚未开放");
            var (r, sh) = WbFindShadow(a, ac, cid, key, now);
            if (r == null || (long)sh["consumedAt"] > 0) return Reply.Err(2122, "残影已消散，请等待刷新");
            int type = (int)sh["type"];
            if (type == 1 && talk.Length == 0) return Reply.Err(2142, "缺少对话记录");
            if (type == 2 && !((JObject)ac["battles"]).Properties().Any(p => (string)p.Value["resultToken"] == battle && (bool?)p.Value["win"] == true && (string)p.Value["shadowKey"] == key))
                return Reply.Err(2140, "战斗凭据无效");
            string ticket = "tk-" + Store.NewToken();
            long expires = now + 600;
            ((JObject)ac["tickets"])[ticket] = new JObject { ["shadowKey"] = key, ["gen"] = sh["gen"], ["type"] = type, ["expiresAt"] = expires, ["used"] = false };
            var reply = new JObject
            {
                ["ok"] = true, ["replay"] = false, ["ticket"] = ticket, ["message"] = "调查已确认", ["shadowRound"] = sh["gen"], ["shadowType"] = type,
                ["expireAt"] = expires, ["serverTime"] = now
            };
            WbKeepReceipt(a, "108:" + reqId, reply);
            return Reply.Ok(reply);
        }

        // ---------------- 97 - 99 treasure ----------------

        JObject WbTreasureStatus(Account a)
        {
            long now = UnixNow;
            var c = WbCurrent;
            var ac = WbC(a, (long)c["id"]);
            var tr = (JObject)Wb(a)["treasure"];
            bool claimed = (bool?)tr["claimed"] == true;
            int haveMap = (int)ac["bag"][MapItem];
            int haveShovel = (int)(ArchiveItems(ArchiveJson(a)).Where(x => x.store && (string)x.item["id"] == ShovelItem).Sum(x => (long?)x.item["num"] ?? 0));
            int stage = WbStage(c, now);
            bool open = stage == 1 || stage == 2;
            int reason = !open ? 2153 : claimed ? 2152 : haveMap <= 0 ? 2151 : 0;
            return new JObject
            {
                ["open"] = open ? 1 : 0, ["claimed"] = claimed ? 1 : 0, ["canDig"] = reason == 0 ? 1 : 0, ["reasonCode"] = reason,
                ["reasonText"] = reason == 2153 ? "活动尚未开启" : reason == 2152 ? "每个账号只能挖掘一次" : reason == 2151 ? "需要藏宝图" : "",
                ["mapId"] = 1, ["gridX"] = 90, ["gridY"] = 15, ["cellCenterX"] = 90.5, ["cellCenterY"] = 15.5, ["costMapNum"] = 1, ["costShovelNum"] = 1,
                ["haveMapNum"] = haveMap, ["haveShovelNum"] = haveShovel, ["rewardNum"] = 1, ["mapItemId"] = MapItem, ["shovelItemId"] = ShovelItem,
                ["rewardItemId"] = TreasureReward, ["serverTime"] = now
            };
        }

        Reply WbDig(Account a, JToken d)
        {
            string reqId = (string)d["reqId"] ?? "";
            if (reqId.Length == 0) return Reply.Err(1301, "缺少请求编号");
            var tr = (JObject)Wb(a)["treasure"];
            if (tr["receipt"] is JObject first)
            {
                if ((string)first["reqId"] != reqId) return Reply.Err(2152, "每个账号只能挖掘一次");
                var again = (JObject)first.DeepClone();
                again["replay"] = true;
                return Reply.Ok(again);
            }
            var status = WbTreasureStatus(a);
            if ((int)status["canDig"] != 1) return Reply.Err((int)status["reasonCode"], (string)status["reasonText"]);
            if (((int?)d["x"] ?? 0) != 90 || ((int?)d["y"] ?? 0) != 15 || ((int?)d["mapId"] ?? 0) != 1) return Reply.Err(2154, "这里不是藏宝图标记的位置");
            var ac = WbC(a, (long)WbCurrent["id"]);
            ac["bag"][MapItem] = 0;
            ac["bagRev"] = (long)ac["bagRev"] + 1;
            var reward = WbEquipment(a, TreasureReward, "worldboss:treasure");
            SendMail(a, "断章藏宝", "挖到了陈旧的激光发射器", new JObject { ["items"] = new JArray(reward) });
            long record = ((long?)WbWorld["nextTreasureRecord"] ?? 1);
            WbWorld["nextTreasureRecord"] = record + 1;
            var receipt = new JObject
            {
                ["ok"] = true, ["replay"] = false, ["found"] = true, ["rewardSent"] = true, ["recordId"] = record, ["mailId"] = WbLastMailId(a),
                ["serverTime"] = UnixNow, ["reqId"] = reqId, ["rewardItemId"] = TreasureReward, ["instanceId"] = reward["instanceId"],
                ["message"] = "挖掘成功，奖励已发到邮箱", ["rewardNum"] = 1,
                ["consume"] = new JArray(new JObject { ["itemId"] = MapItem, ["num"] = 1 }, new JObject { ["itemId"] = ShovelItem, ["num"] = 1 })
            };
            tr["claimed"] = true;
            tr["receipt"] = receipt;
            return Reply.Ok(receipt);
        }

        Reply WbTreasureResult(Account a, JToken d)
        {
            string reqId = (string)d["reqId"] ?? "";
            var tr = (JObject)Wb(a)["treasure"];
            if (tr["receipt"] is JObject first && (string)first["reqId"] == reqId)
            {
                var again = (JObject)first.DeepClone();
                again["replay"] = true;
                return Reply.Ok(again);
            }
            return Reply.Ok(new JObject { ["ok"] = false, ["found"] = false, ["rewardSent"] = false, ["reqId"] = reqId, ["message"] = "没有这次挖掘的记录", ["serverTime"] = UnixNow });
        }

        // ---------------- 104 破影弹 ----------------

        JObject WbPoyingState(Account a, long cid, int consumed = 0, int refundDiamond = 0, string message = "")
        {
            var p = (JObject)Wb(a)["poying"];
            var c = WbCampaign(cid);
            var ac = WbC(a, cid);
            int paid = (int?)p["paid"] ?? 0;
            return new JObject
            {
                ["ok"] = true, ["replay"] = false, ["paidItemId"] = PaidAmmo, ["residueItemId"] = ResidueAmmo, ["message"] = message,
                ["ownerAccountId"] = a.id, ["revision"] = (long?)p["revision"] ?? 1, ["expiresAt"] = c["end"], ["serverTime"] = UnixNow,
                ["refundUntil"] = (long)c["end"] + 7 * WbDay, ["paid"] = paid, ["residue"] = ac["residueAmmo"], ["refundable"] = paid,
                ["refundDiamondPerAmmo"] = AmmoDiamond, ["refundDays"] = 7, ["consumed"] = consumed, ["refundDiamond"] = refundDiamond
            };
        }

        Reply WbPoying(Account a, JObject d)
        {
            string action = (string)d["action"], reqId = (string)d["reqId"] ?? "", item = (string)d["itemId"] ?? "", battle = (string)d["battleId"] ?? "";
            int count = (int?)d["count"] ?? 1;
            long ownerId = (long?)d["ownerAccountId"] ?? 0;
            var owner = ownerId > 0 ? m_Store.ById(ownerId) : a;
            if (owner == null) return Reply.Err(1301, "账号不存在");
            var c = WbCurrent;
            long cid = (long)c["id"], now = UnixNow;
            JObject session = null;
            if (owner.id != a.id)
            {
                // a boss session's reporter reads and spends its members' ammo
                session = WbSessions[battle] as JObject;
                if (session == null || !WbMembers(session).Contains(a.id) || !WbMembers(session).Contains(owner.id)) return Reply.Err(2150, "不能操作其他账号的破影弹");
            }
            if (action == "ammo-state") return Reply.Ok(WbPoyingState(owner, cid));
            if (reqId.Length == 0) return Reply.Err(1301, "缺少请求编号");
            var done = WbReceipt(owner, "ammo:" + reqId);
            if (done != null) return Reply.Ok(done);
            if (count < 1 || count > 999) return Reply.Err(1301, "数量无效");
            var p = (JObject)Wb(owner)["poying"];
            var ac = WbC(owner, cid);
            int paid = (int?)p["paid"] ?? 0, residue = (int)ac["residueAmmo"], consumed = 0, refund = 0;
            string message;
            switch (action)
            {
                case "ammo-buy":
                    if (owner.id != a.id) return Reply.Err(2150, "不能操作其他账号的破影弹");
                    if (item != PaidAmmo) return Reply.Err(1301, "只能购买付费破影弹");
                    if (!WbUnlocked(ac) || WbStage(c, now) < 2 || WbEnded(c, now)) return Reply.Err(2151, "破影弹尚未开放");
                    if (Diamonds(a) < count * AmmoDiamond) return Reply.Err(1322, "钻石不足");
                    AddDiamonds(a, -count * AmmoDiamond);
                    p["paid"] = paid + count;
                    message = "购买破影弹×" + count + "，花费" + count * AmmoDiamond + "钻";
                    break;
                case "ammo-refund":
                    if (owner.id != a.id) return Reply.Err(2150, "不能操作其他账号的破影弹");
                    if (item.Length > 0 && item != PaidAmmo) return Reply.Err(1301, "只能退还付费破影弹");
                    if (count > paid) return Reply.Err(2152, "可退破影弹不足");
                    if (now > (long)c["end"] + 7 * WbDay) return Reply.Err(2153, "已超过退还期限");
                    refund = count * AmmoDiamond;
                    AddDiamonds(a, refund);
                    p["paid"] = paid - count;
                    message = "已退还破影弹×" + count;
                    break;
                case "ammo-exchange":
                    if (owner.id != a.id) return Reply.Err(2150, "不能操作其他账号的破影弹");
                    if (item != ResidueAmmo) return Reply.Err(1301, "只能兑换残念破影弹");
                    if (!WbUnlocked(ac) || WbStage(c, now) < 2 || WbEnded(c, now)) return Reply.Err(2151, "破影弹尚未开放");
                    if ((long)ac["material"] < (long)count * AmmoResidueCost) return Reply.Err(2135, "残念不足");
                    ac["material"] = (long)ac["material"] - (long)count * AmmoResidueCost;
                    ac["materialRev"] = (long)ac["materialRev"] + 1;
                    ac["residueAmmo"] = residue + count;
                    message = "兑换残念破影弹×" + count;
                    break;
                case "ammo-use":
                    session ??= WbSessions[battle] as JObject;
                    if (session == null || (bool)session["settled"] || !WbMembers(session).Contains(owner.id)) return Reply.Err(2154, "破影弹只能在世界BOSS战中使用");
                    if (WbReporter(session) != a.id && owner.id != a.id) return Reply.Err(2150, "不能操作其他账号的破影弹");
                    if (item == PaidAmmo)
                    {
                        if (paid < count) return Reply.Err(2155, "破影弹不足");
                        p["paid"] = paid - count;
                    }
                    else if (item == ResidueAmmo)
                    {
                        if (residue < count) return Reply.Err(2155, "破影弹不足");
                        ac["residueAmmo"] = residue - count;
                    }
                    else return Reply.Err(1301, "不是破影弹");
                    consumed = count;
                    message = "使用破影弹×" + count;
                    break;
                default:
                    return Reply.Err(1301, "未知的破影弹操作 " + action);
            }
            p["revision"] = ((long?)p["revision"] ?? 1) + 1;
            var reply = WbPoyingState(owner, cid, consumed, refund, message);
            WbKeepReceipt(owner, "ammo:" + reqId, reply);
            return Reply.Ok(reply);
        }

        // ---------------- 104 epilogue ----------------

        /// <summary>The latest ended campaign the account took part in (damage on the boss or energy gathered), or null.</summary>
        JObject WbEpilogueCampaign(Account a)
        {
            long now = UnixNow;
            return WbCampaigns.Properties().Select(p => (JObject)p.Value).Where(c => WbEnded(c, now))
                .OrderByDescending(c => (long)c["id"])
                .FirstOrDefault(c =>
                {
                    var dmg = ((JObject)c["damage"])[a.id.ToString()];
                    return (dmg != null && (long)dmg["solo"] + (long)dmg["team"] > 0)
                        || (Wb(a)["c" + (long)c["id"]] is JObject ac && (long)ac["contribution"] > 0);
                });
        }

        JObject WbEpilogueRecord(JObject c, long account, int mode)
        {
            var ranking = WbRanking(c, mode);
            int i = ranking.FindIndex(x => x.account == account);
            return new JObject { ["available"] = i >= 0, ["activityId"] = c["id"], ["damage"] = i >= 0 ? ranking[i].damage : 0, ["rank"] = i + 1 };
        }

        Reply WbEpilogue(Account a, string action)
        {
            var c = WbEpilogueCampaign(a);
            var all = (JObject)Wb(a)["epilogue"];
            JObject e = null;
            if (c != null)
            {
                string key = ((long)c["id"]).ToString();
                if (!(all[key] is JObject found)) all[key] = found = new JObject();
                e = found;
                switch (action)
                {
                    case "epilogue-state": break;
                    case "epilogue-seen": e["seen"] = true; e["letter"] = true; break;
                    case "epilogue-read":
                        if ((bool?)e["letter"] != true) return Reply.Err(2160, "还没有收到猎人协会的信件");
                        e["read"] = true;
                        break;
                    case "epilogue-talk":
                        if ((bool?)e["read"] != true) return Reply.Err(2161, "请先阅读猎人协会的信件");
                        e["talked"] = true;
                        break;
                    case "epilogue-gift":
                        if ((bool?)e["talked"] != true) return Reply.Err(2162, "请先到共创者广场找代理人");
                        if (e["giftMail"] == null)
                        {
                            SendMail(a, "共创者的礼物", "林远舟为你准备的礼物：流光脉冲炮", new JObject { ["items"] = new JArray(WbEquipment(a, GiftItem, "worldboss:epilogue")) });
                            e["giftMail"] = WbLastMailId(a);
                        }
                        break;
                    default: return Reply.Err(1301, "未知的尾声操作 " + action);
                }
            }
            else if (action != "epilogue-state") return Reply.Err(2163, "没有可查看的讨伐结算");
            long mailId = (long?)e?["giftMail"] ?? 0;
            bool giftClaimed = mailId > 0 && Mails(a).Any(m => (long)m["id"] == mailId && (bool)m["claimed"]);
            return Reply.Ok(new JObject
            {
                ["ok"] = true, ["eligible"] = c != null, ["animationSeen"] = (bool?)e?["seen"] == true, ["letterClaimed"] = (bool?)e?["letter"] == true,
                ["letterRead"] = (bool?)e?["read"] == true, ["agentTalked"] = (bool?)e?["talked"] == true, ["giftConfigured"] = true,
                ["giftClaimed"] = giftClaimed, ["giftMailId"] = mailId, ["localPreview"] = false,
                ["normal"] = c == null ? JValue.CreateNull() : WbEpilogueRecord(c, a.id, 1),
                ["extra"] = c == null ? JValue.CreateNull() : WbEpilogueRecord(c, a.id, 2)
            });
        }
    }
}
