// Part of the game-server stand-in: register (1), login (2) with the kick of an older session (push 9001),
// heartbeat (3), logout (4), server list (5: the zones of PROGRAM_ZONES), enter zone (6), set display name (11), resume zone (33).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const int ZoneId = 1;
        // the zones (PROGRAM_ZONES: "name[@port];name[@port]...", serverId 1, 2, ... in that order, default one zone
        // "1区 本机"); a zone without a port is on the game server's port; a session enters the zone of the port it came in on
        (int id, string name, int port)[] m_Zones;
        const long ResumeTtlMs = 10 * 60 * 1000;
        const int AccountsPerDevice = 5;

        // tokens are kept with the server's state, so a restarted server resumes the sessions: login token -> account,
        // resume token -> (account, expiry)
        Dictionary<string, long> m_Tokens => m_Store.tokens;
        Dictionary<string, (long account, long until)> m_Resume => m_Store.resume;

        void RegisterAccountOps()
        {
            m_Ops[1] = Register;
            m_Ops[2] = Login;
            m_Ops[3] = (s, d) => Reply.Ok(new { serverTime = Store.NowMs() });
            m_Zones = (Environment.GetEnvironmentVariable("PROGRAM_ZONES") ?? "1区 本机").Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select((z, i) => (i + 1, z.Split('@')[0].Trim(), z.Contains('@') ? int.Parse(z.Split('@')[1]) : m_Port)).ToArray();
            m_Ops[5] = (s, d) => Reply.Ok(new
            {
                zones = m_Zones.Select(z => new
                {
                    serverId = z.id, name = z.name, status = 0, host = "127.0.0.1", port = z.port, onlineCount = Online.Count(x => x.InZone && x.ServerId == z.id)
                })
            });
            m_Ops[6] = EnterZone;
            m_Ops[11] = SetDisplayName;
            m_Ops[33] = ResumeZone;
        }

        Reply Register(Session s, JToken d)
        {
            string user = ((string)d["username"] ?? "").Trim(), pwd = (string)d["password"] ?? "";
            string invite = ((string)d["inviteCode"] ?? "").Trim(), device = (string)d["deviceId"] ?? "";
            if (!Regex.IsMatch(user, @"^[A-Za-z0-9_\u4e00-\u9fa5]{3,20}$")) return Reply.Err(1002, "账号需 3-20 位字母、数字或汉字");
            if (pwd.Length < 6 || !pwd.Any(char.IsLetter) || !pwd.Any(char.IsDigit)) return Reply.Err(1003, "密码需 6 位以上，含字母和数字");
            if (m_Store.ByName(user) != null) return Reply.Err(1001, "账号已存在");
            Account inviter = null;
            if (invite.Length > 0 && (inviter = m_Store.ByInvite(invite)) == null) return Reply.Err(1004, "邀请码无效");
            if (device.Length > 0 && m_Store.accounts.Count(a => a.deviceId == device) >= AccountsPerDevice)
                return Reply.Err(1005, "本设备注册的账号已达上限");
            var salt = Store.NewToken();
            var acct = new Account
            {
                id = m_Store.nextAccountId++, username = user, salt = salt, passwordHash = Store.Hash(pwd, salt),
                inviteCode = NewInviteCode(), invitedBy = inviter?.username, deviceId = device, createdMs = Store.NowMs()
            };
            if (inviter != null) inviter.inviteeCount++;
            m_Store.accounts.Add(acct);
            Save();
            return Reply.Ok(new { accountId = acct.id, username = acct.username });
        }

        string NewInviteCode()
        {
            string code;
            do code = Store.NewToken().Substring(0, 6).ToUpperInvariant(); while (m_Store.ByInvite(code) != null);
            return code;
        }

        Reply Login(Session s, JToken d)
        {
            var acct = m_Store.ByName(((string)d["username"] ?? "").Trim());
            if (acct == null || acct.passwordHash != Store.Hash((string)d["password"] ?? "", acct.salt))
                return Reply.Err(1101, "账号或密码错误");
            // a second login to the same account pushes the older sessions out (9001)
            foreach (var other in Online.Where(x => x != s && x.Account?.id == acct.id).ToList())
            {
                other.Push(9001, "", "账号已在其他设备登录，你被顶下线了");
                Leave(other);
                other.Account = null;
                CloseSoon(other);
            }
            foreach (var t in m_Tokens.Where(kv => kv.Value == acct.id).Select(kv => kv.Key).ToList()) m_Tokens.Remove(t);
            var token = Store.NewToken();
            m_Tokens[token] = acct.id;
            s.Account = acct;
            s.Token = token;
            Save();
            return Reply.Ok(new { token, accountId = acct.id, username = acct.username, inviteCode = acct.inviteCode, inviteeCount = acct.inviteeCount });
        }

        Reply EnterZone(Session s, JToken d)
        {
            var token = (string)d["token"] ?? "";
            if (!m_Tokens.TryGetValue(token, out var id) || m_Store.ById(id) == null) return Reply.Err(1201, "登录已失效，请重新登录");
            var acct = m_Store.ById(id);
            foreach (var other in Online.Where(x => x != s && x.Account?.id == acct.id && x.InZone).ToList())
            {
                other.Push(9001, "", "账号已在其他设备登录，你被顶下线了");
                Leave(other);
                CloseSoon(other);
            }
            s.Account = acct;
            s.Token = token;
            s.InZone = true;
            s.ServerId = ZoneAt(s);
            var resume = Store.NewToken();
            m_Resume[resume] = (acct.id, Store.NowMs() + ResumeTtlMs);
            Save();
            return Reply.Ok(new
            {
                accountId = acct.id, username = acct.username, serverId = s.ServerId, resumeToken = resume, udpPort = m_UdpPort,
                equipmentGrantSupported = true, dropTokenSupported = true
            });
        }

        Reply ResumeZone(Session s, JToken d)
        {
            var resume = (string)d["resumeToken"] ?? "";
            if (!m_Resume.TryGetValue(resume, out var r) || r.until < Store.NowMs()) return Reply.Err(1203, "会话已过期，请重新登录");
            var acct = m_Store.ById(r.account);
            m_Resume[resume] = (acct.id, Store.NowMs() + ResumeTtlMs);
            Save();
            s.Account = acct;
            s.InZone = true;
            s.ServerId = ZoneAt(s);
            RoomMemberBack(s);
            return Reply.Ok(new { accountId = acct.id, username = acct.username, serverId = s.ServerId });
        }

        int ZoneAt(Session s)
        {
            int port = ((IPEndPoint)s.Client.Client.LocalEndPoint).Port;
            return m_Zones.Where(z => z.port == port).Select(z => z.id).DefaultIfEmpty(ZoneId).First();
        }

        /// <summary>The zone an account plays in (its session's), for the messages that name their zone.</summary>
        int ZoneOf(long account) { return SessionOf(account)?.ServerId ?? ZoneId; }

        Reply SetDisplayName(Session s, JToken d)
        {
            if (s.Account == null) return NeedLogin();
            var name = ((string)d["name"] ?? "").Trim();
            if (name.Length == 0 || name.Length > 16) return Reply.Err(1301, "名字需 1-16 个字");
            var owner = m_Store.ByDisplayName(name);
            if (owner != null && owner.id != s.Account.id) return Reply.Err(1308, "该名字已被使用");
            s.Account.displayName = name;
            Save();
            return Reply.Ok(new { name });
        }

        void Logout(Session s)
        {
            lock (m_Store.Lock) Leave(s);
            s.Account = null;
            s.InZone = false;
        }
    }
}
