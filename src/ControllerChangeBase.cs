/*
 * Base for UI that switches a target key between a controller value and a keyboard value; it
 * listens to ControllerDetector's input-type event only while enabled, and subclasses apply the
 * chosen value.
 */
using UnityEngine;

public abstract class ControllerChangeBase<T1, T2> : MonoBehaviour
{
    [SerializeField] protected T1 key;
    [SerializeField] protected T2 controller;
    [SerializeField] protected T2 keyboard;

    private void OnEnable()
    {
        ControllerDetector.OnControllerTypeChanged.SubscribeToEvent(ControllerDetector_OnControllerTypeChanged);
    }

    private void OnDisable()
    {
        ControllerDetector.OnControllerTypeChanged.UnsubscribeToEvent(ControllerDetector_OnControllerTypeChanged);
    }

    protected abstract void ControllerDetector_OnControllerTypeChanged(bool isUsingController);
}
