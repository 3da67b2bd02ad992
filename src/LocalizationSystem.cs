/*
 * Loads language tables from JSON files named after each language in a lang folder beside the data
 * folder, keeps the current one, and tells listeners when it changes. SetLanguage reads a file
 * and, on success, stores the table, updates fonts and raises OnLocalizationChanged; the next and
 * previous helpers cycle through a cached list of file names. Reading the current table before any
 * language is set falls back to english and creates an empty english file if none exists. Writing
 * serializes a table back to its file.
 */
#nullable enable

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// This class handles what language game is written in, as well as it's texts!
/// </summary>
public static class LocalizationSystem
{
    #region Fields

    /// <summary>
    /// The getter counts a language as loaded only when Enabled is set.
    /// </summary>
    static Optional<Localization> currentLocalization;

    /// <summary>
    /// The language which you are currently playing in.
    /// </summary>
    public static string CurrentLocalizationName {
        get; private set;
    }

    /// <summary>
    /// The language which you are currently playing in.
    /// </summary>
    public static Localization CurrentLocalization
    {
        // The fallback table is not stored, so every read before a successful SetLanguage repeats
        // the warning and the file read; it can return null if reading fails.
        get
        {
            if (currentLocalization.Enabled)
            {
                return currentLocalization.Value;
            }
            else
            {
                Debug.LogWarning("Default olan dil ingilizceye donuluyor!");
                CurrentLocalizationName = "english";
                return GetLanguage(CurrentLocalizationName, GetLanguagePathByName(CurrentLocalizationName), true);
            }
        }
        // Fonts are switched before the event fires, so listeners already see the new font.
        private set {
            currentLocalization.Value = value;
            FontManager.OnLocalizationChanged();
            OnLocalizationChanged.Invoke();
        }
    }
    #endregion

    #region Events
    /// <summary>
    /// Event raised when the language changes by <see cref="SetLanguage(string)"/>, provides new language name and new localization
    /// </summary>
    public static InstantEvent<(string langName, Localization lang)> OnLocalizationChanged = new(() => currentLocalization.Enabled, () => (CurrentLocalizationName, currentLocalization.Value), true);
    #endregion

    /// <summary>
    /// Will change the language that's used when localizing
    /// </summary>
    /// <param name="language"></param>
    /// <returns>True, if the language is found</returns>
    public static bool SetLanguage(string languageName)
    {
        // Building the path also creates the lang folder if it is missing.
        string finalPath = GetLanguagePathByName(languageName);
        try
        {
            // A missing file gives null and false rather than a new file. An exception from a
            // listener is caught and reported as false after the switch has already taken place.
            var value = GetLanguage(languageName, finalPath, false);
            if (value != null)
            {
                CurrentLocalizationName = languageName;
                CurrentLocalization = value;
                if (Application.isPlaying)
                {
                    DebugUtils.LogColored("Dil " + languageName + " yapiliyor!", Color.red);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// With createIfDontExist, a missing file is replaced by a newly written empty table, which is
    /// returned. Any read or parse error gives null.
    /// </summary>
    public static Localization? GetLanguage(string name, string finalPath, bool createIfDontExist)
    {
        try
        {
            if (createIfDontExist)
            {
                if (!File.Exists(finalPath))
                {
                    var l = new Localization()
                    {
                        lang = new Dictionary<string, string>()
                    };
                    WriteLocalization(l, name);
                    return l;
                }
            }

            return JsonConvert.DeserializeObject<Localization>(File.ReadAllText(Path.GetFullPath(finalPath)));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Will change the language that's used when localizing and if not found defaults to english!
    /// </summary>
    /// <param name="language"></param>
    public static bool TrySetLanguage(string language)
    {
        // Returns false only if english also fails to load.
        if (!SetLanguage(language))
        {
            Debug.LogWarning($"Belirtilen {language} dili bulunamadi, ingilizceye donuluyor.");
            return SetLanguage("english");
        }
        return true;
    }

    public static bool SetNextLanguage()
    {
        var findAllLangs = GetLanguageNames();
        // A current name missing from the list gives index -1, so next moves to index 0;
        // MathUtils.Mod wraps the index, so the last entry moves to the first.
        return SetLanguageByIndex(MathUtils.Mod(GetIndexOfLanguage(CurrentLocalizationName, findAllLangs) + 1, findAllLangs.Length), findAllLangs);
    }

    public static bool SetPreviousLanguage()
    {
        var findAllLangs = GetLanguageNames();
        return SetLanguageByIndex(MathUtils.Mod(GetIndexOfLanguage(CurrentLocalizationName, findAllLangs) - 1, findAllLangs.Length), findAllLangs);
    }

    private static int GetIndexOfLanguage(string language, string[] languageNames)
    {
        for (var i = 0; i < languageNames.Length; i++)
        {
            if (languageNames[i] == language)
            {
                return i;
            }
        }
        return -1;
    }


    private static bool SetLanguageByIndex(int index, string[] languageNames)
    {
        return SetLanguage(languageNames[index]);
    }

    /// <summary>
    /// Each language maps to one file, for example english maps to lang/english.json.
    /// </summary>
    public static string GetLanguagePathByName(string languageName)
    {
        var langDir = Path.Combine(App.GetExecutablePath(), "lang");
        if (!Directory.Exists(langDir))
        {
            Directory.CreateDirectory(langDir);
        }
        return Path.GetFullPath(Path.Combine(langDir, languageName + ".json"));
    }
    private static string[]? lastFoundLanguageNames = null;

    /// <summary>
    /// The scan runs once and is cached, so files added later are not listed.
    /// </summary>
    public static string[] GetLanguageNames()
    {
        if (lastFoundLanguageNames != null)
        {
            return lastFoundLanguageNames;
        }

        // The trailing separator makes the substring below remove the folder and its separator
        // together.
        var executionDirectory = Path.GetFullPath(Path.Combine(App.GetExecutablePath(), "lang") + "/");
        var langFiles = Directory.GetFiles(executionDirectory, "*.json", SearchOption.TopDirectoryOnly);
        Debug.Log($"{executionDirectory} {langFiles.Length} tane sonuc");
        var foundLanguageNames = new List<string>();
        for (var i = 0; i < langFiles.Length; i++)
        {
            var relativeLangPath = langFiles[i].Substring(executionDirectory.Length).Replace('\\', '/');
            Debug.Log(relativeLangPath);
            var split = relativeLangPath.Split('/', StringSplitOptions.None);
            var langPath = string.Join("/", split);
            // For example, english.json becomes english.
            langPath = langPath.Substring(0, langPath.Length - 5); // remove the .json
            Debug.Log(langPath);
            foundLanguageNames.Add(langPath);
        }

        lastFoundLanguageNames = foundLanguageNames.ToArray();
        return lastFoundLanguageNames;
    }

    public static void WriteToCurrentLocalization()
    {
        // Goes through the CurrentLocalization getter, so with no language set it writes the
        // english fallback.
        WriteLocalization(CurrentLocalization, CurrentLocalizationName);
    }

    /// <summary>
    /// Overwrites any existing file with indented JSON.
    /// </summary>
    public static void WriteLocalization(Localization localization, string name)
    {
        var str = JsonConvert.SerializeObject(localization, Formatting.Indented);
        var finalpath = GetLanguagePathByName(name);
        Debug.Log(name + " adlı dil " + finalpath + " lokasyonuna yaziliyor!");
        File.WriteAllText(finalpath, str);
    }
}
