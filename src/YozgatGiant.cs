/*
 * Walks a giant along a patrol route. On the server, Lifetime moves the mover transform along
 * NavMesh path corners toward the current patrol point. Every stepTime seconds it switches feet,
 * raycasts for ground under that foot and sends the landing point, ground normal and mover
 * rotation through StepRpc. Each receiver runs Step, which swings the foot along animation curves
 * and keeps upCenter between both feet. While the foot is in the air its death box is a trigger;
 * on landing it plays particles, camera shake and sound. SetPatrolPath must supply a route before
 * Lifetime starts, and AdjustSpeed scales walking speed by how close players are.
 */
using System;
using System.Collections;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using Random = UnityEngine.Random;

public class YozgatGiant : NetworkBehaviour
{
    [SerializeField] private Transform mover;
    [SerializeField] private Transform upCenter;

    [SerializeField, Space] private Transform leftFootUpTransform;
    [SerializeField] private Transform leftFootTransform;
    [SerializeField] private Transform leftFootRotationIK;
    [SerializeField] private Animator leftFootAnimator;
    [SerializeField] private ParticleSystem leftFootParticle;
    [SerializeField] private TwoBoneIKConstraint leftFootIK;
    [SerializeField] private BoxCollider leftDeathTrigger;
    
    [SerializeField, Space] private Transform rightFootUpTransform;
    [SerializeField] private Transform rightFootTransform;
    [SerializeField] private Transform rightFootRotationIK;
    [SerializeField] private Animator rightFootAnimator;
    [SerializeField] private ParticleSystem rightFootParticle;
    [SerializeField] private TwoBoneIKConstraint rightFootIK;
    [SerializeField] private BoxCollider rightDeathTrigger;

    [SerializeField, Space] private AnimationCurve rotationAffectCurve;
    [SerializeField] private AnimationCurve xzMoveCurve;
    [SerializeField] private AnimationCurve yMoveCurve;
    
    [SerializeField, Space] private AudioSource source;
    [SerializeField] private AudioClipMultiple creatureSounds;
    [SerializeField] private AudioClipMultiple footstepSoundsNear;
    [SerializeField] private AudioClipMultiple footstepSoundsNormal;
    [SerializeField] private AudioClipMultiple footstepSoundsDistant;
    
    [SerializeField] private float upOffset = 50f;
    [SerializeField] private float stepHighness = 50f;
    /// <summary>
    /// Seconds per step: Lifetime moves the mover for this long between footfalls, and Step spreads
    /// the swing over the same time.
    /// </summary>
    [SerializeField] private float stepTime = 5f;
    [SerializeField] private float moveSpeed = 5f;
    [SerializeField] private float rotateSpeed = 150f;
    /// <summary>
    /// Radius around the ground hit point in which a character not marked safe pulls the footfall
    /// horizontally onto its own position, keeping the ground height.
    /// </summary>
    [SerializeField] private float deliberatelyStompRange = 8f;
    /// <summary>
    /// Squared and compared with the camera's horizontal distance to the landing point to pick the
    /// near, normal or distant clips; the near value is also the camera shake radius.
    /// </summary>
    [SerializeField] private float consideredAsNearDistance = 20f;
    [SerializeField] private float consideredAsNormalDistance = 37f;

    public bool DontLoop { get; set; }
    
    /// <summary>
    /// Corner buffer for NavMesh paths; GetCornersNonAlloc fills at most its 30 entries and returns
    /// how many it wrote.
    /// </summary>
    private readonly Vector3[] pathCached = new Vector3[30];
    private UnityEngine.AI.NavMeshPath path;
    private static readonly int STEP_HASH = Animator.StringToHash("Step");

    private void Awake()
    {
        path = new UnityEngine.AI.NavMeshPath();
    }

    public void SetPatrolPath(Transform patrolPathParent)
    {
        // The route is captured as an array of positions now, so moving those child transforms
        // later does not change it.
        currentPatrolRoute = TransformUtils.ChildrenActive(patrolPathParent).Select(x => x.position).ToArray();
        patrolPointIndex = 0;
        
        var lookRool = Quaternion.LookRotation(MathUtils.WithoutYAxis(mover.position - leftFootTransform.position));
        leftFootTransform.rotation = lookRool;
        leftFootUpTransform.rotation = lookRool;

        lookRool = Quaternion.LookRotation(MathUtils.WithoutYAxis(mover.position - rightFootTransform.position));
        rightFootTransform.rotation = lookRool;
        rightFootUpTransform.rotation = lookRool;

        // Only the server walks the giant; any running Lifetime is stopped first so a new route
        // never runs two walkers at once.
        if (NetworkServer.active == false) return;
        if (lifetimeRoutine != null) StopCoroutine(lifetimeRoutine);
        lifetimeRoutine = Lifetime();
        StartCoroutine(lifetimeRoutine);
    }

    [ClientRpc]
    private void StepRpc(bool isLeft, Vector3 position, Vector3 normal, Quaternion rot)
    {
        SetFootPosition(isLeft, position, normal, rot);
    }

    private Vector3[] currentPatrolRoute;
    private Vector3 leftFootOffset;
    private Vector3 rightFootOffset;
    private bool isLeftFoot;
    private int patrolPointIndex;
    private int currentPathIndex;
    private IEnumerator stepRoutine;
    private IEnumerator lifetimeRoutine;
    /// <summary>
    /// Stays zero until AdjustSpeed's first check, three seconds after server start, so the mover
    /// holds still until then.
    /// </summary>
    private float moveSpeedMultiplier;

    public override void OnStartServer()
    {
        base.OnStartServer();
        leftFootOffset = leftFootTransform.localPosition;
        rightFootOffset = rightFootTransform.localPosition;
        StartCoroutine(AdjustSpeed());
    }

    /// <summary>
    /// Each outer pass plans a path to the current patrol point; the inner loop then walks and
    /// steps until reaching that point advances patrolPointIndex.
    /// </summary>
    private IEnumerator Lifetime()
    {
        while (true)
        {
            Vector3 pos = mover.position;
            // Both ends are snapped to the nearest NavMesh point within 50 units using the
            // big-thing filter; if sampling fails, the raw position is kept.
            if (UnityEngine.AI.NavMesh.SamplePosition(pos, out var findPos, 50f, NavMeshQueryFilterManager.BigThingFilter))
            {
                pos = findPos.position;
            }

            Vector3 patrol = currentPatrolRoute[patrolPointIndex];
            if (UnityEngine.AI.NavMesh.SamplePosition(patrol, out findPos, 50f, NavMeshQueryFilterManager.BigThingFilter))
            {
                patrol = findPos.position;
            }

            int pathLength;
            if (UnityEngine.AI.NavMesh.CalculatePath(pos, patrol, NavMeshQueryFilterManager.BigThingFilter, path))
            {
                pathLength = path.GetCornersNonAlloc(pathCached);
            }
            else
            {
                pathLength = 2;
                pathCached[0] = pos;
                pathCached[1] = patrol;
            }
            
            currentPathIndex = 0;
            int lastPatrolPointIndex = patrolPointIndex;
            while (lastPatrolPointIndex == patrolPointIndex)
            {
                var timePassed = 0f;
                // Movement runs for stepTime seconds per step even after the last corner is
                // reached, so footfalls keep a steady rhythm while standing.
                while (timePassed < stepTime)
                {
                    timePassed += Time.deltaTime;
                    if (currentPathIndex == pathLength)
                    {
                        yield return null;
                        continue;
                    }
                    Vector3 current = pathCached[currentPathIndex];
                    var dir = MathUtils.WithoutYAxis(current - mover.position);
                    mover.SetPositionAndRotation(
                        Vector3.MoveTowards(mover.position, current, moveSpeed * moveSpeedMultiplier  * Time.deltaTime),
                        Quaternion.RotateTowards(mover.rotation, Quaternion.LookRotation(dir), rotateSpeed *
                                                 Time.deltaTime)
                    );

                    // A corner counts as reached inside one unit, compared squared. Reaching the
                    // final corner advances the patrol index, which ends the inner loop after this
                    // step and plans a fresh path; on a 3-point route, index 2 wraps to 0.
                    if ((mover.position - current).sqrMagnitude < 1f)
                    {
                        currentPathIndex++;
                        if (currentPathIndex == pathLength)
                            if ((mover.position - current).sqrMagnitude < 1f)
                            {
                                // With DontLoop the coroutine ends at the last patrol point, so no
                                // further steps are taken.
                                if (DontLoop && patrolPointIndex + 1 == currentPatrolRoute.Length) yield break;
                                patrolPointIndex =
                                    (patrolPointIndex + 1) % currentPatrolRoute.Length;
                            }
                    }
                    yield return null;
                }
                
                isLeftFoot = !isLeftFoot;
                RaycastHit hit;

                // Casts straight down 200 units from 15 units above the foot's offset in mover
                // space, ignoring triggers and hitting only the giant ground layer.
                if (Physics.Raycast(Vector3.up * 15f + mover.TransformPoint((isLeftFoot ? leftFootOffset : rightFootOffset)),
                        Vector3.down, out hit, 200f, LayerManager.GiantGroundLayer.value, QueryTriggerInteraction.Ignore))
                {
                    var targetPoint = hit.point;
                    if (EntityUtils.HasAnyCharacterInRange(targetPoint, deliberatelyStompRange, out var characterInRange, a => a.IsSafe == false))
                    {
                        targetPoint = MathUtils.AsOfY(characterInRange.Position, targetPoint.y);
                    }
                    StepRpc(isLeftFoot, targetPoint, hit.normal,mover.rotation);
                }
            }
        }
    }

    private void SetFootPosition(bool isLeft, Vector3 position, Vector3 normal, Quaternion rot)
    {
        if (isLeft)
        {
            source.PlayOneShot(creatureSounds.GetClip());
        }

        stepRoutine = Step(isLeft, position, normal, rot);
        StartCoroutine(stepRoutine);
    }

    private IEnumerator Step(bool isLeft, Vector3 position, Vector3 normal, Quaternion rot)
    {
        Transform footTransform;
        Transform footUpTransform;
        Transform footRotationIK;
        Animator footAnimator;
        TwoBoneIKConstraint footIK;
        ParticleSystem footParticle;
        BoxCollider footDeathTrigger;

        // Picks a clip by the camera's horizontal distance to the landing point: at 25 units, 625
        // is above 20² = 400 but below 37² = 1369, so the normal clip plays.
        void PlayFootstepSound()
        {
            if (CameraBasics.Current == null) return;
            float distSqr = MathUtils.WithoutYAxisSqrMgntd(CameraBasics.Current.transform.position - position);
            if (distSqr < consideredAsNearDistance * consideredAsNearDistance)
            {
                source.PlayOneShot(footstepSoundsNear.GetClip());
            }
            else if (distSqr < consideredAsNormalDistance * consideredAsNormalDistance)
            {
                source.PlayOneShot(footstepSoundsNormal.GetClip());
            }
            else
            {
                source.PlayOneShot(footstepSoundsDistant.GetClip());
            }
        }
        
        float progress = 0f;

        if (isLeft)
        {
            footTransform = leftFootTransform;
            footUpTransform = leftFootUpTransform;
            footRotationIK = leftFootRotationIK;
            footAnimator = leftFootAnimator;
            footIK = leftFootIK;
            footParticle = leftFootParticle;
            footDeathTrigger = leftDeathTrigger;
        }
        else
        {
            footTransform = rightFootTransform;
            footUpTransform = rightFootUpTransform;
            footRotationIK = rightFootRotationIK;
            footAnimator = rightFootAnimator;
            footIK = rightFootIK;
            footParticle = rightFootParticle;
            footDeathTrigger = rightDeathTrigger;
        }

        footAnimator.CrossFadeInFixedTime(STEP_HASH,0.2f);
        footDeathTrigger.isTrigger = true;
        footTransform.GetPositionAndRotation(out var startPos, out var startRot);
        // The footstep sound is scheduled one second before landing, or at once if stepTime is one
        // second or less; with the default 5 it plays at 4 seconds.
        TryUtils.InvokeIn(this, Mathf.Max(stepTime-1f,0f), PlayFootstepSound);
        var startFootRotationIK = footRotationIK.rotation;
        
        while (progress < 1f)
        {
            yield return null;
            progress += Time.deltaTime / stepTime;
            // The unclamped lerp lets xzMoveCurve overshoot or undershoot the target; only the xz
            // part is used for the up transform.
            var pos = Vector3.LerpUnclamped(startPos, position, xzMoveCurve.Evaluate(progress));
            // The rotation finishes halfway through the step, because Slerp clamps progress * 2 at
            // 1.
            var rotRotationIK = Quaternion.Slerp(startRot, rot, progress * 2f);
            footIK.data.targetRotationWeight = rotationAffectCurve.Evaluate(progress);
            footUpTransform.SetPositionAndRotation(MathUtils.AsOfY(pos,footUpTransform.position.y), rotRotationIK);
            
            // upCenter rides upOffset above the midpoint of both up transforms, so it follows
            // whichever foot is moving.
            upCenter.position = ((leftFootUpTransform.position + rightFootUpTransform.position) * 0.5f) +
                                new Vector3(0f, upOffset, 0f);
            // Lift example: stepHighness 50 and a curve value of 0.5 put the foot 25 units above
            // the interpolated point.
            footTransform.SetPositionAndRotation(stepHighness * yMoveCurve.Evaluate(progress) * Vector3.up + pos, rotRotationIK);
            var newRot = Quaternion.LookRotation(
                Vector3.ProjectOnPlane(footTransform.forward, normal).normalized,
                normal);
            // The IK rotation blends from its start toward the foot's forward flattened onto the
            // ground normal, with the normal as up.
            footRotationIK.rotation = Quaternion.Slerp(startFootRotationIK, newRot, progress);
        }

        footDeathTrigger.isTrigger = false;
        footParticle.Play(true);
        CameraBasics.ShakeOnceCustom(position, consideredAsNearDistance, 6f);
        footTransform.position = position;
        footRotationIK.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(footTransform.forward, normal).normalized, normal);
        // Only the server reports the footfall to enemy hearing, as an environment noise at the
        // foot.
        if (NetworkServer.active)
        {
            EnemyHearableSoundData data = new EnemyHearableSoundData(NoiseSource.ENVIRONMENT, footTransform.position, Vector3.up, 1.5f, 10f, null);
            WorldServer.IMadeSoundOnServer(in data);
        }
    }

    /// <summary>
    /// Every three seconds on the server, walking runs at normal speed when a player is within 70
    /// units of the mover and at five times speed otherwise.
    /// </summary>
    private IEnumerator AdjustSpeed()
    {
        var waiter = new WaitForSeconds(3f);
        while (true)
        {
            yield return waiter;
            if (EntityUtils.HasAnyPlayerInRange(mover.position, 70f, out _))
            {
                moveSpeedMultiplier = 1f;
            }
            else
            {
                moveSpeedMultiplier = 5f;
            }
        }
    }
}
