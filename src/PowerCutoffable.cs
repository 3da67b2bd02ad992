using UnityEngine;
using UnityEngine.Events;

public class PowerCutoffable : MonoBehaviour, IPowerCutoffable
{
    /// <summary>
    /// Both bool events fire on every change, one with the state and one with its inverse, so
    /// listeners can be wired either way without code.
    /// </summary>
    [SerializeField] private UnityEvent<bool> PowerStateChange;
    [SerializeField] private UnityEvent<bool> PowerStateChangeInversed;

    [SerializeField] private UnityEvent OnPowerOn;
    [SerializeField] private UnityEvent OnPowerOff;

    /// <summary>
    /// Registered from Awake to OnDestroy, so a disabled object still gets power changes.
    /// </summary>
    private void Awake() => ZortageneLight.PowerCutoffs.Add(this);
    private void OnDestroy() => ZortageneLight.PowerCutoffs.Remove(this);

    public void SetPowerState(bool powerOn)
    {
        PowerStateChange.Invoke(powerOn);
        PowerStateChangeInversed.Invoke(!powerOn);

        if (powerOn)
            OnPowerOn.Invoke();
        else
            OnPowerOff.Invoke();
    }
}
