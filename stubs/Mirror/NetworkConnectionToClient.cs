// Stand-in for Mirror.NetworkConnectionToClient: the server's end of one client's connection (id 0 is the host's own client).
using System;
using System.Collections.Generic;

namespace Mirror
{
    public class NetworkConnectionToClient
    {
        public readonly int connectionId;
        public bool isReady;
        public bool isAuthenticated;
        /// <summary>What the authenticator keeps about the client.</summary>
        public object authenticationData;
        /// <summary>The objects this client owns, its player among them.</summary>
        public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();
        /// <summary>What was sent to a remote client (see RemoteClient), in order; the host's client receives instead.</summary>
        internal readonly List<(Type type, byte[] bytes)> sent = new List<(Type type, byte[] bytes)>();

        public NetworkConnectionToClient(int networkConnectionId)
        {
            connectionId = networkConnectionId;
        }

        /// <summary>The player object of this client.</summary>
        public NetworkIdentity identity { get; internal set; }

        public void Send<T>(T message, int channelId = Channels.DefaultReliable) where T : struct, NetworkMessage
        {
            Send(typeof(T), NetworkMessages.Pack(message));
        }

        internal void Send(Type type, byte[] bytes)
        {
            if (this == NetworkServer.localConnection)
            {
                StandIn.Enqueue(() => NetworkClient.Receive(bytes));
            }
            else
            {
                sent.Add((type, bytes));
            }
        }

        /// <summary>Closes the connection; the server handles the disconnect at the start of the next frame.</summary>
        public void Disconnect()
        {
            isReady = false;
            StandIn.Enqueue(() => NetworkServer.OnDisconnected(this));
        }

        public override string ToString() => $"connection({connectionId})";
    }
}
