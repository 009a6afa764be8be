// Part of the game-server stand-in: the TCP server with the client's framing (4-byte big-endian length, a 0x01 byte,
// UTF-8 JSON {op, code, msg, data}); every request is answered with the same op, pushes use op >= 9000.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    /// <summary>An op's answer: code 0 with data, or an error code with a message.</summary>
    class Reply
    {
        public int code;
        public string msg = "";
        public object data;
        public static Reply Ok(object data = null) { return new Reply { data = data }; }
        public static Reply Err(int code, string msg) { return new Reply { code = code, msg = msg }; }
    }

    class Session
    {
        readonly NetworkStream m_Stream;
        readonly object m_WriteLock = new object();
        public readonly TcpClient Client;
        public Account Account;          // logged in (op 2) or entered a zone (op 6 / 33)
        public string Token;
        public bool InZone;
        public int ServerId;
        public JObject Scene;            // the player's presence on a map (ops 12-14)
        public bool Closed;

        public Session(TcpClient client) { Client = client; m_Stream = client.GetStream(); }

        public void Send(int op, int code, string msg, object data)
        {
            string dataJson = data == null ? "" : data as string ?? JsonConvert.SerializeObject(data);
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { op, code, msg = msg ?? "", data = dataJson }));
            var head = new byte[] { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length, 1 };
            lock (m_WriteLock)
            {
                if (Closed) return;
                try { m_Stream.Write(head, 0, head.Length); m_Stream.Write(body, 0, body.Length); m_Stream.Flush(); }
                catch (Exception) { Close(); }
            }
        }

        public void Push(int op, object data, string msg = "") { Send(op, 0, msg, data); }

        public void Close()
        {
            Closed = true;
            try { Client.Close(); } catch { }
        }

        /// <summary>Reads one frame; null at the end of the connection.</summary>
        public async Task<JObject> ReadAsync()
        {
            var head = new byte[4];
            if (!await Fill(head)) return null;
            int len = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
            if (len <= 0 || len > 8 * 1024 * 1024) return null;
            var body = new byte[len + 1];
            if (!await Fill(body)) return null;
            return JObject.Parse(Encoding.UTF8.GetString(body, 1, len));
        }

        async Task<bool> Fill(byte[] buf)
        {
            int off = 0;
            while (off < buf.Length)
            {
                int n = await m_Stream.ReadAsync(buf, off, buf.Length - off);
                if (n <= 0) return false;
                off += n;
            }
            return true;
        }
    }

    partial class GameServer
    {
        readonly Store m_Store;
        readonly int m_Port;
        readonly List<Session> m_Sessions = new List<Session>();
        readonly Dictionary<int, Func<Session, JToken, Reply>> m_Ops = new Dictionary<int, Func<Session, JToken, Reply>>();

        public GameServer(Store store, int port)
        {
            m_Store = store;
            m_Port = port;
            RegisterAccountOps();
            RegisterArchiveOps();
            RegisterSocialOps();
            RegisterTeamOps();
            RegisterBattleRoomOps();
            RegisterEconomyOps();
            RegisterMailOps();
            RegisterTradeOps();
            RegisterEquipmentOps();
            RegisterBattleRunOps();
            RegisterIncomeOps();
            RegisterDiamondOps();
            RegisterRecoveryOps();
            RegisterFriendOps();
            RegisterMarketOps();
            RegisterWorldBossOps();
            RegisterWorldBossEnergyOps();
            RegisterWorldBossSkinOps();
            RegisterWorldBossPreludeOps();
            RegisterSoluChapterOps();
            RegisterArenaOps();
        }

        public void Start()
        {
            foreach (int port in m_Zones.Select(z => z.port).Append(m_Port).Distinct())
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                Task.Run(async () =>
                {
                    while (true)
                    {
                        var client = await listener.AcceptTcpClientAsync();
                        client.NoDelay = true;
                        _ = Task.Run(() => Serve(new Session(client)));
                    }
                });
            }
        }

        async Task Serve(Session s)
        {
            lock (m_Sessions) m_Sessions.Add(s);
            try
            {
                JObject req;
                while (!s.Closed && (req = await s.ReadAsync()) != null)
                {
                    int op = (int?)req["op"] ?? 0;
                    if (op == 4) { Logout(s); continue; }   // logged out; the connection stays for the next login
                    JToken data = ParseData(req["data"]);
                    Reply r;
                    lock (m_Store.Lock)
                    {
                        try
                        {
                            r = m_Ops.TryGetValue(op, out var h) ? h(s, data) : Reply.Err(1301, "未知协议 op=" + op);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("op " + op + " failed: " + e);
                            r = Reply.Err(1301, "参数错误");
                        }
                    }
                    s.Send(op, r.code, r.msg, r.data);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (m_Store.Lock) Leave(s);
                s.Close();
                lock (m_Sessions) m_Sessions.Remove(s);
            }
        }

        static JToken ParseData(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return new JObject();
            if (t.Type != JTokenType.String) return t;
            var s = (string)t;
            if (string.IsNullOrWhiteSpace(s)) return new JObject();
            try { return JToken.Parse(s); } catch (JsonException) { return new JValue(s); }
        }

        IEnumerable<Session> Online { get { lock (m_Sessions) return m_Sessions.Where(x => !x.Closed && x.Account != null).ToList(); } }

        void Save() { m_Store.Save(); }

        static Reply NeedLogin() { return Reply.Err(1103, "请先登录"); }

        /// <summary>Closes a pushed-out session a moment after its kick notice, so the client reads the notice first.</summary>
        static void CloseSoon(Session s) { Task.Delay(1000).ContinueWith(_ => s.Close()); }
    }
}
