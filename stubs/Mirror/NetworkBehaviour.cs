// Stand-in for Mirror.NetworkBehaviour: the base of networked components; in host mode it answers as server and client at once.
using System;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// [Command], [ClientRpc] and [TargetRpc] methods run in place when called, as on a host. OnSerialize and
    /// OnDeserialize are not called in host mode (Mirror's rule: the host's client shares the server's objects).
    /// </summary>
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] NetworkIdentity identity;

        /// <summary>The NetworkIdentity on this object or the nearest parent.</summary>
        public NetworkIdentity netIdentity => identity != null ? identity : identity = GetComponentInParent<NetworkIdentity>(true);

        public uint netId => netIdentity?.netId ?? 0;

        public bool isServer => netIdentity?.isServer == true;

        public bool isClient => netIdentity?.isClient == true;

        public bool isLocalPlayer => netIdentity?.isLocalPlayer == true;

        public bool isOwned => netIdentity?.isOwned == true;

        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;

        internal byte ComponentIndex => (byte)Array.IndexOf(netIdentity.NetworkBehaviours, this);

        /// <summary>Overridden by the weaver's code.</summary>
        public virtual bool Weaved() => false;

        /// <summary>Marks synced state changed; with no remote copies to update, there is nothing to do.</summary>
        public void SetDirty()
        {
        }

        public virtual void OnSerialize(NetworkWriter writer, bool initialState)
        {
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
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

        /// <summary>
        /// A [ClientRpc] in weaver form. In host mode the host's client is the observer that runs it, at once like
        /// the plain [ClientRpc] calls: as an RpcMessage through the wire format, its invoker found by the hash of
        /// functionFullName (the weaver's functionHashCode is not needed) and its arguments read from writer's bytes.
        /// </summary>
        protected void SendRPCInternal(string functionFullName, int functionHashCode, NetworkWriter writer, int channelId, bool includeOwner)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError($"RPC Function {functionFullName} called without an active server.");
                return;
            }
            if (!isServer)
            {
                Debug.LogWarning($"ClientRpc {functionFullName} called on un-spawned object: {name}");
                return;
            }
            if (NetworkClient.spawned.ContainsKey(netId) && (includeOwner || !isOwned))
            {
                NetworkClient.Receive(NetworkMessages.Pack(new RpcMessage
                {
                    netId = netId,
                    componentIndex = ComponentIndex,
                    functionHash = NetworkMessages.Hash(functionFullName),
                    payload = writer.ToArraySegment()
                }));
            }
        }
    }
}
