// Stand-in for Mirror's NetworkMessage, message ids and built-in messages (only the fields that
// GeneratedNetworkCode.cs reads and writes). A message id is FNV-1a (32-bit) over the UTF-8 bytes of the
// message type's FullName, keeping the low 16 bits.
using System;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage { }

    public static class NetworkMessageId<T> where T : struct, NetworkMessage
    {
        public static readonly ushort Id = IdOf(typeof(T).FullName);

        static ushort IdOf(string fullName)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(fullName))
            {
                hash ^= b;
                hash *= 16777619;
            }
            return (ushort)hash;
        }
    }

    /// <summary>
    /// Only Normal is defined here, unlike Mirror, whose SceneOperation also has LoadAdditive and
    /// UnloadAdditive.
    /// </summary>
    public enum SceneOperation : byte { Normal = 0 }
    public enum SpawnFlags : byte { None = 0 }

    public struct TimeSnapshotMessage : NetworkMessage { }
    public struct ReadyMessage : NetworkMessage { }
    public struct NotReadyMessage : NetworkMessage { }
    public struct AddPlayerMessage : NetworkMessage { }
    public struct ObjectSpawnStartedMessage : NetworkMessage { }
    public struct ObjectSpawnFinishedMessage : NetworkMessage { }

    public struct SceneMessage : NetworkMessage
    {
        public string sceneName;
        public SceneOperation sceneOperation;
        public bool customHandling;
    }

    public struct CommandMessage : NetworkMessage
    {
        public uint netId;
        public byte componentIndex;
        public ushort functionHash;
        public ArraySegment<byte> payload;
    }

    public struct RpcMessage : NetworkMessage
    {
        public uint netId;
        public byte componentIndex;
        public ushort functionHash;
        public ArraySegment<byte> payload;
    }

    public struct SpawnMessage : NetworkMessage
    {
        public uint netId;
        public SpawnFlags spawnFlags;
        public ulong sceneId;
        public uint assetId;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
        public ArraySegment<byte> payload;
    }

    public struct ChangeOwnerMessage : NetworkMessage
    {
        public uint netId;
        public SpawnFlags spawnFlags;
    }

    public struct ObjectDestroyMessage : NetworkMessage { public uint netId; }
    public struct ObjectHideMessage : NetworkMessage { public uint netId; }

    public struct EntityStateMessage : NetworkMessage
    {
        public uint netId;
        public ArraySegment<byte> payload;
    }

    public struct EntityStateMessageUnreliableBaseline : NetworkMessage
    {
        public byte baselineTick;
        public uint netId;
        public ArraySegment<byte> payload;
    }

    public struct EntityStateMessageUnreliableDelta : NetworkMessage
    {
        public byte baselineTick;
        public uint netId;
        public ArraySegment<byte> payload;
    }

    public struct NetworkPingMessage : NetworkMessage
    {
        public double localTime;
        public double predictedTimeAdjusted;
    }

    public struct NetworkPongMessage : NetworkMessage
    {
        public double localTime;
        public double predictionErrorUnadjusted;
        public double predictionErrorAdjusted;
    }
}
