/*
 * Lets server code raise an inspector UnityEvent on clients through a client RPC.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class EventRpc : NetworkBehaviour
{
    [SerializeField]
    private UnityEvent onCalled;
    


    public void CallEvent()
    {
        // Calls made on a client are silently ignored.
        if (isServer)
        {
            CallEventRpc();
        }
    }

    [ClientRpc]
    private void CallEventRpc()
    {
        onCalled.Invoke();
    }
}
