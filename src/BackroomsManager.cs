/*
 * Acts as the interactable exit of the backrooms: only players in the backrooms can use it,
 * looking at it shows the interaction prompt, and interacting sends that player's escape command.
 * It also picks random spawn points from the children of spawnPointsParent.
 */
using Mirror;

using System;

using UnityEngine;

public class BackroomsManager : StaticInstance<BackroomsManager>, IInteractable
{
    public const float BACKROOMS_DEATH_TIME = 65f;

    public Transform spawnPointsParent;
    public Interior interior;

    /// <summary>
    /// Null gives no specific position for the prompt.
    /// </summary>
    public Vector3? ShowAt => null;

    /// <summary>
    /// Next() is never negative, so the modulo yields a valid child index; the parent needs at
    /// least one child, or the modulo divides by zero.
    /// </summary>
    public Transform GetRandomSpawnpoint(System.Random rnd)
    {
        return spawnPointsParent.GetChild(rnd.Next() % spawnPointsParent.childCount);
    }

    private void Start()
    {
        DeactivateBackrooms();
    }

    public void ActivateBackrooms()
    {
    }

    public void DeactivateBackrooms()
    {
    }

    public bool CanInteract(PlayerController player) => player.InBackrooms;

    /// <summary>
    /// The explicit interface member forwards to the public method, which never reports the look as
    /// handled.
    /// </summary>
    bool IInteractable.LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        return LookUpdate(in input, in interact, in interactDown, in hit);
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        return false;
    }

    public void OnStartedLooking(PlayerController player)
    {
        InGameUI.Instance.ShowInteraction();
    }

    public void OnStoppedLooking()
    {
        InGameUI.Instance.StopShowingInteraction();
    }

    public void Interact(PlayerController player)
    {
        player.IEscapedBackroomsCmd();
    }
}
