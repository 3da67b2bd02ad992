/*
 * Moves a cart along a chain of splines while players hold the interaction, at a speed scaled by
 * the share of all players who are pushing. FixedUpdate advances a normalized spline position,
 * halts at blocking complications until they are marked resolved, and sets a target pose that
 * LateUpdate interpolates toward every frame. When a spline's end is passed, the server sends
 * ForceSyncRpc, which snaps each client to the start of the next spline and runs the subclass's
 * transition coroutine before pushing resumes. Passing the end of the last spline activates the
 * drill and raises OnActivate.
 */
using Mirror;
using System;
using System.Collections;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Splines;

public abstract class Drill : HoldInteraction, IActivator
{
    [SerializeField]
    private SplineContainer splineContainer;
    [SerializeField]
    private float moveSpeed = 0.3f;

    [SerializeField]
    protected Transform cart;
    [SerializeField]
    protected Animator cartAnimator;

    [Space, SerializeField]
    protected AudioSource drillMovementSource;
    [SerializeField]
    private VolumeMultiplier drillMovement;
    [SerializeField]
    private AudioClip complicationReachClip;

    /// <summary>
    /// Per-spline end position, indexed like splines; passing it clamps splinePosition there and
    /// moves on to the next spline.
    /// </summary>
    [SerializeField]
    private float[] splineEnds;

    protected static readonly int HASH_IDLE = Animator.StringToHash("Idle");
    protected static readonly int HASH_WALK = Animator.StringToHash("Walk");
    protected static readonly int HASH_DRILLING = Animator.StringToHash("Drilling");

    private Spline[] splines;
    [SerializeField]
    protected float splinePosition;
    private int currentSplineIndex;
    /// <summary>
    /// Set while a spline transition runs, from the spline end until OnSplineEnded finishes, so
    /// FixedUpdate leaves the cart still.
    /// </summary>
    private bool canNotBePushed = false;
    private int playersPushing = 0;

    /// <summary>
    /// While true, the currentAnimation setter ignores every change, so a subclass can hold one
    /// animation.
    /// </summary>
    protected bool cantChangeAnimation = false;

    [SerializeField]
    private DrillComplication[] complications;

    private Transform parent;

    public Transform Cart => cart;
    protected Spline currentSpline => splines[currentSplineIndex];

    public event Action OnActivate;
    public bool IsActivated { get; private set; } = false;

    /// <summary>
    /// Interaction speed is 0.6 times the fraction of all players pushing, e.g. 2 of 4 players
    /// gives 0.6 * 0.5 = 0.3.
    /// </summary>
    public override float SpeedMultiplier => 0.6f * ((float)playersPushing / (float)PlayerController.AllPlayers.Count);
    public override Vector3? ShowAt => cart.position;

    private int _currentAnimation;
    protected int currentAnimation
    {
        get
        {
            return _currentAnimation;
        }
        set
        {
            // Repeated values are skipped so the 0.25 s crossfade is not restarted every fixed
            // step.
            if(value == _currentAnimation || cantChangeAnimation)
            {
                return;
            }

            // The movement sound is heard only while walking and is silenced for any other
            // animation.
            drillMovement.Volume = value == HASH_WALK ? 1 : 0;
            _currentAnimation = value;
            cartAnimator.CrossFadeInFixedTime(value, 0.25f);
        }
    }

    public override bool CanInteract(PlayerController player) => !IsActivated;

    private void Awake()
    {
        parent = splineContainer.transform;
        splines = splineContainer.Splines.ToArray();

        //Force a sync
        SplineUtility.Evaluate(currentSpline, splinePosition, out float3 pos, out float3 forward, out float3 _);
        // Interpolation endpoints are set equal so LateUpdate holds the cart at the starting pose
        // instead of sliding from the origin.
        EvaluateRealPosition(in pos, in forward, out Vector3 actualPos, out Vector3 actualTangent);

        lastPos         = actualPos;
        lastRot         = Quaternion.LookRotation(actualTangent);
        targetPos       = lastPos;
        targetRot       = lastRot;
        interpLerp      = 0f;

        cart.SetPositionAndRotation(actualPos, Quaternion.LookRotation(actualTangent));
    }

    /// <summary>
    /// Interpolation state: FixedUpdate moves the cart from lastPos/lastRot toward
    /// targetPos/targetRot, and LateUpdate blends between them.
    /// </summary>
    protected Vector3 targetPos;
    protected Vector3 lastPos;
    protected Quaternion targetRot;
    protected Quaternion lastRot;
    protected float interpLerp;

    private void LateUpdate()
    {
        interpLerp += Time.deltaTime;
        // The blend factor is the time since the last fixed step over one fixed step, e.g. 0.01 s
        // of a 0.02 s step gives 0.5; Lerp and Slerp clamp it to 1, so the cart rests on the
        // target until the next step.
        float slerp = interpLerp / Time.fixedDeltaTime;

        cart.SetPositionAndRotation(Vector3.Lerp(lastPos, targetPos, slerp), Quaternion.Slerp(lastRot, targetRot, slerp));
    }

    private void FixedUpdate()
    {
        // With nobody pushing, the drill activated or a transition running, the cart neither moves
        // nor changes animation.
        if (playersPushing == 0 || IsActivated || canNotBePushed)
            return;

        float lastSplinePos = splinePosition;
        // Inside FixedUpdate deltaTime is the fixed step, e.g. moveSpeed 0.3, 1 of 2 players,
        // chaos factor 1 and a 0.02 s step advance 0.003 along the spline.
        splinePosition += moveSpeed * Time.deltaTime * ((float)playersPushing / (float)PlayerController.AllPlayers.Count) * WorldServer.ChaosValue_1_2;

        if(lastSplinePos != splinePosition)
        {
            for (int i = 0, c = complications.Length; i < c; i++)
            {
                // Only unresolved complications on the current spline whose position has been
                // reached or passed are considered.
                if (complications[i].resolved || complications[i].splineIndex != currentSplineIndex || splinePosition < complications[i].position)
                    continue;

                // reachedBefore makes the reach event, sound and enemy noise happen once per
                // complication, while the blocking check below runs on every step.
                if (!complications[i].reachedBefore)
                {
                    complications[i].OnReachedComplication.Invoke(complications[i]);
                    complications[i].reachedBefore = true;

                    // A handler may resolve the complication at once, in which case the cart keeps
                    // moving on this step.
                    if (complications[i].resolved)
                        continue;

                    if (complications[i].cantMoveUntilResolved)
                    {
                        drillMovementSource.PlayOneShot(complicationReachClip, 2);
                        if (NetworkServer.active)
                        {
                            EnemyHearableSoundData noise = new EnemyHearableSoundData(NoiseSource.DRILL, transform.position, Vector3.up, 1.3f, 2f);
                            WorldServer.IMadeSoundOnServer(in noise);
                        }
                    }
                }

                // A blocking complication undoes this step's advance and returns early, so the
                // cart idles and the target pose is not recomputed.
                if (complications[i].cantMoveUntilResolved)
                {
                    splinePosition = lastSplinePos;
                    currentAnimation = HASH_IDLE;

                    return;
                }
            }
        }

        currentAnimation = HASH_WALK;

        SplineUtility.Evaluate(currentSpline, splinePosition, out float3 pos, out float3 forward, out float3 _);
        EvaluateRealPosition(in pos, in forward, out Vector3 actualPos, out Vector3 actualTangent);

        // Interpolation restarts from the pose actually on screen, so a partly finished blend is
        // not snapped.
        lastPos         = cart.position;
        lastRot         = cart.rotation;
        targetPos       = actualPos;
        targetRot       = Quaternion.LookRotation(actualTangent);

        interpLerp = 0f;

        // The end check runs after the target pose is set, so on the crossing step the pose was
        // evaluated just past the end.
        if(splinePosition > splineEnds[currentSplineIndex])
        {
            splinePosition = splineEnds[currentSplineIndex];

            //Get next spline or end
            if((++currentSplineIndex) != splines.Length)
            {
                // Pushing stays locked until ForceSyncRpc's coroutine finishes; position 0 is the
                // start of the new spline.
                canNotBePushed = true;

                splinePosition = 0f;

                // Only the server broadcasts the sync, passing the index of the spline that just
                // ended.
                if(isServer)
                {
                    ForceSyncRpc(currentSplineIndex - 1);
                }
            }
            else
            {
                // After the last spline the index equals splines.Length, but IsActivated makes
                // FixedUpdate return before currentSpline is read again.
                IsActivated = true;
                OnActivate?.Invoke();
            }
        }
    }

    public override void OnStartedLooking(PlayerController player)
    {
        base.OnStartedLooking(player);
        StaticInstance<InGameUI>.Instance.StartLookingAtDrill();
    }

    [ClientRpc]
    protected override void OnInteractionPlayerAmountChangeRpc(int amount)
    {
        // Runs on clients, so every client keeps its own pushing count for speed and animation;
        // zero pushers switch to idle.
        playersPushing = amount;
        if (amount == 0)
        {
            currentAnimation = HASH_IDLE;
        }

        StaticInstance<InGameUI>.Instance.UpdateDrillPlayersPushingCount(amount);
    }

    /// <summary>
    /// Pushing is re-enabled only after the subclass's transition coroutine completes.
    /// </summary>
    private IEnumerator OnSplineEnded(int splineIndex)
    {
        yield return StartCoroutine(_OnSplineEnded(splineIndex));
        canNotBePushed = false;
    }

    /// <summary>
    /// Transition run by a subclass when a spline ends; splineIndex is the spline that finished.
    /// </summary>
    protected abstract IEnumerator _OnSplineEnded(int splineIndex);

    [ClientRpc]
    private void ForceSyncRpc(int splineIndex)
    {
        // Sets the same state FixedUpdate set on the server, so clients agree on the new spline
        // index and position 0 whatever their own progress was.
        canNotBePushed = true;
        currentSplineIndex = splineIndex + 1;
        splinePosition = 0f;

        // The cart is placed at the very end (t = 1) of the finished spline with interpolation
        // collapsed, then the transition starts.
        SplineUtility.Evaluate(splines[splineIndex], 1, out float3 posStart, out float3 forStart, out _);
        EvaluateRealPosition(in posStart, in forStart, out Vector3 actualPosStart, out Vector3 actualTangentStart);

        lastPos = actualPosStart;
        lastRot = Quaternion.LookRotation(actualTangentStart);
        targetPos = lastPos;
        targetRot = lastRot;
        interpLerp = 0f;

        cart.SetPositionAndRotation(targetPos, targetRot);
        StartCoroutine(OnSplineEnded(splineIndex));
    }

    /// <summary>
    /// Spline data is in the container's local space; it is converted to world space through the
    /// container's transform, or used as it is when there is no parent.
    /// </summary>
    private void EvaluateRealPosition(in float3 position, in float3 tangent, out Vector3 worldPosition, out Vector3 worldTangent)
    {
        if(parent != null)
        {
            worldPosition   = parent.TransformPoint(position);
            worldTangent    = parent.TransformDirection(tangent);
        }
        else
        {
            worldPosition   = position;
            worldTangent    = tangent;
        }
    }

    [Serializable]
    public class DrillComplication
    {
        public string name;
        public bool resolved;
        public int splineIndex;
        public bool cantMoveUntilResolved;
        /// <summary>
        /// Normalized position along the spline given by splineIndex, compared against
        /// splinePosition in FixedUpdate.
        /// </summary>
        [Range(0f, 1f)]
        public float position;
        public UnityEvent<DrillComplication> OnReachedComplication;
        public UnityEvent OnComplicationResolved;

        /// <summary>
        /// Set the first time the cart reaches this complication so its reach event does not fire
        /// again.
        /// </summary>
        [HideInInspector]
        public bool reachedBefore = false;
    }
}
