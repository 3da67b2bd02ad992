// Stand-in for Mirror.NetworkAuthenticator: the base of a connection check; the server and the client each accept or reject.
using UnityEngine;
using UnityEngine.Events;

namespace Mirror
{
    public abstract class NetworkAuthenticator : MonoBehaviour
    {
        /// <summary>Raised by ServerAccept; the NetworkManager then lets the connection in.</summary>
        public UnityEvent<NetworkConnectionToClient> OnServerAuthenticated = new UnityEvent<NetworkConnectionToClient>();

        /// <summary>Raised by ClientAccept; the NetworkManager then makes the client ready and asks for its player.</summary>
        public UnityEvent OnClientAuthenticated = new UnityEvent();

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        /// <summary>Called on the server for each new connection.</summary>
        public virtual void OnServerAuthenticate(NetworkConnectionToClient conn)
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStopClient()
        {
        }

        /// <summary>Called on the client once connected.</summary>
        public virtual void OnClientAuthenticate()
        {
        }

        protected void ServerAccept(NetworkConnectionToClient conn) => OnServerAuthenticated.Invoke(conn);

        protected void ServerReject(NetworkConnectionToClient conn) => conn.Disconnect();

        protected void ClientAccept() => OnClientAuthenticated.Invoke();
    }
}
