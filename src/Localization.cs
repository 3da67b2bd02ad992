/*
 * Looks up localized text by key and fills numbered placeholders from the given arguments. A
 * missing key yields an empty string; too few arguments or a format error yield the raw text
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

[System.Serializable]
public class Localization
{
    public Dictionary<string, string> lang;

    public string Localize(LocalizedString str)
    {
        return Localize(str.Key, str.FormattedTexts);
    }

    public string Localize(string key, params string[] format)
    {
        if (!lang.ContainsKey(key))
        {
            return string.Empty;
        }

        if (format.Length != 0)
        {
            // Matches placeholders such as {0} or {1:N2} that are not escaped by doubled braces,
            // capturing the index number.
            MatchCollection matches = Regex.Matches(lang[key], @"(?<!\{)\{([0-9]+).*?\}(?!})");
            if (matches.Count != 0)
            {
                // The highest index plus one is the argument count needed, e.g. "{0} of {2}" needs
                // 3; with only 2 arguments the raw text is returned.
                int maximunFormatKey = matches.Cast<Match>().Max(m => int.Parse(m.Groups[1].Value)) + 1;
                if (format.Length < maximunFormatKey)
                {
                    return lang[key];
                }
            }
        }

        // Also covers calls without arguments: text holding "{0}" throws here and is returned raw.
        try
        {
            return string.Format(lang[key], format);
        }
        catch (System.FormatException)
        {
            return lang[key];
        }
    }
}
