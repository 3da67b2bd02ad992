using Steamworks;
using TMPro;
using UnityEngine;

/// <summary>
/// A row of the main menu's public lobby list: the lobby's name and how full it is.
/// </summary>
public class JoinablePublicLobbyUI : MonoBehaviour
{
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text membersText;

    private CSteamID lobby;

    public void Initialize(CSteamID lobby, string name, int members, int limit)
    {
        this.lobby = lobby;
        nameText.text = name;
        membersText.text = $"{members}/{limit}";
    }

    public void Join_Btn()
    {
        StaticInstance<MainMenuManager>.Instance.JoinLobby(lobby);
    }
}
