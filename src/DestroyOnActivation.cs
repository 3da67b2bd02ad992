/*
 * Destroys this networked object for all clients after a delay, but only when activated on the
 * server.
 */
using UnityEngine;
using Mirror;

public class DestroyOnActivation : NetworkBehaviour, IActivatable
{
    [SerializeField]
    private float delay;

    public void Activate()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // The timer runs on the InitUI instance rather than on this object.
        StaticInstance<InitUI>.Instance.InvokeIn(delay, () => NetworkServer.Destroy(gameObject));
    }
}
