/*
 * Flies an object out along a straight line and back under coroutine control, then hands it to
 * physics. Initialize attaches a kinematic Rigidbody and looping audio, then starts Lifetime,
 * which moves the transform out and back, and PhysicsRoutine, which sweeps a sphere over each
 * stretch of movement. The sweep notifies IBoomerangable objects it passes and ends the flight on
 * ground geometry; OnCollision or the end of Lifetime then calls RegainRigidbody to make the body
 * dynamic. The routines share currentForward, regainedRigidbody and each other's IEnumerator
 * handles so they can stop one another.
 */
using DG.Tweening;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boomerang : MonoBehaviour
{
    private const float TIME_TAKES_MIN = 0.2f;
    private const float TIME_TAKES_MAX_ADDITION = 0.15f;
    private const float POWER_MIN = 15f;
    private const float POWER_MAX = 20f;
    private const float ROTATE_SPEED = 360f * 2;
    private const float CHECK_RADIUS = 0.27f;
    private const float INTERACT_RADIUS = 0.81000006f;
    private const float SAFE_TIME_FROM_START = 0.2f;
    private const float SAFE_TIME = 0.3f;

    /// <summary>
    /// Shared by every instance as the non-allocating buffer for both sweeps in HasAnyCollision;
    /// hits beyond the 15 it holds are not reported.
    /// </summary>
    private static readonly RaycastHit[] hitsCached = new RaycastHit[15];

    /// <summary>
    /// Per-target countdown in seconds, started at SAFE_TIME on a first hit and reduced by the
    /// sweep's deltaTime while the target keeps being swept, so a target lingering in the path is
    /// notified again only once it reaches zero.
    /// </summary>
    private readonly Dictionary<IBoomerangable, float> lastHits = new();

    /// <summary>
    /// Set once RegainRigidbody has run, so Lifetime does not hand the body to physics a second
    /// time after a collision already did.
    /// </summary>
    private bool regainedRigidbody;
    private IEnumerator lifetimeRoutine;
    private IEnumerator physicsRoutine;
    private IEnumerator rotationRoutine;

    private float thrownTime;
    private Vector3 currentForward;
    private AudioSource aSource;

    public void Initialize(Vector3 forward, float force)
    {
        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        _ = gameObject.AddComponent<TrambolinableRigidbody>();
        _ = gameObject.AddComponent<ExplodabaleRigidbody>();
        gameObject.AddComponent<PhysicsSFX>().BodyType = PhysicsBodyType.Boomerang;

        rb.mass = POWER_MIN;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rb.maxAngularVelocity = float.PositiveInfinity;
        rb.isKinematic = true;

        thrownTime = Time.time;

        aSource = gameObject.AddComponent<AudioSource>();
        aSource.outputAudioMixerGroup = GameData.MasterGroup;
        aSource.priority = 120;
        aSource.spatialBlend = 1f;
        aSource.minDistance = 2f;
        aSource.maxDistance = 15;
        aSource.rolloffMode = AudioRolloffMode.Linear;
        aSource.playOnAwake = false;
        aSource.loop = true;
        aSource.clip = TelvivanSoundManager.SM.GetNetworkedClip(AudioNetworkedClips.BoomerangLoop);
        aSource.Play();
        // The loop plays for the whole flight with the shoot clip layered once on top;
        // RegainRigidbody fades the loop out.
        aSource.PlayOneShot(TelvivanSoundManager.SM.GetNetworkedClip(AudioNetworkedClips.BoomerangShoot));

        currentForward = forward;
        lifetimeRoutine = Lifetime(forward, force);
        StartCoroutine(lifetimeRoutine);
        physicsRoutine = PhysicsRoutine(OnCollision);
        StartCoroutine(physicsRoutine);

        // Runs from PhysicsRoutine on a ground hit: knocks the body back at the small
        // SAFE_TIME_FROM_START multiplier (9 × 0.2 = 1.8 units per second) and stops Lifetime and
        // Rotation so nothing drives the transform any more.
        void OnCollision()
        {
            RegainRigidbody(forward, SAFE_TIME_FROM_START);
            if (rotationRoutine != null)
                StopCoroutine(rotationRoutine);
            if (lifetimeRoutine != null)
                StopCoroutine(lifetimeRoutine);
            lifetimeRoutine = null;
            rotationRoutine = null;
            if (NetworkServer.active)
            {
                WorldServer.IMadeSoundOnServer(new(NoiseSource.ENVIRONMENT, transform.position, -currentForward, 1, 1.5f));
            }
        }
    }

    /// <summary>
    /// Releases any DroppedItem carried as a child: each is unparented, given a dynamic Rigidbody
    /// if it lacks one, and lifted 0.2 units so it starts clear of whatever it was resting in.
    /// </summary>
    private void OnDestroy()
    {
        DroppedItem[] items = GetComponentsInChildren<DroppedItem>();

        foreach (DroppedItem item in items)
        {
            if (item.transform == transform)
                continue;
            item.transform.SetParent(null);

            if (!item.TryGetComponent(out Rigidbody rb))
            {
                rb = item.gameObject.AddComponent<Rigidbody>();
                _ = item.gameObject.AddComponent<TrambolinableRigidbody>();
                _ = item.gameObject.AddComponent<ExplodabaleRigidbody>();
                rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
            }
            rb.isKinematic = false;
            rb.position = rb.position + new Vector3(0, .2f, 0);
        }
    }

    /// <summary>
    /// Velocity and spin are both 9 × multiplier, with velocity along -forward, so a multiplier of
    /// 1 sends the body back along the throw line at 9 units per second.
    /// </summary>
    private void RegainRigidbody(Vector3 forward, float multiplier)
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        rb.position = transform.position;
        rb.isKinematic = false;
        rb.velocity = 9f * multiplier * -forward;
        rb.angularVelocity = 9f * multiplier * transform.up;
        regainedRigidbody = true;
        aSource.DOFade(0, .5f);
    }

    /// <summary>
    /// The 0..1 force becomes a distance, shortened if ground lies in the way. Force 0.5 gives
    /// 17.5; a wall at 10 gives max(10 − 0.27, 5) = 9.73. Duration is 0.2 + distance × 0.15, so
    /// 9.73 takes about 1.66 s out and half that back.
    /// </summary>
    private IEnumerator Lifetime(Vector3 forward, float force)
    {
        force = Mathf.Lerp(POWER_MIN, POWER_MAX, force);
        if (Physics.SphereCast(transform.position, CHECK_RADIUS, forward, out RaycastHit raycastHit, force, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
            force = Mathf.Max(raycastHit.distance - CHECK_RADIUS, 5f);

        rotationRoutine = Rotation();
        StartCoroutine(rotationRoutine);

        float timePassed = 0;
        Vector3 startPos = transform.position;
        Vector3 endPos = transform.position + (force * forward);
        float timeTakes = TIME_TAKES_MIN + (force * TIME_TAKES_MAX_ADDITION);
        while (timePassed < 1)
        {
            transform.position = Vector3.Lerp(startPos, endPos, EaseOutCubic(timePassed));
            timePassed += Time.deltaTime / timeTakes;
            yield return null;
        }

        timePassed = 0;
        currentForward = -forward;

        while (timePassed < 1)
        {
            transform.position = Vector3.Lerp(endPos, startPos, timePassed * timePassed);
            timePassed += Time.deltaTime / (timeTakes * .5f);
            yield return null;
        }

        // Final sweep over the last unit of the return path; a deltaTime of 0 leaves existing
        // lastHits countdowns unchanged.
        HasAnyCollision(transform.position - currentForward, 0);

        StopCoroutine(physicsRoutine);
        StopCoroutine(rotationRoutine);

        if (!regainedRigidbody)
        {
            RegainRigidbody(forward, 1);
        }

        physicsRoutine = null;
    }

    private IEnumerator Rotation()
    {
        // Spins only the first child around the root's up axis at 720 degrees per second, until
        // Lifetime or OnCollision stops it.
        Transform toRotate = transform.GetChild(0);
        while (true)
        {
            toRotate.Rotate(transform.up, ROTATE_SPEED * Time.deltaTime);
            yield return null;
        }
    }

    private IEnumerator PhysicsRoutine(System.Action OnCollision)
    {
        // WaitForSeconds uses scaled time and resumes on a frame, so one sweep can cover several
        // frames of movement.
        WaitForSeconds physicsWaiter = new(Time.fixedDeltaTime);

        Vector3 lastPosition = transform.position;
        while (true)
        {
            yield return physicsWaiter;

            if (HasAnyCollision(lastPosition, Time.fixedDeltaTime))
            {
                OnCollision();
                break;
            }

            lastPosition = transform.position;
        }
    }

    private static float EaseOutCubic(float num)
    {
        // Fast start, slow finish: 0.5 maps to 1 − 0.5³ = 0.875.
        return 1 - Mathf.Pow(1 - num, 3);
    }

    /// <summary>
    /// Sweeps from lastPosition to the current position twice. The first pass notifies
    /// IBoomerangable objects on HitLayer, triggers included, except during the first
    /// SAFE_TIME_FROM_START seconds; the second returns true on the first GroundLayer collider that
    /// is neither this object's first collider nor tagged ItemOnGround.ItemTag. Moves of 0.027
    /// units or less count as no movement.
    /// </summary>
    private bool HasAnyCollision(Vector3 lastPosition, float deltaTime)
    {
        Vector3 delta = transform.position - lastPosition;
        float distance = delta.magnitude;
        if (distance <= 0.027f)
            return false;

        delta /= distance;

        int hitCount = Physics.SphereCastNonAlloc(lastPosition, INTERACT_RADIUS, delta, hitsCached, distance, LayerManager.HitLayer, QueryTriggerInteraction.Collide);
        Collider collider = GetComponentInChildren<Collider>();

        for (int i = 0; i < hitCount; i++)
        {
            Collider coll = hitsCached[i].collider;
            if (coll == collider)
                continue;

            IBoomerangable boom = coll.GetComponentInParent<IBoomerangable>();
            if (boom != null && Time.time > thrownTime + SAFE_TIME_FROM_START)
            {
                if (!lastHits.ContainsKey(boom))
                {
                    lastHits.Add(boom, SAFE_TIME);
                }
                else
                {
                    // With a 0.02 s step, a target still in the path is skipped for about 15
                    // further sweeps, then notified, removed and re-added on the next sweep.
                    lastHits[boom] -= deltaTime;
                    if (lastHits[boom] > 0)
                        continue;
                    lastHits.Remove(boom);
                }

                if (boom.OnBoomeranged(this, transform.position - currentForward, transform.GetChild(0)) && NetworkServer.active)
                {
                    NetworkServer.SendToReady(new Audio3DMessage(transform.position, AudioNetworkedClips.BoomerangHit));
                }
            }
        }

        hitCount = Physics.SphereCastNonAlloc(lastPosition, CHECK_RADIUS, delta, hitsCached, distance, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hitCount; i++)
        {
            Collider coll = hitsCached[i].collider;
            if (coll == collider || coll.CompareTag(ItemOnGround.ItemTag.Value))
                continue;

            Debug.Log("hit: " + coll.name + "!!!");
            return true;
        }

        return false;
    }
}
