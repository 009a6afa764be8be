// Part of the game-server stand-in: the UDP side channel for movement (RealtimeUdpClient). Big-endian:
//   Hello    [u8 1][u16 n][resumeToken]           -> HelloAck [u8 2][u32 session] (same session for the same token)
//   Move     [u8 3][u32 session][i32 seq][f32 ts][f32 x][f32 y][u8 n][unitId][u8 m][dir]  = op 13 over UDP, no reply;
//            a seq not above the last one seen is dropped.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        readonly Dictionary<string, uint> m_UdpSessions = new Dictionary<string, uint>();
        readonly Dictionary<uint, (long account, int lastSeq)> m_UdpState = new Dictionary<uint, (long, int)>();
        uint m_NextUdpSession = 1;

        public void StartUdp()
        {
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, m_UdpPort));
            Task.Run(async () =>
            {
                while (true)
                {
                    var r = await udp.ReceiveAsync();
                    byte[] reply;
                    lock (m_Store.Lock) reply = OnDatagram(r.Buffer);
                    if (reply != null) await udp.SendAsync(reply, reply.Length, r.RemoteEndPoint);
                }
            });
        }

        byte[] OnDatagram(byte[] b)
        {
            if (b.Length < 1) return null;
            if (b[0] == 1 && b.Length >= 3)
            {
                int n = BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(1));
                if (b.Length < 3 + n) return null;
                var token = Encoding.UTF8.GetString(b, 3, n);
                if (!m_Resume.TryGetValue(token, out var r) || r.until < Store.NowMs()) return null;
                if (!m_UdpSessions.TryGetValue(token, out var session))
                {
                    session = m_NextUdpSession++;
                    m_UdpSessions[token] = session;
                    m_UdpState[session] = (r.account, int.MinValue);
                }
                var ack = new byte[5];
                ack[0] = 2;
                BinaryPrimitives.WriteUInt32BigEndian(ack.AsSpan(1), session);
                return ack;
            }
            if (b[0] == 3 && b.Length >= 23)
            {
                uint session = BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(1));
                if (!m_UdpState.TryGetValue(session, out var st)) return null;
                int seq = BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(5));
                if (seq <= st.lastSeq) return null;
                m_UdpState[session] = (st.account, seq);
                float ts = BinaryPrimitives.ReadSingleBigEndian(b.AsSpan(9)), x = BinaryPrimitives.ReadSingleBigEndian(b.AsSpan(13)), y = BinaryPrimitives.ReadSingleBigEndian(b.AsSpan(17));
                int p = 21, n = b[p++];
                if (p + n >= b.Length) return null;
                string unit = Encoding.UTF8.GetString(b, p, n); p += n;
                int m = b[p++];
                if (p + m > b.Length) return null;
                string dir = Encoding.UTF8.GetString(b, p, m);
                var s = SessionOf(st.account);
                if (s != null && s.Scene != null)
                    UpdateScene(s, new JObject { ["x"] = x, ["y"] = y, ["dir"] = dir, ["unitId"] = unit, ["seq"] = seq, ["ts"] = ts }, 2);
            }
            return null;
        }
    }
}
