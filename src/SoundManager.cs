using UnityEngine;

/// <summary>
/// Base of the scene's sound manager: plays the networked clips that Audio3DMessages name.
/// </summary>
public abstract class SoundManager : MonoBehaviour
{
    private static SoundManager instance;

    /// <summary>
    /// The current sound manager as its concrete type.
    /// </summary>
    public static T As<T>() where T : SoundManager => instance as T;

    /// <summary>
    /// Indexed by Audio3DMessage.index.
    /// </summary>
    protected abstract AudioClip[] NetworkedClips { get; }

    protected virtual void Awake()
    {
        instance = this;
    }

    protected void OnAudioMessageReceived(Audio3DMessage msg)
    {
        PlayClientside3DAudio(msg);
    }

    /// <summary>
    /// Plays the message's clip locally through the audio pool, without sending anything.
    /// </summary>
    public static void PlayClientside3DAudio(Audio3DMessage msg)
    {
        AudioPooling.UseVfx().PlaySound(msg.pos, instance.NetworkedClips[msg.index], msg.volume, msg.pitch, msg.maxDistance, true);
    }

    public static void PlayOneShotViaSource(AudioSource source, AudioClip clip, float volume, float pitch, float maxDistance = 24f)
    {
        source.pitch = pitch;
        source.maxDistance = maxDistance;
        source.PlayOneShot(clip, volume);
    }
}
