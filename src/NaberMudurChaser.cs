/*
 * Moves a car along a spline at constant speed, pausing at blocking complications, steering the
 * front tires toward a point ahead and spinning every tire. FixedUpdate advances a normalized
 * spline position and records the previous and target poses. LateUpdate blends between those poses
 * by the time elapsed since that step, which smooths motion between physics ticks. Both rely on
 * the spline length and tire angles cached in OnStartClient. Reaching position 1 fires the end
 * event and disables the component.
 */
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Splines;

public class NaberMudurChaser : NetworkBehaviour
{
    [SerializeField] private float allTiresTurnAmount = 750; //DEGREES PER SECOND
    [SerializeField] private float frontTurnMultiplier = 9;
    [SerializeField] private float frontTurnMax = 45;
    [SerializeField] private float speed = 7.5f;
    [SerializeField] private UnityEvent OnChaseStarted;
    [SerializeField] private SplineContainer splineContainer;
    [SerializeField] private Transform car;
    [SerializeField] private MudurComplication[] complications;
    [SerializeField] private UnityEvent OnChaseEnded;
    [SerializeField] private GameObject jumpscareObject;
    [SerializeField] private Transform[] allTires;

    public Transform Car => car;

    [SerializeField] float turnAhead;

    /// <summary>
    /// Spline length in world units, used to turn speed and turnAhead into normalized spline units.
    /// </summary>
    float totalLength;

    float splinePosition = 0;

    /// <summary>
    /// Seconds since the last fixed step, reset by FixedUpdate and advanced by LateUpdate.
    /// </summary>
    protected float interpLerp = 0;

    protected Vector3 targetPos;
    protected Vector3 lastPos;
    protected Quaternion targetRot;
    protected Quaternion lastRot;
    Spline currentSpline;

    /// <summary>
    /// Euler angles for each tire, seeded from its local rotation; indices 0 and 1 also steer.
    /// </summary>
    Vector3[] tireRots;

    public override void OnStartClient()
    {
        base.OnStartClient();

        currentSpline = splineContainer.Spline;
        totalLength = currentSpline.GetLength();

        splineContainer.Evaluate(splinePosition, out var posF, out var direction, out _);
        lastPos = posF;
        lastRot = Quaternion.LookRotation(direction);

        targetPos = lastPos;
        targetRot = lastRot;

        interpLerp = 0;

        int tireCount = allTires.Length;
        tireRots = new Vector3[tireCount];
        for (int i = 0; i < tireCount; i++)
        {
            tireRots[i] = allTires[i].localEulerAngles;
        }

        car.SetPositionAndRotation(posF, Quaternion.LookRotation(direction));
    }

    void OnEnable()
    {
        OnChaseStarted.Invoke();
    }
    
    void FixedUpdate()
    {
        float oldSplinePosition = splinePosition;

        // Inside FixedUpdate, deltaTime is the fixed step: speed 7.5 on a 150-unit spline with
        // 0.02 second steps advances 0.001 per step.
        splinePosition += speed / totalLength * Time.deltaTime;

        int complicationCount = complications.Length;
        for (int i = 0; i < complicationCount; i++)
        {
            // A passed, unresolved complication fires its reached event only once; if a listener
            // marks it resolved during that event, the car continues.
            if (!complications[i].resolved && splinePosition >= complications[i].position)
            {
                if (!complications[i].reachedBefore)
                {
                    complications[i].OnReachedComplication.Invoke(complications[i]);
                    complications[i].reachedBefore = true;
                    if (complications[i].resolved)
                    {
                        continue;
                    }
                } 
                if (complications[i].cantMoveUntilResolved)
                {
                    // Undoing the step and returning skips the pose update, so with Lerp and Slerp
                    // clamped at 1 the car rests at its last target.
                    splinePosition = oldSplinePosition;
                    return;
                }
            }
        }

        splineContainer.Evaluate(splinePosition, out var posF, out var direction, out _);
        splineContainer.Evaluate(splinePosition + turnAhead / totalLength, out var posF_1, out var directionF, out _);
        
        var flatVec = posF_1 - posF;
        Vector3 v = MathUtils.WithoutYAxis(flatVec).normalized;
        
        // Steering is frontTurnMultiplier times the signed yaw between the current tangent and the
        // chord to a point turnAhead ahead; 3 degrees times 9 gives 27, and 6 degrees gives 54,
        // which is clamped to 45.
        var targetDirection = frontTurnMultiplier 
            * Vector3.SignedAngle(MathUtils.WithoutYAxis(direction).normalized, v, Vector3.up);


        targetDirection = Mathf.Clamp(targetDirection, -frontTurnMax, frontTurnMax);
        
        for (int i = 0; i < 2; i++)
        {
            tireRots[i].y = targetDirection;
        }
        
        for (int i = 0; i < allTires.Length; i++)
        {
            // At 750 degrees per second with a 0.02 second step, each tire rolls 15 degrees per
            // step.
            tireRots[i].x += allTiresTurnAmount * Time.fixedDeltaTime;
        }

        // The start pose is the car's current, already interpolated pose.
        lastPos = car.position;
        lastRot = car.rotation;
        targetPos = posF;
        targetRot = Quaternion.LookRotation(direction);
    
        interpLerp = 0;

        // Overshoot is clamped to 1, and disabling stops both updates, so the end event fires
        // once.
        if (splinePosition >= 1)
        {
            splinePosition = 1;
            OnChaseEnded.Invoke();
            this.enabled = false;
        }
    }

    void LateUpdate()
    {
        interpLerp += Time.deltaTime;
        // The fraction of a fixed step elapsed; values above 1 are clamped by Lerp and Slerp.
        float lerpamount = interpLerp / Time.fixedDeltaTime;
        
        car.SetPositionAndRotation(Vector3.Lerp(lastPos, targetPos, lerpamount), Quaternion.Slerp(lastRot, targetRot, lerpamount));
        for (int i = 0; i < allTires.Length; i++)
        {
            allTires[i].localRotation = Quaternion.Euler(tireRots[i]);
        }
    }

    /// <summary>
    /// Seconds to cover the spline at full speed, excluding any time paused at complications.
    /// </summary>
    public float CalculateDuration() => totalLength / speed;

    [System.Serializable]
    public class MudurComplication
    {
        public bool resolved;
        public bool cantMoveUntilResolved;
        /// <summary>
        /// The normalized spline position at which the complication is reached.
        /// </summary>
        [Range(0, 1)] public float position;
        public UnityEvent<MudurComplication> OnReachedComplication;
        public UnityEvent OnComplicationResolved;
        /// <summary>
        /// Hidden flag that lets the reached event fire only once.
        /// </summary>
        [HideInInspector] public bool reachedBefore;
    }
}
