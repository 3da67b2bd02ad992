/*
 * Serializable hint data pairing a localized string with keyboard and controller sprites.
 */
using System;
using UnityEngine;

[Serializable]
public class UIHint
{
    public LocalizedString str;
    public Sprite keyboardSprite;
    public Sprite controllerSprite;
}
