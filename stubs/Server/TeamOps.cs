// Part of the game-server stand-in: parties. 23 invite {targetName}, 24 respond {teamId, accept}, 25 quit,
// 26 state -> {teamId, members[{accountId, name, isLeader, locId, inRange, distance}]}, 27 kick {accountId},
// 28 transfer {accountId}; push 9401 {action, teamId, text}: 1 invited, 2 joined, 3 left, 4 kicked, 5 new leader, 6 disbanded.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const int TeamSize = 4;
        const float TeamRange = 12f;

        class Team { public long id, leader; public List<long> members = new List<long>(); public HashSet<long> invited = new HashSet<long>(); }
        readonly Dictionary<long, Team> m_Teams = new Dictionary<long, Team>();
        long m_NextTeamId = 1;

        void RegisterTeamOps()
        {
            m_Ops[23] = TeamInvite;
            m_Ops[24] = TeamRespond;
            m_Ops[25] = (s, d) => s.Account == null ? NeedLogin() : QuitTeam(s.Account.id, 3, NameOf(s.Account) + " 离开了队伍");
            m_Ops[26] = (s, d) => s.Account == null ? NeedLogin() : Reply.Ok(TeamState(s.Account.id));
            m_Ops[27] = (s, d) => LeaderAction(s, d, 4);
            m_Ops[28] = (s, d) => LeaderAction(s, d, 5);
        }

        Team TeamOf(long account) { return m_Teams.Values.FirstOrDefault(t => t.members.Contains(account)); }
        bool SameTeam(long a, long b) { var t = TeamOf(a); return t != null && t.members.Contains(b); }
        Session SessionOf(long account) { return Online.FirstOrDefault(x => x.Account.id == account && x.InZone); }

        void PushTeam(Team t, int action, string text, IEnumerable<long> extra = null)
        {
            var msg = new JObject { ["action"] = action, ["teamId"] = t.id, ["text"] = text ?? "" }.ToString(Newtonsoft.Json.Formatting.None);
            foreach (var id in t.members.Concat(extra ?? Enumerable.Empty<long>()).Distinct())
                SessionOf(id)?.Push(9401, msg);
        }

        object TeamState(long account)
        {
            var t = TeamOf(account);
            if (t == null) return new { teamId = 0L, members = new object[0] };
            var me = SessionOf(account)?.Scene;
            return new
            {
                teamId = t.id,
                members = t.members.Select(id =>
                {
                    var a = m_Store.ById(id);
                    var sc = SessionOf(id)?.Scene;
                    bool sameMap = me != null && sc != null && (string)me["locId"] == (string)sc["locId"];
                    float dist = sameMap ? (float)Math.Sqrt(Math.Pow((float)me["x"] - (float)sc["x"], 2) + Math.Pow((float)me["y"] - (float)sc["y"], 2)) : -1f;
                    return new { accountId = id, name = NameOf(a), isLeader = id == t.leader ? 1 : 0, locId = (string)sc?["locId"] ?? "", inRange = sameMap && dist <= TeamRange ? 1 : 0, distance = dist };
                }).ToArray()
            };
        }

        Reply TeamInvite(Session s, JToken d)
        {
            if (s.Account == null) return NeedLogin();
            var name = (string)d["targetName"] ?? "";
            var target = Online.FirstOrDefault(x => x.InZone && (NameOf(x.Account) == name || x.Account.username == name));
            if (target == null) return Reply.Err(1304, "对方不在线");
            if (target.Account.id == s.Account.id) return Reply.Err(1305, "不能邀请自己");
            if (TeamOf(target.Account.id) != null) return Reply.Err(1301, "对方已有队伍");
            var t = TeamOf(s.Account.id);
            if (t == null)
            {
                t = new Team { id = m_NextTeamId++, leader = s.Account.id };
                t.members.Add(s.Account.id);
                m_Teams[t.id] = t;
            }
            if (t.leader != s.Account.id) return Reply.Err(1301, "只有队长可以邀请");
            if (t.members.Count >= TeamSize) return Reply.Err(1301, "队伍已满");
            t.invited.Add(target.Account.id);
            target.Push(9401, new JObject { ["action"] = 1, ["teamId"] = t.id, ["text"] = NameOf(s.Account) + " 邀请你加入队伍" }.ToString(Newtonsoft.Json.Formatting.None));
            return Reply.Ok(new { teamId = t.id });
        }

        Reply TeamRespond(Session s, JToken d)
        {
            if (s.Account == null) return NeedLogin();
            long teamId = (long?)d["teamId"] ?? 0;
            if (!m_Teams.TryGetValue(teamId, out var t) || !t.invited.Remove(s.Account.id)) return Reply.Err(1301, "邀请已失效");
            if (!((bool?)d["accept"] ?? false))
            {
                SessionOf(t.leader)?.Push(9401, new JObject { ["action"] = 3, ["teamId"] = t.id, ["text"] = NameOf(s.Account) + " 拒绝了邀请" }.ToString(Newtonsoft.Json.Formatting.None));
                return Reply.Ok();
            }
            if (TeamOf(s.Account.id) != null) return Reply.Err(1301, "你已有队伍");
            if (t.members.Count >= TeamSize) return Reply.Err(1301, "队伍已满");
            t.members.Add(s.Account.id);
            PushTeam(t, 2, NameOf(s.Account) + " 加入了队伍");
            return Reply.Ok(TeamState(s.Account.id));
        }

        Reply QuitTeam(long account, int action, string text)
        {
            var t = TeamOf(account);
            if (t == null) return Reply.Err(1301, "你不在队伍中");
            t.members.Remove(account);
            if (t.members.Count <= 1)
            {
                PushTeam(t, 6, "队伍已解散", new[] { account });
                m_Teams.Remove(t.id);
                return Reply.Ok();
            }
            if (t.leader == account) t.leader = t.members[0];
            PushTeam(t, action, text, new[] { account });
            return Reply.Ok();
        }

        Reply LeaderAction(Session s, JToken d, int action)
        {
            if (s.Account == null) return NeedLogin();
            var t = TeamOf(s.Account.id);
            long target = (long?)d["accountId"] ?? 0;
            if (t == null || t.leader != s.Account.id) return Reply.Err(1301, "只有队长可以操作");
            if (!t.members.Contains(target) || target == s.Account.id) return Reply.Err(1310, "队员不存在");
            if (action == 4) return QuitTeam(target, 4, NameOf(m_Store.ById(target)) + " 被移出队伍");
            t.leader = target;
            PushTeam(t, 5, NameOf(m_Store.ById(target)) + " 成为队长");
            return Reply.Ok();
        }
    }
}
