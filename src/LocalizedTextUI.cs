using TMPro;
using UnityEngine;

/// <summary>
/// An easy to use script for localizing text objects, will automatically subscribe to <see cref="LocalizationSystem.OnLocalizationChanged"/> and usually
/// not need any code to work
/// </summary>
public class LocalizedTextUI : MonoBehaviour
{
    [SerializeField] protected LocalizedString keyword;
    [SerializeField] protected bool workOnStart = true;

    private TMP_Text _text = null;
    protected TMP_Text text {
        get {
            if (_text == null)
            {
                _text = GetComponent<TMP_Text>();
            }
            return _text;
        }
    }

    /// <summary>
    /// The subscription can render the text right away, so the existing text is saved first and
    /// restored when workOnStart is false.
    /// </summary>
    private void OnEnable()
    {
        var previosText = text.text;
        LocalizationSystem.OnLocalizationChanged.SubscribeToEvent(OnLocalizationChanged);

        if (!workOnStart)
        {
            text.text = previosText;
        }
    }

    private void OnDisable()
    {
        LocalizationSystem.OnLocalizationChanged.UnsubscribeToEvent(OnLocalizationChanged);
    }

    private void OnLocalizationChanged((string, Localization) lang)
    {
        UpdateText(lang.Item1, lang.Item2);
    }

    /// <summary>
    /// Call this method to update the content of the text
    /// </summary>
    public void UpdateText()
    {
        UpdateText(LocalizationSystem.CurrentLocalizationName, LocalizationSystem.CurrentLocalization);
    }

    public void UpdateText(LocalizedString key)
    {
        keyword = key;
        UpdateText(LocalizationSystem.CurrentLocalizationName, LocalizationSystem.CurrentLocalization);
    }

    public virtual void UpdateText(string langName, Localization lang)
    {
        FontManager.ApplyGameFontToCurrent(text);
        text.text = lang.Localize(keyword);
    }

    /// <summary>
    /// Sets the key and args of the text and arguments
    /// </summary>
    public void SetKeyword(LocalizedString keyword, string[] args)
    {
        this.keyword = keyword;
        SetArguments(args);
    }

    /// <summary>
    /// Writes into the keyword's existing array, so args must not be longer than that array.
    /// </summary>
    public void SetArguments(string[] args)
    {
        for (var i = 0; i < args.Length; i++)
        {
            keyword.FormattedTexts[i] = args[i];
        }
    }

    public virtual void ClearText()
    {
        keyword = (LocalizedString)string.Empty;
        text.text = string.Empty;
    }
}
