using System;
using UnityEngine;

/// <summary>
/// Labels the elements of an array in the Inspector with the names of an enum, whose values
/// index the array. With matchEnumSize the array is kept at one element per enum name;
/// otherwise its length is left to the author.
/// </summary>
public class LabeledArrayAttribute : PropertyAttribute
{
    public readonly Type enumType;
    public readonly bool matchEnumSize;

    public LabeledArrayAttribute(Type enumType, bool matchEnumSize = true)
    {
        this.enumType = enumType;
        this.matchEnumSize = matchEnumSize;
    }
}
