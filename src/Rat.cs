/*
 * Runs a one-shot rat along the child points of pointsParent when activated. The rat is placed on
 * the first point facing the second, then moves to each later point in turn. If scream clips
 * exist, camera shakes and periodic screams run alongside. After the last point it fires
 * OnRatFinished and destroys both the rat and this object, which also ends the looping coroutines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Rat : MonoBehaviour, IActivatable {
    [SerializeField] private Transform pointsParent;
    [SerializeField] private float ratSpeed = 5f;
    [SerializeField] private float ratRotateSpeed = 500f;
    [Space]
    [SerializeField] private Transform ratTransform;
    [SerializeField] private AudioClipMultiple randomScreamClips;

    public UnityEvent OnRatFinished;
    
    public void Activate() {
        StartCoroutine(RatRoutine());
    }

    private IEnumerator RatRoutine() {
        Vector3 pos = pointsParent.GetChild(0).position;
        if (ratTransform == null) {
	        ratTransform = SpawnManager.SpawnRat(pos, Quaternion.identity);
        }
        ratTransform.SetPositionAndRotation(pos, Quaternion.LookRotation((pointsParent.GetChild(1).position - pos).normalized));
        // Skips the first child in the loop below, because the rat already starts there.
        bool skipFirst = false;

        if (randomScreamClips.clips.Length > 0) {
            StartCoroutine(Rumble());
            StartCoroutine(RandomScreamsEveryFewSeconds());
        }
        
        foreach (Transform point in pointsParent) {
            if (!skipFirst) {
                skipFirst = true;
                continue;
            }

            // Direction from the previous point to this one; pos is then moved forward so the next
            // leg is measured from here.
            Vector3 forward = point.position - pos;

            pos = point.position;

            yield return StartCoroutine(MoveFromTo(point.position, forward.normalized));
        }

        OnRatFinished.Invoke();

        Destroy(ratTransform.gameObject);
        Destroy(gameObject);
    }

    private IEnumerator Rumble() {
        yield return new WaitForSeconds(2f);
        
        while (true) {
            CameraBasics.ShakeOnce(ratTransform.position, 0.1f, 1);
            yield return new WaitForSeconds(0.5f);
        }
    }

    private IEnumerator RandomScreamsEveryFewSeconds() {
        while (true) {
            // Random.Range with int arguments excludes the maximum, so each wait is 6, 7 or 8
            // seconds.
            yield return new WaitForSeconds(Random.Range(6, 9));
            
            ratTransform.GetComponent<AudioSource>().PlayOneShot(randomScreamClips.GetClip(), 0.7f);
        }
    }

    private IEnumerator MoveFromTo(Vector3 endPos, Vector3 forward) {
        float timePassed = 0f;
        // Squared-distance threshold, roughly 0.003 units as a plain distance.
        const float distToComplete = 0.00001f;
        while ((ratTransform.position - endPos).sqrMagnitude >= distToComplete) {
            timePassed += Time.deltaTime;
            
            ratTransform.SetPositionAndRotation(Vector3.MoveTowards(ratTransform.position, endPos, Time.deltaTime * ratSpeed), Quaternion.RotateTowards(ratTransform.rotation, Quaternion.LookRotation(forward), Time.deltaTime * ratRotateSpeed));
            yield return null;
        }

        ratTransform.SetPositionAndRotation(endPos, Quaternion.LookRotation(forward));
    }
}
