// Stand-in for Mirror's NetworkIdentity, NetworkBehaviour and NetworkBehaviourSyncVar: src names them only as
// reader/writer types, so they carry just the network id (0 until an identity is spawned) and the component index.
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public class NetworkIdentity : MonoBehaviour
    {
        static readonly Dictionary<uint, NetworkIdentity> s_Spawned = new Dictionary<uint, NetworkIdentity>();

        [System.NonSerialized] uint m_NetId;

        public uint netId
        {
            get { return m_NetId; }
            internal set
            {
                if (m_NetId != 0) s_Spawned.Remove(m_NetId);
                m_NetId = value;
                if (value != 0) s_Spawned[value] = this;
            }
        }

        internal static NetworkIdentity Find(uint netId)
        {
            return netId != 0 && s_Spawned.TryGetValue(netId, out var id) && id != null ? id : null;
        }

        void OnDestroy() { netId = 0; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        internal NetworkIdentity netIdentity { get { return GetComponent<NetworkIdentity>(); } }
        internal uint netId { get { var id = netIdentity; return id == null ? 0 : id.netId; } }

        /// <summary>Index of this behaviour among the NetworkBehaviours of its GameObject.</summary>
        internal byte ComponentIndex { get { return (byte)System.Array.IndexOf(GetComponents<NetworkBehaviour>(), this); } }
    }

    public struct NetworkBehaviourSyncVar
    {
        public uint netId;
        public byte componentIndex;

        public NetworkBehaviourSyncVar(uint netId, int componentIndex)
        {
            this.netId = netId;
            this.componentIndex = (byte)componentIndex;
        }
    }
}
