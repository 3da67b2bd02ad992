/*
 * Reacts to pointer events on a UI Selectable by playing hover and click sounds through the InitUI
 * static instance, and by cross-fading Animator states. Awake caches the Animator and Selectable,
 * and every handler returns early while the Selectable is not interactable. Two serialized flags
 * turn the animation and the hover sound on or off separately.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    /// <summary>
    /// Animator state hashes are computed once and shared by all instances.
    /// </summary>
    private static readonly int POINTER_ENTER_ANIM = Animator.StringToHash("Enter");
    private static readonly int POINTER_EXIT_ANIM = Animator.StringToHash("Exit");

    [SerializeField] private bool animateButtons = true;

    [SerializeField] private bool canNoiseButtons = true;

    private Animator _animator;

    private Selectable _interactable;

    private void Awake()
    {
        // The Animator is only fetched here, so turning animateButtons on after Awake would pass a
        // null animator to the handlers.
        if (animateButtons)
        {
            _animator = GetComponent<Animator>();
        }

        _interactable = GetComponent<Selectable>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!_interactable.interactable)
        {
            return;
        }

        if (canNoiseButtons)
        {
            StaticInstance<InitUI>.Instance.PlayHoverSFX();
        }

        if (animateButtons)
        {
            // Blends into the "Enter" state over 0.1 seconds of real time on layer 0.
            _animator.CrossFadeInFixedTime(POINTER_ENTER_ANIM, 0.1f, 0);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!_interactable.interactable)
        {
            return;
        }

        if (animateButtons)
        {
            _animator.CrossFadeInFixedTime(POINTER_EXIT_ANIM, 0.1f, 0);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_interactable.interactable)
        {
            return;
        }

        // Only left clicks play the click sound, and pressing triggers no animation.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            StaticInstance<InitUI>.Instance.PlayClickSFX();
        }
    }
}
