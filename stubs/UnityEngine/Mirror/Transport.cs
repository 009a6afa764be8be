// Stand-in for Mirror's Transport and its TCP transport (Telepathy): one client connection over TCP, each message
// framed as a 4-byte big-endian length then the bytes. Connecting and reading run on a background task; the
// events (the delegates set when ClientConnect was called) are raised on that task; NetworkClient hands them to
// the main thread.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Mirror
{
    public abstract class Transport : MonoBehaviour
    {
        public static Transport active;

        [NonSerialized] public Action OnClientConnected;
        [NonSerialized] public Action<ArraySegment<byte>> OnClientDataReceived;
        [NonSerialized] public Action OnClientDisconnected;

        public abstract bool ClientConnected();
        public abstract void ClientConnect(string address);
        public abstract void ClientSend(ArraySegment<byte> segment);
        public abstract void ClientDisconnect();
    }

    public class TelepathyTransport : Transport
    {
        const int ConnectTimeoutMs = 10000;
        const int MaxMessageSize = 16 * 1024 * 1024;

        public ushort port = 7777;

        sealed class Link
        {
            internal readonly TcpClient tcp = new TcpClient { NoDelay = true };
            internal readonly object sendLock = new object();
            internal volatile bool connected;
            internal int closed;
            internal Action onConnected, onDisconnected;
            internal Action<ArraySegment<byte>> onData;
        }

        Link m_Link;

        public override bool ClientConnected() { var l = m_Link; return l != null && l.connected; }

        public override void ClientConnect(string address)
        {
            ClientDisconnect();
            var link = m_Link = new Link { onConnected = OnClientConnected, onData = OnClientDataReceived, onDisconnected = OnClientDisconnected };
            int p = port;
            Task.Run(() => Run(link, address, p));
        }

        async Task Run(Link link, string address, int p)
        {
            try
            {
                using (var cts = new CancellationTokenSource(ConnectTimeoutMs))
                    await link.tcp.ConnectAsync(address, p, cts.Token).ConfigureAwait(false);
                link.connected = true;
                link.onConnected?.Invoke();
                var stream = link.tcp.GetStream();
                var header = new byte[4];
                while (true)
                {
                    await stream.ReadExactlyAsync(header).ConfigureAwait(false);
                    int size = BinaryPrimitives.ReadInt32BigEndian(header);
                    if (size < 0 || size > MaxMessageSize) throw new InvalidDataException("frame of " + size + " bytes");
                    var payload = new byte[size];
                    await stream.ReadExactlyAsync(payload).ConfigureAwait(false);
                    link.onData?.Invoke(new ArraySegment<byte>(payload));
                }
            }
            catch (Exception ex)
            {
                if (Volatile.Read(ref link.closed) == 0 && !(ex is EndOfStreamException))
                {
                    string msg = "[Telepathy] client connection to " + address + ":" + p + " ended: " + ex.Message;
                    UnityEngine.Networking.WebTransfer.OnMainThread(() => Debug.LogWarning(msg));
                }
            }
            Close(link);
        }

        void Close(Link link)
        {
            if (Interlocked.Exchange(ref link.closed, 1) != 0) return;
            link.connected = false;
            link.tcp.Dispose();
            link.onDisconnected?.Invoke();
        }

        public override void ClientSend(ArraySegment<byte> segment)
        {
            var link = m_Link;
            if (link == null || !link.connected) return;
            var frame = new byte[4 + segment.Count];
            BinaryPrimitives.WriteInt32BigEndian(frame, segment.Count);
            segment.AsSpan().CopyTo(frame.AsSpan(4));
            try
            {
                // The frame is written synchronously on the caller's thread, which blocks until
                // the socket takes the bytes, whereas Telepathy queues outgoing messages for its
                // own send thread.
                lock (link.sendLock) link.tcp.GetStream().Write(frame, 0, frame.Length);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Telepathy] send failed: " + ex.Message);
                Close(link);
            }
        }

        public override void ClientDisconnect()
        {
            var link = m_Link;
            m_Link = null;
            if (link != null) Close(link);
        }
    }
}
