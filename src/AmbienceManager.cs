/*
 * Plays one music clip at a time on a single AudioSource, chosen from a serialized set of named
 * layers that callers switch on and off. Activating or deactivating a layer updates the requested
 * set and, unless told not to, runs MusicThink, which picks the highest-priority eligible layer
 * and hands it to SetAsActiveLayer. That method restarts a coroutine that fades the current clip
 * out, applies the new layer's clip, loop flag, volume and fade time, fades in, and for a
 * non-looping clip marks the layer done near its end and thinks again. Loudness is made up of
 * independent factors in VolumeMultiple, one set by each game event subscribed in Awake, one per
 * layer and one for fading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// Manages the ambience music, which has multiple layers, which can be activated and deactivated on demand
/// </summary>
public class AmbienceManager : StaticInstance<AmbienceManager>
{
    /// <summary>
    /// Inspector-configured description of one layer; done and playedOnce are runtime flags that
    /// MusicThink reads to skip finished non-looping layers, and nothing in this class clears them.
    /// </summary>
    [Serializable]
    public class MusicLayer
    {
        public string layerName;

        [Tooltip("buyuk olan daha oncelikli")]
        // higher is stronger!
        public int priority;
        public AudioClip musicClip;

        /// <summary>
        /// This track should be played even after it has already been finished
        /// </summary>
        public bool loop;
        [Range(0, 1)]
        public float volume = 1;
        /// <summary>
        /// When set, SetAsActiveLayer unregisters every index in modifierIndexes while this layer
        /// is applied; otherwise each of those indices is set back to 1.
        /// </summary>
        public bool notEffectedByModifiers;
        /// <summary>
        /// When enabled, the value replaces fadeTime for fading this layer in, and also for fading
        /// it out later, because activeFadeTime keeps it until the next layer is applied.
        /// </summary>
        public Optional<float> customFade;

        /// <summary>
        /// Whether or not this layer may replace a current layer that is still playing
        /// </summary>
        public bool dontCareAboutLoops;
        [Space]
        public bool done;
        public bool playedOnce;
    }

    #region Fields

    [SerializeField] private float fadeTime = 2;
    [SerializeField] private MusicLayer[] layers;
    [SerializeField] private AudioSource source;
    [SerializeField] private VolumeMultiple volumeMultiple;
    [SerializeField] private VolumeMultiplier multiplier;
    /// <summary>
    /// Indices returned by RegisterVolumeSetter in Awake; each holds one independent volume factor,
    /// and all start at 1.
    /// </summary>
    private int aliveStatusVolumeIndex;
    private int dexterComingStateIndex;
    private int dexterPresenceWeightIndex;
    private int layerMultiplierIndex;

    public VolumeMultiple VolumeMultiple { get => volumeMultiple; }

    /// <summary>
    /// Refreshed by UpdateExceptionModifiers whenever VolumeMultiple gains or loses a modifier,
    /// from GetIndexes given this manager's own indices.
    /// </summary>
    [Space, SerializeField] private int[] modifierIndexes;
    #endregion


    #region Variables
    /// <summary>
    /// Fade duration in seconds used by both fade loops; it starts as fadeTime and is replaced per
    /// layer in SetAsActiveLayer.
    /// </summary>
    private float activeFadeTime;

    /// <summary>
    /// A set, so activating a layer twice changes nothing and MusicThink runs only when membership
    /// actually changes.
    /// </summary>
    private readonly HashSet<MusicLayer> activatedLayers = new();
    /// <summary>
    /// Set before the fade-out finishes, so MusicThink sees the new choice at once; null means
    /// nothing should be playing.
    /// </summary>
    private MusicLayer currentLayer;
    #endregion

    /// <summary>
    /// The four setters are registered in a fixed order at volume 1, so the music starts at full
    /// level; the static events subscribed here are removed again in OnDestroy.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        activeFadeTime = fadeTime;
        aliveStatusVolumeIndex = volumeMultiple.RegisterVolumeSetter(1);
        dexterComingStateIndex = volumeMultiple.RegisterVolumeSetter(1);
        dexterPresenceWeightIndex = volumeMultiple.RegisterVolumeSetter(1);
        layerMultiplierIndex = volumeMultiple.RegisterVolumeSetter(1);

        volumeMultiple.OnModifierAdded += UpdateExceptionModifiers;
        volumeMultiple.OnModifierRemoved += UpdateExceptionModifiers;

        PlayerController.OnPlayerDied += PlayerController_OnPlayerDied;
        PlayerController.OnPlayerRespawned += PlayerController_OnPlayerRespwaned;
        DexterVision.OnDexterComingStateChange += DexterVision_OnDexterComingStateChange;
        DexterVision.OnDexterPresenceWeightChange += DexterVision_OnDexterPresenceWeightChange;
        FloorManager.OnFloorChanged += FloorManager_OnFloorChanged;
    }

    /// <summary>
    /// The changed modifier's index is not used; the whole list is recomputed.
    /// </summary>
    private void UpdateExceptionModifiers(int obj)
    {
        this.modifierIndexes = volumeMultiple.GetIndexes(multiplier.Index, aliveStatusVolumeIndex, dexterComingStateIndex, dexterPresenceWeightIndex, layerMultiplierIndex).ToArray();
    }

    private void OnDestroy()
    {
        PlayerController.OnPlayerDied -= PlayerController_OnPlayerDied;
        PlayerController.OnPlayerRespawned -= PlayerController_OnPlayerRespwaned;
        DexterVision.OnDexterComingStateChange -= DexterVision_OnDexterComingStateChange;
        DexterVision.OnDexterPresenceWeightChange -= DexterVision_OnDexterPresenceWeightChange;
        FloorManager.OnFloorChanged -= FloorManager_OnFloorChanged;
    }

    /// <summary>
    /// Clearing every layer fades the music out, unless a non-looping layer is still playing, which
    /// MusicThink lets finish.
    /// </summary>
    private void FloorManager_OnFloorChanged(int arg1, int arg2)
    {
        DeactivateAllLayers();
    }

    /// <summary>
    /// The weight is inverted, so a weight of 0.25 gives a factor of 0.75 and a weight of 1
    /// silences this factor.
    /// </summary>
    private void DexterVision_OnDexterPresenceWeightChange(float weight)
    {
        volumeMultiple.SetVolume(dexterComingStateIndex, 1 - weight);
    }

    /// <summary>
    /// True zeroes this factor; false restores it to 1.
    /// </summary>
    private void DexterVision_OnDexterComingStateChange(bool state)
    {
        volumeMultiple.SetVolume(dexterPresenceWeightIndex, state ? 0 : 1);
    }

    /// <summary>
    /// Only the local player's respawn restores the alive factor; after the end-game point is
    /// reached the music stays at the level set on death.
    /// </summary>
    private void PlayerController_OnPlayerRespwaned(PlayerController ply, bool escapedBackrooms)
    {
        if (!ply.isLocalPlayer)
        {
            return;
        }

        if (MultiplayerNetworkManager.ReachedEndGamePointOfNoReturn)
        {
            return;
        }

        volumeMultiple.SetVolume(aliveStatusVolumeIndex, 1);
    }

    private void PlayerController_OnPlayerDied(PlayerController ply)
    {
        // Remote players dying leaves the music untouched.
        if (!ply.isLocalPlayer)
        {
            return;
        }
        // you died
        volumeMultiple.SetVolume(aliveStatusVolumeIndex, 0);
    }

    #region Music Layers
    /// <summary>
    /// The NoThink variants let a caller make several changes and evaluate once, through a later
    /// YesThink or default call.
    /// </summary>
    public void ActivateLayerNoThink(string layerName)
    {
        ActivateLayer(layerName, false);
    }

    public void ActivateLayerYesThink(string layerName)
    {
        ActivateLayer(layerName, true);
    }

    /// <summary>
    /// An unknown name is logged and ignored; an already active layer triggers no re-evaluation.
    /// </summary>
    public void ActivateLayer(string layerName, bool think = true)
    {
        var layer = GetLayerByName(layerName);
        if (layer == null)
        {
            Debug.LogError("layer ismini yanlis yazdin!!! " + layerName);
            return;
        }

        if (activatedLayers.Add(layer))
        {
            if (think)
            {
                MusicThink();
            }
        }
    }

    public void DeactivateLayerNoThink(string layerName)
    {
        DeactivateLayer(layerName, false);
    }

    public void DeactivateLayerYesThink(string layerName)
    {
        DeactivateLayer(layerName, true);
    }

    /// <summary>
    /// Removing a layer that is not in the set does nothing and skips MusicThink.
    /// </summary>
    public void DeactivateLayer(string layerName, bool think = true)
    {
        var layer = GetLayerByName(layerName);
        if (layer == null)
        {
            Debug.LogError("layer ismini yanlis yazdin!!! " + layerName);
            return;
        }

        if (activatedLayers.Remove(layer))
        {
            if (think)
            {
                MusicThink();
            }
        }
    }

    /// <summary>
    /// MusicThink always runs here, even when the set was already empty.
    /// </summary>
    public void DeactivateAllLayers()
    {
        activatedLayers.Clear();
        MusicThink();
    }
    #endregion

    /// <summary>
    /// Handing in the current layer again does nothing, so repeated thinking never restarts a clip.
    /// StopAllCoroutines cancels any fade or end-of-clip wait on this component, so only the newest
    /// transition touches the source and the fade multiplier.
    /// </summary>
    private void SetAsActiveLayer(MusicLayer? layer)
    {
        if (layer == currentLayer)
        {
            return;
        }

        currentLayer = layer;
        StopAllCoroutines();
        StartCoroutine(InternalHandleCoroutine());
        
        IEnumerator InternalHandleCoroutine()
        {
            // This fade-out still uses activeFadeTime from the previous layer, because the new
            // layer's fade is applied only after it.
            yield return StartCoroutine(FadeOutCurrentClip());

            AudioClip newClip;
            if (layer != null)
            {
                newClip = layer.musicClip;
                volumeMultiple.SetVolume(layerMultiplierIndex, layer.volume);
                source.loop = layer.loop;
                activeFadeTime = layer.customFade.Enabled ? layer.customFade.Value : fadeTime;

                if (layer.notEffectedByModifiers)
                {
                    foreach (var index in modifierIndexes)
                    {
                        volumeMultiple.UnregisterVolumeSetter(index);
                    }
                }
                else
                {
                    foreach (var index in modifierIndexes)
                    {
                        volumeMultiple.SetRegsiterIndexer(index, 1);
                    }
                }
            }
            else
            {
                newClip = null;
                volumeMultiple.SetVolume(layerMultiplierIndex, 1);
                source.loop = false;
            }

            source.clip = newClip;

            // A null layer, or a layer without a clip, stops here and stays silent, which also
            // keeps the layer accesses below from running on null.
            if (source.clip == null)
            {
                yield break;
            }

            source.Play();

            layer.playedOnce = true;

            // Each frame adds deltaTime divided by the fade time; with a 2 s fade at 60 fps, about
            // 120 frames reach 1, and the value is then set to exactly 1 because the loop
            // overshoots.
            var timePassed = 0.0f;
            while (timePassed < 1)
            {
                timePassed += Time.deltaTime / activeFadeTime;
                multiplier.Volume = timePassed;
                yield return null;
            }

            multiplier.Volume = 1;

            if (!source.loop)
            {
                // Waits the clip length minus two fade times; for a 30 s clip with a 2 s fade that
                // is 26 s, after which marking the layer done and thinking starts a 2 s fade-out
                // that ends before the clip would.
                yield return new WaitForSeconds(source.clip.length - activeFadeTime * 2);
                layer.done = true;
                MusicThink();
            }
        }
    }

    /// <summary>
    /// Mirrors the fade-in; when no clip is set it skips the fade and only clears the clip.
    /// </summary>
    private IEnumerator FadeOutCurrentClip()
    {
        if (source.clip != null)
        {
            var timePassed = 0.0f;
            while (timePassed < 1)
            {
                timePassed += Time.deltaTime / activeFadeTime;
                multiplier.Volume = 1 - timePassed;
                yield return null;
            }
            multiplier.Volume = 0;
            source.Stop();
        }

        source.clip = null;
    }

    /// <summary>
    /// A layer is eligible if it loops or has never played, and is not done; only the
    /// highest-priority one is looked at. It replaces the current layer only if it ignores loops,
    /// nothing is playing, the current layer loops, or the current layer is done. For example,
    /// while a non-looping priority-1 layer plays, an activated looping priority-5 layer waits
    /// until the first is marked done.
    /// </summary>
    private void MusicThink()
    {
        foreach (var layer in activatedLayers
            .Where(x => (x.loop || !x.playedOnce) && !x.done)
            .OrderByDescending(x => x.priority))
        {
            if (layer.dontCareAboutLoops || currentLayer == null || currentLayer.loop || currentLayer.done)
            {
                SetAsActiveLayer(layer);
            }
            return;
        }

        // Dont stop current layer
        if (currentLayer != null && (!currentLayer.loop && !currentLayer.done))
        {
            return;
        }

        // Clearing currentLayer first means a later think starts a fresh layer instead of treating
        // the fading one as current.
        currentLayer = null;
        StopAllCoroutines();
        StartCoroutine(FadeOutCurrentClip());
    }

    /// <summary>
    /// Linear search; with duplicate names the first entry wins, and an unknown name gives null.
    /// </summary>
    public MusicLayer? GetLayerByName(string layerName)
    {
        for (int i = 0, j = layers.Length; i < j; i++)
        {
            if (layers[i].layerName == layerName)
            {
                return layers[i];
            }
        }
        return null;
    }
}
