/*
 * On activation, the server runs its own event and, only if the client event has persistent
 * listeners, sends an RPC to all clients; the calling peer then always runs its local event.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class UnityEventOnActivation : NetworkBehaviour, IActivatable {
	[SerializeField] private UnityEvent actionOnServer;
	[SerializeField] private UnityEvent actionOnClients;
	[SerializeField] private UnityEvent actionOnThisClient;

	public void Activate() {
		if (isServer) { // host
			actionOnServer.Invoke();
			if (actionOnClients.GetPersistentEventCount() > 0) {
				ActivateRpc();
			}
		}

		actionOnThisClient.Invoke();
	}

	[ClientRpc]
	private void ActivateRpc() => actionOnClients.Invoke();
}
