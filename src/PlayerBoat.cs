/*
 * Drives the player's boat. Once the boat has been pushed to the sea, each physics step burns fuel
 * and sets a target speed. While spline following is on, the step also advances the boat along a
 * spline by a normalized position. Active damage spots divide both the speed and the fuel burn, so
 * a damaged boat moves slower but also burns fuel more slowly per second. The server triggers
 * damage, repairs and refuelling and broadcasts them to clients through RPCs, and
 * LandToWaterFirstTime switches on both sea movement and spline following.
 */
using Mirror;
using System;
using System.Collections;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using static MathUtils;

public class PlayerBoat : Boat
{
    [SerializeField] private bool pushedToTheSea;
    [SerializeField] private AnimationCurve yAdditionOnWaterLand;

    [Space]
    [SerializeField] private float moveSpeedMin = 1f;
    [SerializeField] private float moveSpeedMax = 8f;
    [SerializeField] private float turnSpeed = 15f;

    [Space]
    [SerializeField] private SplineContainer splineContainer;
    [SerializeField] private bool _followingSpline;
    [SerializeField] private Transform[] dockTransforms;
    [SerializeField] private Transform stickToWater;

    [SerializeField] private SideBoat[] attachBoatsAtStart;
    [SerializeField] private Transform[] boatAttachFrom;

    [Space]
    [SerializeField] private Transform damagesParent;

    [Space]
    [SerializeField] private float fuelReserveMax = 500f;
    [SerializeField] private float fuelReserveFillPerGas = 150f;
    [SerializeField] private float fuelReserveRefillCooldown = 3f;
    [SerializeField] private BoxCollider fuelCollider;
    [SerializeField] private GameObject fuelModelMesh;
    [SerializeField] private MeshRenderer fuelRenderer;

    public float SpeedNormalized { get; set; }
    public override float3 SearchPosition => stickToWater.position;
    protected override bool IsFollowingSpline => _followingSpline;
    public float FuelReserve => fuelReserve;
    public float FuelReserveNormalized => fuelReserve / fuelReserveMax;
    public float FuelReserveFillPerGas => fuelReserveFillPerGas;
    public float FuelReserveMax => fuelReserveMax;

    private Spline spline;
    private float splineLength;
    private InteractWithCorrectItem fuelReserveInteract;

    /// <summary>
    /// The following field is the normalized spline parameter in 0..1, and FixedUpdate stops
    /// driving along the spline once it reaches 1.
    /// </summary>
    [Space]
    [SerializeField] private float currentSplinePosition;
    [SerializeField] private float fuelReserve;

    /// <summary>
    /// Holds the number of active children under damagesParent, recounted by the damage and fix
    /// RPCs; the speed and fuel divider is this count plus one.
    /// </summary>
    [SerializeField] private int activeDamagesCount;
    private MaterialPropertyBlock fuelBlock;

    public override Vector3 PredictFutureAddition(float timeAhead)
    {
        if (!IsFollowingSpline) return base.PredictFutureAddition(timeAhead);

        // Advances the parameter by time times speed over spline length and returns the offset
        // from the current position; for example, 2 s at speed 4 on a 200-unit spline moves the
        // parameter by 0.04.
        return (Vector3)SplineUtility.EvaluatePosition(spline, currentSplinePosition + timeAhead * CalculateMoveSpeed(activeDamagesCount + 1) / splineLength) - transform.position;
    } 
    protected override void Awake()
    {
        base.Awake();
        spline = splineContainer.Spline;
        splineLength = spline.GetLength();
        fuelReserveInteract = fuelCollider.GetComponent<InteractWithCorrectItem>();

        fuelBlock = new MaterialPropertyBlock();

        // A boat already at sea is snapped onto the spline point at sea level (y 0), keeping only
        // its yaw, but it starts off the spline so it moves freely.
        if (pushedToTheSea)
        {
            _followingSpline = false;
            var pos = (Vector3)SplineUtility.EvaluatePosition(spline, currentSplinePosition);
            pos.y = 0;
            transform.SetPositionAndRotation(pos, Quaternion.Euler(0f, transform.eulerAngles.y, 0f));
        }
    }
    public override void OnStartServer()
    {
        SeagateThink.SetPlayerBoat(this);
        base.OnStartServer();
    }
    public override void OnStartClient()
    {
        base.OnStartClient();
        SeagateThink.SetPlayerBoat(this);

        // Pairs each start boat with the dock and attach transforms of the same index, so both
        // arrays need at least as many entries as attachBoatsAtStart.
        for (int i = 0, c = attachBoatsAtStart.Length; i < c; i++)
        {
            attachBoatsAtStart[i].Attach(dockTransforms[i], boatAttachFrom[i]);
        }
    }

    void Update()
    {
        if (isServer)
        {
            // On the server, F2 damages one of the currently inactive damage spots, using the
            // first element of the sequence that MathUtils.Randomize returns.
            if (Input.GetKeyDown(KeyCode.F2))
            {
                var res = MathUtils.Randomize(damagesParent.Children().Select((x, i) => (x, i)).Where(a => !a.Item1.gameObject.activeSelf)).First();
                DamageShip(res.Item2);
            }
        }
    }
    protected override void FixedUpdate()
    {
        if (!pushedToTheSea) return;

        // Reset every step, so the target becomes zero whenever the boat is stopped, past the
        // spline end or out of fuel; base.FixedUpdate still runs in all those cases.
        TargetSpeed = 0;

        if (!IsStopped
            && (!IsFollowingSpline || currentSplinePosition < 1)
            )
        {
            float divider = DepleteFuel();

            // Fuel is checked after depleting, so the step that drains the last fuel produces no
            // movement.
            if (fuelReserve > 0f)
            {
                var moveSpeed = CalculateMoveSpeed(divider);
                TargetSpeed = moveSpeed;

                if (IsFollowingSpline)
                {
                    SplineMovement(moveSpeed);
                }
            }
        }
        base.FixedUpdate();
    }

    private void SplineMovement(float moveSpeed)
    {
        var moveForward = moveSpeed * Time.fixedDeltaTime;

        // Converts world distance to the normalized parameter: 4 units/s with a 0.02 s step moves
        // 0.08 units, which is 0.0004 on a 200-unit spline.
        currentSplinePosition += moveForward / splineLength;

        float3 position = SplineUtility.EvaluatePosition(spline, currentSplinePosition);
        // Keeps the current height, so the spline only sets the horizontal position.
        position.y = transform.position.y;

        transform.position = position;

        Quaternion toRotation = Quaternion.LookRotation(SplineUtility.EvaluateTangent(spline, currentSplinePosition), Vector3.up);
        // Turns at most turnSpeed degrees per second toward the spline tangent, so sharp bends are
        // smoothed.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, toRotation, turnSpeed * Time.fixedDeltaTime);
    }
    private float DepleteFuel()
    {
        // Burns one unit per second divided by damages plus one, clamps the reserve at zero and
        // refreshes the gauge every step.
        var divider = (activeDamagesCount + 1);
        fuelReserve -= Time.fixedDeltaTime / divider;
        fuelReserve = Mathf.Max(0f, fuelReserve);
        UpdateFuelSlider();
        return divider;
    }

    private void UpdateFuelSlider()
    {
        // The fuel interaction accepts a refill only while a full can fits: with a max of 500 and
        // 150 per fill, it is enabled below 350.
        fuelReserveInteract.enabled = fuelReserve < fuelReserveMax - fuelReserveFillPerGas;

        // Passes fullness as a 0..1 ratio through a property block, leaving the shared material
        // untouched.
        fuelBlock.SetFloat(AlarmRobot.HASH_FULLNESS, fuelReserve / fuelReserveMax);
        fuelRenderer.SetPropertyBlock(fuelBlock);
    }

    [ServerCallback]
    public void DamageShip(int spotIndex)
    {
        // Returns on clients; the ClientRpc then applies the change on every client, including a
        // host.
        if (!NetworkServer.active) return;
        DamageShipRpc(spotIndex);
    }

    [ServerCallback]
    public void FixShip(int spotIndex)
    {
        if (!NetworkServer.active) return;
        FixShipRpc(spotIndex);
    }

    [ClientRpc]
    private void DamageShipRpc(int spotIndex)
    {
        damagesParent.GetChild(spotIndex).gameObject.SetActive(true);
        // Recounting active children instead of incrementing keeps the count right when the same
        // spot is damaged twice or fixed while already fixed.
        activeDamagesCount = damagesParent.ChildrenActive().Count();
    }

    [ClientRpc]
    private void FixShipRpc(int spotIndex)
    {
        damagesParent.GetChild(spotIndex).gameObject.SetActive(false);
        activeDamagesCount = damagesParent.ChildrenActive().Count();
    }

    [ServerCallback]
    public void FillGas()
    {
        if (!NetworkServer.active) return;
        fuelReserve += fuelReserveFillPerGas;

        // Clamped at the maximum: 400 plus 150 becomes 500.
        if (fuelReserve > fuelReserveMax)
        {
            fuelReserve = fuelReserveMax;
        }

        FillResultRpc(fuelReserve);
    }

    [ClientRpc]
    private void FillResultRpc(float fuelReserve)
    {
        // The server already holds the value, so only remote clients copy it.
        if (!isServer) this.fuelReserve = fuelReserve;

        UpdateFuelSlider();

        // After each fill or load, hides the fuel model at 2.3 s and re-enables the fuel collider
        // at 3 s.
        this.InvokeIn(2.3f, () => fuelModelMesh.SetActive(false));
        this.InvokeIn(3f, () => fuelCollider.enabled = true);
    }

    public void LandToWaterFirstTime()
    {
        // The target is the spline point at the current parameter, flattened to sea level.
        var beginPosition = (Vector3)SplineUtility.EvaluatePosition(spline, currentSplinePosition);
        beginPosition.y = 0;

        IEnumerator Do()
        {
            transform.GetPositionAndRotation(out Vector3 position, out Quaternion rotation);
            Quaternion endRotation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);

            float progress = 0f;
            while (progress < 1f)
            {
                // Lasts about four seconds; position and rotation follow the eased progress, while
                // the height curve uses the raw progress.
                progress += Time.deltaTime / 4f;
                float eased = EaseInOutCubic(progress);

                Vector3 newPosition = Vector3.Lerp(position, beginPosition, eased);
                newPosition.y += yAdditionOnWaterLand.Evaluate(progress);
                transform.SetPositionAndRotation(newPosition, Quaternion.Slerp(rotation, endRotation, eased));

                yield return null;
            }

            // Spline following and the sea flag switch on only after the move finishes, so
            // FixedUpdate leaves the boat alone during the landing.
            _followingSpline = true;
            pushedToTheSea = true;
        }

        StartCoroutine(Do());
    }

    public PlayerBoatSaveData OnSaveServer()
    {
        // Only horizontal position and yaw are stored; height is rebuilt as zero on load.
        var trans = transform;
        return new PlayerBoatSaveData
        {
            positionX = trans.position.x,
            positionZ = trans.position.z,
            yaw = trans.eulerAngles.y,
            fuelReserve = fuelReserve,
            pushedToTheSea = pushedToTheSea
        };
    }

    public void LoadOnServer(PlayerBoatSaveData save)
    {
        // A save from before the boat reached the sea changes nothing; otherwise the boat resumes
        // off the spline at the saved pose.
        if (!save.pushedToTheSea) return;
        pushedToTheSea = true;
        _followingSpline = false;

        transform.SetPositionAndRotation(new Vector3(save.positionX, 0, save.positionZ), Quaternion.Euler(0f, save.yaw, 0f));
        fuelReserve = save.fuelReserve;

        // Sends the loaded fuel through the refuelling RPC, so clients sync it and the fuel model
        // and collider timers run as well.
        FillResultRpc(fuelReserve);
    }

    protected override void OnSearchResultCame(float seaHeight)
    {
        // Moves the sampling point to the reported sea height; SearchPosition reads this
        // transform.
        stickToWater.position = stickToWater.position.AsOfY(seaHeight);
    }

    private float CalculateMoveSpeed(float divider)
    {
        // Example: min 1, max 8, SpeedNormalized 0.5 and two damages give a Lerp of 4.5, divided
        // by 3 to make 1.5.
        return Mathf.Lerp(moveSpeedMin, moveSpeedMax, SpeedNormalized) / divider;
    }

    static float EaseInOutCubic(float x)
    {
        // Example: 0.25 gives 0.0625 and 0.75 gives 0.9375, so motion starts and ends slowly.
        return x < 0.5f ? 4 * x * x * x : 1 - Mathf.Pow(-2 * x + 2, 3) / 2f;
    }
}
