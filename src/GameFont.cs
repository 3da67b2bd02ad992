/*
 * Pairs a language name with its TextMeshPro font and text alignment.
 */
using System;
using UnityEngine;

[Serializable]
public class GameFont
{
    public string langName;
    public TMPro.TMP_FontAsset font;
    public TMPro.HorizontalAlignmentOptions horizontalAlignment;
    
}
