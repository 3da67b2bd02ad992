using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the main menu's friends list: a friend playing in a lobby that can be joined.
/// </summary>
public class JoinableFriendUI : MonoBehaviour
{
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private RawImage avatarImage;

    private CSteamID lobby;

    public void Initialize(CSteamID lobby, string personaName, Texture2D avatar)
    {
        this.lobby = lobby;
        nameText.text = personaName;
        avatarImage.texture = avatar;
    }

    public void Join_Btn()
    {
        StaticInstance<MainMenuManager>.Instance.JoinLobby(lobby);
    }
}
