using System;
using UnityEngine;

/// <summary>
/// A set of interchangeable clips; each play picks a random one, avoiding the one played last.
/// </summary>
[Serializable]
public struct AudioClipMultiple
{
    public AudioClip[] clips;

    private int lastPlayedIndex;

    public AudioClip GetClip()
    {
        if (clips == null || clips.Length == 0)
        {
            return null;
        }

        int index = UnityEngine.Random.Range(0, clips.Length);
        // With more than one clip the last one is skipped by stepping past it.
        if (clips.Length > 1 && index == lastPlayedIndex)
        {
            index = (index + UnityEngine.Random.Range(1, clips.Length)) % clips.Length;
        }

        lastPlayedIndex = index;
        return clips[index];
    }

    /// <summary>
    /// Picks a random clip as the last played one, so copies of the same set start differently.
    /// </summary>
    public void ShuffleLastPlayedClip()
    {
        lastPlayedIndex = clips == null || clips.Length == 0 ? 0 : UnityEngine.Random.Range(0, clips.Length);
    }

    public void PlayOneShot(AudioSource source, float volume = 1f, float pitch = 1f)
    {
        source.pitch = pitch;
        source.PlayOneShot(GetClip(), volume);
    }

    public void Play(AudioSource source, float volume, float pitch)
    {
        source.clip = GetClip();
        source.volume = volume;
        source.pitch = pitch;
        source.Play();
    }
}
