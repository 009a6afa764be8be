// Part of the game-server stand-in: the mailbox. Mails are made by the server (NPC trade proceeds, ...) and carry a
// reward: rewardJson {gold, legend, diamond, items:[ItemInstance JSON]} (absent parts are 0 / empty).
// 35 list MailListReq{page (from 1), size} -> MailListResult{list:[MailDto], total, unclaimed, pages, page}
// 36 claim MailOpReq{id} -> MailClaimResult{claimed:[MailDto], gold, legend, diamond, items:[item JSON string],
//    unclaimed, authority}
// 37 claim all MailClaimAllReq{page, size}: the unclaimed mails of that page (page 0: all) -> the same MailClaimResult
// 38 delete claimed {} -> {deleted, total, unclaimed}
// MailDto{id, title, rewardText, rewardJson, claimed, createdAt ("yyyy-MM-dd HH:mm")}; push 9303 MailPushMsg{unclaimed,
// title} when a mail arrives. Claims (and market ops) may carry the archive they are based on: "checkpoint"
// {data, zip, sign, gold, level, accountId} is stored as op 7 stores it, or "archiveHash" must name the archive the
// server holds (SHA-256 of its JSON, upper-case hex). Gold and legend of a claim are counted on top of that archive.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const int MailPageMax = 50;
        const int MailKeep = 200;

        void RegisterMailOps()
        {
            m_Ops[35] = MailList;
            m_Ops[36] = (s, d) => ClaimMail(s, d, false);
            m_Ops[37] = (s, d) => ClaimMail(s, d, true);
            m_Ops[38] = DeleteClaimedMail;
        }

        JArray Mails(Account a)
        {
            var box = State(a, "mail");
            if (!(box["list"] is JArray l)) box["list"] = l = new JArray();
            return l;
        }

        static int Unclaimed(JArray mails) { return mails.Count(m => !(bool)m["claimed"]); }

        /// <summary>Sends a mail to an account (kept even when it is offline) and tells its sessions (9303).</summary>
        void SendMail(Account to, string title, string rewardText, JObject reward)
        {
            long id = ((long?)m_Store.world["nextMailId"] ?? 1);
            m_Store.world["nextMailId"] = id + 1;
            var mails = Mails(to);
            mails.Add(new JObject
            {
                ["id"] = id, ["title"] = title, ["rewardText"] = rewardText ?? "",
                ["rewardJson"] = reward.ToString(Formatting.None), ["claimed"] = false,
                ["createdAt"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm"), ["createdMs"] = Store.NowMs()
            });
            // the oldest claimed mails make room first
            while (mails.Count > MailKeep)
            {
                var old = mails.FirstOrDefault(m => (bool)m["claimed"]) ?? mails[0];
                old.Remove();
            }
            PushTo(to.id, 9303, new JObject { ["unclaimed"] = Unclaimed(mails), ["title"] = title }.ToString(Formatting.None));
        }

        static JObject MailDto(JToken m)
        {
            return new JObject
            {
                ["id"] = m["id"], ["title"] = m["title"], ["rewardText"] = m["rewardText"], ["rewardJson"] = m["rewardJson"],
                ["claimed"] = m["claimed"], ["createdAt"] = m["createdAt"]
            };
        }

        static (int page, int size) Paging(JToken d, int defaultSize)
        {
            int size = (int?)d["size"] ?? defaultSize;
            if (size <= 0) size = defaultSize;
            return ((int?)d["page"] ?? 1, Math.Min(size, MailPageMax));
        }

        List<JToken> MailPage(Account a, int page, int size, out int pages)
        {
            var newest = Mails(a).Reverse().ToList();
            pages = Math.Max(1, (newest.Count + size - 1) / size);
            return newest.Skip((Math.Clamp(page, 1, pages) - 1) * size).Take(size).ToList();
        }

        Reply MailList(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var (page, size) = Paging(d, 20);
            var list = MailPage(s.Account, page, size, out int pages);
            var mails = Mails(s.Account);
            return Reply.Ok(new JObject
            {
                ["list"] = new JArray(list.Select(MailDto)), ["total"] = mails.Count, ["unclaimed"] = Unclaimed(mails),
                ["pages"] = pages, ["page"] = Math.Clamp(page, 1, pages)
            });
        }

        /// <summary>Stores the archive a mutation is based on (see the file comment); null when accepted.</summary>
        Reply AcceptCheckpoint(Session s, JToken d)
        {
            if (d["checkpoint"] is JObject cp)
            {
                if (cp["accountId"] == null) cp["accountId"] = s.Account.id;
                var r = SaveArchive(s, cp);
                return r.code == 0 ? null : r;
            }
            var hash = (string)d["archiveHash"];
            if (!string.IsNullOrEmpty(hash) && !string.Equals(hash, ArchiveHashOf(s.Account), StringComparison.OrdinalIgnoreCase))
                return Reply.Err(1301, "存档已变化，请重新同步后再试");
            return null;
        }

        Reply ClaimMail(Session s, JToken d, bool all)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            var mails = Mails(a);
            List<JToken> picked;
            if (all)
            {
                var (page, size) = Paging(d, 20);
                picked = ((int?)d["page"] ?? 0) <= 0 ? mails.ToList() : MailPage(a, page, size, out _);
                picked = picked.Where(m => !(bool)m["claimed"]).ToList();
                if (picked.Count == 0) return Reply.Err(1301, "没有可领取的邮件");
            }
            else
            {
                long id = (long?)d["id"] ?? 0;
                var m = mails.FirstOrDefault(x => (long)x["id"] == id);
                if (m == null) return Reply.Err(1301, "邮件不存在");
                if ((bool)m["claimed"]) return Reply.Err(1301, "邮件已领取");
                picked = new List<JToken> { m };
            }
            var rejected = AcceptCheckpoint(s, d);
            if (rejected != null) return rejected;
            long gold = 0, legend = 0, diamond = 0;
            var items = new JArray();
            foreach (var m in picked)
            {
                var reward = JObject.Parse((string)m["rewardJson"] ?? "{}");
                gold += (long?)reward["gold"] ?? 0;
                legend += (long?)reward["legend"] ?? 0;
                diamond += (long?)reward["diamond"] ?? 0;
                foreach (var it in reward["items"] as JArray ?? new JArray()) items.Add(it.ToString(Formatting.None));
                m["claimed"] = true;
                m["claimedMs"] = Store.NowMs();
            }
            if (gold != 0 || legend != 0) Change(a, gold, legend, 0, "mail");
            if (diamond != 0) AddDiamonds(a, diamond);
            Save();
            return Reply.Ok(new JObject
            {
                ["claimed"] = new JArray(picked.Select(MailDto)), ["gold"] = gold, ["legend"] = legend, ["diamond"] = diamond,
                ["items"] = items, ["unclaimed"] = Unclaimed(mails), ["authority"] = Authority(a)
            });
        }

        Reply DeleteClaimedMail(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var mails = Mails(s.Account);
            var gone = mails.Where(m => (bool)m["claimed"]).ToList();
            foreach (var m in gone) m.Remove();
            Save();
            return Reply.Ok(new JObject { ["deleted"] = gone.Count, ["total"] = mails.Count, ["unclaimed"] = Unclaimed(mails) });
        }
    }
}
