using UnityEngine;

/// <summary>
/// One pooled sound source; active while in use, inactive while free in the pool.
/// </summary>
public class AudioVfx : MonoBehaviour
{
    private static AudioClip lastClip;
    private static float lastClipTime = -1f;
    private static AudioSource lastClipSource;

    internal AudioSource source;
    private float releaseTime;

    /// <summary>
    /// Plays the clip once at the position; sourceBlend is the distance it is heard up to, and a
    /// 2-D sound (is3D false) is heard everywhere. The same clip started again in the same frame is
    /// not doubled unless ignoreRepeat is set: the first source is returned instead.
    /// </summary>
    public AudioSource PlaySound(Vector3 position, AudioClip clip, float volume = 1f, float speedMod = 1f, float sourceBlend = 24f, bool is3D = true, bool ignoreRepeat = false)
    {
        if (!ignoreRepeat && clip == lastClip && Time.time == lastClipTime && lastClipSource != null)
        {
            StopUsing();
            return lastClipSource;
        }

        Setup(position, clip, volume, speedMod, sourceBlend, is3D, false);
        source.Play();
        // Returned to the pool once the clip has played through at this pitch.
        releaseTime = Time.time + (clip != null ? clip.length / Mathf.Max(Mathf.Abs(speedMod), 0.01f) : 0f);

        lastClip = clip;
        lastClipTime = Time.time;
        lastClipSource = source;
        return source;
    }

    /// <summary>
    /// Plays the clip looping until the caller stops it: StopUsing, or deactivating the source's
    /// object, gives it back to the pool.
    /// </summary>
    public AudioSource PlaySoundLoop(Vector3 position, AudioClip clip, float volume, float speedMod, float sourceBlend, bool is3D)
    {
        Setup(position, clip, volume, speedMod, sourceBlend, is3D, true);
        source.Play();
        return source;
    }

    public void StopUsing()
    {
        source.Stop();
        gameObject.SetActive(false);
    }

    private void Setup(Vector3 position, AudioClip clip, float volume, float speedMod, float sourceBlend, bool is3D, bool loop)
    {
        transform.position = position;
        source.clip = clip;
        source.volume = volume;
        source.pitch = speedMod;
        source.maxDistance = sourceBlend;
        source.spatialBlend = is3D ? 1f : 0f;
        source.loop = loop;
    }

    private void Update()
    {
        if (!source.loop && Time.time >= releaseTime)
        {
            StopUsing();
        }
    }
}
