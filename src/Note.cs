/*
 * An in-world note the player can read. Interacting destroys its flare, shows the localized text
 * and sprite through InGameUI, marks it activated and raises OnActivate for listeners.
 */
using UnityEngine;

public class Note : MonoBehaviour, IInteractable, IActivator
{
    [SerializeField] private LocalizedString translation;
    [SerializeField] private Sprite note;
    [SerializeField] private GameObject flare;

    public Vector3? ShowAt => transform.position;

    public bool IsActivated { get; private set; }

    public event System.Action OnActivate;

    public bool CanInteract(PlayerController player)
    {
        // Interaction requires InGameUI to exist and its shared interaction cooldown to have
        // expired.
        return StaticInstance<InGameUI>.Instance != null && !StaticInstance<InGameUI>.Instance.generalInteractionCooldownFix.InCooldown();
    }

    public void Interact(PlayerController player)
    {
        Destroy(flare);

        StaticInstance<InGameUI>.Instance.ShowNoteOnScreen(translation, note);

        IsActivated = true;
        
        OnActivate?.Invoke();
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        // Always returns false.
        return false;
    }

    public void OnStartedLooking(PlayerController player)
    {
        StaticInstance<InGameUI>.Instance.ShowInteraction();
    }

    public void OnStoppedLooking()
    {
        StaticInstance<InGameUI>.Instance.StopShowingInteraction();
    }
}
