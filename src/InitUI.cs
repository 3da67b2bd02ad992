using System;
using System.Collections.Generic;
using DG.Tweening;
using Dissonance;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// The persistent UI of the Init scene, which outlives game scenes: fades, the loading screen,
/// popups, settings, UI sounds and voice comms. It also holds the game-wide assets that GameData
/// and FontManager read at boot, and runs long-lived coroutines for others.
/// </summary>
public class InitUI : StaticInstance<InitUI>
{
    [SerializeField] private DissonanceComms comms;

    public Camera blackSeeingCamera;
    public GameObject connectingLoadingObject;
    public GameObject waitingForOtherPlayersLoadingObject;

    [Header("Fade")]
    [SerializeField] private CanvasGroup fadeGroup;
    [SerializeField] private float fadeDuration = 0.25f;

    [Header("Loading")]
    [SerializeField] private GameObject loadingObject;
    [SerializeField] private Image loadingFill;

    [Header("Popups")]
    [SerializeField] private Popup popupPrefab;
    [SerializeField] private Transform popupParent;
    [SerializeField] private PopupScriptable[] popups;

    [Header("Settings")]
    [SerializeField] private GameObject settingsObject;

    [Header("Sounds")]
    [SerializeField] private AudioSource uiSource;
    [SerializeField] private AudioClip hoverClip;
    [SerializeField] private AudioClip clickClip;

    [Header("Game data")]
    public ItemScriptable[] items;
    public GameFontsPresetScriptable fontsPreset;
    public Texture2D defaultAvatar;
    public AudioMixer gameMixer;
    public AudioMixerGroup masterGroup;
    public AudioMixerGroup voiceChatNormal;
    public AudioMixerGroup voiceChatHighPitched;
    public AudioMixerGroup voiceChatLowPitched;

    /// <summary>
    /// The Init scene's InitUI, found even before its Awake has run, since SteamManager shows a
    /// popup and loads the game data from its own Awake.
    /// </summary>
    public static InitUI Current => Instance != null ? Instance : FindFirstObjectByType<InitUI>();

    public DissonanceComms Comms => comms;

    public bool IsSettingsOpen => settingsObject.activeSelf;

    protected override void Awake()
    {
        base.Awake();

        // The in-game UI asks for its fades through this hook.
        InGameUI.FadeInOut = Fade;
    }

    public static void PlayUISFX(AudioClip clip, float volume = 1f)
    {
        Instance.uiSource.PlayOneShot(clip, volume);
    }

    public static void StopAllUISFX()
    {
        Instance.uiSource.Stop();
    }

    public void PlayHoverSFX() => uiSource.PlayOneShot(hoverClip);

    public void PlayClickSFX() => uiSource.PlayOneShot(clickClip);

    /// <summary>
    /// Fades the black screen toward target (1 = black, 0 = clear) over the default fade time.
    /// </summary>
    public void Fade(float target) => FadeTo(target, fadeDuration);

    /// <summary>
    /// Fades to black over the given time; 0 turns it black at once.
    /// </summary>
    public void CustomFadeIn(float duration) => FadeTo(1f, duration);

    /// <summary>
    /// Fades from black to clear over the given time.
    /// </summary>
    public void CustomFadeOut(float duration) => FadeTo(0f, duration);

    private void FadeTo(float target, float duration)
    {
        fadeGroup.DOKill();
        if (duration <= 0f)
        {
            fadeGroup.alpha = target;
        }
        else
        {
            fadeGroup.DOFade(target, duration);
        }
    }

    public void StartLoading()
    {
        loadingFill.fillAmount = 0f;
        loadingObject.SetActive(true);
    }

    public void EndLoading()
    {
        loadingObject.SetActive(false);
    }

    public void UpdateLoadingFill(float progress)
    {
        loadingFill.fillAmount = progress;
    }

    public void OpenSettings_Btn()
    {
        settingsObject.SetActive(true);
    }

    public void CloseSettings_Btn()
    {
        settingsObject.SetActive(false);
    }

    /// <summary>
    /// The popups on screen, newest first: index 0 is the one in front, which Enter and Escape
    /// answer.
    /// </summary>
    public static class PopupManager
    {
        private static readonly List<Popup> shown = new List<Popup>();

        public static int GetPopupCount => shown.Count;

        public static Popup GetPopup(int index) => shown[index];

        /// <summary>
        /// Shows the popup described by the PopupScriptable of that id. A time above 0 answers it by
        /// itself after that many seconds, with Yes, or with No when noOnTimeout is set. The
        /// arguments fill the description's {0}, {1}, ...
        /// </summary>
        public static Popup ShowPopup(AllPopups popup, Action onYes = null, Action onNo = null, float time = -1f, bool noOnTimeout = false, params string[] args)
        {
            var ui = Current;
            var data = Array.Find(ui.popups, x => x.popup == popup);
            var shownPopup = Instantiate(ui.popupPrefab, ui.popupParent);
            shown.Insert(0, shownPopup);
            shownPopup.Show(data, onYes, onNo, time, noOnTimeout, args);
            return shownPopup;
        }

        internal static void Remove(Popup popup) => shown.Remove(popup);
    }
}
