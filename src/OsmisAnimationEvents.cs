/*
 * Animation-event handlers that play surface-based step sounds, where big steps also play extra
 * clips and shake the camera.
 */
using UnityEngine;
using static Osmis;

public class OsmisAnimationEvents : MonoBehaviour
{
    [SerializeField]
    AudioSource source;

    [SerializeField]
    AudioClipMultiple bigStepClips;

    OsmisMoveData md;

    /// <summary>
    /// Must be called before any step event, since both handlers read md.surface.
    /// </summary>
    public void Initialize(OsmisMoveData md) {
        this.md = md;
    }

    public void StepLittle()
    {
        TelvivanSoundManager.SM.PlayStepSound(source, md.surface);
    }

    public void StepBig()
    {
        TelvivanSoundManager.SM.PlayStepSound(source, md.surface);
        bigStepClips.PlayOneShot(source, 1f, 1f);
        CameraBasics.ShakeOnce(this.transform.position, 1f, 0.5f);
    }
}
