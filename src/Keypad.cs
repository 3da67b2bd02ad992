/*
 * Implements a combination keypad: AddInput collects button strings into CurrentInput, and the
 * "enter" input compares that text with keypadCombo. The result is shown on a coroutine, which
 * sets the display text, the screen emission colour, a sound and an event. Success sets
 * accessWasGranted for good, fires OnActivate and locks the pad. Failure invokes onAccessDenied,
 * then after displayResultTime clears the input and restores the normal colour.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Mirror;

public class Keypad : NetworkBehaviour, IActivator
{
    private static readonly int HASH_EMISSION = Shader.PropertyToID("_EmissiveColor");

    [Header("Combination Code")]
    [SerializeField] private string keypadCombo = "1234";

    [Header("Settings")]
    [SerializeField] private string accessGrantedText = "Granted";
    [SerializeField] private string accessDeniedText = "Denied";

    [Header("Visuals")]
    [SerializeField] private float displayResultTime = 1f;
    [Range(0.0f, 5f)] [SerializeField] private float screenIntensity = 2.5f;

    [Header("Colors")]
    [SerializeField] private Color screenNormalColor = new(0.98f, 0.5f, 0.032f, 1);
    [SerializeField] private Color screenDeniedColor = new(1, 0, 0, 1);
    [SerializeField] private Color screenGrantedColor = new(0, 0.62f, 0.07f);

    [Header("Events")]
    [SerializeField] private UnityEvent onAccessDenied;

    [Header("SoundFx")]
    [SerializeField] private AudioClip buttonClickedSfx;
    [SerializeField] private AudioClip accessDeniedSfx;
    [SerializeField] private AudioClip accessGrantedSfx;

    [Header("Component References")]
    [SerializeField] private Renderer panelMesh;
    [SerializeField] private TMP_Text keypadDisplayText;
    [SerializeField] private AudioSource audioSource;

    private MaterialPropertyBlock properyBlock;

    private bool displayingResult;
    private bool accessWasGranted;

    public string CurrentInput { get; set; }

    public event Action OnActivate;

    public bool IsActivated => accessWasGranted;
    /// <summary>
    /// The combo length caps the input length, so SetCombo also changes how many digits fit.
    /// </summary>
    public int MaxDigits => keypadCombo.Length;

    public void SetCombo(string keypadCombo)
    {
        this.keypadCombo = keypadCombo;
    }

    private void Awake()
    {
        // ClearInput writes to keypadDisplayText, so that reference must be assigned before Awake.
        ClearInput();

        properyBlock = new MaterialPropertyBlock();
        // The emission is the colour scaled by intensity; the default normal colour at 2.5 becomes
        // (2.45, 1.25, 0.08, 2.5).
        properyBlock.SetVector(HASH_EMISSION, screenNormalColor * screenIntensity);
        // Index 0 targets only the first material slot of panelMesh.
        panelMesh.SetPropertyBlock(properyBlock, 0);
    }

    public void AddInput(string input)
    {
        // The click sound plays even when the press is then ignored.
        audioSource.PlayOneShot(buttonClickedSfx);

        if (displayingResult || accessWasGranted)
        {
            return;
        }

        if (input == @"enter")
        {
            CheckCombo();
            return;
        }

        // A full entry starts over: with combo "1234" and input "1234", pressing "5" leaves "5".
        if (CurrentInput != null && (CurrentInput.Length == MaxDigits))
        {
            CurrentInput = string.Empty;
        }

        CurrentInput += input;
        keypadDisplayText.text = GetVisualText(CurrentInput);
    }

    public void CheckCombo()
    {
        // The comparison is exact and ordinal; it runs even mid-display, but its result is then
        // dropped.
        var granted = CurrentInput == keypadCombo;   
        if (!displayingResult)
        {
            StartCoroutine(DisplayResultRoutine(granted));
        }
    }

    private IEnumerator DisplayResultRoutine(bool granted)
    {
        // This flag makes AddInput ignore presses and blocks a second routine until the wait ends.
        displayingResult = true;

        if (granted)
        {
            AccessGranted();
        } else
        {
            AccessDenied();
        }

        yield return new WaitForSeconds(displayResultTime);

        displayingResult = false;

        // On success the granted text and colour stay, and accessWasGranted keeps the pad locked.
        if (granted)
        {
            yield break;
        }

        // Clear input and set normal color
        ClearInput();
        properyBlock.SetVector(HASH_EMISSION, screenNormalColor * screenIntensity);
        panelMesh.SetPropertyBlock(properyBlock, 0);
    }

    private void AccessDenied()
    {
        keypadDisplayText.text = accessDeniedText;     
        onAccessDenied?.Invoke();

        properyBlock.SetVector(HASH_EMISSION, screenDeniedColor * screenIntensity);
        panelMesh.SetPropertyBlock(properyBlock, 0);
        audioSource.PlayOneShot(accessDeniedSfx);
    }

    private void ClearInput()
    {
        CurrentInput = string.Empty;
        keypadDisplayText.text = GetVisualText(CurrentInput);
    }

    private void AccessGranted()
    {
        accessWasGranted = true;

        keypadDisplayText.text = accessGrantedText;

        OnActivate?.Invoke();

        properyBlock.SetVector(HASH_EMISSION, screenGrantedColor * screenIntensity);
        panelMesh.SetPropertyBlock(properyBlock, 0);
        audioSource.PlayOneShot(accessGrantedSfx);
    }

    /// <summary>
    /// Subclasses can override this to change how the input appears on the display; the base
    /// version returns it unchanged.
    /// </summary>
    protected virtual string GetVisualText(string input)
    {
        return input;
    }

}
