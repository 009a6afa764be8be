// Part of the game-server stand-in: the Hunter Arena online match (HunterArenaPreview, online mode). The real server
// resolved each round by running the game headless (-hunterArenaEngine <dir>); this stand-in does not start the game:
// it resolves the round itself, from the orders and the two registered teams of the match, with plain rules, and writes
// the round frame in the shape HunterArenaEngineProbe.WriteFrame writes frame-N.json.
// The match is HunterArenaEngineProbe.Job {id (Guid "N"), attackerId, defenderId, attackerScore, defenderScore,
// attacker, defender: HunterArenaLedger.Team{id, name, snapshot (the team's save JSON: actors, tanks, ...), power, tactic,
// score, skins}}. The client holds the Job (BeginOnline); the server learns it from the "match" field (the Job as an
// object or a JSON string) of the match's first 2701, and refuses an unknown match without it (2700).
// 2701 {id, turn, attempt, orders[{actor, ability, kind (BattleCommanType), slot, targets[{actor, side}]}], match?}
//      -> code 0 {id, turn, attempt} once the turn is taken (2701 for another turn than the next one is 2702, after the
//      end 2703); the round is resolved at once: 2702 then answers it.
// 2702 {id, turn} -> {state "frame" | "rejected" | "pending", frame (the frame JSON text), error}; frame = {id, turn,
//      balances[{side, actor, unit, hp, sp, mounted, tankSituation (only with tactic 1), silverArmorBroken, holes
//      [{tankSituation, ammoNum}], ammos[], skills[]}], events[BattleEvent{kind 10 Act | 1 Damage | 3 Miss | 4 Buff |
//      5 Death, turn, fromUnit, toUnit, value, hpAfter, armorAfter, shotTargets, isCrit, note, actionKind, actionId}],
//      outcome null | "Win" | "Loss" | "Draw", damage, received, report}. Units are "p:<actorId>" (attacker) and
//      "e:<actorId>" (defender).
// 2703 {id} -> {id, outcome "Loss", score, delta}: the attacker forfeits.
// The ladder (HunterArenaLedger's rules; the hot-update DLL's arena window asks):
// 2704 {team {snapshot, tactic}} -> {score, remaining, latest {opponent, outcome, score, delta} | null}: registers
//      (or renews) the account's ladder team under its name, with its power counted from the snapshot (each member's
//      level × 10 + max HP / 10 + strength + stamina + speed), and tells its score and the matches left today (20 a day).
// 2705 {team} -> the Job of a new match (registered as a first 2701's "match" would be): the opponent is another registered
//      team within 200 points whose power is at most 1.6 times apart, the one met least today first, then the closest in
//      score band, power and score; 2700 when today's 20 are played, no opponent is near, or the team is incomplete. A match
//      the account left unfinished counts as forfeited.
// Rules: every living unit acts once a round, fastest first (speed); an attacker unit carries out its orders (at most
// two), a defender unit attacks a random living attacker. Damage = attack × (0.9..1.1) − defence / 2, at least 1; attack
// = strength + 2 × level (+ 2 × tankLevel in a tank), defence = stamina (+ 5 × dipanDefLevel in a tank); 8% miss, 8%
// critical (× 1.5); defend/cover orders halve the damage taken that round; skills × 1.2, ammo × 1.5; an item heals 30%
// of the unit's HP; a tank takes damage on its SP first. "on:" / "off:" before an ability (tactic 1) mounts or leaves the
// registered tank. A side with no living unit loses; both or round 30: a draw. The attacker's ladder score moves by
// Elo (K 24, at least 800) when the match ends.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const int ArenaMaxRounds = 30, ArenaInitialScore = 800;
        const int KindFangyu = 5, KindYanhu = 6, KindIdle = 9, KindItem = 4, KindSkill = 3, KindAmmo = 8, KindComputer = 10;

        void RegisterArenaOps()
        {
            m_Ops[2701] = ArenaTurn;
            m_Ops[2702] = ArenaFrame;
            m_Ops[2703] = ArenaForfeit;
            m_Ops[2704] = (s, d) => ArenaLadder(s, d, false);
            m_Ops[2705] = (s, d) => ArenaLadder(s, d, true);
        }

        static string ArenaDay() { return DateTimeOffset.UtcNow.ToOffset(TimeSpan.FromHours(8)).ToString("yyyy-MM-dd"); }

        int ArenaScore(Account a) { return Math.Max(ArenaInitialScore, (int?)State(a, "arena")["score"] ?? ArenaInitialScore); }

        IEnumerable<JToken> ArenaToday(Account a)
        {
            return (State(a, "arena")["results"] as JArray ?? new JArray()).Where(r => (string)r["day"] == ArenaDay());
        }

        Reply ArenaLadder(Session s, JToken d, bool start)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            var team = d["team"] as JObject;
            double power = 0;
            try
            {
                foreach (var ac in JObject.Parse((string)team?["snapshot"] ?? "")["actors"] as JArray ?? new JArray())
                    power += ((int?)ac["level"] ?? 1) * 10 + ((int?)ac["hpMax"] ?? 0) / 10.0 + ((double?)ac["strength"] ?? 0) + ((double?)ac["stamina"] ?? 0) + ((double?)ac["speed"] ?? 0);
            }
            catch (Newtonsoft.Json.JsonException) { }
            if (!(power > 0)) return Reply.Err(2700, "参赛阵容无效");
            var teams = World("arenaTeams");
            var mine = new JObject { ["id"] = a.id, ["name"] = NameOf(a), ["snapshot"] = team["snapshot"], ["power"] = power, ["tactic"] = (int?)team["tactic"] ?? 0 };
            teams[a.id.ToString()] = mine;
            int score = ArenaScore(a);
            if (!start)
            {
                Save();
                var last = (State(a, "arena")["results"] as JArray)?.LastOrDefault();
                return Reply.Ok(new JObject
                {
                    ["score"] = score, ["remaining"] = 20 - ArenaToday(a).Count(),
                    ["latest"] = last == null ? JValue.CreateNull() : new JObject { ["opponent"] = last["opponent"], ["outcome"] = last["outcome"], ["score"] = last["score"], ["delta"] = last["delta"] }
                });
            }
            foreach (var old in ArenaMatches.Properties().Select(p => (JObject)p.Value).Where(m => (long)m["attackerId"] == a.id && m["outcome"].Type == JTokenType.Null).ToList())
            {
                old["outcome"] = "Loss";
                ArenaSettle(a, old);
                score = ArenaScore(a);
            }
            var today = ArenaToday(a).ToList();
            if (today.Count >= 20) { Save(); return Reply.Err(2700, "今日 20 场排位已打完"); }
            double Gap(JObject t) { return Math.Max(power, (double)t["power"]) / Math.Min(power, (double)t["power"]); }
            var rival = teams.Properties().Select(p => (JObject)p.Value)
                .Select(t => (team: t, account: m_Store.ById((long)t["id"])))
                .Where(x => x.account != null && x.account.id != a.id && Math.Abs(ArenaScore(x.account) - score) <= 200 && Gap(x.team) <= 1.6)
                .OrderBy(x => today.Count(r => (long?)r["defenderId"] == x.account.id))
                .ThenBy(x => Math.Abs(ArenaScore(x.account) - score) / 200)
                .ThenBy(x => Gap(x.team))
                .ThenBy(x => Math.Abs(ArenaScore(x.account) - score))
                .ThenBy(x => x.account.id)
                .FirstOrDefault();
            if (rival.team == null) { Save(); return Reply.Err(2700, "暂时没有实力接近的排位对手"); }
            var defender = (JObject)rival.team.DeepClone();
            defender["name"] = NameOf(rival.account);
            defender["score"] = ArenaScore(rival.account);
            mine["score"] = score;
            var job = new JObject
            {
                ["id"] = Guid.NewGuid().ToString("N"), ["attackerId"] = a.id, ["defenderId"] = rival.account.id, ["attackerScore"] = score,
                ["defenderScore"] = defender["score"], ["attacker"] = mine.DeepClone(), ["defender"] = defender
            };
            if (ArenaRegister(a, job, out var error) == null) { Save(); return Reply.Err(2700, error); }
            Save();
            return Reply.Ok(job);
        }

        JObject ArenaMatches { get { return World("arena"); } }

        JObject ArenaMatch(Account a, string id)
        {
            return ArenaMatches[id ?? ""] is JObject m && (long)m["attackerId"] == a.id ? m : null;
        }

        /// <summary>A match from the Job the client sent: its units as the two snapshots describe them.</summary>
        JObject ArenaRegister(Account a, JToken jobToken, out string error)
        {
            error = null;
            JObject job;
            try { job = jobToken.Type == JTokenType.String ? JObject.Parse((string)jobToken) : (JObject)jobToken; }
            catch (Exception) { error = "竞技场对局档案无效"; return null; }
            string id = (string)job["id"] ?? "";
            if (!Guid.TryParseExact(id, "N", out _) || !(job["attacker"] is JObject attacker) || !(job["defender"] is JObject defender))
            { error = "竞技场对局档案无效"; return null; }
            if ((long?)job["attackerId"] != a.id) { error = "对局不属于当前账号"; return null; }
            var units = new JArray();
            foreach (var (team, side) in new[] { (attacker, 0), (defender, 1) })
            {
                JObject snap;
                try { snap = JObject.Parse((string)team["snapshot"] ?? ""); }
                catch (Exception) { error = "登记阵容不完整"; return null; }
                var tanks = snap["tanks"] as JArray ?? new JArray();
                foreach (var actor in snap["actors"] as JArray ?? new JArray())
                {
                    if (!(actor is JObject ac) || string.IsNullOrEmpty((string)ac["id"])) continue;
                    var tank = tanks.FirstOrDefault(t => !string.IsNullOrEmpty((string)ac["tankId"]) && (string)(t as JObject)?["id"] == (string)ac["tankId"]) as JObject;
                    int hpMax = Math.Max(1, (int?)ac["hpMax"] ?? 1), hp = (int?)ac["hp"] ?? 0;
                    var equiped = ac["equiped"] as JArray;
                    units.Add(new JObject
                    {
                        ["side"] = side, ["actor"] = ac["id"], ["unit"] = (side == 0 ? "p:" : "e:") + (string)ac["id"], ["hp"] = hp > 0 ? hp : hpMax, ["hpMax"] = hpMax,
                        ["level"] = (int?)ac["level"] ?? 1, ["strength"] = (double?)ac["strength"] ?? 10, ["stamina"] = (double?)ac["stamina"] ?? 0,
                        ["speed"] = (double?)ac["speed"] ?? 0, ["tankLevel"] = (double?)ac["tankLevel"] ?? 0,
                        ["weapon"] = (string)(equiped?.ElementAtOrDefault(2) as JObject)?["id"] ?? "", ["hasTank"] = tank != null, ["mounted"] = tank != null,
                        ["sp"] = (int?)tank?["sp"] ?? 0, ["tankSituation"] = (int?)tank?["tankSituation"] ?? 0, ["defLevel"] = (int?)tank?["dipanDefLevel"] ?? 0,
                        ["tankWeapon"] = (string)(tank?["holes"] as JArray)?.FirstOrDefault(h => h is JObject)?["id"] ?? "",
                        ["holes"] = new JArray((tank?["holes"] as JArray ?? new JArray()).Select(h => h is JObject ho
                            ? new JObject { ["tankSituation"] = (int?)ho["tankSituation"] ?? 0, ["ammoNum"] = (int?)ho["ammoNum"] ?? -1 } : (JToken)JValue.CreateNull())),
                        ["ammos"] = new JArray((tank?["ammos"] as JArray ?? new JArray()).Select(x => (int?)(x as JObject)?["num"] ?? 0)),
                        ["skills"] = new JArray((ac["skills"] as JArray ?? new JArray()).Select(x => (int?)(x as JObject)?["useTimesLeft"] ?? 0))
                    });
                }
            }
            if (!units.Any(u => (int)u["side"] == 0) || !units.Any(u => (int)u["side"] == 1)) { error = "登记阵容不完整"; return null; }
            var match = new JObject
            {
                ["id"] = id, ["attackerId"] = a.id, ["defenderId"] = job["defenderId"] ?? 0, ["attackerScore"] = (int?)job["attackerScore"] ?? ArenaInitialScore,
                ["defenderScore"] = (int?)job["defenderScore"] ?? ArenaInitialScore, ["controls"] = ((int?)attacker["tactic"] ?? 0) == 1,
                ["attackerName"] = (string)attacker["name"] ?? NameOf(a), ["defenderName"] = (string)defender["name"] ?? "对手",
                ["units"] = units, ["resolved"] = 0, ["frames"] = new JObject(), ["rejected"] = new JObject(), ["outcome"] = JValue.CreateNull(),
                ["damage"] = 0L, ["received"] = 0L, ["report"] = new JArray(), ["createdMs"] = Store.NowMs()
            };
            ArenaMatches[id] = match;
            Trim(ArenaMatches, 200);
            return match;
        }

        Reply ArenaTurn(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            string id = (string)d["id"] ?? "", attempt = (string)d["attempt"] ?? "";
            int turn = (int?)d["turn"] ?? 0;
            var match = ArenaMatch(a, id);
            if (match == null)
            {
                if (d["match"] == null || d["match"].Type == JTokenType.Null) return Reply.Err(2700, "竞技场对局未登记");
                match = ArenaRegister(a, d["match"], out var error);
                if (match == null) return Reply.Err(2700, error);
                if ((string)match["id"] != id) return Reply.Err(2700, "对局编号不符");
            }
            int resolved = (int)match["resolved"];
            if (turn <= resolved) return Reply.Ok(new JObject { ["id"] = id, ["turn"] = turn, ["attempt"] = attempt });
            if (match["outcome"].Type != JTokenType.Null) return Reply.Err(2703, "对局已结束");
            if (turn != resolved + 1) return Reply.Err(2702, "回合序号不符");
            var orders = d["orders"] as JArray ?? new JArray();
            string rejected = ArenaValidate(match, orders);
            if (rejected != null)
                ((JObject)match["rejected"])[turn.ToString()] = new JObject { ["attempt"] = attempt, ["error"] = rejected };
            else
            {
                ((JObject)match["rejected"]).Remove(turn.ToString());
                ArenaResolve(match, turn, orders);
                if (match["outcome"].Type != JTokenType.Null) ArenaSettle(a, match);
            }
            Save();
            return Reply.Ok(new JObject { ["id"] = id, ["turn"] = turn, ["attempt"] = attempt });
        }

        static IEnumerable<JObject> ArenaLiving(JObject match, int side)
        {
            return ((JArray)match["units"]).Cast<JObject>().Where(u => (int)u["side"] == side && (int)u["hp"] > 0);
        }

        /// <summary>The checks the arena engine makes on a turn (HunterArenaEngineProbe.ValidateOrders); null when fine.</summary>
        static string ArenaValidate(JObject match, JArray orders)
        {
            var mine = ArenaLiving(match, 0).ToList();
            foreach (var o in orders)
                if (!(o is JObject) || !mine.Any(u => (string)u["actor"] == (string)o["actor"])) return "不能为该单位指定指令";
            foreach (var u in mine)
            {
                int n = orders.Count(o => (string)o["actor"] == (string)u["actor"]);
                if (n == 0) return "我方尚有单位未指定指令";
                if (n > 2) return "该单位本回合不能多次出招";
            }
            foreach (var o in orders)
            {
                string ability = (string)o["ability"] ?? "";
                bool on = ability.StartsWith("on:"), off = ability.StartsWith("off:");
                if ((on || off) && !(bool)match["controls"]) return "本场不能乘降";
                if (on && !(bool)mine.First(u => (string)u["actor"] == (string)o["actor"])["hasTank"]) return "没有可乘坐的登记战车";
                var target = (o["targets"] as JArray)?.FirstOrDefault();
                if (target != null && (int?)target["side"] == 1 && !ArenaLiving(match, 1).Any(u => (string)u["actor"] == (string)target["actor"]))
                    return "目标目前不可选";
            }
            return null;
        }

        static JObject ArenaEvent(int kind, int turn, string from, string to)
        {
            return new JObject
            {
                ["kind"] = kind, ["turn"] = turn, ["fromUnit"] = from ?? "", ["toUnit"] = to ?? "", ["value"] = 0, ["hpAfter"] = 0, ["armorAfter"] = JValue.CreateNull(),
                ["shotTargets"] = JValue.CreateNull(), ["isCrit"] = false, ["isShieldBroken"] = false, ["isPartBreak"] = false, ["note"] = JValue.CreateNull(),
                ["actionKind"] = 0, ["actionId"] = JValue.CreateNull()
            };
        }

        static double ArenaAttack(JObject u)
        {
            return (double)u["strength"] + 2 * (int)u["level"] + ((bool)u["mounted"] ? 2 * (double)u["tankLevel"] : 0);
        }

        static double ArenaDefence(JObject u)
        {
            return (double)u["stamina"] + ((bool)u["mounted"] ? 5 * (int)u["defLevel"] : 0);
        }

        void ArenaResolve(JObject match, int turn, JArray orders)
        {
            var rng = new Random(((string)match["id"]).GetHashCode() ^ (turn * 7919));
            var units = ((JArray)match["units"]).Cast<JObject>().ToList();
            var events = new JArray();
            var report = (JArray)match["report"];
            var guarding = new HashSet<string>();
            // mounts first (tactic 1), as the engine applies them before the commands
            foreach (var o in orders)
            {
                string ability = (string)o["ability"] ?? "";
                if (!ability.StartsWith("on:") && !ability.StartsWith("off:")) continue;
                var u = units.First(x => (int)x["side"] == 0 && (string)x["actor"] == (string)o["actor"]);
                bool on = ability.StartsWith("on:");
                if ((bool)u["mounted"] == on) continue;
                u["mounted"] = on;
                var e = ArenaEvent(4, turn, (string)u["unit"], null);
                e["note"] = "arena-mount";
                e["value"] = on ? 1 : 0;
                events.Add(e);
            }
            foreach (var o in orders)
                if ((int?)o["kind"] is int k && (k == KindFangyu || k == KindYanhu)) guarding.Add((string)o["actor"]);
            long damage = (long)match["damage"], received = (long)match["received"];
            foreach (var u in units.Where(x => (int)x["hp"] > 0).OrderByDescending(x => (double)x["speed"]).ThenBy(x => (int)x["side"]).ThenBy(x => (string)x["actor"]).ToList())
            {
                if ((int)u["hp"] <= 0) continue;
                int side = (int)u["side"];
                var mine = side == 0 ? orders.Where(o => (string)o["actor"] == (string)u["actor"]).ToList()
                    : new List<JToken> { new JObject { ["kind"] = (bool)u["mounted"] ? 1 : 0, ["ability"] = (bool)u["mounted"] ? u["tankWeapon"] : u["weapon"] } };
                foreach (var o in mine)
                {
                    int kind = (int?)o["kind"] ?? 0;
                    string ability = (string)o["ability"] ?? "";
                    if (ability.StartsWith("on:")) ability = ability.Substring(3);
                    else if (ability.StartsWith("off:")) ability = ability.Substring(4);
                    if (kind == KindFangyu || kind == KindYanhu || kind == KindIdle || kind == KindComputer) continue;
                    var act = ArenaEvent(10, turn, (string)u["unit"], null);
                    act["actionKind"] = kind;
                    act["actionId"] = ability;
                    if (kind == KindItem)
                    {
                        act["toUnit"] = u["unit"];
                        act["shotTargets"] = new JArray(u["unit"]);
                        events.Add(act);
                        int heal = Math.Max(1, (int)u["hpMax"] * 3 / 10);
                        u["hp"] = Math.Min((int)u["hpMax"], (int)u["hp"] + heal);
                        var h = ArenaEvent(2, turn, (string)u["unit"], (string)u["unit"]);
                        h["value"] = heal;
                        h["hpAfter"] = u["hp"];
                        events.Add(h);
                        report.Add("R" + turn + " " + u["actor"] + " 回复 " + heal);
                        continue;
                    }
                    var foes = ArenaLiving(match, 1 - side).ToList();
                    if (foes.Count == 0) break;
                    var wanted = side == 0 ? (o["targets"] as JArray)?.FirstOrDefault() : null;
                    var target = wanted != null && (int?)wanted["side"] == 1 - side ? foes.FirstOrDefault(f => (string)f["actor"] == (string)wanted["actor"]) : null;
                    bool all = side == 0 && (o["targets"] as JArray)?.Count == 0 && wanted == null && kind != 0;
                    var targets = target != null ? new List<JObject> { target } : all ? foes : new List<JObject> { foes[rng.Next(foes.Count)] };
                    act["toUnit"] = targets[0]["unit"];
                    act["shotTargets"] = new JArray(targets.Select(t => t["unit"]));
                    events.Add(act);
                    foreach (var t in targets)
                    {
                        if (rng.NextDouble() < 0.08)
                        {
                            events.Add(ArenaEvent(3, turn, (string)u["unit"], (string)t["unit"]));
                            report.Add("R" + turn + " " + u["actor"] + " → " + t["actor"] + " 未命中");
                            continue;
                        }
                        double scale = kind == KindSkill ? 1.2 : kind == KindAmmo ? 1.5 : 1.0;
                        double raw = ArenaAttack(u) * scale * (0.9 + rng.NextDouble() * 0.2) - ArenaDefence(t) / 2;
                        bool crit = rng.NextDouble() < 0.08;
                        if (crit) raw *= 1.5;
                        if (guarding.Contains((string)t["actor"]) && (int)t["side"] == 0) raw /= 2;
                        int value = Math.Max(1, (int)Math.Round(raw));
                        var hit = ArenaEvent(1, turn, (string)u["unit"], (string)t["unit"]);
                        hit["value"] = value;
                        hit["isCrit"] = crit;
                        if ((bool)t["mounted"] && (int)t["sp"] > 0)
                        {
                            int sp = Math.Max(0, (int)t["sp"] - value);
                            t["sp"] = sp;
                            if (sp == 0) t["tankSituation"] = 2;
                            hit["armorAfter"] = sp;
                        }
                        else t["hp"] = Math.Max(0, (int)t["hp"] - value);
                        hit["hpAfter"] = t["hp"];
                        events.Add(hit);
                        if (side == 0) damage += value; else received += value;
                        report.Add("R" + turn + " " + t["actor"] + " 受到 " + value + " 伤害（剩 " + t["hp"] + "）");
                        if ((int)t["hp"] == 0)
                        {
                            var death = ArenaEvent(5, turn, (string)u["unit"], (string)t["unit"]);
                            events.Add(death);
                        }
                    }
                }
            }
            while (report.Count > 200) report.RemoveAt(0);
            match["damage"] = damage;
            match["received"] = received;
            bool attackers = ArenaLiving(match, 0).Any(), defenders = ArenaLiving(match, 1).Any();
            string outcome = attackers && !defenders ? "Win" : !attackers && defenders ? "Loss" : !attackers ? "Draw" : turn >= ArenaMaxRounds ? "Draw" : null;
            match["outcome"] = outcome == null ? JValue.CreateNull() : outcome;
            match["resolved"] = turn;
            bool controls = (bool)match["controls"];
            var frame = new JObject
            {
                ["id"] = match["id"], ["turn"] = turn,
                ["balances"] = new JArray(units.Select(u => new JObject
                {
                    ["side"] = u["side"], ["actor"] = u["actor"], ["unit"] = u["unit"], ["hp"] = u["hp"], ["sp"] = u["sp"], ["mounted"] = u["mounted"],
                    ["tankSituation"] = controls && (bool)u["hasTank"] ? u["tankSituation"] : JValue.CreateNull(), ["silverArmorBroken"] = false,
                    ["holes"] = (bool)u["hasTank"] ? u["holes"].DeepClone() : JValue.CreateNull(), ["ammos"] = (bool)u["hasTank"] ? u["ammos"].DeepClone() : JValue.CreateNull(),
                    ["skills"] = u["skills"].DeepClone()
                })),
                ["events"] = events, ["outcome"] = match["outcome"], ["damage"] = damage, ["received"] = received,
                ["report"] = "回合 " + turn + "｜输出 " + damage + "｜承伤 " + received + (report.Count > 0 ? "\n" + string.Join("\n", report.Select(x => (string)x)) : "")
            };
            ((JObject)match["frames"])[turn.ToString()] = frame.ToString(Formatting.None);
        }

        /// <summary>The attacker's ladder score after the match (HunterArenaLedger.Complete's Elo).</summary>
        void ArenaSettle(Account a, JObject match)
        {
            if (match["settled"] != null) return;
            string outcome = (string)match["outcome"];
            int mine = (int)match["attackerScore"], theirs = (int)match["defenderScore"];
            double expected = 1 / (1 + Math.Pow(10, (theirs - mine) / 400.0));
            double actual = outcome == "Win" ? 1 : outcome == "Loss" ? 0 : 0.5;
            int after = Math.Max(ArenaInitialScore, mine + (int)Math.Round(24 * (actual - expected)));
            var ladder = State(a, "arena");
            ladder["score"] = after;
            if (!(ladder["results"] is JArray results)) ladder["results"] = results = new JArray();
            results.Add(new JObject
            {
                ["id"] = match["id"], ["day"] = DateTimeOffset.UtcNow.ToOffset(TimeSpan.FromHours(8)).ToString("yyyy-MM-dd"), ["defenderId"] = match["defenderId"],
                ["opponent"] = match["defenderName"], ["outcome"] = outcome, ["score"] = after, ["delta"] = after - mine, ["rounds"] = match["resolved"],
                ["damage"] = match["damage"], ["received"] = match["received"]
            });
            while (results.Count > 100) results.RemoveAt(0);
            match["settled"] = new JObject { ["score"] = after, ["delta"] = after - mine };
        }

        Reply ArenaFrame(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var match = ArenaMatch(s.Account, (string)d["id"]);
            if (match == null) return Reply.Err(2700, "竞技场对局未登记");
            string turn = ((int?)d["turn"] ?? 0).ToString();
            if (match["frames"][turn] != null)
                return Reply.Ok(new JObject { ["state"] = "frame", ["frame"] = match["frames"][turn], ["error"] = "" });
            if (match["rejected"][turn] is JObject r)
                return Reply.Ok(new JObject { ["state"] = "rejected", ["frame"] = "", ["error"] = r["error"] });
            return Reply.Ok(new JObject { ["state"] = "pending", ["frame"] = "", ["error"] = "" });
        }

        Reply ArenaForfeit(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var match = ArenaMatch(s.Account, (string)d["id"]);
            if (match == null) return Reply.Err(2700, "竞技场对局未登记");
            if (match["outcome"].Type == JTokenType.Null)
            {
                match["outcome"] = "Loss";
                ((JArray)match["report"]).Add((string)match["attackerName"] + " 认输");
            }
            ArenaSettle(s.Account, match);
            Save();
            return Reply.Ok(new JObject
            {
                ["id"] = match["id"], ["outcome"] = match["outcome"], ["score"] = match["settled"]["score"], ["delta"] = match["settled"]["delta"]
            });
        }
    }
}
