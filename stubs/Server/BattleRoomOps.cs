// Part of the game-server stand-in: team battle rooms (TeamBattleClient). 29 start: the host opens a room with the
// party members on its map within range ({enemyPrefab,isBoss,enemies,enemyPos,locId,teamId} -> {roomId,hostId,members};
// roomId 0 = nobody in range), or a member joins ({roomId,join:1}); 30 end {roomId,reason:end|leave|abort|busy,text};
// 31 command (participant -> host) and 32 event (-> every other member) {roomId,type,seq,data}, relayed as push 9403
// {roomId,from,type,seq,data}. Push 9402 {action,roomId,member:{accountId,name},text}: 1 invited, 2 closed, 3 left,
// 4 joined, 5 still in the room after a reconnect. Server-made 9403 frames (from 0): 18 you are host {oldHost},
// 19 mate offline / 20 mate back {accountId} (to the host), 21 you are a participant {host}.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        class Room { public long id, host; public List<long> members = new List<long>(); public HashSet<long> joined = new HashSet<long>(); }
        readonly Dictionary<long, Room> m_Rooms = new Dictionary<long, Room>();
        long m_NextRoomId = 1;

        void RegisterBattleRoomOps()
        {
            m_Ops[29] = BattleStart;
            m_Ops[30] = BattleEnd;
            m_Ops[31] = (s, d) => Relay(s, d, true);
            m_Ops[32] = (s, d) => Relay(s, d, false);
        }

        Room RoomOf(long account) { return m_Rooms.Values.FirstOrDefault(r => r.members.Contains(account)); }
        JObject Member(long id) { return new JObject { ["accountId"] = id, ["name"] = NameOf(m_Store.ById(id)) }; }

        void PushRoom(long to, int action, Room r, long member, string text)
        {
            SessionOf(to)?.Push(9402, new JObject { ["action"] = action, ["roomId"] = r.id, ["member"] = Member(member), ["text"] = text ?? "" }.ToString(Formatting.None));
        }

        void Frame(long to, Room r, long from, int type, int seq, string data)
        {
            SessionOf(to)?.Push(9403, new JObject { ["roomId"] = r.id, ["from"] = from, ["type"] = type, ["seq"] = seq, ["data"] = data ?? "" }.ToString(Formatting.None));
        }

        Reply BattleStart(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            long me = s.Account.id;
            if (((int?)d["join"] ?? 0) == 1)
            {
                if (!m_Rooms.TryGetValue((long?)d["roomId"] ?? 0, out var room) || !room.members.Contains(me)) return Reply.Err(1301, "战斗房间已关闭");
                room.joined.Add(me);
                foreach (var m in room.members.Where(m => m != me)) PushRoom(m, 4, room, me, NameOf(s.Account) + " 加入了战斗");
                return Reply.Ok();
            }
            if (RoomOf(me) != null) return Reply.Err(1360, "你还在上一场战斗中");
            var team = TeamOf(me);
            var mates = team == null ? new List<long>() : team.members.Where(m => m != me && InRange(s, SessionOf(m))).ToList();
            if (mates.Any(m => RoomOf(m) != null)) return Reply.Err(1361, "队友正在另一场战斗中");
            if (mates.Count == 0) return Reply.Ok(new { roomId = 0L, hostId = me, members = new[] { Member(me) } });
            var r = new Room { id = m_NextRoomId++, host = me };
            r.members.Add(me);
            r.members.AddRange(mates);
            r.joined.Add(me);
            m_Rooms[r.id] = r;
            foreach (var m in mates) PushRoom(m, 1, r, me, NameOf(s.Account) + " 遇到了敌人");
            return Reply.Ok(new { roomId = r.id, hostId = me, members = r.members.Select(Member).ToArray() });
        }

        bool InRange(Session host, Session mate)
        {
            if (mate == null || host.Scene == null || mate.Scene == null || (string)host.Scene["locId"] != (string)mate.Scene["locId"]) return false;
            double dx = (float)host.Scene["x"] - (float)mate.Scene["x"], dy = (float)host.Scene["y"] - (float)mate.Scene["y"];
            return Math.Sqrt(dx * dx + dy * dy) <= TeamRange;
        }

        Reply BattleEnd(Session s, JToken d)
        {
            if (s.Account == null) return NeedLogin();
            long me = s.Account.id;
            if (!m_Rooms.TryGetValue((long?)d["roomId"] ?? 0, out var r) || !r.members.Contains(me)) return Reply.Ok();
            string reason = (string)d["reason"] ?? "end", text = (string)d["text"] ?? reason;
            if (reason == "leave" || reason == "busy")
            {
                r.members.Remove(me);
                r.joined.Remove(me);
                PushRoom(r.host, 3, r, me, text);
                if (r.members.Count > 1 && r.host != me) return Reply.Ok();
            }
            foreach (var m in r.members.Where(m => m != me)) PushRoom(m, 2, r, me, text);
            m_Rooms.Remove(r.id);
            return Reply.Ok();
        }

        Reply Relay(Session s, JToken d, bool toHost)
        {
            if (s.Account == null) return NeedLogin();
            long me = s.Account.id;
            if (!m_Rooms.TryGetValue((long?)d["roomId"] ?? 0, out var r) || !r.members.Contains(me)) return Reply.Err(1301, "战斗房间已关闭");
            int type = (int?)d["type"] ?? 0, seq = (int?)d["seq"] ?? 0;
            string data = d["data"]?.Type == JTokenType.String ? (string)d["data"] : d["data"]?.ToString(Formatting.None);
            foreach (var m in toHost ? new List<long> { r.host } : r.members.Where(m => m != me).ToList())
                if (m != me) Frame(m, r, me, type, seq, data);
            return Reply.Ok();
        }

        /// <summary>A room member's session dropped: the host hears "mate offline"; a lost host is replaced.</summary>
        void RoomMemberLost(long account)
        {
            var r = RoomOf(account);
            if (r == null) return;
            if (r.host != account) { Frame(r.host, r, 0, 19, 0, new JObject { ["accountId"] = account }.ToString(Formatting.None)); return; }
            var next = r.members.FirstOrDefault(m => m != account && SessionOf(m) != null);
            if (next == 0) { m_Rooms.Remove(r.id); return; }
            r.host = next;
            Frame(next, r, 0, 18, 0, new JObject { ["oldHost"] = account }.ToString(Formatting.None));
            foreach (var m in r.members.Where(m => m != next && m != account))
                Frame(m, r, 0, 21, 0, new JObject { ["host"] = next }.ToString(Formatting.None));
        }

        /// <summary>A room member is back in the zone: it hears it is still in the room, the host that it is back.</summary>
        void RoomMemberBack(Session s)
        {
            var r = RoomOf(s.Account.id);
            if (r == null) return;
            PushRoom(s.Account.id, 5, r, r.host, "");
            if (r.host != s.Account.id) Frame(r.host, r, 0, 20, 0, new JObject { ["accountId"] = s.Account.id }.ToString(Formatting.None));
        }
    }
}
