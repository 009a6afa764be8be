/*
 * Sends player movement over UDP once a session handshake succeeds, with Tick driving the
 * handshake. Start resolves the host, builds the Hello packet from the resume token, connects the
 * socket and sends the first Hello. Tick runs each frame: it drains HelloAck packets to store the
 * session number, clears the ack flag after the timeout, resends Hello on schedule, and tears down
 * when NetSession's token changes. TrySendMove encodes one Move packet only while Ready holds and
 * returns false otherwise, so the caller falls back. All state is static and shared by these
 * methods.
 */
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace TorsaVia
{
    /// <summary>
    /// 同屏移动的 UDP 快通道（区服主机:NetSession.UdpPort）。握手成功后移动走 UDP，TCP op 13 只做保底/保活；
    /// 没握手、握手过期或发送失败时 TrySendMove 返回 false，调用方改走 TCP。
    /// 报文（多字节整数与浮点均为大端）：
    ///   Hello    = [1][u16 令牌字节数][resumeToken UTF-8]                 客户端 → 服务端，未确认时每秒一次，确认后每 10 秒一次保活
    ///   HelloAck = [2][u32 会话号]                                        服务端 → 客户端，会话号非 0，同一令牌重复 Hello 回同一会话号
    ///   Move     = [3][u32 会话号][i32 seq][f32 ts][f32 x][f32 y][u8 n][unitId UTF-8 n 字节][u8 m][dir UTF-8 m 字节]
    ///              与 TCP 的 SceneMoveReq 同义；服务端按 seq 丢弃旧包，不回包。
    /// 30 秒收不到 HelloAck 视为通道失效（回到 TCP），继续 Hello 直到恢复。
    /// </summary>
    public static class RealtimeUdpClient
    {
        /// <summary>
        /// The retry interval is used while unacknowledged, the keep-alive interval after an ack,
        /// and the timeout is measured from the last ack.
        /// </summary>
        private const float HelloRetrySec = 1f;
        private const float KeepAliveSec = 10f;
        private const float AckTimeoutSec = 30f;

        private static UdpClient _udp;
        /// <summary>
        /// Token the channel was built for; Tick compares it with NetSession.ResumeToken to detect
        /// a session change.
        /// </summary>
        private static string _token = "";
        private static byte[] _hello;
        private static uint _session;
        /// <summary>
        /// Cleared on send failure, socket error or ack timeout while _session is kept; the next
        /// HelloAck sets it again.
        /// </summary>
        private static bool _acked;
        private static float _lastAckAt;
        private static float _nextHelloAt;

        private static bool Ready
        {
            // Moves go out only with a socket, a current ack and a non-zero session.
            get { return _udp != null && _acked && _session != 0; }
        }

        /// <summary>对区服的 UDP 端口开通道并发起握手；端口或令牌缺失时只关闭旧通道（移动全走 TCP）。</summary>
        public static void Start(string host, int udpPort, string resumeToken)
        {
            // Closes any earlier channel first, so invalid arguments leave no channel open.
            Stop();
            if (string.IsNullOrEmpty(host) || udpPort <= 0 || udpPort > 65535 || string.IsNullOrEmpty(resumeToken)) return;
            try
            {
                host = ServerConfig.PreferredPublicHost(host);
                IPAddress address;
                if (!IPAddress.TryParse(host, out address))
                {
                    IPAddress[] found = Dns.GetHostAddresses(host);
                    // A literal IP is used as is; otherwise the first IPv4 result is preferred,
                    // then the first of any family.
                    address = Array.Find(found, a => a.AddressFamily == AddressFamily.InterNetwork) ?? (found.Length > 0 ? found[0] : null);
                }
                if (address == null)
                {
                    Debug.LogWarning("[UDP] 解析不到区服主机 " + host + "，移动走 TCP");
                    return;
                }
                byte[] token = Encoding.UTF8.GetBytes(resumeToken);
                // The token length must fit the 16-bit length prefix.
                if (token.Length > ushort.MaxValue) return;
                // One type byte, two length bytes, then the token; a 20-byte token gives a 23-byte
                // Hello.
                _hello = new byte[3 + token.Length];
                _hello[0] = RealtimeType.Hello;
                BinaryPrimitives.WriteUInt16BigEndian(new Span<byte>(_hello, 1, 2), (ushort)token.Length);
                Buffer.BlockCopy(token, 0, _hello, 3, token.Length);
                _udp = new UdpClient(address.AddressFamily);
                // Connect fixes the remote endpoint, so later Send calls need no address.
                _udp.Connect(new IPEndPoint(address, udpPort));
                // The token is recorded only after the socket is up, so Tick ignores half-built
                // channels.
                _token = resumeToken;
                SendHello();
                Debug.Log("[UDP] 实时通道 → " + address + ":" + udpPort + "，握手中");
            }
            catch (Exception e)
            {
                Debug.LogWarning("[UDP] 通道建立失败（移动走 TCP）：" + e.Message);
                Stop();
            }
        }

        private static void Stop()
        {
            if (_udp != null)
            {
                try { _udp.Close(); } catch { }
            }
            _udp = null;
            _token = "";
            _hello = null;
            _session = 0;
            _acked = false;
        }

        /// <summary>经 UDP 发一条移动；通道未就绪或发送失败返回 false。</summary>
        public static bool TrySendMove(int seq, float ts, float x, float y, string unitId, string dir)
        {
            if (!Ready) return false;
            // Null ids become empty strings and encode as zero-length fields.
            var move = new RealtimeMove { Seq = seq, Ts = ts, X = x, Y = y, UnitId = unitId ?? "", Dir = dir ?? "" };
            byte[] unit = Clip(Encoding.UTF8.GetBytes(move.UnitId));
            byte[] facing = Clip(Encoding.UTF8.GetBytes(move.Dir));
            // 21 fixed bytes (type, session, seq, ts, x, y) plus two length bytes; unitId "u1" and
            // dir "L" give 26 bytes, with dir's length at index 24 and its byte at 25.
            byte[] packet = new byte[23 + unit.Length + facing.Length];
            Span<byte> p = packet;
            p[0] = RealtimeType.Move;
            BinaryPrimitives.WriteUInt32BigEndian(p.Slice(1), _session);
            BinaryPrimitives.WriteInt32BigEndian(p.Slice(5), move.Seq);
            BinaryPrimitives.WriteSingleBigEndian(p.Slice(9), move.Ts);
            BinaryPrimitives.WriteSingleBigEndian(p.Slice(13), move.X);
            BinaryPrimitives.WriteSingleBigEndian(p.Slice(17), move.Y);
            p[21] = (byte)unit.Length;
            unit.AsSpan().CopyTo(p.Slice(22));
            p[22 + unit.Length] = (byte)facing.Length;
            facing.AsSpan().CopyTo(p.Slice(23 + unit.Length));
            try
            {
                // Counts as sent only when the whole packet is reported written.
                return _udp.Send(packet, packet.Length) == packet.Length;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[UDP] 移动发送失败（改走 TCP）：" + e.Message);
                // Later moves return false until a new HelloAck arrives.
                _acked = false;
                return false;
            }
        }

        /// <summary>每帧：收 HelloAck、重发握手/保活、判定通道失效。</summary>
        public static void Tick()
        {
            if (_udp == null) return;
            if (NetSession.ResumeToken != _token)
            {
                // 会话已换（登出/换区/重新进区）：旧令牌的通道作废
                Stop();
                return;
            }
            // Real time since startup, so timing is not affected by time scale or pauses.
            float now = Time.realtimeSinceStartup;
            try
            {
                // Drains every queued datagram this frame; the Available check keeps Receive from
                // blocking.
                while (_udp.Available > 0)
                {
                    IPEndPoint from = null;
                    byte[] data = _udp.Receive(ref from);
                    // Packets shorter than 5 bytes, other types and a zero session are skipped.
                    if (data.Length >= 5 && data[0] == RealtimeType.HelloAck)
                    {
                        uint session = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(data, 1, 4));
                        if (session == 0) continue;
                        if (!_acked) Debug.Log("[UDP] 实时通道已握手（会话 " + session + "）");
                        _session = session;
                        _acked = true;
                        _lastAckAt = now;
                    }
                }
            }
            catch (SocketException e)
            {
                // 对端端口不可达等：通道暂不可用，保持重试
                if (_acked) Debug.LogWarning("[UDP] 实时通道异常（改走 TCP）：" + e.SocketErrorCode);
                _acked = false;
            }
            catch (ObjectDisposedException)
            {
                // The socket was disposed, so all state is reset.
                Stop();
                return;
            }
            // E.g. with the last ack at 100 s, the channel drops at 130.1 s while Hello keeps
            // going out.
            if (_acked && now - _lastAckAt > AckTimeoutSec)
            {
                Debug.LogWarning("[UDP] " + AckTimeoutSec + " 秒没有握手回执，移动改走 TCP");
                _acked = false;
            }
            if (now >= _nextHelloAt) SendHello();
        }

        private static void SendHello()
        {
            if (_udp == null || _hello == null) return;
            // The next send time is set before sending, using the interval for the current ack
            // state.
            _nextHelloAt = Time.realtimeSinceStartup + (_acked ? KeepAliveSec : HelloRetrySec);
            try { _udp.Send(_hello, _hello.Length); }
            catch (Exception e) { _acked = false; Debug.LogWarning("[UDP] 握手发送失败：" + e.Message); }
        }

        private static byte[] Clip(byte[] bytes)
        {
            // Truncates to 255 bytes so the length fits its one-byte prefix.
            if (bytes.Length <= byte.MaxValue) return bytes;
            byte[] cut = new byte[byte.MaxValue];
            Buffer.BlockCopy(bytes, 0, cut, 0, cut.Length);
            return cut;
        }
    }
}
