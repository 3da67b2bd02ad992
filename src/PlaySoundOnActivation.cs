/*
 * Plays a sound when activated, and can also report that sound to the server's enemy hearing. In
 * client-only mode each machine plays the sound locally, and only a machine with an active server
 * reports the noise. Otherwise, calls on non-server machines do nothing. The server then either
 * sends an RPC with one shared pitch for the assigned clip, or sends an Audio3DMessage with the
 * networked clip id to ready clients.
 */
using Mirror;
using UnityEngine;

public class PlaySoundOnActivation : NetworkBehaviour, IActivatable
{
    [SerializeField] private AudioNetworkedClips networkedClip;

    [SerializeField] private Optional<AudioClip> useThisClipInstead;

    [SerializeField] private float minPitch = 1f;
    [SerializeField] private float pitchDeviation = 0f;

    /// <summary>
    /// Only affects the assigned-clip paths; the Audio3DMessage for networked clips carries no 2D
    /// flag.
    /// </summary>
    [SerializeField] private bool is2D = false;

    [SerializeField] private Optional<float> customDistance;

    /// <summary>
    /// When enabled, its value is sent with the position and forward direction to WorldServer as a
    /// noise from a player source.
    /// </summary>
    [SerializeField, Tooltip("Bunu yaratiklar duysun mu?")]
    private Optional<float> didMakeSound;

    [SerializeField] private bool clientOnly;

    private float distance => customDistance.Enabled ? customDistance.Value : 24f;

    public void Activate()
    {
        if (clientOnly)
        {
            if (useThisClipInstead.Enabled)
            {
                AudioPooling.UseVfx()
                    .PlaySound(transform.position, useThisClipInstead.Value, 1f, minPitch + (Random.value - Random.value) * pitchDeviation, distance, !is2D);
            }
            else
            {
                SoundManager.PlayClientside3DAudio(new Audio3DMessage(transform.position, (int)networkedClip, 1f,
                    minPitch + (Random.value - Random.value) * pitchDeviation, distance));
            }

            // In client-only mode every machine reaches this line, so the NetworkServer.active
            // check keeps clients from reporting the noise.
            if (NetworkServer.active && didMakeSound.Enabled)
            {
                EnemyHearableSoundData data = new(NoiseSource.PLAYER,
                    transform.position, transform.forward, didMakeSound.Value);
                WorldServer.IMadeSoundOnServer(in data);
            }

            return;
        }

        if (!isServer) return;

        if (useThisClipInstead.Enabled)
        {
            // The pitch is rolled once on the server and passed in the RPC, so every client plays
            // the same pitch.
            PlaySoundRpc(minPitch + (Random.value - Random.value) * pitchDeviation);
        }
        else
        {
            NetworkServer.SendToReady(new Audio3DMessage(transform.position, (int)networkedClip, 1f,
                minPitch + (Random.value - Random.value) * pitchDeviation, distance));
        }

        if (didMakeSound.Enabled)
        {
            EnemyHearableSoundData data = new(NoiseSource.PLAYER,
                transform.position, transform.forward, didMakeSound.Value);
            WorldServer.IMadeSoundOnServer(in data);
        }
    }

    [ClientRpc]
    private void PlaySoundRpc(float pitch)
    {
        AudioPooling.UseVfx()
            .PlaySound(transform.position, useThisClipInstead.Value, 1f, pitch, distance, !is2D);
    }
}
