/*
 * Adds CanInteract, LookUpdate and Interact to the members ILookable also declares, without
 * inheriting from ILookable.
 */
using UnityEngine;

public interface IInteractable
{
    Vector3? ShowAt { get; }

    bool CanInteract(PlayerController player);

    void OnStartedLooking(PlayerController player);

    bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit);

    void OnStoppedLooking();

    void Interact(PlayerController player);
}
