// Part of the game-server stand-in: chat (9 send, 10 history, push 9100) and same-map presence
// (12 enter, 13 move, 14 state, push 9200: 1 enter, 2 move, 3 state, 4 removed, 5 left).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const int ChatMaxLength = 200;
        const int ChatHistorySize = 50;
        const int SceneRoomSize = 30;
        readonly Dictionary<long, long> m_LastChatMs = new Dictionary<long, long>();
        int m_UdpPort = Program.Setting("PROGRAM_UDP_PORT", 19001);

        void RegisterSocialOps()
        {
            m_Ops[9] = SendChat;
            m_Ops[10] = ChatHistory;
            m_Ops[12] = EnterScene;
            m_Ops[13] = (s, d) => UpdateScene(s, d, 2);
            m_Ops[14] = (s, d) => UpdateScene(s, d, 3);
        }

        static string NameOf(Account a) { return string.IsNullOrEmpty(a.displayName) ? a.username : a.displayName; }

        JArray History(int channel, int zone)
        {
            string key = "chat" + channel + (channel == 2 ? "@" + zone : "");   // 区服 chat: one history per zone
            var h = m_Store.world[key] as JArray;
            if (h == null) m_Store.world[key] = h = new JArray();
            return h;
        }

        Reply SendChat(Session s, JToken d)
        {
            if (s.Account == null) return NeedLogin();
            int channel = (int?)d["channel"] ?? 0;
            string content = ((string)d["content"] ?? "").Trim(), target = (string)d["target"] ?? "";
            if (content.Length == 0) return Reply.Err(1302, "不能发送空消息");
            if (content.Length > ChatMaxLength) return Reply.Err(1303, "消息太长了");
            if (channel < 1 || channel > 5 || channel == 4) return Reply.Err(1306, "该频道未开放");
            long now = Store.NowMs();
            if (m_LastChatMs.TryGetValue(s.Account.id, out var last) && now - last < 1000) return Reply.Err(1307, "发言太快了");
            Session to = null;
            if (channel == 5)
            {
                to = Online.FirstOrDefault(x => x.InZone && (NameOf(x.Account) == target || x.Account.username == target));
                if (to == null) return Reply.Err(1304, "对方不在线");
                if (to.Account.id == s.Account.id) return Reply.Err(1305, "不能私聊自己");
            }
            m_LastChatMs[s.Account.id] = now;
            var msg = new JObject
            {
                ["channel"] = channel, ["fromAccountId"] = s.Account.id, ["fromName"] = NameOf(s.Account),
                ["toName"] = to != null ? NameOf(to.Account) : "", ["content"] = content, ["timeMs"] = now
            };
            if (channel != 5)
            {
                var h = History(channel, s.ServerId);
                h.Add(msg);
                while (h.Count > ChatHistorySize) h.RemoveAt(0);
            }
            IEnumerable<Session> targets = channel == 5 ? new[] { s, to }
                : channel == 3 ? Online.Where(x => x.InZone && SameTeam(x.Account.id, s.Account.id))
                : channel == 2 ? Online.Where(x => x.InZone && x.ServerId == s.ServerId)
                : Online.Where(x => x.InZone);
            foreach (var t in targets) t.Push(9100, msg.ToString(Newtonsoft.Json.Formatting.None));
            return Reply.Ok();
        }

        Reply ChatHistory(Session s, JToken d)
        {
            if (s.Account == null) return NeedLogin();
            int channel = (int?)d["channel"] ?? 1;
            return Reply.Ok(new { messages = channel == 5 || channel == 4 ? new JArray() : History(channel, s.ServerId) });
        }

        JObject PlayerInfo(Session s, int left = 0)
        {
            var p = (JObject)s.Scene.DeepClone();
            p["accountId"] = s.Account.id;
            p["name"] = NameOf(s.Account);
            p["titleId"] = (string)s.Account.state["titleId"] ?? "";
            p["left"] = left;
            return p;
        }

        IEnumerable<Session> SameMap(Session s)
        {
            return Online.Where(x => x != s && x.Scene != null && x.ServerId == s.ServerId && (string)x.Scene["locId"] == (string)s.Scene["locId"]);
        }

        Reply EnterScene(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var loc = (string)d["locId"] ?? "";
            if (s.Scene != null && (string)s.Scene["locId"] != loc) PushScene(s, 4);
            var others = Online.Where(x => x != s && x.Scene != null && x.ServerId == s.ServerId && (string)x.Scene["locId"] == loc).ToList();
            if (others.Count >= SceneRoomSize) return Reply.Err(1309, "该地图人数已满");
            s.Scene = (JObject)d.DeepClone();
            PushScene(s, 1);
            return Reply.Ok(new { players = others.Select(o => PlayerInfo(o)).ToArray() });
        }

        Reply UpdateScene(Session s, JToken d, int action)
        {
            if (s.Scene == null) return Reply.Err(1301, "尚未进入地图");
            foreach (var p in ((JObject)d).Properties()) s.Scene[p.Name] = p.Value;
            PushScene(s, action);
            return Reply.Ok();
        }

        void PushScene(Session s, int action)
        {
            var msg = new JObject { ["action"] = action, ["player"] = PlayerInfo(s, action == 5 ? 1 : 0) }.ToString(Newtonsoft.Json.Formatting.None);
            foreach (var o in SameMap(s)) o.Push(9200, msg);
        }

        /// <summary>A session ends (logout, disconnect, kicked): the others on its map see it leave.</summary>
        void Leave(Session s)
        {
            if (s.Scene != null && s.Account != null) PushScene(s, 5);
            if (s.Account != null && s.InZone) RoomMemberLost(s.Account.id);
            s.Scene = null;
            s.InZone = false;
        }
    }
}
