// Stand-in for Mirror.NetworkServer: the server in this process: connections, message handlers, spawned objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// No sockets: the host's own client is linked in process (localConnection, id 0) and a test may add remote
    /// ones (RemoteClient). Every message is written with Writer&lt;T&gt;, delivered at the start of the next frame
    /// and read with Reader&lt;T&gt; before its handler runs. Spawn calls OnStartServer at once, and OnStartClient as
    /// soon as the host's client is ready (host mode shares the objects; nothing is sent to remote clients for them).
    /// </summary>
    public static class NetworkServer
    {
        static readonly Dictionary<ushort, Action<NetworkConnectionToClient, NetworkReader>> handlers = new Dictionary<ushort, Action<NetworkConnectionToClient, NetworkReader>>();
        static uint nextNetId = 1;
        static int maxConnections;
        internal static Action<NetworkConnectionToClient> OnConnectedEvent;
        internal static Action<NetworkConnectionToClient> OnDisconnectedEvent;

        public static bool isLoadingScene;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        public static bool active { get; private set; }

        /// <summary>The connection of the host's own client.</summary>
        public static NetworkConnectionToClient localConnection { get; private set; }

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            // In this stub, a second handler for the same message type quietly replaces the first.
            // Mirror logs a warning when RegisterHandler replaces a handler and points to
            // ReplaceHandler.
            handlers[NetworkMessages.Id<T>()] = (conn, reader) =>
            {
                if (requireAuthentication && !conn.isAuthenticated)
                {
                    Debug.LogWarning($"Disconnecting connection: {conn}. Received message {typeof(T)} that required authentication, but the user has not authenticated yet");
                    conn.Disconnect();
                    return;
                }
                T message;
                try
                {
                    message = reader.Read<T>();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Disconnecting {conn} to prevent exploits from an Exception in MessageHandler: {e.GetType().Name} {e.Message}");
                    conn.Disconnect();
                    return;
                }
                handler(conn, message);
            };
        }

        public static bool UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(NetworkMessages.Id<T>());

        public static void SendToAll<T>(T message, int channelId = Channels.DefaultReliable, bool sendToReadyOnly = false) where T : struct, NetworkMessage
        {
            if (!active)
            {
                Debug.LogWarning("Can not send using NetworkServer.SendToAll<T>(T msg) because NetworkServer is not active");
                return;
            }
            // This stub ignores channelId, so every message goes the same way. In Mirror the
            // channel id picks the transport channel, such as reliable or unreliable.
            byte[] bytes = NetworkMessages.Pack(message);
            foreach (NetworkConnectionToClient conn in connections.Values)
            {
                if (!sendToReadyOnly || conn.isReady)
                {
                    conn.Send(typeof(T), bytes);
                }
            }
        }

        public static void SendToReady<T>(T message, int channelId = Channels.DefaultReliable) where T : struct, NetworkMessage
        {
            SendToAll(message, channelId, true);
        }

        /// <summary>Gives the object a net id and starts it on the server (and on the host's client), owned by ownerConnection if given.</summary>
        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            if (!active)
            {
                Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError($"SpawnObject {obj} has no NetworkIdentity. Please add a NetworkIdentity to {obj}");
                return;
            }
            if (identity.isServer)
            {
                Debug.LogWarning($"{identity} with netId={identity.netId} was already spawned.");
                return;
            }
            identity.netId = nextNetId++;
            identity.isServer = true;
            identity.connectionToClient = ownerConnection;
            ownerConnection?.owned.Add(identity);
            spawned[identity.netId] = identity;
            foreach (NetworkBehaviour component in identity.NetworkBehaviours)
            {
                StandIn.Call(component.OnStartServer);
            }
            if (localConnection != null && localConnection.isReady)
            {
                NetworkClient.Spawn(identity);
            }
        }

        /// <summary>Stops the object on the server and the host's client, then destroys it.</summary>
        public static void Destroy(GameObject obj)
        {
            if (!active)
            {
                Debug.LogWarning("NetworkServer.Destroy() called without an active server. Servers can only destroy while active, clients can only ask the server to destroy (for example, with a [Command]), after which the server may decide to destroy the object and broadcast the change to all clients.");
                return;
            }
            if (obj == null)
            {
                Debug.Log("NetworkServer.Destroy(): object is null");
                return;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null)
            {
                Unspawn(identity, false);
            }
            UnityEngine.Object.Destroy(obj);
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogWarning($"AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to {player}");
                return false;
            }
            if (conn.identity != null)
            {
                Debug.Log("AddPlayer: player object already exists");
                return false;
            }
            conn.identity = identity;
            if (conn == localConnection)
            {
                // The host's own player: owned and local from the start, so OnStartServer already sees it.
                identity.isOwned = true;
                NetworkClient.localPlayer = identity;
            }
            SetClientReady(conn);
            Spawn(player, conn);
            return true;
        }

        internal static void Listen(int maxConns)
        {
            maxConnections = maxConns;
            active = true;
        }

        internal static void SetClientReady(NetworkConnectionToClient conn)
        {
            conn.isReady = true;
            if (conn == localConnection)
            {
                foreach (NetworkIdentity identity in spawned.Values.ToArray())
                {
                    NetworkClient.Spawn(identity);
                }
            }
        }

        internal static void OnConnected(NetworkConnectionToClient conn)
        {
            // In this stub a refused connection is only left out of connections, so Receive drops
            // every message it sends. Mirror kicks such a client through the transport.
            if (!active || (conn != localConnection && connections.Count >= maxConnections))
            {
                Debug.Log($"Server not running or full, disconnected client {conn.connectionId}");
                return;
            }
            connections[conn.connectionId] = conn;
            OnConnectedEvent?.Invoke(conn);
        }

        internal static void SetLocalConnection(NetworkConnectionToClient conn)
        {
            localConnection = conn;
            OnConnected(conn);
        }

        internal static void RemoveLocalConnection()
        {
            if (localConnection != null)
            {
                connections.Remove(localConnection.connectionId);
                localConnection = null;
            }
        }

        internal static void OnDisconnected(NetworkConnectionToClient conn)
        {
            if (!connections.TryGetValue(conn.connectionId, out NetworkConnectionToClient known) || known != conn)
            {
                return;
            }
            connections.Remove(conn.connectionId);
            conn.isReady = false;
            if (OnDisconnectedEvent != null)
            {
                OnDisconnectedEvent(conn);
            }
            else
            {
                DestroyPlayerForConnection(conn);
            }
            if (conn == localConnection)
            {
                localConnection = null;
                NetworkClient.OnTransportDisconnected();
            }
        }

        internal static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            foreach (NetworkIdentity identity in conn.owned.ToArray())
            {
                if (identity != null)
                {
                    Destroy(identity.gameObject);
                }
            }
            conn.owned.Clear();
            conn.identity = null;
        }

        internal static void Receive(NetworkConnectionToClient conn, byte[] bytes)
        {
            if (conn == null || !connections.TryGetValue(conn.connectionId, out NetworkConnectionToClient known) || known != conn)
            {
                return;
            }
            var reader = new NetworkReader(bytes);
            // In this stub, fewer than two bytes make ReadUShort throw out of Receive. Mirror
            // treats a message whose id it cannot unpack as invalid and disconnects the
            // connection.
            ushort id = reader.ReadUShort();
            if (handlers.TryGetValue(id, out Action<NetworkConnectionToClient, NetworkReader> handler))
            {
                handler(conn, reader);
            }
            else
            {
                // After an unknown id the connection stays open in this stub. Mirror disconnects a
                // connection whose message it fails to unpack and handle.
                Debug.LogWarning($"Unknown message id: {id} for connection: {conn}. This can happen if no handler was registered for this message.");
            }
        }

        /// <summary>
        /// Spawns the networked objects of the loaded scenes that are not spawned yet, activating them first, as Mirror
        /// does with its scene objects (here: every unspawned NetworkIdentity in a scene when the server starts or a
        /// scene is added).
        /// </summary>
        internal static void SpawnObjects()
        {
            NetworkIdentity[] identities = UnityEngine.Object.FindObjectsByType<NetworkIdentity>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(identity => !identity.isServer).ToArray();
            foreach (NetworkIdentity identity in identities)
            {
                identity.sceneObject = true;
                identity.gameObject.SetActive(true);
            }
            foreach (NetworkIdentity identity in identities)
            {
                Spawn(identity.gameObject);
            }
        }

        /// <summary>Stops a spawned object on the host's client and the server; reset makes it spawnable again.</summary>
        internal static void Unspawn(NetworkIdentity identity, bool reset)
        {
            if (!spawned.Remove(identity.netId))
            {
                return;
            }
            NetworkConnectionToClient owner = identity.connectionToClient;
            if (owner != null)
            {
                owner.owned.Remove(identity);
                if (owner.identity == identity)
                {
                    owner.identity = null;
                }
            }
            NetworkClient.Unspawn(identity);
            foreach (NetworkBehaviour component in identity.NetworkBehaviours)
            {
                StandIn.Call(component.OnStopServer);
            }
            if (reset)
            {
                identity.ResetState();
            }
        }

        /// <summary>Stops the server: scene objects are reset, the others destroyed, connections and handlers dropped.</summary>
        internal static void Shutdown()
        {
            foreach (NetworkIdentity identity in spawned.Values.ToArray())
            {
                bool sceneObject = identity.sceneObject;
                Unspawn(identity, sceneObject);
                if (!sceneObject)
                {
                    UnityEngine.Object.Destroy(identity.gameObject);
                }
            }
            Reset();
        }

        internal static void Reset()
        {
            handlers.Clear();
            connections.Clear();
            spawned.Clear();
            localConnection = null;
            active = false;
            isLoadingScene = false;
            nextNetId = 1;
            OnConnectedEvent = null;
            OnDisconnectedEvent = null;
        }
    }
}
