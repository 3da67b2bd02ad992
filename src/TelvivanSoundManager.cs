/*
 * Sound manager backed by a SoundDataScriptable asset. It serves networked clips by enum index,
 * plays item sounds on a player's item source, and plays footstep, fart and airhorn sounds on
 * given sources. Physics impacts play through the pooled audio players. While a Mirror client
 * runs, it registers a handler for Audio3DMessage and removes it when the client stops or this
 * object is destroyed. Impact sounds are rate-limited per body type through a static timestamp
 * array.
 */
using Mirror;
using UnityEngine;

public class TelvivanSoundManager : SoundManager
{
    public static TelvivanSoundManager SM => SoundManager.As<TelvivanSoundManager>();
    [SerializeField] SoundDataScriptable soundData;
    public SoundDataScriptable SoundData => soundData;

    private const float INTERVALS_BETWEEN_PHYISCS_SFX = 0.1f;

    public AudioClip GetNetworkedClip(AudioNetworkedClips clipType)
    {
        // The enum value indexes networkedClips directly, so the array order must match
        // AudioNetworkedClips.
        return soundData.networkedClips[(int)clipType];
    }

    protected override AudioClip[] NetworkedClips => soundData.networkedClips;

    protected override void Awake()
    {
        base.Awake();

        MultiplayerNetworkManager.OnClientStart.SubscribeToEvent(OnClientStart);
        MultiplayerNetworkManager.OnClientStop += OnClientStop;
    }

    private void OnDestroy()
    {
        MultiplayerNetworkManager.OnClientStart.UnsubscribeToEvent(OnClientStart);
        MultiplayerNetworkManager.OnClientStop -= OnClientStop;
        // This unregisters the handler even if the client is still running when the manager goes
        // away.
        OnClientStop();
    }

    private void OnClientStart()
    {
        NetworkClient.RegisterHandler<Audio3DMessage>(OnAudioMessageReceived);
    }

    private void OnClientStop()
    {
        NetworkClient.UnregisterHandler<Audio3DMessage>();
    }

    /// <summary>
    /// There is one slot per PhysicsBodyType value, sized from the enum's value count. Indexing by
    /// (int)bodyType requires the values to run from 0 without gaps.
    /// </summary>
    public static readonly float[] lastPhysicsBodyPlayTime = new float[System.Enum.GetValues(typeof(PhysicsBodyType)).Length];

    public void PlayPickupSound(PlayerController player, Optional<AudioClip> sound)
    {
        player.itemSource.volume = 1f;
        player.itemSource.pitch = 1f;
        // An enabled Optional clip overrides the default. Volume and pitch are reset first so
        // settings from earlier plays on the shared item source do not carry over.
        player.itemSource.PlayOneShot(sound.Enabled ? sound.Value : soundData.defaultPickupSound);
    }

    public void PlayDropSound(PlayerController player, Optional<AudioClip> sound)
    {
        player.itemSource.volume = 1f;
        player.itemSource.pitch = 1f;
        player.itemSource.PlayOneShot(sound.Enabled ? sound.Value : soundData.defaultDropSound);
    }

    public void PlayEquipSound(PlayerController player, Optional<AudioClip> sound)
    {
        player.itemSource.volume = 1f;
        player.itemSource.pitch = 1f;
        player.itemSource.PlayOneShot(sound.Enabled ? sound.Value : soundData.defaultEquipSound);
    }

    public void PlayFartSound(AudioSource source, float pitch)
    {
        soundData.fart.PlayOneShot(source, 1f, pitch);
    }

    public void PlayStepSound(AudioSource source, SurfaceType surfaceType)
    {
        // surfaceType indexes footstepSounds. Pitch varies in [0.9, 1.1]; for example, a random
        // value of 0.5 gives 1.0.
        soundData.footstepSounds[(int)surfaceType].PlayOneShot(source, 1, 0.9f + Random.value * 0.2f);
    }

    public void PlayAirhornSound(AudioSource source, float volume, float pitch)
    {
        SoundManager.PlayOneShotViaSource(source, soundData.airhornSound, volume, pitch, 24);
    }

    public void OnPhyiscsImpact(PhysicsBodyType bodyType, Vector3 pos, float volume = 1, float pitch = 1, float maxDistance = 24)
    {
        // For example, with the last play of this body type at 3.00 s, an impact at 3.05 s is
        // dropped (0.05 < 0.1), while one at 3.12 s plays.
        if (Time.time - lastPhysicsBodyPlayTime[(int)bodyType] < INTERVALS_BETWEEN_PHYISCS_SFX)
        {
            return;
        }

        AudioPooling.UseVfx().PlaySound(pos, soundData.physicsSounds[(int)bodyType].GetClip(), volume, pitch, maxDistance, true);

        // The timestamp updates only when a sound plays, so dropped impacts do not extend the
        // quiet window.
        lastPhysicsBodyPlayTime[(int)bodyType] = Time.time;
    }
}
