/*
 * Loops a jaw animation forever. A coroutine started in Start alternates close and open phases:
 * each phase moves a 0–100 target weight along its curve over its duration, then pauses.
 * LateUpdate copies that target onto blend shape 0 every frame. The AudioSource starts once at the
 * beginning, and the particle effect plays at the end of each close phase.
 */
using UnityEngine;

public class MudurTeeth : MonoBehaviour {
    [SerializeField] private SkinnedMeshRenderer mRenderer;
    [SerializeField] private AnimationCurve closeCurve;
    [SerializeField] private AnimationCurve openCurve;
    [SerializeField] private ParticleSystem closeVfx;

    private bool isClosed;

    [Space]
    [SerializeField] private float openTime = 0.5f;
    [SerializeField] private float closeTime = 0.5f;
    [SerializeField] private float openAfterTime = 0.5f;
    [SerializeField] private float closeAfterTime = 0.5f;

    private float teethTarget;

    private System.Collections.IEnumerator Start() {
        GetComponent<AudioSource>().Play();
        while (true) {
            // isClosed starts false, so the first phase after this flip is a close.
            isClosed = !isClosed;
            AnimationCurve curve;
            float duration;
            float waitTime;
            if (!isClosed) {
                curve = openCurve;
                duration = openTime;
                waitTime = openAfterTime;
            } else {
                curve = closeCurve;
                duration = closeTime;
                waitTime = closeAfterTime;
            }
            float timePassed = 0f;
            // Progress runs from 0 to 1. With a duration of 0.5, each second adds 2, so a phase
            // lasts about 0.5 s. The curve output times 100 gives the blend-shape weight.
            while (timePassed < 1f) {
                timePassed += Time.deltaTime / duration;
                teethTarget = 100f * curve.Evaluate(timePassed);
                yield return null;
            }

            if (isClosed)
                closeVfx.Play();
            yield return new WaitForSeconds(waitTime);
        }
    }

    private void LateUpdate() {
        mRenderer.SetBlendShapeWeight(0, teethTarget);
    }
}
