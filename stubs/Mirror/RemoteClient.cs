// Stand-in only (no Mirror counterpart): a player on another machine who joined this server; with no sockets, a test plays its side.
using System;
using System.Collections.Generic;

namespace Mirror
{
    /// <summary>
    /// Connects when made (the server runs its connect and authenticator flow at once; a full server turns it away).
    /// Send reaches the server at the start of the next frame; what the server sends it is kept in order.
    /// connection.Disconnect() ends it. Connection ids must be unique and above 0 (0 is the host's own client).
    /// </summary>
    public class RemoteClient
    {
        public readonly NetworkConnectionToClient connection;

        public RemoteClient(int connectionId)
        {
            connection = new NetworkConnectionToClient(connectionId);
            NetworkServer.OnConnected(connection);
        }

        /// <summary>The received messages of type T, read back with Reader&lt;T&gt;.</summary>
        public List<T> Received<T>() where T : struct, NetworkMessage
        {
            var messages = new List<T>();
            foreach ((Type type, byte[] bytes) in connection.sent)
            {
                if (type == typeof(T))
                {
                    var reader = new NetworkReader(bytes);
                    reader.ReadUShort();
                    messages.Add(reader.Read<T>());
                }
            }
            return messages;
        }

        /// <summary>Sends a message to the server as this client.</summary>
        public void Send<T>(T message) where T : struct, NetworkMessage
        {
            byte[] bytes = NetworkMessages.Pack(message);
            StandIn.Enqueue(() => NetworkServer.Receive(connection, bytes));
        }
    }
}
