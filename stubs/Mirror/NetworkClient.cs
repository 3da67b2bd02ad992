// Stand-in for Mirror.NetworkClient: the client in this process; the only server it can reach is the one running here (host mode).
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror.RemoteCalls;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// As the host's client it shares the server's objects: it sees them (OnStartClient) once ready. Messages to the
    /// server are delivered at the start of the next frame. There are no sockets, so a connect toward any other
    /// address finds nothing and ends in a disconnect at the start of the next frame.
    /// </summary>
    public static class NetworkClient
    {
        static readonly Dictionary<ushort, Action<NetworkReader>> handlers = new Dictionary<ushort, Action<NetworkReader>>();
        static readonly HashSet<GameObject> prefabs = new HashSet<GameObject>();
        static bool isHost;
        internal static bool isAuthenticated;
        internal static Action OnConnectedEvent;
        internal static Action OnDisconnectedEvent;

        public static bool isLoadingScene;
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        /// <summary>Started: connecting or connected.</summary>
        public static bool active { get; private set; }

        public static bool isConnected { get; private set; }

        public static bool ready { get; private set; }

        public static NetworkIdentity localPlayer { get; internal set; }

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            // Unlike Mirror, which logs a warning when a handler for the same message type is
            // replaced, this stub overwrites the earlier handler without a word.
            handlers[NetworkMessages.Id<T>()] = reader =>
            {
                if (requireAuthentication && !isAuthenticated)
                {
                    Debug.LogWarning($"Disconnecting from the server. Received message {typeof(T)} that required authentication, but this client has not authenticated yet");
                    Disconnect();
                    return;
                }
                T message;
                try
                {
                    message = reader.Read<T>();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Disconnecting from the server to prevent exploits from an Exception in MessageHandler: {e.GetType().Name} {e.Message}");
                    Disconnect();
                    return;
                }
                handler(message);
            };
        }

        public static bool UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(NetworkMessages.Id<T>());

        public static void Send<T>(T message, int channelId = Channels.DefaultReliable) where T : struct, NetworkMessage
        {
            if (!isConnected)
            {
                Debug.LogError("NetworkClient Send when not connected to a server");
                return;
            }
            byte[] bytes = NetworkMessages.Pack(message);
            NetworkConnectionToClient conn = NetworkServer.localConnection;
            StandIn.Enqueue(() => NetworkServer.Receive(conn, bytes));
        }

        /// <summary>Registers a prefab the server may spawn (the host's client shares the server's objects, so it is only held).</summary>
        public static void RegisterPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                Debug.LogError("Could not register prefab because it was null");
                return;
            }
            if (prefab.GetComponent<NetworkIdentity>() == null)
            {
                Debug.LogError($"Could not register '{prefab.name}' since it contains no NetworkIdentity component");
                return;
            }
            prefabs.Add(prefab);
        }

        public static void UnregisterPrefab(GameObject prefab)
        {
            prefabs.Remove(prefab);
        }

        /// <summary>Connects as the host's client: the server sees the connection now, this client at the next frame.</summary>
        internal static void ConnectHost()
        {
            active = true;
            isHost = true;
            RegisterHandler<RpcMessage>(OnRpcMessage);
            StandIn.Enqueue(OnTransportConnected);
            NetworkServer.SetLocalConnection(new NetworkConnectionToClient(0));
        }

        internal static void Connect(string address)
        {
            if (NetworkServer.active && (address == "localhost" || address == "127.0.0.1"))
            {
                ConnectHost();
                return;
            }
            active = true;
            StandIn.Enqueue(OnTransportDisconnected);
        }

        internal static void Disconnect()
        {
            if (!active)
            {
                return;
            }
            ready = false;
            if (isHost)
            {
                NetworkServer.RemoveLocalConnection();
            }
            OnTransportDisconnected();
        }

        internal static void Ready()
        {
            // Unlike Mirror, whose Ready returns a bool and refuses with an error when already
            // ready or without a connection, this stub checks nothing and sets ready before Send
            // can drop the message.
            ready = true;
            Send(new ReadyMessage());
        }

        /// <summary>
        /// Mirror's AddPlayer returns a bool and refuses when not ready or when a local player
        /// exists; this stub only sends the request.
        /// </summary>
        internal static void AddPlayer() => Send(new AddPlayerMessage());

        static void OnTransportConnected()
        {
            if (active)
            {
                isConnected = true;
                OnConnectedEvent?.Invoke();
            }
        }

        internal static void OnTransportDisconnected()
        {
            if (active)
            {
                Action disconnected = OnDisconnectedEvent;
                OnDisconnectedEvent = null;
                disconnected?.Invoke();
                Shutdown();
            }
        }

        internal static void Receive(byte[] bytes)
        {
            if (!isConnected)
            {
                return;
            }
            var reader = new NetworkReader(bytes);
            ushort id = reader.ReadUShort();
            if (handlers.TryGetValue(id, out Action<NetworkReader> handler))
            {
                handler(reader);
            }
            else
            {
                Debug.LogWarning($"Unknown message id: {id}. This can happen if no handler was registered for this message.");
            }
        }

        /// <summary>The host's client starts seeing a server object.</summary>
        internal static void Spawn(NetworkIdentity identity)
        {
            if (spawned.ContainsKey(identity.netId))
            {
                return;
            }
            spawned[identity.netId] = identity;
            identity.isClient = true;
            identity.isOwned = identity.connectionToClient != null && identity.connectionToClient == NetworkServer.localConnection;
            // Mirror also calls OnStartAuthority and OnStartLocalPlayer when the host's client
            // sees an object; this stub calls only OnStartClient.
            foreach (NetworkBehaviour component in identity.NetworkBehaviours)
            {
                StandIn.Call(component.OnStartClient);
            }
        }

        internal static void Unspawn(NetworkIdentity identity)
        {
            if (!spawned.Remove(identity.netId))
            {
                return;
            }
            foreach (NetworkBehaviour component in identity.NetworkBehaviours)
            {
                StandIn.Call(component.OnStopClient);
            }
            if (localPlayer == identity)
            {
                localPlayer = null;
            }
        }

        /// <summary>Runs a [ClientRpc] sent in weaver form: its invoker is found by the function's hash, its arguments read from the payload.</summary>
        static void OnRpcMessage(RpcMessage message)
        {
            if (!spawned.TryGetValue(message.netId, out NetworkIdentity identity))
            {
                Debug.LogWarning($"Spawned object not found when handling ClientRpc message [netId={message.netId}]");
                return;
            }
            NetworkBehaviour component = identity.NetworkBehaviours[message.componentIndex];
            if (!RemoteProcedureCalls.Invoke(message.functionHash, component, new NetworkReader(message.payload), null))
            {
                Debug.LogError($"Found no receiver for incoming ClientRpc [{message.functionHash}] on {identity.name}, the server and client should have the same NetworkBehaviour instances [netId={message.netId}].");
            }
        }

        /// <summary>Stops the client: its objects get OnStopClient, handlers and state are dropped.</summary>
        internal static void Shutdown()
        {
            NetworkIdentity[] seen = spawned.Values.ToArray();
            spawned.Clear();
            foreach (NetworkIdentity identity in seen)
            {
                foreach (NetworkBehaviour component in identity.NetworkBehaviours)
                {
                    StandIn.Call(component.OnStopClient);
                }
            }
            handlers.Clear();
            localPlayer = null;
            active = false;
            isConnected = false;
            ready = false;
            isHost = false;
            isAuthenticated = false;
            isLoadingScene = false;
            OnConnectedEvent = null;
            OnDisconnectedEvent = null;
        }

        internal static void Reset()
        {
            spawned.Clear();
            Shutdown();
            prefabs.Clear();
        }
    }
}
