/*
 * Interactable that reports every interaction as an instant activation and shows an optional
 * prompt text and icon while the player looks at it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class EmptyInteraction : MonoBehaviour, IInteractable, IActivator
{
    public Optional <Sprite> showSprite;

    public Vector3? ShowAt => null;

    public LocalizedString text = "ui_unknown";

    public bool IsActivated { get; private set; }

    public event Action OnActivate;

    public bool CanInteract(PlayerController player)
    {
        return true;
    }

    public void Interact(PlayerController player)
    {
        // IsActivated is true only while OnActivate listeners run, so a listener that reads it
        // sees true and the flag is cleared right after.
        IsActivated = true;
        OnActivate?.Invoke();
        IsActivated = false;

    }

    bool IInteractable.LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        return LookUpdate(in input, in interact, in interactDown, in hit);
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        // Always false, so looking at it does nothing beyond the prompt.
        return false;
    }


    public void OnStartedLooking(PlayerController player)
    {
        // A blank key shows the prompt with no text instead of a missing translation.
        if (string.IsNullOrWhiteSpace(text.Key))
        {
            StaticInstance<InGameUI>.Instance.ShowInteraction(null);
        }
        else
        {
            StaticInstance<InGameUI>.Instance.ShowInteraction(text);
        }

        if (showSprite.Enabled)
        {
            // When a sprite is set, it is shown after the text call.
            StaticInstance<InGameUI>.Instance.ShowInteractionWithIcon(showSprite.Value);
        }

    }

    public void OnStoppedLooking()
    {
        StaticInstance<InGameUI>.Instance.StopShowingInteraction();
    }
}
