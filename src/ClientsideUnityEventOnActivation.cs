/*
 * Runs an inspector-set UnityEvent on this client only, after a fixed delay, when activated.
 */
using UnityEngine;
using UnityEngine.Events;

public class ClientsideUnityEventOnActivation : MonoBehaviour, IActivatable
{
    [SerializeField]
    private UnityEvent actionOnThisClient;

    [SerializeField]
    private float delay;

    public void Activate()
    {
        this.InvokeIn(delay, () => actionOnThisClient.Invoke());
    }
}
