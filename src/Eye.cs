/*
 * Opens the eye, makes it blink at random intervals between blinkMinTime and blinkMaxTime, and
 * turns its pupil toward the current camera. After 15 to 30 seconds it closes and destroys itself
 * two seconds later.
 */
using System.Collections;
using UnityEngine;

public class Eye : MonoBehaviour
{
    static readonly int HASH_BLINK = Animator.StringToHash("Blink");
    static readonly int HASH_EYEOPEN = Animator.StringToHash("EyeOpen");
    static readonly int HASH_EYECLOSE = Animator.StringToHash("EyeClose");
    [SerializeField]
    private Transform pupil;
    [SerializeField]
    private Animator eyeAnimator;
    [SerializeField]
    private float blinkMinTime;
    [SerializeField]
    private float blinkMaxTime;

    bool isActive = true;

    IEnumerator Start()
    {
        // Lifetime runs alongside and ends the blink loop by clearing isActive; a blink wait
        // already under way still finishes first.
        StartCoroutine(Lifetime());

        eyeAnimator.CrossFadeInFixedTime(HASH_EYEOPEN, 0, 0);

        while (isActive)
        {
            yield return new WaitForSeconds(Random.Range(blinkMinTime, blinkMaxTime));
            eyeAnimator.CrossFadeInFixedTime(HASH_BLINK, 0, 0);
        }

        eyeAnimator.CrossFadeInFixedTime(HASH_EYECLOSE, 0, 0);
        // The two-second delay leaves time for the close animation before the object is destroyed.
        Destroy(this.gameObject, 2);
    }

    private IEnumerator Lifetime()
    {
        yield return new WaitForSeconds(Random.Range(15f, 30f));
        isActive = false;
    }

    private void OnDestroy()
    {
        // Takes this eye off SanityInteractions.activeEyes however it is destroyed.
        SanityInteractions.activeEyes.Remove(this);
    }

    private void Update()
    {
        if (!isActive || CameraBasics.Current == null)
            return;

        Vector3 direction = CameraBasics.Current.transform.position - transform.position;
        // Stops tracking once the eye is closing or when no camera exists.
        pupil.forward = direction.normalized;
    }
}
