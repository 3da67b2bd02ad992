/*
 * Shows timed subtitle sets on the in-game UI. Dispense stops any running set and starts a
 * coroutine that walks the chosen set's entries in order. An entry is shown only when subtitles
 * are on in the save settings and, if maxDistance is enabled, the camera is within that distance.
 */
using System.Collections;
using UnityEngine;

public class SubtitleDispenser : MonoBehaviour, IActivatable
{
    [field: SerializeField] public int ActiveSet { get; set; }
    [SerializeField] SubtitleSet[] subtitlesSets;
    [SerializeField] Speaker[] speakers;
    [SerializeField] Optional<float> maxDistance;
    IEnumerator dispenserRoutine;

    public void Activate()
    {
        Dispense(ActiveSet);
    }
    
    public void Dispense(int set)
    {
        StopDispensing();
        dispenserRoutine = DispenseRoutine(set);
        StartCoroutine(dispenserRoutine);
    }

    public void StopDispensing()
    {
        if(dispenserRoutine != null)
            StopCoroutine(dispenserRoutine);
    }

    IEnumerator DispenseRoutine(int set)
    {
        // The distance is compared as a square, so no square root is needed per entry.
        float sqr = maxDistance.Value * maxDistance.Value;
        float delay = 0;
        foreach (var sub in subtitlesSets[set].subtitles)
        {
            // Entry delays count from the start of the set, so only the gap since the previous
            // entry is waited. For example, delays 1 and 3 wait 1 s, then 2 s.
            yield return new WaitForSeconds(sub.delay - delay);
            delay = sub.delay;
            if (SaveSocket.CurrentSave.settings.subtitles)
            {
                // && binds tighter than ||, so with maxDistance disabled the camera check is
                // skipped entirely.
                if (!maxDistance.Enabled || CameraBasics.Current != null && (CameraBasics.Current.transform.position - transform.position).sqrMagnitude <= sqr)
                {
                    StaticInstance<InGameUI>.Instance.ShowSubtitle(speakers[sub.speakerIndex], sub.subtitle);
                }
            }
        }
    }
    
    [System.Serializable]
    public struct SubtitleSet
    {
        public SubtitleDelay[] subtitles;
    }
    
    [System.Serializable]
    public struct SubtitleDelay
    {
        public float delay;
        public int speakerIndex;
        public LocalizedString subtitle;
    }
    
    [System.Serializable]
    public struct Speaker
    {
        public LocalizedString name;
        public Color color;
    }
}
