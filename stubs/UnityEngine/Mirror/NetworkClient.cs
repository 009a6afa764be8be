// Stand-in for Mirror's NetworkClient: one connection to a server through Transport.active. A message travels as
// its 2-byte id (NetworkMessageId<T>, little-endian) then its fields (Writer<T>). Transport events arrive on a
// background task; they are queued and handled on the main thread (posted to EngineLoop.Context, and drained by
// NetworkManager.Update), where the registered handlers run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Mirror
{
    public static class NetworkClient
    {
        static readonly Dictionary<ushort, Action<NetworkReader>> s_Handlers = new Dictionary<ushort, Action<NetworkReader>>();
        static readonly ConcurrentQueue<Action> s_Inbox = new ConcurrentQueue<Action>();
        static int s_Generation;

        public static Action OnConnectedEvent;
        public static Action OnDisconnectedEvent;

        /// <summary>True from Connect until the connection ends.</summary>
        public static bool active { get; private set; }
        public static bool isConnected { get; private set; }

        public static void Connect(string address)
        {
            var transport = Transport.active;
            if (transport == null) throw new InvalidOperationException("NetworkClient.Connect: no Transport.active");
            int gen = ++s_Generation;
            transport.OnClientConnected = () => Enqueue(gen, OnTransportConnected);
            transport.OnClientDataReceived = data => Enqueue(gen, () => OnTransportData(data));
            transport.OnClientDisconnected = () => Enqueue(gen, OnTransportDisconnected);
            active = true;
            isConnected = false;
            transport.ClientConnect(address);
        }

        public static void Disconnect()
        {
            if (!active) return;
            isConnected = false;
            Transport.active?.ClientDisconnect();
        }

        /// <summary>
        /// The requireAuthentication argument is ignored in this stub, and a handler already
        /// registered for the id is replaced without a warning; in Mirror, a true value makes a
        /// message that arrives on a connection not yet authenticated be refused instead of
        /// handled.
        /// </summary>
        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            s_Handlers[NetworkMessageId<T>.Id] = reader => handler(reader.Read<T>());
        }

        public static void Send<T>(T message) where T : struct, NetworkMessage
        {
            if (!isConnected)
            {
                Debug.LogError("NetworkClient.Send " + typeof(T).Name + ": not connected");
                return;
            }
            var writer = new NetworkWriter();
            writer.WriteUShort(NetworkMessageId<T>.Id);
            writer.Write(message);
            Transport.active.ClientSend(writer.ToArraySegment());
        }

        // ---- main-thread hand-over ----
        static void Enqueue(int gen, Action action)
        {
            s_Inbox.Enqueue(() => { if (gen == s_Generation) action(); });
            if (EngineLoop.Context != null) WebTransfer.OnMainThread(Drain);
        }

        /// <summary>Handles the queued transport events; runs on the main thread.</summary>
        internal static void Drain()
        {
            while (s_Inbox.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        static void OnTransportConnected()
        {
            isConnected = true;
            OnConnectedEvent?.Invoke();
        }

        static void OnTransportData(ArraySegment<byte> data)
        {
            var reader = new NetworkReader(data);
            ushort id = reader.ReadUShort();
            if (s_Handlers.TryGetValue(id, out var handler)) handler(reader);
            else Debug.LogWarning("NetworkClient: no handler for message id " + id);
        }

        static void OnTransportDisconnected()
        {
            bool was = active;
            active = false;
            isConnected = false;
            if (was) OnDisconnectedEvent?.Invoke();
        }
    }
}
