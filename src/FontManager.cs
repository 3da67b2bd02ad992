using System;
using TMPro;

/// <summary>
/// Picks the font of the current language from the fonts preset and applies it to texts.
/// </summary>
public static class FontManager
{
    private static GameFontsPresetScriptable preset;
    private static GameFont current;

    /// <summary>
    /// Reads the fonts preset from the Init scene and selects the current language's font.
    /// </summary>
    public static void Load()
    {
        preset = InitUI.Current.fontsPreset;
        OnLocalizationChanged();
    }

    /// <summary>
    /// Selects the font whose langName is the current language, else the preset's default. Does
    /// nothing before Load, since a language can be set before the fonts are loaded.
    /// </summary>
    public static void OnLocalizationChanged()
    {
        if (preset == null)
        {
            return;
        }

        current = Array.Find(preset.fonts, x => x.langName == LocalizationSystem.CurrentLocalizationName) ?? preset.defaultFont;
    }

    /// <summary>
    /// Gives each text the current language's font, and its alignment when the font sets one.
    /// </summary>
    public static void ApplyGameFontToCurrent(params TMP_Text[] texts)
    {
        if (current == null)
        {
            return;
        }

        foreach (var text in texts)
        {
            text.font = current.font;
            if (current.horizontalAlignment != 0)
            {
                text.horizontalAlignment = current.horizontalAlignment;
            }
        }
    }
}
