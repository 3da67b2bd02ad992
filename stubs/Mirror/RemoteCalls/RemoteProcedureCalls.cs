// Stand-in for Mirror.RemoteCalls.RemoteProcedureCalls: the table of [ClientRpc] invokers that the weaver's code registers.
using System;
using System.Collections.Generic;

namespace Mirror.RemoteCalls
{
    public delegate void RemoteCallDelegate(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection);

    public static class RemoteProcedureCalls
    {
        /// <summary>By the hash of the function's full name; kept for the process, like the static constructors that fill it.</summary>
        static readonly Dictionary<ushort, (Type componentType, RemoteCallDelegate function)> rpcs = new Dictionary<ushort, (Type, RemoteCallDelegate)>();

        public static void RegisterRpc(Type invokeClass, string functionFullName, RemoteCallDelegate func)
        {
            rpcs[NetworkMessages.Hash(functionFullName)] = (invokeClass, func);
        }

        internal static bool Invoke(ushort functionHash, NetworkBehaviour component, NetworkReader reader, NetworkConnectionToClient senderConnection)
        {
            if (!rpcs.TryGetValue(functionHash, out (Type componentType, RemoteCallDelegate function) rpc) || !rpc.componentType.IsInstanceOfType(component))
            {
                return false;
            }
            rpc.function(component, reader, senderConnection);
            return true;
        }
    }
}
