/*
 * Shows one player's name, Steam avatar and a talking indicator, and keeps the row visible only
 * while that player's health is zero or below. Initialize must run before the first Update,
 * because Update reads the observed player without a null check.
 */
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DeadPlayerVoiceUI : MonoBehaviour
{
    [SerializeField] TMP_Text usernameText;
    [SerializeField] RawImage avatarRawImage;

    [SerializeField] GameObject talkingObject;


    PlayerController observingPlayer;

    public void Initialize(PlayerController player)
    {
        usernameText.text = player.PlayerData.username;
        avatarRawImage.texture = App.GetAvatarMayBeUnknown((CSteamID)player.PlayerData.steamId);
        observingPlayer = player;

        player.OnHealthChanged_C.SubscribeToEvent(OnHealthChanged);
    }

    private void OnDestroy()
    {
        // The unsubscribe is wrapped in Try because the observed player may never have been set or
        // may already be gone.
        TryUtils.Try(() => { observingPlayer.OnHealthChanged_C.UnsubscribeToEvent(OnHealthChanged); });
    }

    void OnHealthChanged(int health)
    {
        gameObject.SetActive(health <= 0);
    }

    void Update()
    {
        // Without a voice playback, the indicator falls back to the player's broadcast voice
        // activation.
        if(observingPlayer.playback == null)
        {
            talkingObject.SetActive(observingPlayer.broadcast.IsVoiceActivated);
            return;
        }
        talkingObject.SetActive(observingPlayer.playback.IsSpeaking);
    }
}
