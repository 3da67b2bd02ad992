using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Keeps a pool of AudioVfx objects under this object and hands out a free one, creating more when
/// all are busy.
/// </summary>
public class AudioPooling : MonoBehaviour
{
    private static AudioPooling instance;

    private readonly List<AudioVfx> pool = new List<AudioVfx>();

    /// <summary>
    /// Mixer group every pooled source plays through.
    /// </summary>
    public virtual AudioMixerGroup Group => null;

    protected virtual void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Takes a free pooled sound; it goes back to the pool when its one-shot ends, when StopUsing is
    /// called, or when its object is deactivated.
    /// </summary>
    public static AudioVfx UseVfx()
    {
        return instance.Take();
    }

    private AudioVfx Take()
    {
        AudioVfx vfx = pool.Find(x => !x.gameObject.activeSelf);
        if (vfx == null)
        {
            var go = new GameObject("AudioVfx " + pool.Count);
            go.transform.SetParent(transform);
            vfx = go.AddComponent<AudioVfx>();
            vfx.source = go.AddComponent<AudioSource>();
            vfx.source.playOnAwake = false;
            pool.Add(vfx);
        }

        vfx.gameObject.SetActive(true);
        vfx.source.outputAudioMixerGroup = Group;
        return vfx;
    }
}
