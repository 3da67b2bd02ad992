/*
 * Passes any entering collider whose object or parent has an ITrambolinable to OnEntered's
 * listeners.
 */
using UnityEngine;
using UnityEngine.Events;

public class TrambolineTrigger : MonoBehaviour
{
    public UnityEvent<ITrambolinable> OnEntered;
    
    private void OnTriggerEnter(Collider other)
    {
        ITrambolinable tramboline = other.GetComponentInParent<ITrambolinable>();
        if (tramboline == null)
            return;

        OnEntered.Invoke(tramboline);
    }
}
