// Part of the game-server stand-in: friends. FriendDto{accountId, name, online ("在线" | "离线"), type (1 friend,
// 2 asked me, 3 I asked)}.
// 15 apply FriendApplyReq{targetName (display name or account name)} -> FriendDto of the target; asking someone who
//    has asked you makes you friends at once. 1310 no such player, 1311 already friends or already asked.
// 16 list {} -> FriendListResult{list:[FriendDto]}
// 17 handle FriendHandleReq{targetId, action (1 accept, 2 refuse, 3 remove)} -> FriendDto; 1310 when there is nothing
//    to handle.
// push 9301 FriendPushMsg{action (1 asked, 2 accepted, 3 refused, 4 removed), friend: FriendDto of the other side}.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const int FriendMax = 100;

        void RegisterFriendOps()
        {
            m_Ops[15] = FriendApply;
            m_Ops[16] = (s, d) => s.Account == null || !s.InZone ? NeedLogin()
                : Reply.Ok(new JObject { ["list"] = new JArray(Friends(s.Account).Properties().Select(p => FriendDto(long.Parse(p.Name), (int)p.Value)).Where(x => x != null)) });
            m_Ops[17] = FriendHandle;
        }

        JObject Friends(Account a) { return State(a, "friends"); }

        JObject FriendDto(long id, int type)
        {
            var other = m_Store.ById(id);
            if (other == null) return null;
            return new JObject { ["accountId"] = id, ["name"] = NameOf(other), ["online"] = SessionsOf(id).Any() ? "在线" : "离线", ["type"] = type };
        }

        void PushFriend(Account to, int action, Account about, int type)
        {
            PushTo(to.id, 9301, new JObject { ["action"] = action, ["friend"] = FriendDto(about.id, type) }.ToString(Newtonsoft.Json.Formatting.None));
        }

        Reply FriendApply(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var me = s.Account;
            var name = ((string)d["targetName"] ?? "").Trim();
            var target = m_Store.ByDisplayName(name) ?? m_Store.ByName(name);
            if (name.Length == 0 || target == null) return Reply.Err(1310, "找不到该玩家");
            if (target.id == me.id) return Reply.Err(1301, "不能加自己为好友");
            var mine = Friends(me);
            var theirs = Friends(target);
            int have = (int?)mine[target.id.ToString()] ?? 0;
            if (have == 1) return Reply.Err(1311, "你们已经是好友了");
            if (have == 3) return Reply.Err(1311, "已经发过申请了");
            if (mine.Properties().Count(p => (int)p.Value == 1) >= FriendMax) return Reply.Err(1301, "好友已满");
            if (have == 2)
            {
                mine[target.id.ToString()] = 1;
                theirs[me.id.ToString()] = 1;
                PushFriend(target, 2, me, 1);
            }
            else
            {
                mine[target.id.ToString()] = 3;
                theirs[me.id.ToString()] = 2;
                PushFriend(target, 1, me, 2);
            }
            Save();
            return Reply.Ok(FriendDto(target.id, (int)mine[target.id.ToString()]));
        }

        Reply FriendHandle(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var me = s.Account;
            long targetId = (long?)d["targetId"] ?? 0;
            int action = (int?)d["action"] ?? 0;
            var other = m_Store.ById(targetId);
            var mine = Friends(me);
            int have = (int?)mine[targetId.ToString()] ?? 0;
            if (other == null || have == 0) return Reply.Err(1310, "没有这位好友或申请");
            var theirs = Friends(other);
            if (action == 1)
            {
                if (have != 2) return Reply.Err(1310, "没有待处理的申请");
                if (mine.Properties().Count(p => (int)p.Value == 1) >= FriendMax) return Reply.Err(1301, "好友已满");
                mine[targetId.ToString()] = 1;
                theirs[me.id.ToString()] = 1;
                PushFriend(other, 2, me, 1);
            }
            else if (action == 2 || action == 3)
            {
                if (action == 2 && have != 2) return Reply.Err(1310, "没有待处理的申请");
                mine.Remove(targetId.ToString());
                theirs.Remove(me.id.ToString());
                PushFriend(other, action == 2 ? 3 : 4, me, 0);
            }
            else return Reply.Err(1301, "未知的好友操作");
            Save();
            return Reply.Ok(FriendDto(targetId, (int?)mine[targetId.ToString()] ?? 0));
        }
    }
}
