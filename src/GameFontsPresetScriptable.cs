/*
 * Asset listing the game's fonts and which one is the default.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Telvivan/New Fonts Preset")]
public class GameFontsPresetScriptable : ScriptableObject
{
    public GameFont[] fonts;
    public GameFont defaultFont;
}
