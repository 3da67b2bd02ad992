/*
 * Muffles and colours an AudioSource relative to the current camera. On Start it ensures a
 * low-pass filter exists and can add a high-pass or reverb filter. Each frame it eases the reverb
 * dry level by distance. It lowers the low-pass cutoff while a ground-layer linecast between
 * source and camera is blocked. It re-runs that linecast about every half second.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioOcclusion : MonoBehaviour
{
    [SerializeField] private bool useReverb = true;
    [SerializeField] private bool overridingLowPass;
    [SerializeField] private bool addHighPass;
    /// <summary>
    /// Used as a fixed cutoff instead of the occlusion logic when overridingLowPass is set.
    /// </summary>
    [SerializeField] private float lowPassOverride = 20000;

    private AudioLowPassFilter lowPassFilter;
    private AudioReverbFilter reverbFilter;
    private AudioSource source;
    private bool occluded;
    private float checkTimer;

    private void Start()
    {
        lowPassFilter = gameObject.GetComponent<AudioLowPassFilter>();

        if (lowPassFilter == null)
        {
            lowPassFilter = gameObject.AddComponent<AudioLowPassFilter>();
            // A fresh filter starts fully open, so nothing is muffled before Update runs.
            lowPassFilter.cutoffFrequency = 20000f;
        }

        if (addHighPass)
        {
            AudioHighPassFilter high = gameObject.AddComponent<AudioHighPassFilter>();
            high.cutoffFrequency = 10f;
        }

        if (useReverb)
        {
            reverbFilter = gameObject.GetComponent<AudioReverbFilter>();

            if (reverbFilter == null)
            {
                reverbFilter = gameObject.AddComponent<AudioReverbFilter>();
            }

            SetNormal();
        }

        source = gameObject.GetComponent<AudioSource>();
        if (CameraBasics.Current != null)
            occluded = Physics.Linecast(transform.position, CameraBasics.Current.transform.position, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore);

        // A random start phase spreads the linecasts of many sources across different frames.
        checkTimer = UnityEngine.Random.Range(0, 0.4f);
    }
    private void OnDisable()
    {
        // Returns the cutoff to the open value that Update uses for unoccluded sources.
        TryUtils.Try(() => { lowPassFilter.cutoffFrequency = 10000; });
    }
    public void EnableReverbFilter()
    {
        TryUtils.Try(() => { reverbFilter.enabled = true; });
    }
    private void Update()
    {
        if (source.isVirtual || CameraBasics.Current == null) // is it against the hard cap?
        {
            return;
        }

        if (useReverb)
        {
            if (PlayerController.PlayerClient.Enabled) // Reverb: for close sources sound dryer, for further - wetter
            {
                // Farther means wetter; with maxDistance 50 and distance 20, the target is -(3.4 *
                // 20 / 10) = -6.8, clamped to -300..-1.
                reverbFilter.dryLevel = Mathf.Lerp(reverbFilter.dryLevel, Mathf.Clamp(-(3.4f * (Vector3.Distance(CameraBasics.Current.transform.position, transform.position) / (source.maxDistance / 5))), -300, -1), Time.deltaTime * 8);
            }
        }

        if (!overridingLowPass)
        {
            if (occluded)
            {
                // With maxDistance 50 and distance 20, the target is 2500 / (20 / 25) = 3125 Hz,
                // clamped to 900..4000; the Lerp eases toward it.
                lowPassFilter.cutoffFrequency = Mathf.Lerp(lowPassFilter.cutoffFrequency, Mathf.Clamp(2500 / (Vector3.Distance(CameraBasics.Current.transform.position, transform.position) / (source.maxDistance / 2)), 900f, 4000f), Time.deltaTime * 8);
            }
            else
            {
                lowPassFilter.cutoffFrequency = Mathf.Lerp(lowPassFilter.cutoffFrequency, 10000f, Time.deltaTime * 8);
            }
        }
        else
        {
            lowPassFilter.cutoffFrequency = lowPassOverride;
        }

        // Counts up to 0.5 seconds, then runs one linecast and resets, so occlusion can lag by
        // about half a second.
        if (checkTimer < 0.5f)
        {
            checkTimer += Time.deltaTime;
        }
        else
        {
            checkTimer = 0;
            if (Physics.Linecast(transform.position, CameraBasics.Current.transform.position, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
            {
                occluded = true;
            }
            else
            {
                occluded = false;
            }
        }
    }

    public void SetNormal()
    {
        if (reverbFilter == null)
        {
            return;
        }

        reverbFilter.reverbPreset = AudioReverbPreset.Hallway;
        reverbFilter.reverbPreset = AudioReverbPreset.User;
        // These values replace the preset's dry level, decay time and room level.
        reverbFilter.dryLevel = -1f;
        reverbFilter.decayTime = 0.8f;
        reverbFilter.room = -2300;
    }
}
