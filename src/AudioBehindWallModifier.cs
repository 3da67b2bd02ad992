/*
 * Muffles sound when the active camera is outside a box collider and cross-fades two groups of
 * volume setters. Every 0.44 seconds, ModifierRoutine measures the camera's distance from the box,
 * turns it into blend factors and writes new target cutoffs and volumes. NormalToOthers runs every
 * frame and eases each low-pass filter toward its target, restarting whenever ModifierRoutine sets
 * timePassedSa to -1.
 */
using System.Collections;
using UnityEngine;

public class AudioBehindWallModifier : MonoBehaviour
{
    [SerializeField] private AudioLowPassFilter[] filter;
    [field: SerializeField] public bool Enabled { get; set; } = true;
    [Space]
    [SerializeField, Range(10f, 22000f)] private float normal = 22000f;
    [SerializeField, Range(10f, 22000f)] private float outside = 1565f;
    [SerializeField] private VolumeMultiple[] fullSourcesMultiples;
    [SerializeField] private VolumeMultiple[] oneMinusSourcesMultiples;
    [Space]
    [SerializeField] private float blendVolume = 1f;
    [SerializeField] private float blendFilter = 1f;
    [SerializeField] private BoxCollider bounds;
    private int[] defaultIndexesFull;
    private int[] defaultIndexesMinus;
    private float[] targetFrequencies;
    private float oldVolumeT;
    private IEnumerator modifierRoutine;
    private float timePassedSa;
    private bool skipFirst;

    private void Awake()
    {
        bounds.isTrigger = true;
        defaultIndexesFull = new int[fullSourcesMultiples.Length];
        targetFrequencies = new float[filter.Length];
        for (int i = 0; i < targetFrequencies.Length; i++)
        {
            // Targets start at the filters' current cutoffs, so the fade changes nothing before
            // the first distance update.
            targetFrequencies[i] = filter[i].cutoffFrequency;
        }
        for (int i = 0; i < defaultIndexesFull.Length; i++)
        {
            // Each returned index is kept per source and passed back to SetVolume, so every later
            // write goes to this component's own slot.
            defaultIndexesFull[i] = fullSourcesMultiples[i].RegisterVolumeSetter(0f);
        }
        defaultIndexesMinus = new int[oneMinusSourcesMultiples.Length];
        for (int i = 0; i < defaultIndexesMinus.Length; i++)
        {
            defaultIndexesMinus[i] = oneMinusSourcesMultiples[i].RegisterVolumeSetter(0f);
        }
        // Starting below 0 makes the first computed volumeT, which lies in 0..1, always differ, so
        // the first measurement is always applied.
        oldVolumeT -= 0.01f;
    }
    private void Start()
    {
        modifierRoutine = ModifierRoutine();
        StartCoroutine(modifierRoutine);
    }

    private void OnDestroy()
    {
        if (modifierRoutine != null)
        {
            StopCoroutine(modifierRoutine);
        }
        modifierRoutine = null;
    }

    private static readonly WaitForSeconds waiter = new(0.44f);
    private IEnumerator ModifierRoutine()
    {
        StartCoroutine(NormalToOthers());
        while (true)
        {
            yield return waiter;

            if (CameraBasics.Current == null) continue;

            Transform cam = CameraBasics.Current.transform;
            // The first tick that finds a camera is skipped, so measuring starts one interval
            // later.
            if (!skipFirst)
            {
                skipFirst = true;
                continue;
            }
            float volumeT;
            float frequencyT;
            if (Enabled)
            {
                // ClosestPoint returns the camera position itself inside the box, so dist is 0
                // there and the normal cutoff applies.
                var closestPoint = bounds.ClosestPoint(cam.position); 
                float dist = Vector3.Distance(cam.position, closestPoint);
                // With blendVolume 1 and the camera 0.5 units outside, volumeT is 0.5 and each
                // side gets half volume; from 1 unit on it stays 1.
                volumeT = Mathf.Clamp01(dist / blendVolume);
                frequencyT = Mathf.Clamp01(dist / blendFilter);
            }
            else
            {
                volumeT = 1f;
                frequencyT = 1f;
            }

            // Targets and volumes are rewritten only when volumeT changes.
            if (oldVolumeT != volumeT)
            {
                oldVolumeT = volumeT;
                // A frequencyT of 0.5 with the default ranges gives a cutoff of (22000 + 1565) / 2
                // = 11782.5.
                float t = Mathf.Lerp(normal, outside, frequencyT);
                for (int i = 0, goal = filter.Length; i < goal; i++)
                {
                    targetFrequencies[i] = t;
                }
                for (int i = 0; i < fullSourcesMultiples.Length; i++)
                {
                    fullSourcesMultiples[i].SetVolume(defaultIndexesFull[i], volumeT);
                }
                var oneMinusT = 1f - volumeT;
                for (int i = 0; i < oneMinusSourcesMultiples.Length; i++)
                {
                    oneMinusSourcesMultiples[i].SetVolume(defaultIndexesMinus[i], oneMinusT);
                }
                // The negative value ends the fade's inner loop, which then restarts from the
                // filters' current cutoffs toward the new targets.
                timePassedSa = -1f;
            }
        }
    }

    private IEnumerator NormalToOthers()
    {
        yield return null;
        float[] lastFrequencies = new float[filter.Length];
        while (true)
        {
            for (int i = 0, goal = filter.Length; i < goal; i++)
            {
                lastFrequencies[i] = filter[i].cutoffFrequency;
            }
            timePassedSa = 0f;
            // Mathf.Lerp clamps its factor, so a cutoff reaches its target after one second and
            // holds until two seconds, when the loop starts over.
            while (timePassedSa < 2f && timePassedSa >= 0f)
            {
                for (int i = 0, goal = filter.Length; i < goal; i++)
                {
                    filter[i].cutoffFrequency = Mathf.Lerp(lastFrequencies[i], targetFrequencies[i], timePassedSa);
                }
                timePassedSa += Time.deltaTime;
                yield return null;
            }
        }
    }
}
