// Stand-in for Mirror.NetworkManager: starts and stops the host (server plus its own client) and runs Mirror's connection flow.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    /// <summary>
    /// Mirror's order: StartHost → OnStartServer, the scenes' networked objects spawned, OnStartClient. The connection is
    /// checked by the authenticator if there is one (ServerAccept/ClientAccept), else accepted; then the client sends
    /// Ready and AddPlayer → OnServerAddPlayer. Each message crosses at the start of the next frame. StartClient reaches
    /// no other host (no sockets) and ends in OnClientDisconnect, OnStopClient.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }
        public static string networkSceneName = "";
        public static AsyncOperation loadingSceneAsync;

        public string networkAddress = "localhost";
        public int maxConnections = 100;
        /// <summary>
        /// Nothing in this stub reads sendRate. In Mirror it sets how many times per second the
        /// server and clients send their updates.
        /// </summary>
        public int sendRate = 60;
        public GameObject playerPrefab;
        public NetworkAuthenticator authenticator;

        public virtual void Awake()
        {
            if (singleton != null && singleton != this)
            {
                Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will be destroyed.");
                Destroy(gameObject);
                return;
            }
            singleton = this;
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// This Start is empty in the stub. Mirror's Start can start a server on its own when the
        /// build runs headless.
        /// </summary>
        public virtual void Start()
        {
        }

        /// <summary>Mirror's UpdateScene: once the scene load it follows is done, the loading state ends.</summary>
        public virtual void LateUpdate()
        {
            if (loadingSceneAsync != null && loadingSceneAsync.isDone)
            {
                NetworkServer.isLoadingScene = false;
                NetworkClient.isLoadingScene = false;
                loadingSceneAsync = null;
            }
        }

        public virtual void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active)
            {
                Debug.LogWarning("Server or Client already started.");
                return;
            }
            SetupServer();
            NetworkServer.SpawnObjects();
            SetupClient();
            NetworkClient.ConnectHost();
            OnStartClient();
        }

        public void StartClient()
        {
            if (NetworkClient.active)
            {
                Debug.LogWarning("Client already started.");
                return;
            }
            SetupClient();
            NetworkClient.Connect(networkAddress);
            OnStartClient();
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        public void StopClient()
        {
            if (!NetworkClient.active)
            {
                return;
            }
            if (NetworkServer.localConnection != null)
            {
                OnServerDisconnect(NetworkServer.localConnection);
            }
            NetworkClient.Disconnect();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            if (authenticator != null)
            {
                authenticator.OnServerAuthenticated.RemoveListener(OnServerAuthenticated);
                authenticator.OnStopServer();
            }
            OnStopServer();
            NetworkServer.Shutdown();
            networkSceneName = "";
        }

        /// <summary>Called on the server for a client's AddPlayerMessage: makes its player from playerPrefab.</summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            // In this stub the player always appears at the prefab's own position. Mirror's
            // default puts it at a start position from GetStartPosition when one is registered.
            GameObject player = Instantiate(playerPrefab);
            player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        /// <summary>Called on the server when a client leaves: destroys what it owned.</summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
        }

        public virtual void OnClientDisconnect()
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStopClient()
        {
        }

        void SetupServer()
        {
            if (authenticator != null)
            {
                authenticator.OnStartServer();
                authenticator.OnServerAuthenticated.AddListener(OnServerAuthenticated);
            }
            NetworkServer.Listen(maxConnections);
            NetworkServer.OnConnectedEvent = OnServerConnectInternal;
            NetworkServer.OnDisconnectedEvent = OnServerDisconnect;
            NetworkServer.RegisterHandler<ReadyMessage>(OnServerReadyMessageInternal);
            NetworkServer.RegisterHandler<AddPlayerMessage>(OnServerAddPlayerInternal);
            OnStartServer();
        }

        void SetupClient()
        {
            if (authenticator != null)
            {
                authenticator.OnStartClient();
                authenticator.OnClientAuthenticated.AddListener(OnClientAuthenticated);
            }
            NetworkClient.OnConnectedEvent = OnClientConnectInternal;
            NetworkClient.OnDisconnectedEvent = OnClientDisconnectInternal;
        }

        void OnServerConnectInternal(NetworkConnectionToClient conn)
        {
            if (authenticator != null)
            {
                authenticator.OnServerAuthenticate(conn);
            }
            else
            {
                OnServerAuthenticated(conn);
            }
        }

        void OnServerAuthenticated(NetworkConnectionToClient conn)
        {
            conn.isAuthenticated = true;
            // A client joining a running game is told the server's scene.
            if (conn != NetworkServer.localConnection && !string.IsNullOrEmpty(networkSceneName))
            {
                conn.Send(new SceneMessage { sceneName = networkSceneName });
            }
        }

        void OnServerReadyMessageInternal(NetworkConnectionToClient conn, ReadyMessage message)
        {
            NetworkServer.SetClientReady(conn);
        }

        void OnServerAddPlayerInternal(NetworkConnectionToClient conn, AddPlayerMessage message)
        {
            if (playerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
            }
            else if (playerPrefab.GetComponent<NetworkIdentity>() == null)
            {
                Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab.");
            }
            else if (conn.identity != null)
            {
                Debug.LogError("There is already a player for this connection.");
            }
            else
            {
                OnServerAddPlayer(conn);
            }
        }

        void OnClientConnectInternal()
        {
            if (authenticator != null)
            {
                authenticator.OnClientAuthenticate();
            }
            else
            {
                OnClientAuthenticated();
            }
        }

        void OnClientAuthenticated()
        {
            NetworkClient.isAuthenticated = true;
            // Mirror's OnClientConnect: ready, then ask for a player.
            NetworkClient.Ready();
            // Both calls run for every client in this stub. Mirror's OnClientConnect asks for a
            // player only when autoCreatePlayer is set.
            NetworkClient.AddPlayer();
        }

        void OnClientDisconnectInternal()
        {
            OnClientDisconnect();
            if (authenticator != null)
            {
                authenticator.OnClientAuthenticated.RemoveListener(OnClientAuthenticated);
                authenticator.OnStopClient();
            }
            OnStopClient();
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // A scene added while the server runs has its networked objects spawned, as in Mirror.
            if (mode == LoadSceneMode.Additive && NetworkServer.active)
            {
                NetworkServer.SpawnObjects();
            }
        }
    }
}
