/*
 * Draws one player's row in the pause menu: a truncated name, a voice volume control, and a kick
 * button. The kick button appears only to the host, and only while hovering over another player's
 * row. Initialize returns false and destroys the row when the player is null. Volume changes are
 * applied only while canSet is true. canSet records whether the player currently has a voice
 * playback; it is set at initialization and then updated through the OnPlaybackSpawnedOrDestroyed
 * event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using static InitUI;

public class EscapePlayerUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] TMP_Text nameText;

    [SerializeField] GameObject volumeObject;

    [SerializeField] GameObject kickButton;

    PlayerController observingPlayer;

    bool canSet = false;

    public bool Initialize(PlayerController player)
    {
        kickButton.SetActive(false);
        if (player == null)
        {
            Debug.LogWarning("escde gosterilecek oyuncu oyunda degil, destroylaniyor!");
            Destroy(gameObject);
            return false;
        }

        // A player's own row gets no volume control.
        if (player.IsMine)
        {
            volumeObject.SetActive(false);
        }

        player.OnPlaybackSpawnedOrDestroyed += Player_OnPlaybackSpawnedOrDestroyed;
        // A playback that spawned before this row was made raises no event for it.
        canSet = player.playback != null;

        // Names are cut to 13 characters to fit the row.
        nameText.text = MathUtils.Truncate(player.PlayerData.username, 13);
        observingPlayer = player;
        return true;
    }

    private void OnDestroy()
    {
        if(observingPlayer != null)
        {
            // Detaching here stops the player's event from calling into a destroyed row.
            observingPlayer.OnPlaybackSpawnedOrDestroyed -= Player_OnPlaybackSpawnedOrDestroyed;
        }
    }

    public void OnChangeVolume(float volume)
    {
        // Slider changes made while no playback exists are dropped, not stored for later.
        if(!canSet)
        {
            return;
        }
        observingPlayer.VoicechatVolume = volume;
    }

    public void OnKickPressed_Btn()
    {
        if(observingPlayer == null)
        {
            return;
        }
        // The kick runs only after confirmation, and it reads observingPlayer's connection when
        // the callback fires; the popup also receives the username.
        PopupManager.ShowPopup(AllPopups.SureYouWantToKick, () =>
        {
            MultiplayerNetworkManager.KickPlayer(observingPlayer.connectionToClient);
        }, null, -1, false, observingPlayer.PlayerData.username);
    }

    private void Player_OnPlaybackSpawnedOrDestroyed(Dissonance.Audio.Playback.VoicePlayback obj)
    {
        // A null playback means it was destroyed, which blocks volume changes again.
        canSet = obj != null;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(observingPlayer != null)
        {
            // Shown only on the host and never on the host's own row.
            kickButton.SetActive(Mirror.NetworkServer.active && !observingPlayer.IsMine);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        kickButton.SetActive(false);
    }

}
