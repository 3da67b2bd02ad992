/*
 * Simulates a thrown chunk of gore. Physics runs in fixed steps on origin, using gravity and a
 * sphere cast against the ground layer, while Update interpolates the rendered transform between
 * the previous and current fixed-step positions. On contact the chunk sticks and swaps to
 * stuckMesh. Unless the surface faces downward, it also spawns a blood splatter and a drip stain
 * and slides along the surface for fallFor seconds, falling off again if the surface disappears
 * behind it. The object is destroyed after 20 seconds or when it drops below y = -50.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public class Gib : MonoBehaviour
{
    private MeshFilter mFilter;

    [SerializeField]
    private float radius = 0.2f;

    [Space]
    [SerializeField]
    private Mesh stuckMesh;

    [SerializeField]
    private float fallFor = 0.5f;

    [SerializeField]
    private AnimationCurve fallCurve;

    [Space]
    [SerializeField]
    private DecalProjector dripStainPrefab;

    [SerializeField]
    private DecalProjector[] bloodSplatterPrefabs;

    Vector3 velocity;

    /// <summary>
    /// origin is the simulated position, and the transform trails it by lerping from lastOrigin to
    /// origin over one fixed step.
    /// </summary>
    Vector3 origin;

    Vector3 lastOrigin;

    float lerpTime;

    /// <summary>
    /// After the gib falls off a surface, this blocks re-sticking for 0.1 s so it can clear that
    /// surface.
    /// </summary>
    readonly Cooldown stuckCooldown = new();

    bool isStuck;

    [SerializeField]
    Optional<Vector3> ofsayt;

    void Awake()
    {
        mFilter = GetComponent<MeshFilter>();

        // With ofsayt enabled the gib starts itself using that value as its velocity; otherwise
        // origin and velocity keep their defaults until Initialize is called.
        if (ofsayt.Enabled) Initialize(ofsayt.Value);
    }

    public void Initialize(Vector3 velocity)
    {
        origin = transform.position;
        lastOrigin = transform.position;

        this.velocity = velocity;

        transform.rotation = Random.rotation;

        Destroy(gameObject, 20f);
    }

    void Update()
    {
        // lerpTime counts fixed steps since the last physics update. With fixedDeltaTime 0.02 and
        // a 0.01 s frame it reaches 0.5 and shows the halfway point, and Vector3.Lerp clamps it at
        // 1.
        lerpTime += Time.deltaTime / Time.fixedDeltaTime;

        transform.position = Vector3.Lerp(lastOrigin, origin, lerpTime);
    }

    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step.
        UpdateState(Time.deltaTime);
    }

    void UpdateState(float deltaTime)
    {
        if (isStuck)
        {
            return;
        }

        #region Update Postition Data
        lerpTime = 0f;

        lastOrigin = origin;
        #endregion

        velocity += Physics.gravity * deltaTime;

        // The sweep length is the distance this step will cover, so a contact is found before the
        // move is applied.
        if (!stuckCooldown.InCooldown() && Physics.SphereCast(origin, radius, velocity, out RaycastHit hit, deltaTime * velocity.magnitude, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
        {
            // When a straight ray along the velocity hits within 5 m, its normal replaces the
            // sphere cast's normal.
            if (Physics.Raycast(origin, velocity, out RaycastHit hit2, 5f, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
            {
                hit.normal = hit2.normal;
            }

            velocity = Vector3.zero;

            // This equals origin = hit.point + hit.normal * radius, which leaves the sphere
            // resting on the surface; the move below then adds nothing because velocity is zero.
            origin += hit.point + hit.normal * radius - origin;

            isStuck = true;

            OnHitWall(hit.normal);
        }

        origin += velocity * deltaTime;

        if(origin.y < -50f)
        {
            Destroy(gameObject);
        }
    }

    void OnHitWall(Vector3 normal)
    {
        mFilter.sharedMesh = stuckMesh;

        // Downward-facing surfaces get no decals. Disabling the component stops both Update and
        // FixedUpdate, which freezes the gib in place.
        if (normal.y < 0f)
        {
            enabled = false;

            return;
        }

        // Decals sit 2 cm into the surface and face it. The splatter gets a random whole-degree
        // roll from -360 to 359.
        Destroy(Instantiate(bloodSplatterPrefabs[Random.Range(0, bloodSplatterPrefabs.Length)], origin + -normal * 0.02f, Quaternion.LookRotation(-normal) * Quaternion.Euler(0f, 0f, Random.Range(-360, 360))).gameObject, 20f);

        var projector = Instantiate(dripStainPrefab, origin + -normal * 0.02f + new Vector3(0f, -0.2f, 0f), Quaternion.LookRotation(-normal));

        // The drip stain starts invisible and fades in while the gib drips.
        projector.fadeFactor = 0f;

        Destroy(projector.gameObject, 20f);

        IEnumerator drippingGraphic()
        {
            transform.forward = normal;

            // This is down projected onto the surface plane. On a vertical wall it points straight
            // down the wall; on a flat floor it is zero, so the gib stays put.
            Vector3 horDir = Vector3.ProjectOnPlane(Vector3.down, normal).normalized;

            float timeDripping = 0f;

            while (timeDripping < fallFor)
            {
                // If no ground lies within 5 m behind the gib, it unsticks, is nudged 0.02 off the
                // surface and resumes falling.
                if (!Physics.Raycast(origin, -normal, 5f, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
                {
                    isStuck = false;

                    velocity += -normal * 0.02f;

                    stuckCooldown.SetCooldown(0.1f);

                    yield break;
                }

                // fadeFactor grows by 0.2 per second of dripping, reaching 0.1 at the default
                // fallFor of 0.5.
                projector.fadeFactor = timeDripping * 0.200f;

                #region Update Postition Data
                lerpTime = 0f;

                lastOrigin = origin;
                #endregion

                // The curve value is the distance moved this fixed step, not a position. The
                // coroutine does its own lastOrigin reset because UpdateState returns early while
                // the gib is stuck.
                origin += horDir * fallCurve.Evaluate(timeDripping);

                timeDripping += Time.fixedDeltaTime;

                yield return new WaitForFixedUpdate();
            }
        }

        StartCoroutine(drippingGraphic());
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
