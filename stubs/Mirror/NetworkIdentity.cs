// Stand-in for Mirror.NetworkIdentity: an object's network id and what this peer is to it (server, client, owner).
using System;
using UnityEngine;

namespace Mirror
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        /// <summary>Spawned with its scene (NetworkServer.SpawnObjects): reset rather than destroyed when the server stops.</summary>
        [NonSerialized] internal bool sceneObject;

        [field: NonSerialized] public uint netId { get; internal set; }

        [field: NonSerialized] public bool isServer { get; internal set; }

        [field: NonSerialized] public bool isClient { get; internal set; }

        /// <summary>Owned by the host's client.</summary>
        [field: NonSerialized] public bool isOwned { get; internal set; }

        /// <summary>The owner's connection on the server; null for objects the server owns.</summary>
        [field: NonSerialized] public NetworkConnectionToClient connectionToClient { get; internal set; }

        public bool isLocalPlayer => NetworkClient.localPlayer == this;

        /// <summary>The NetworkBehaviours of this object and its children; a component's index here is what the wire carries.</summary>
        internal NetworkBehaviour[] NetworkBehaviours => GetComponentsInChildren<NetworkBehaviour>(true);

        internal void ResetState()
        {
            netId = 0;
            isServer = false;
            isClient = false;
            isOwned = false;
            connectionToClient = null;
            sceneObject = false;
        }

        void OnDestroy()
        {
            // Destroyed without NetworkServer.Destroy: it is unspawned all the same, as in Mirror.
            if (isServer && NetworkServer.spawned.TryGetValue(netId, out NetworkIdentity identity) && ReferenceEquals(identity, this))
            {
                NetworkServer.Unspawn(this, false);
            }
        }
    }
}
