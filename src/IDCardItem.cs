/*
 * Fills in an ID card from the slot's data byte, which is read as a player index. The matching
 * player's avatar, username and Steam ID are shown, or all three are cleared when no player has
 * that index.
 */
using Steamworks;
using TMPro;
using UnityEngine;

public class IDCardItem : HandItem
{
    [SerializeField] private MeshRenderer avatarRenderer;
    [SerializeField] private TMP_Text usernameText;
    [SerializeField] private TMP_Text employeeIdText;

    private MaterialPropertyBlock block;

    public override void InitializeBasic(PlayerAnimator anims)
    {
        base.InitializeBasic(anims);

        // The block must exist before OnDataChanged runs; it sets the avatar texture on this
        // renderer without creating a material instance.
        block = new MaterialPropertyBlock();
    }

    public override void OnDataChanged(byte data)
    {
        base.OnDataChanged(data);

        PlayerController plyFound = null;
        foreach (var _ply in PlayerController.AllPlayers)
        {
            // Only indexes 0 to 255 can match, since data is a byte.
            if (_ply.playerIndex == data)
            {
                plyFound = _ply;
                break;
            }
        }

        if (plyFound == null)
        {
            avatarRenderer.enabled = false;
            usernameText.text = string.Empty;
            employeeIdText.text = string.Empty;
            return;
        }

        var texture =(App.GetAvatarMayBeUnknown((CSteamID)plyFound.PlayerData.steamId));

        block.SetTexture("_BaseColorMap", texture);
        avatarRenderer.SetPropertyBlock(block);
        avatarRenderer.enabled = true;

        usernameText.text = plyFound.PlayerData.username;
        employeeIdText.text = plyFound.PlayerData.steamId.ToString();
    }
}
