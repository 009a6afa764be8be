// Part of the game-server stand-in: the world-boss event 断章之影 (TorsaVia.WorldBoss.WorldBossClient, WbOp 70-84;
// bodies are the WirePayloads carriers, replies are the Wb* classes of WorldBossRemnant.cs, all by Newtonsoft).
// Schedule: the event repeats as campaigns of 8 days; campaign 1 starts at PROGRAM_WB_ANCHOR (unix seconds, default
// 2026-11-04 14:00 UTC, so campaign 1 ends at WorldBossEpilogueClient.StartsAt = 2026-11-12 14:00 UTC) and campaign n
// starts 8 days after campaign n-1: 3 days of prelude (stage 1) then 5 days of the hunt (stage 2, phase two). Any date
// after the anchor therefore lies in a running campaign. activityId = energy sessionId = campaign number.
// The boss is out in the windows 12:00-14:00 and 20:00-22:00 (UTC+8); PROGRAM_WB_ALL_DAY=1 (default) keeps it out all
// day (WbMarkers.testAllDay). One boss HP pool per campaign (PROGRAM_WB_BOSS_HP, default 3 500 000). A campaign ends
// as a victory when the pool reaches 0 (rank rewards by mail, the final-hit title to the killer, champion statue) or
// as a failure when its time is over (3 days of a server-wide WbPunishment).
// 70 {activityId (0 = current)} -> WbActivity{activityId, startTime (phase two), endTime, maxHp, curHp, serverTime,
//    bossId, bossName, status (0 not open | 1 hunt | 2 defeated | 3 failed), soloEnabled, teamEnabled}
// 71 {activityId} -> WbPersonal{activityId, soloDamage, teamDamage, totalDamage, soloLastDamage, teamLastDamage,
//    soloNextTime, teamNextTime, chestCount (activity chests held), cosmeticRights, serverTime}
// 72 {activityId, page, pageSize} -> WbRank{activityId, rankList[{rank, level, accountId, damage, name, tankId}],
//    myRank, myDamage, totalCount}; 73 {page, pageSize} -> WbHistory{list[{activityId, startTime, endTime, bossName,
//    result 2 victory | 3 failed, punishId}], totalCount}; 74 {activityId} -> WbDetail{activityId, type, rankList, punish}
// 75 solo {activityId} / 76 team {activityId, teamId, memberIds} -> WbStart{sessionId, battleSeed, rulesVersion 2,
//    bossData{bossId, name, modelId, maxHp, curHp, atk, def, maxRounds 25 | 20, scaleMultiplier 1, isWorldBoss,
//    isFixedAttribute}, cosmeticRights, titleRights, vehicleSkinRights, ammoWallets}; a team start also sends the same
//    WbStart to the other members as a frame with op 76 (WorldBossClient.OnPush -> TeamStarted).
// 77 hit {sessionId, round, hits[{seq, accountId, damage}], source} or round close {sessionId, round, roundComplete}
//    -> WbDamage{curHp, killerAccountId, acceptedDamage, sessionDamage, ackedSeq, isKilled, duplicated}: hits are
//    taken in seq order (1, 2, ...) from the session's reporter; a seq already taken answers duplicated; a gap is 2110.
// 78 {sessionId, battleRounds, damageByAccount, endSig, expect} -> WbEnd{soloDamage, teamDamage, sessionDamage, endedAt,
//    chestGranted, rounds, isBossKilled, replay, settled}: full rounds or a dead boss give every member one activity
//    chest (20 a day, UTC+8); a second end answers the first with replay.
// 79 {sessionId} -> WbReconnect{sessionId, battleState InBattle|Settled|Expired, bossCurHp, confirmedDamage,
//    reporterAccountId, damageByAccount[{accountId, damage}], ackedSeq, chestGranted, rounds, remainSec, canResume,
//    settled}; the reporter follows the team battle room's host when the starter has left.
// 80 {count 1|5|10, reqId} -> WbChest{rewardList[{itemId (gold|legend|diamond|item id), count}], chestLeft}: rewards
//    by mail (skins and effect choices go to the reward bag); 81 {} -> WbPunishment; 82 {} or a mark {type, targetId, x, y}
//    -> WbMarkers{mapId, mapName, town, visible, schedule, testAllDay, markers[{bossId, x, y, size}], champion};
// 83 {} -> WbCooldown{soloReady, teamReady, soloNextTime, teamNextTime, serverTime}; 84 {} -> WbRules.
// Pushes: 9420 WbStatePush{activityId, curHp, maxHp, status, onlineCount} to everyone online when the pool changes,
// 9421 WbNotice{noticeType, text, activityId} (1 energy tier, 2 victory, 3 failure).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const long WbDay = 86400, WbPeriod = 8 * WbDay, WbPreludeSpan = 3 * WbDay, WbChina = 8 * 3600;
        const string WbBossId = "wb_duanzhang", WbBossName = "断章之影·陆青鱼", WbBossModel = "Wanted_0006";
        const int WbSoloRounds = 25, WbTeamRounds = 20, WbChestsPerDay = 20, WbBossAtk = 380, WbBossDef = 0;
        const long WbSessionLife = 2 * 3600, WbPunishSpan = 3 * WbDay;
        const string ChestItem = "wb_activity_chest", ChoiceItem = "wb_effect_choice", FisherItem = "wb_title_fisher",
            FinalItem = "wb_title_final_hit", CardItem = "wb_commemorative_card", SkinItem = "skin_boss_01", CannonItem = "lqc_pao815";
        readonly long m_WbAnchor = LongSetting("PROGRAM_WB_ANCHOR", 1794492000L - 8 * 86400);
        readonly bool m_WbAllDay = LongSetting("PROGRAM_WB_ALL_DAY", 1) != 0;
        readonly long m_WbBossHp = Math.Clamp(LongSetting("PROGRAM_WB_BOSS_HP", 3500000), 1, int.MaxValue);

        /// <summary>The seven towns the true body visits: map id, shown name, a cell near the champion statue.</summary>
        static readonly (string map, string town, int x, int y)[] WbTowns =
        {
            ("拉多", "拉多", 0, -2), ("麦基", "麦基", -5, 3), ("波布", "波布", -4, 0), ("奥多C", "奥多", -1, 1),
            ("罗克", "罗克", 8, -3), ("弗里", "弗里", -2, -10), ("伊尔镇", "伊尔", 5, -14)
        };

        static readonly (int id, int type, string name, double value)[] WbPunishPool =
        {
            (1, 1, "全满服务价格暴增5倍", 5), (2, 2, "全服战斗收益降低20%", 0.2), (3, 3, "传送不可用", 1),
            (4, 4, "全服所有玩家造成的伤害降低20%", 0.2), (5, 5, "全服人员与战车防御降低20%", 0.2)
        };

        static long LongSetting(string name, long fallback) { return long.TryParse(Environment.GetEnvironmentVariable(name), out var v) ? v : fallback; }
        static long UnixNow { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }
        /// <summary>The day number in UTC+8, moved back by <paramref name="shiftHours"/> (the merchant restocks at 03:00).</summary>
        static long WbDayOf(long t, int shiftHours = 0) { return (t + WbChina - shiftHours * 3600) / WbDay; }

        void RegisterWorldBossOps()
        {
            m_Ops[70] = (s, d) => WbGuard(s, () => Reply.Ok(WbActivity(WbCampaignFor(d))), false);
            m_Ops[71] = (s, d) => WbGuard(s, () => Reply.Ok(WbPersonal(s.Account, WbCampaignFor(d))), false);
            m_Ops[72] = (s, d) => WbGuard(s, () => WbRank(s.Account, d), false);
            m_Ops[73] = (s, d) => WbGuard(s, () => WbHistory(d), false);
            m_Ops[74] = (s, d) => WbGuard(s, () => WbDetail(d), false);
            m_Ops[75] = (s, d) => WbGuard(s, () => WbStartBattle(s, d, false));
            m_Ops[76] = (s, d) => WbGuard(s, () => WbStartBattle(s, d, true));
            m_Ops[77] = (s, d) => WbGuard(s, () => WbDamage(s, d));
            m_Ops[78] = (s, d) => WbGuard(s, () => WbEndBattle(s, d));
            m_Ops[79] = (s, d) => WbGuard(s, () => WbReconnect(s, d), false);
            m_Ops[80] = (s, d) => WbGuard(s, () => WbOpenChests(s.Account, d));
            m_Ops[81] = (s, d) => WbGuard(s, () => Reply.Ok(WbPunishment(UnixNow)), false);
            m_Ops[82] = (s, d) => WbGuard(s, () => WbMarkers(s.Account, d), d["type"] != null);
            m_Ops[83] = (s, d) => WbGuard(s, () => Reply.Ok(WbCooldown(s.Account)), false);
            m_Ops[84] = (s, d) => WbGuard(s, () => Reply.Ok(WbRules()), false);
        }

        /// <summary>Every world-boss op needs a zone session; the campaigns are brought up to date first. Reads
        /// (<paramref name="write"/> false: polls every few seconds) leave the state file alone; what they build lazily
        /// is written with the next change.</summary>
        Reply WbGuard(Session s, Func<Reply> body, bool write = true)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            WbTick();
            var r = body();
            if (r.code == 0 && write) Save();
            return r;
        }

        // ---------------- campaigns ----------------

        JObject WbWorld { get { return World("wb"); } }

        JObject WbCampaigns
        {
            get
            {
                if (!(WbWorld["campaigns"] is JObject o)) WbWorld["campaigns"] = o = new JObject();
                return o;
            }
        }

        long WbCurrentId(long now) { return (now < m_WbAnchor ? 0 : (now - m_WbAnchor) / WbPeriod) + 1; }

        JObject WbCampaign(long id)
        {
            string key = id.ToString();
            if (WbCampaigns[key] is JObject c) return c;
            long start = m_WbAnchor + (id - 1) * WbPeriod;
            c = new JObject
            {
                ["id"] = id, ["start"] = start, ["phase2"] = start + WbPreludeSpan, ["end"] = start + WbPeriod,
                ["maxHp"] = m_WbBossHp, ["curHp"] = m_WbBossHp, ["killed"] = false, ["killerAccountId"] = 0L, ["killedAt"] = 0L,
                ["energy"] = 0L, ["tiers"] = 0, ["closed"] = false, ["result"] = "", ["damage"] = new JObject()
            };
            WbCampaigns[key] = c;
            return c;
        }

        JObject WbCurrent { get { return WbCampaign(WbCurrentId(UnixNow)); } }

        /// <summary>The campaign a request names by activityId (0 or absent: the current one); an unknown id is the current one.</summary>
        JObject WbCampaignFor(JToken d)
        {
            long id = (long?)d?["activityId"] ?? 0;
            return id > 0 && WbCampaigns[id.ToString()] is JObject c ? c : WbCurrent;
        }

        /// <summary>Closes campaigns whose time is over without a kill: a failure, with a punishment for 3 days.</summary>
        void WbTick()
        {
            long now = UnixNow;
            WbCampaign(WbCurrentId(now));
            foreach (var c in WbCampaigns.Properties().Select(p => (JObject)p.Value).ToList())
            {
                if ((bool)c["closed"] || now < (long)c["end"]) continue;
                c["closed"] = true;
                c["result"] = "failed";
                var pick = WbPunishPool[(int)((long)c["id"] % WbPunishPool.Length)];
                c["punish"] = new JObject
                {
                    ["active"] = true, ["punishId"] = pick.id, ["punishType"] = pick.type, ["name"] = pick.name, ["value"] = pick.value,
                    ["endTime"] = (long)c["end"] + WbPunishSpan
                };
                WbNotice(3, "讨伐失败：断章之影未被击败，全服承受「" + pick.name + "」3天。", (long)c["id"]);
            }
        }

        static int WbStage(JObject c, long now)
        {
            if (now < (long)c["start"]) return 0;
            if (now < (long)c["phase2"]) return 1;
            return now < (long)c["end"] && !(bool)c["killed"] ? 2 : 3;
        }

        static bool WbEnded(JObject c, long now) { return (bool)c["killed"] || now >= (long)c["end"]; }

        static int WbStatus(JObject c, long now)
        {
            if ((bool)c["killed"]) return 2;
            if (now >= (long)c["end"]) return 3;
            return now >= (long)c["phase2"] ? 1 : 0;
        }

        /// <summary>Whether the true body is out now (a hunt window, or all day when PROGRAM_WB_ALL_DAY).</summary>
        bool WbWindowOpen(long now)
        {
            if (m_WbAllDay) return true;
            long sec = (now + WbChina) % WbDay;
            return (sec >= 12 * 3600 && sec < 14 * 3600) || (sec >= 20 * 3600 && sec < 22 * 3600);
        }

        long WbNextWindow(long now)
        {
            if (WbWindowOpen(now)) return now;
            long day = WbDayOf(now) * WbDay - WbChina;
            foreach (long h in new long[] { 12, 20, 36 })
                if (day + h * 3600 > now) return day + h * 3600;
            return day + 36 * 3600;
        }

        /// <summary>The town of the current window (it moves every window, or every day when out all day).</summary>
        (string map, string town, int x, int y) WbTown(JObject c, long now)
        {
            long slot = m_WbAllDay ? WbDayOf(now) : WbDayOf(now) * 2 + ((now + WbChina) % WbDay >= 17 * 3600 ? 1 : 0);
            return WbTowns[(int)((slot + (long)c["id"] * 3) % WbTowns.Length)];
        }

        // ---------------- damage records ----------------

        JObject WbDamageOf(JObject c, long account)
        {
            var all = (JObject)c["damage"];
            string key = account.ToString();
            if (!(all[key] is JObject d))
                all[key] = d = new JObject { ["solo"] = 0L, ["team"] = 0L, ["soloLast"] = 0L, ["teamLast"] = 0L };
            return d;
        }

        /// <summary>Accounts by damage (0 total, 1 solo, 2 team), highest first; ties by account id.</summary>
        static List<(long account, long damage)> WbRanking(JObject c, int mode)
        {
            return ((JObject)c["damage"]).Properties()
                .Select(p => (account: long.Parse(p.Name),
                    damage: mode == 1 ? (long)p.Value["solo"] : mode == 2 ? (long)p.Value["team"] : (long)p.Value["solo"] + (long)p.Value["team"]))
                .Where(x => x.damage > 0).OrderByDescending(x => x.damage).ThenBy(x => x.account).ToList();
        }

        JObject WbRankItem(int rank, long account, long damage)
        {
            var a = m_Store.ById(account);
            var tanks = a == null ? null : ArchiveJson(a)?["tanks"] as JArray;
            return new JObject
            {
                ["rank"] = rank, ["level"] = a?.archive?.level ?? 0, ["accountId"] = account, ["damage"] = damage,
                ["name"] = a == null ? "猎人" + account : NameOf(a), ["tankId"] = (string)(tanks?.FirstOrDefault() as JObject)?["dipanId"] ?? ""
            };
        }

        // ---------------- 70 - 74, 81 - 84 ----------------

        JObject WbActivity(JObject c)
        {
            long now = UnixNow;
            return new JObject
            {
                ["activityId"] = c["id"], ["startTime"] = c["phase2"], ["endTime"] = (bool)c["killed"] ? c["killedAt"] : c["end"],
                ["maxHp"] = c["maxHp"], ["curHp"] = c["curHp"], ["serverTime"] = now, ["bossId"] = WbBossId, ["bossName"] = WbBossName,
                ["status"] = WbStatus(c, now), ["soloEnabled"] = 1, ["teamEnabled"] = 1
            };
        }

        JObject WbPersonal(Account a, JObject c)
        {
            var mine = WbDamageOf(c, a.id);
            var cd = WbCooldown(a);
            return new JObject
            {
                ["activityId"] = c["id"], ["soloDamage"] = mine["solo"], ["teamDamage"] = mine["team"],
                ["totalDamage"] = (long)mine["solo"] + (long)mine["team"], ["soloLastDamage"] = mine["soloLast"], ["teamLastDamage"] = mine["teamLast"],
                ["soloNextTime"] = cd["soloNextTime"], ["teamNextTime"] = cd["teamNextTime"], ["chestCount"] = WbBagCount(a, ChestItem),
                ["cosmeticRights"] = new JArray(WbCosmeticRights(a, (long)c["id"])), ["serverTime"] = UnixNow
            };
        }

        Reply WbRank(Account a, JToken d)
        {
            var c = WbCampaignFor(d);
            int page = Math.Max(1, (int?)d["page"] ?? 1), size = Math.Clamp((int?)d["pageSize"] ?? 20, 1, 50);
            var ranking = WbRanking(c, 0);
            int mine = ranking.FindIndex(x => x.account == a.id);
            return Reply.Ok(new JObject
            {
                ["activityId"] = c["id"], ["totalCount"] = ranking.Count, ["myRank"] = mine + 1,
                ["myDamage"] = mine >= 0 ? ranking[mine].damage : 0,
                ["rankList"] = new JArray(ranking.Skip((page - 1) * size).Take(size).Select((x, i) => WbRankItem((page - 1) * size + i + 1, x.account, x.damage)))
            });
        }

        Reply WbHistory(JToken d)
        {
            int page = Math.Max(1, (int?)d["page"] ?? 1), size = Math.Clamp((int?)d["pageSize"] ?? 10, 1, 50);
            var closed = WbCampaigns.Properties().Select(p => (JObject)p.Value).Where(c => (bool)c["closed"]).OrderByDescending(c => (long)c["id"]).ToList();
            return Reply.Ok(new JObject
            {
                ["totalCount"] = closed.Count,
                ["list"] = new JArray(closed.Skip((page - 1) * size).Take(size).Select(c => new JObject
                {
                    ["activityId"] = c["id"], ["startTime"] = c["phase2"], ["endTime"] = (bool)c["killed"] ? c["killedAt"] : c["end"],
                    ["bossName"] = WbBossName, ["result"] = (bool)c["killed"] ? 2 : 3, ["punishId"] = (int?)c["punish"]?["punishId"] ?? 0
                }))
            });
        }

        Reply WbDetail(JToken d)
        {
            var c = WbCampaignFor(d);
            var top = WbRanking(c, 0).Take(10).Select((x, i) => WbRankItem(i + 1, x.account, x.damage));
            return Reply.Ok(new JObject
            {
                ["activityId"] = c["id"], ["type"] = (bool)c["killed"] ? 2 : (bool)c["closed"] ? 3 : 1, ["rankList"] = new JArray(top),
                ["punish"] = c["punish"] is JObject p ? WbPunishmentOf(p, UnixNow) : JValue.CreateNull()
            });
        }

        static JObject WbPunishmentOf(JObject p, long now)
        {
            var r = (JObject)p.DeepClone();
            r["active"] = (long)p["endTime"] > now;
            return r;
        }

        /// <summary>The punishment of the latest failed campaign while it lasts.</summary>
        JObject WbPunishment(long now)
        {
            var last = WbCampaigns.Properties().Select(p => (JObject)p.Value).Where(c => c["punish"] is JObject)
                .OrderByDescending(c => (long)c["id"]).FirstOrDefault();
            if (last != null && (long)last["punish"]["endTime"] > now) return WbPunishmentOf((JObject)last["punish"], now);
            return new JObject { ["active"] = false, ["punishId"] = 0, ["punishType"] = 0, ["name"] = "", ["value"] = 0, ["endTime"] = 0L };
        }

        Reply WbMarkers(Account a, JToken d)
        {
            long now = UnixNow;
            var c = WbCurrent;
            if (d["type"] != null)
            {
                // a player's map mark is kept with the account (the client does not read it back)
                State(a, "wbMarks")[((string)d["targetId"] ?? "") + ":" + ((int?)d["type"] ?? 0)] =
                    new JObject { ["x"] = (int?)d["x"] ?? 0, ["y"] = (int?)d["y"] ?? 0, ["atMs"] = Store.NowMs() };
            }
            bool visible = WbStatus(c, now) == 1 && WbWindowOpen(now);
            var town = WbTown(c, now);
            var last = WbCampaigns.Properties().Select(p => (JObject)p.Value).Where(x => x["champion"] is JObject)
                .OrderByDescending(x => (long)x["id"]).FirstOrDefault();
            return Reply.Ok(new JObject
            {
                ["mapId"] = Array.IndexOf(WbTowns, town) + 1, ["mapName"] = visible ? town.map : "", ["town"] = visible ? town.town : "",
                ["visible"] = visible ? 1 : 0, ["schedule"] = "每日12:00—14:00、20:00—22:00", ["testAllDay"] = m_WbAllDay,
                ["markers"] = visible ? new JArray(new JObject { ["bossId"] = WbBossId, ["x"] = town.x, ["y"] = town.y, ["size"] = 1 }) : new JArray(),
                ["champion"] = last?["champion"]?.DeepClone() ?? JValue.CreateNull()
            });
        }

        JObject WbCooldown(Account a)
        {
            long now = UnixNow;
            var c = WbCurrent;
            bool open = WbStatus(c, now) == 1;
            bool ready = open && WbWindowOpen(now);
            long next = !open ? (now < (long)c["phase2"] ? (long)c["phase2"] : 0) : ready ? 0 : WbNextWindow(now);
            if (next > 0 && next < (long)c["phase2"]) next = (long)c["phase2"];
            return new JObject { ["soloReady"] = ready, ["teamReady"] = ready, ["soloNextTime"] = next, ["teamNextTime"] = next, ["serverTime"] = now };
        }

        JObject WbRules()
        {
            return new JObject
            {
                ["activityId"] = WbCurrent["id"],
                ["ruleText"] = "单人25回合、组队20回合，挑战次数不限；打满回合或提前击败BOSS每人1个活动宝箱，每天最多20个；" +
                               "中途逃跑不给宝箱，已造成的伤害保留。全服共同消耗一条BOSS血量，5天内击败为讨伐成功。",
                ["rewardPreview"] = new JArray(WbRankRewards.Select(r => new JObject
                {
                    ["rank"] = r.label,
                    ["rewards"] = new JArray(new[] { "金币" + r.gold, "因子" + r.legend, "破限石×" + r.stones, "活动宝箱×" + r.chests }
                        .Concat(r.skin ? new[] { "815核爆皮肤" } : new string[0]))
                }))
            };
        }

        static readonly (string label, int upTo, long gold, long legend, int stones, int chests, bool skin)[] WbRankRewards =
        {
            ("第1名", 1, 300000, 3000, 20, 10, true), ("第2-3名", 3, 200000, 2000, 15, 8, true), ("第4-10名", 10, 150000, 1500, 10, 6, false),
            ("第11-50名", 50, 100000, 1000, 5, 4, false), ("参与奖", int.MaxValue, 50000, 500, 2, 2, false)
        };

        // ---------------- battles: 75 - 79 ----------------

        JObject WbSessions
        {
            get
            {
                if (!(WbWorld["sessions"] is JObject o)) WbWorld["sessions"] = o = new JObject();
                return o;
            }
        }

        static long[] WbMembers(JObject session) { return ((JArray)session["members"]).Select(x => (long)x).ToArray(); }

        Reply WbStartBattle(Session s, JToken d, bool team)
        {
            var a = s.Account;
            long now = UnixNow;
            var c = WbCurrent;
            long asked = (long?)d["activityId"] ?? 0;
            if (asked > 0 && asked != (long)c["id"]) return Reply.Err(2102, "活动已切换，请刷新后再挑战");
            int status = WbStatus(c, now);
            if (status == 2) return Reply.Err(2103, "断章之影已被击败");
            if (status != 1) return Reply.Err(2101, "世界BOSS尚未开启");
            if (!WbWindowOpen(now)) return Reply.Err(2104, "断章之影不在讨伐时段（每日12:00—14:00、20:00—22:00）");
            var party = TeamOf(a.id);
            List<long> members;
            if (!team)
            {
                if (party != null && party.members.Count > 1) return Reply.Err(2106, "单人挑战请先退出队伍");
                members = new List<long> { a.id };
            }
            else
            {
                if (party == null || party.members.Count < 2 || party.leader != a.id) return Reply.Err(2106, "组队挑战需由至少两人的队伍队长发起");
                if (((long?)d["teamId"] ?? 0) != party.id) return Reply.Err(2106, "队伍已变化，请刷新后再挑战");
                var asked2 = (d["memberIds"] as JArray)?.Select(x => (long)x).Distinct().OrderBy(x => x).ToList() ?? new List<long>();
                if (!asked2.SequenceEqual(party.members.OrderBy(x => x))) return Reply.Err(2106, "队伍成员已变化，请刷新后再挑战");
                if (party.members.Any(m => SessionOf(m) == null)) return Reply.Err(2106, "有队员不在线");
                members = party.members.ToList();
            }
            string id = "wb-" + Store.NewToken();
            var session = new JObject
            {
                ["id"] = id, ["activityId"] = c["id"], ["team"] = team, ["members"] = new JArray(members), ["reporter"] = a.id,
                ["maxRounds"] = team ? WbTeamRounds : WbSoloRounds, ["startedAt"] = now, ["ackedSeq"] = 0, ["damage"] = 0L,
                ["damageBy"] = new JObject(members.Select(m => new JProperty(m.ToString(), 0L))), ["rounds"] = 0, ["settled"] = false,
                ["killed"] = false, ["seed"] = m_Random.Next(1, int.MaxValue)
            };
            WbSessions[id] = session;
            Trim(WbSessions, 500);
            var start = WbStartOf(session, c);
            if (team)
                foreach (var m in members.Where(m => m != a.id))
                    SessionOf(m)?.Push(76, start.ToString(Formatting.None));
            return Reply.Ok(start);
        }

        JObject WbStartOf(JObject session, JObject c)
        {
            var members = WbMembers(session).Select(m => m_Store.ById(m)).Where(m => m != null).ToList();
            long cid = (long)c["id"];
            return new JObject
            {
                ["sessionId"] = session["id"], ["enterParam"] = "", ["testProfileLabel"] = "", ["battleSeed"] = session["seed"], ["rulesVersion"] = 2,
                ["bossData"] = new JObject
                {
                    ["bossId"] = WbBossId, ["name"] = WbBossName, ["modelId"] = WbBossModel, ["maxHp"] = c["maxHp"], ["curHp"] = c["curHp"],
                    ["atk"] = WbBossAtk, ["def"] = WbBossDef, ["maxRounds"] = session["maxRounds"], ["scaleMultiplier"] = 1.0,
                    ["isWorldBoss"] = true, ["isFixedAttribute"] = true
                },
                ["cosmeticRights"] = new JArray(members.SelectMany(m => WbCosmeticRights(m, cid))),
                ["titleRights"] = new JArray(members.SelectMany(WbTitleRights)),
                ["vehicleSkinRights"] = new JArray(members.SelectMany(m => WbEquippedVehicleSkins(m))),
                ["ammoWallets"] = new JArray(members.Select(m => WbPoyingState(m, cid)))
            };
        }

        /// <summary>The session's reporter; when it has left and the team battle room has a new host, the host reports.</summary>
        long WbReporter(JObject session)
        {
            long reporter = (long)session["reporter"];
            if (!(bool)session["team"] || SessionOf(reporter) != null) return reporter;
            var room = RoomOf(WbMembers(session).FirstOrDefault(m => RoomOf(m) != null));
            if (room != null && WbMembers(session).Contains(room.host) && room.host != reporter)
            {
                session["reporter"] = room.host;
                return room.host;
            }
            var online = WbMembers(session).FirstOrDefault(m => SessionOf(m) != null);
            if (online != 0) session["reporter"] = reporter = online;
            return reporter;
        }

        bool WbExpired(JObject session, long now) { return now - (long)session["startedAt"] > WbSessionLife; }

        JObject WbDamageReply(JObject session, JObject c, long accepted, int acked, bool duplicated)
        {
            return new JObject
            {
                ["curHp"] = c["curHp"], ["killerAccountId"] = c["killerAccountId"], ["acceptedDamage"] = accepted,
                ["sessionDamage"] = session["damage"], ["ackedSeq"] = acked, ["isKilled"] = (long)c["curHp"] <= 0, ["duplicated"] = duplicated
            };
        }

        Reply WbDamage(Session s, JToken d)
        {
            var a = s.Account;
            if (!(WbSessions[(string)d["sessionId"] ?? ""] is JObject session) || !WbMembers(session).Contains(a.id))
                return Reply.Err(2107, "挑战会话不存在");
            var c = WbCampaign((long)session["activityId"]);
            long now = UnixNow;
            int round = (int?)d["round"] ?? 0, max = (int)session["maxRounds"];
            if (WbReporter(session) != a.id) return Reply.Err(2109, "本场伤害由队长上报");
            if ((bool?)d["roundComplete"] == true)
            {
                if (round < 1 || round > max) return Reply.Err(2111, "回合超出本场范围");
                if (!(bool)session["settled"] && round > (int)session["rounds"]) session["rounds"] = round;
                return Reply.Ok(WbDamageReply(session, c, 0, (int)session["ackedSeq"], false));
            }
            var hits = d["hits"] as JArray;
            if (hits == null || hits.Count == 0) return Reply.Err(1301, "没有伤害记录");
            JObject reply = null;
            foreach (var hit in hits)
            {
                int seq = (int?)hit["seq"] ?? 0;
                long owner = (long?)hit["accountId"] ?? 0, damage = Math.Max(0, (long?)hit["damage"] ?? 0);
                int acked = (int)session["ackedSeq"];
                if (seq <= acked) { reply = WbDamageReply(session, c, 0, seq, true); continue; }
                if (seq != acked + 1) return Reply.Err(2110, "伤害序号不连续");
                if ((bool)session["settled"] || WbExpired(session, now)) return Reply.Err(2112, "本场挑战已结束");
                if (round < 1 || round > max) return Reply.Err(2111, "回合超出本场范围");
                if (!WbMembers(session).Contains(owner)) return Reply.Err(2113, "伤害单位不属于本场");
                long accepted = Math.Min(damage, (long)c["curHp"]);
                session["ackedSeq"] = seq;
                if (accepted > 0)
                {
                    c["curHp"] = (long)c["curHp"] - accepted;
                    session["damage"] = (long)session["damage"] + accepted;
                    var by = (JObject)session["damageBy"];
                    by[owner.ToString()] = ((long?)by[owner.ToString()] ?? 0) + accepted;
                    var rec = WbDamageOf(c, owner);
                    string kind = (bool)session["team"] ? "team" : "solo";
                    rec[kind] = (long)rec[kind] + accepted;
                    if ((long)c["curHp"] <= 0)
                    {
                        session["killed"] = true;
                        WbKill(c, owner);
                    }
                    WbBroadcast(9420, WbStatePush(c));
                }
                reply = WbDamageReply(session, c, accepted, seq, false);
            }
            return Reply.Ok(reply);
        }

        JObject WbStatePush(JObject c)
        {
            return new JObject
            {
                ["activityId"] = c["id"], ["curHp"] = c["curHp"], ["maxHp"] = c["maxHp"], ["status"] = WbStatus(c, UnixNow),
                ["onlineCount"] = Online.Count(x => x.InZone)
            };
        }

        void WbBroadcast(int op, JObject data)
        {
            string json = data.ToString(Formatting.None);
            foreach (var x in Online.Where(x => x.InZone)) x.Push(op, json);
        }

        void WbNotice(int type, string text, long activityId)
        {
            WbBroadcast(9421, new JObject { ["noticeType"] = type, ["text"] = text, ["activityId"] = activityId });
        }

        /// <summary>The pool is empty: victory, the final-hit title, the champion, rank rewards by mail.</summary>
        void WbKill(JObject c, long killer)
        {
            if ((bool)c["killed"]) return;
            long now = UnixNow;
            c["killed"] = true;
            c["killedAt"] = now;
            c["killerAccountId"] = killer;
            c["closed"] = true;
            c["result"] = "victory";
            var ranking = WbRanking(c, 0);
            if (ranking.Count > 0)
            {
                var top = m_Store.ById(ranking[0].account);
                c["champion"] = new JObject
                {
                    ["activityId"] = c["id"], ["accountId"] = ranking[0].account, ["damage"] = ranking[0].damage, ["settledAt"] = now,
                    ["name"] = top == null ? "猎人" : NameOf(top)
                };
            }
            var k = m_Store.ById(killer);
            if (k != null) ((JObject)Wb(k)["titles"])["final"] = true;
            for (int i = 0; i < ranking.Count; i++)
            {
                var to = m_Store.ById(ranking[i].account);
                if (to == null) continue;
                var r = WbRankRewards.First(x => i + 1 <= x.upTo);
                WbAddBag(to, ChestItem, r.chests);
                if (r.skin) WbAddSkin815(to, 2);
                SendMail(to, "断章之影讨伐成功 · " + r.label, "累计伤害第" + (i + 1) + "名：金币" + r.gold + "、因子" + r.legend + "、破限石×" + r.stones
                    + "；活动宝箱×" + r.chests + (r.skin ? "、815核爆皮肤" : "") + "已放入活动背包",
                    new JObject { ["gold"] = r.gold, ["legend"] = r.legend, ["items"] = new JArray(WbItem(StoneId, r.stones)) });
            }
            WbNotice(2, "断章之影已被击败！最终一击：" + (k == null ? "猎人" : NameOf(k)) + "。排行奖励已通过邮件发放。", (long)c["id"]);
        }

        Reply WbEndBattle(Session s, JToken d)
        {
            var a = s.Account;
            if (!(WbSessions[(string)d["sessionId"] ?? ""] is JObject session) || !WbMembers(session).Contains(a.id))
                return Reply.Err(2107, "挑战会话不存在");
            var c = WbCampaign((long)session["activityId"]);
            if ((bool)session["settled"])
            {
                var again = WbEndOf(session, c, a.id);
                again["replay"] = true;
                return Reply.Ok(again);
            }
            if (WbReporter(session) != a.id) return Reply.Err(2109, "本场结算由队长提交");
            long now = UnixNow;
            bool full = (int)session["rounds"] >= (int)session["maxRounds"] || (bool)session["killed"];
            var chests = new JObject();
            foreach (long m in WbMembers(session))
            {
                var who = m_Store.ById(m);
                int granted = 0;
                if (full && who != null)
                {
                    var days = State(who, "wbChestDays");
                    string day = WbDayOf(now).ToString();
                    int today = (int?)days[day] ?? 0;
                    if (today < WbChestsPerDay)
                    {
                        days[day] = today + 1;
                        Trim(days, 10);
                        WbAddBag(who, ChestItem, 1);
                        granted = 1;
                    }
                }
                chests[m.ToString()] = granted;
                long dealt = (long?)session["damageBy"][m.ToString()] ?? 0;
                WbDamageOf(c, m)[(bool)session["team"] ? "teamLast" : "soloLast"] = dealt;
            }
            session["settled"] = true;
            session["endedAt"] = now;
            session["chests"] = chests;
            session["endSig"] = (string)d["endSig"] ?? "";
            return Reply.Ok(WbEndOf(session, c, a.id));
        }

        JObject WbEndOf(JObject session, JObject c, long account)
        {
            var mine = WbDamageOf(c, account);
            return new JObject
            {
                ["soloDamage"] = mine["solo"], ["teamDamage"] = mine["team"], ["sessionDamage"] = session["damage"], ["endedAt"] = session["endedAt"],
                ["chestGranted"] = (int?)session["chests"]?[account.ToString()] ?? 0, ["rounds"] = session["rounds"],
                ["isBossKilled"] = (bool)c["killed"], ["replay"] = false, ["settled"] = true
            };
        }

        Reply WbReconnect(Session s, JToken d)
        {
            var a = s.Account;
            if (!(WbSessions[(string)d["sessionId"] ?? ""] is JObject session) || !WbMembers(session).Contains(a.id))
                return Reply.Err(2107, "挑战会话不存在");
            var c = WbCampaign((long)session["activityId"]);
            long now = UnixNow;
            bool settled = (bool)session["settled"], expired = WbExpired(session, now);
            long reporter = WbReporter(session);
            return Reply.Ok(new JObject
            {
                ["sessionId"] = session["id"], ["battleState"] = settled ? "Settled" : expired ? "Expired" : "InBattle",
                ["bossCurHp"] = c["curHp"], ["confirmedDamage"] = session["damage"], ["reporterAccountId"] = reporter,
                ["damageByAccount"] = new JArray(((JObject)session["damageBy"]).Properties().Select(p => new JObject { ["accountId"] = long.Parse(p.Name), ["damage"] = p.Value })),
                ["ackedSeq"] = session["ackedSeq"], ["chestGranted"] = (int?)session["chests"]?[a.id.ToString()] ?? 0, ["rounds"] = session["rounds"],
                ["remainSec"] = Math.Max(0, (long)session["startedAt"] + WbSessionLife - now), ["canResume"] = !settled && !expired,
                ["settled"] = settled
            });
        }

        // ---------------- 80 chests ----------------

        static readonly (string id, long count, int weight)[] WbChestTable =
        {
            ("gold", 20000, 30), ("legend", 100, 20), ("diamond", 5, 10), (StoneId, 1, 25), (ChoiceItem, 1, 10), (SkinItem, 1, 5)
        };

        Reply WbOpenChests(Account a, JToken d)
        {
            int count = (int?)d["count"] ?? 0;
            string reqId = (string)d["reqId"] ?? "";
            if (reqId.Length == 0) return Reply.Err(1301, "缺少开箱请求编号");
            var done = WbReceipt(a, "80:" + reqId);
            if (done != null) return Reply.Ok(done);
            if (count != 1 && count != 5 && count != 10) return Reply.Err(1301, "开箱次数只能为1、5或10");
            if (WbBagCount(a, ChestItem) < count) return Reply.Err(2108, "活动宝箱数量不足");
            WbAddBag(a, ChestItem, -count);
            var got = new Dictionary<string, long>();
            for (int i = 0; i < count; i++)
            {
                int roll = m_Random.Next(WbChestTable.Sum(x => x.weight));
                var pick = WbChestTable.First(x => (roll -= x.weight) < 0);
                got[pick.id] = (got.TryGetValue(pick.id, out var n) ? n : 0) + pick.count;
            }
            var items = new JArray();
            foreach (var g in got)
            {
                if (g.Key == SkinItem) for (int i = 0; i < g.Value; i++) WbAddSkin815(a, 1);
                else if (g.Key == ChoiceItem) WbAddBag(a, ChoiceItem, (int)g.Value);
                else if (g.Key != "gold" && g.Key != "legend" && g.Key != "diamond") items.Add(WbItem(g.Key, (int)g.Value));
            }
            SendMail(a, "活动宝箱奖励", "打开活动宝箱×" + count + "：" + string.Join("、", got.Select(g => WbRewardName(g.Key) + "×" + g.Value)),
                new JObject
                {
                    ["gold"] = got.TryGetValue("gold", out var gold) ? gold : 0, ["legend"] = got.TryGetValue("legend", out var legend) ? legend : 0,
                    ["diamond"] = got.TryGetValue("diamond", out var diamond) ? diamond : 0, ["items"] = items
                });
            var reply = new JObject
            {
                ["rewardList"] = new JArray(got.Select(g => new JObject { ["itemId"] = g.Key, ["count"] = g.Value })),
                ["chestLeft"] = WbBagCount(a, ChestItem)
            };
            WbKeepReceipt(a, "80:" + reqId, reply);
            return Reply.Ok(reply);
        }

        static string WbRewardName(string id)
        {
            switch (id)
            {
                case "gold": return "金币";
                case "legend": return "传说因子";
                case "diamond": return "钻石";
                case StoneId: return "破限石";
                case ChoiceItem: return "攻击特效三选一";
                case SkinItem: return "815核爆皮肤";
                default: return id;
            }
        }
    }
}
