/*
 * Local-only trigger volume that tracks whether this client's own player is inside it. Entering
 * raises OnEntered at once and OnActivate after activateDelay, and can schedule the object's
 * destruction. Leaving the volume, or the local player leaving, dying or falling through, goes
 * through RemovePlayer, which raises OnExited unless the trigger is one-shot.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class ClientsideTrigger : MonoBehaviour, IActivator
{
    private bool isPlayerInside = false;

    public bool IsActivated => isPlayerInside;

    [SerializeField]
    private bool activateOnce;

    [SerializeField]
    private float activateDelay;

    [SerializeField]
    private Optional<float> destroyAfterActivaton;

    public event Action OnActivate;


    public UnityEvent OnEntered;
    public UnityEvent OnExited;

    void Awake()
    {
        // The renderer and filter are removed so the volume can be seen in the editor but is
        // invisible at runtime.
        GameObject.Destroy(GetComponent<MeshRenderer>());
        GameObject.Destroy(GetComponent<MeshFilter>());

        // These are static events, so OnDestroy must unsubscribe or the delegates would keep
        // calling into a destroyed component.
        PlayerController.OnPlayerLeft += TryRemovePlayer;
        PlayerController.OnPlayerDied += TryRemovePlayer;
        PlayerController.OnPlayerFallenToBackrooms += TryRemovePlayer;
    }

    void OnDestroy()
    {
        PlayerController.OnPlayerLeft -= TryRemovePlayer;
        PlayerController.OnPlayerDied -= TryRemovePlayer;
        PlayerController.OnPlayerFallenToBackrooms -= TryRemovePlayer;
    }

    private void TryRemovePlayer(PlayerController ply)
    {
        // Only the local player's exit matters, since isPlayerInside tracks just that player.
        if (!ply.isLocalPlayer)
        {
            return;
        }

        RemovePlayer();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isPlayerInside)
        {
            return;
        }

        PlayerController controller = other.GetComponent<PlayerController>();

        // Other players' colliders are ignored; only the player this client controls counts.
        if (controller == null || controller != PlayerController.PlayerClient.Value)
        {
            return;
        }

        isPlayerInside = true;
        OnEntered.Invoke();


        // The activation is delayed, but isPlayerInside and OnEntered change right away.
        this.InvokeIn(activateDelay, () => OnActivate?.Invoke());

        if (destroyAfterActivaton.Enabled)
        {
            // Example: a delay of 1 with destroy set to 2 removes the object 3 seconds after
            // entry.
            Destroy(gameObject, activateDelay + destroyAfterActivaton.Value);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerController controller = other.GetComponent<PlayerController>();

        if (controller == null || controller != PlayerController.PlayerClient.Value)
        {
            return;
        }

        RemovePlayer();
    }

    public void RemovePlayer()
    {
        if (!isPlayerInside)
        {
            return;
        }
        // With activateOnce the flag stays true for good, so OnTriggerEnter never passes its guard
        // again and IsActivated remains true.
        if (!activateOnce)
        {
            OnExited.Invoke();
            isPlayerInside = false;

        }
    }
}
