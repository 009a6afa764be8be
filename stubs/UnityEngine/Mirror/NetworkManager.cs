// Stand-in for Mirror's NetworkManager, client side: StartClient connects NetworkClient to networkAddress through
// the transport on the same GameObject (a TelepathyTransport is added when there is none) and calls the
// OnStartClient / OnClientConnect / OnClientDisconnect hooks; Update hands received messages to their handlers.
using UnityEngine;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; private set; }

        public string networkAddress = "localhost";
        public Transport transport;

        public virtual void Awake()
        {
            singleton = this;
        }

        public virtual void Update() { NetworkClient.Drain(); }

        public void StartClient()
        {
            if (transport == null) transport = GetComponent<Transport>();
            if (transport == null) transport = gameObject.AddComponent<TelepathyTransport>();
            Transport.active = transport;
            NetworkClient.OnConnectedEvent = OnClientConnect;
            NetworkClient.OnDisconnectedEvent = OnClientDisconnect;
            OnStartClient();
            NetworkClient.Connect(networkAddress);
        }

        public void StopClient() { NetworkClient.Disconnect(); }

        public virtual void OnStartClient() { }
        public virtual void OnClientConnect() { }
        public virtual void OnClientDisconnect() { }

        public virtual void OnDestroy()
        {
            if (singleton != this) return;
            singleton = null;
            NetworkClient.OnConnectedEvent = null;
            NetworkClient.OnDisconnectedEvent = null;
            NetworkClient.Disconnect();
        }
    }
}
