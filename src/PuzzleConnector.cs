/*
 * Forwards activation to its targets only when every listed activator reports IsActivated. The
 * check runs again whenever any activator raises OnActivate.
 */
using AYellowpaper;
using UnityEngine;

public class PuzzleConnector : MonoBehaviour, IActivatable
{
    [SerializeField]
    private InterfaceReference<IActivator, MonoBehaviour>[] activators;

    [SerializeField]
    private InterfaceReference<IActivatable, MonoBehaviour>[] activatables;

    private void Awake()
    {
        foreach (var a in activators)
            a.Value.OnActivate += Activate;
    }

    private void OnDestroy()
    {
        foreach (var a in activators)
        {
            TryUtils.Try(() => a.Value.OnActivate -= Activate);
        }
    }

    public void Activate()
    {
        foreach (var a in activators)
        {
            // A single inactive activator ends the call, so nothing fires until the last one
            // activates.
            if (!a.Value.IsActivated) return;
        }

        foreach (var b in activatables)
            b.Value.Activate();
    }
}
