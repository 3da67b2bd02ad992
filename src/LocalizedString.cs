using System;

using UnityEngine;

/// <summary>
/// Contains a key of text and optial arguments that'll formated with {i}
/// </summary>
[Serializable]
public struct LocalizedString
{
    [SerializeField] private string[] formattedTexts;

    [SerializeField] private string key;

    public readonly string Key => key;
    public readonly string[] FormattedTexts => formattedTexts;

    /// <summary>
    /// Creates a new <see cref="LocalizedString"/> with a key that has no internal arguments.
    /// </summary>
    /// <param name="key"></param>
    public static implicit operator LocalizedString(string key) => new(key);

    /// <summary>
    /// Out-of-range indexes are logged and ignored. The array is shared by reference, so the write
    /// is visible even though the method is readonly.
    /// </summary>
    public readonly void SetFormat(int index, string text)
    {
        if (index >= formattedTexts.Length)
        {
            DebugUtils.LogColoredWarning($"{index}.index bulunamadi!");
            return;
        }

        formattedTexts[index] = text;
    }

    /// <summary>
    /// Creates a new <see cref="LocalizedString"/> with a key that has no internal arguments.
    /// </summary>
    public LocalizedString(string key)
    {
        this.key = key;
        // Always use a non-null array so that Localize and SetFormat can index it without null
        // checks.
        formattedTexts = new string[0];
    }

    /// <summary>
    /// Creates a new <see cref="LocalizedString"/> with a key and some internal arguments.
    /// </summary>
    public LocalizedString(string key, params string[] args)
    {
        this.key = key;
        formattedTexts = args;
    }

    public readonly string SimpleLocalize()
    {
        return LocalizationSystem.CurrentLocalization.Localize(key, formattedTexts);
    }
}
