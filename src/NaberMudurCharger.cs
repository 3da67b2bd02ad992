/*
 * Drives a networked charging car toward a player. Charge, reached through Initialize (which
 * initial-state deserialization calls on clients), starts a steering coroutine and a local
 * line-of-sight sound check. The steering coroutine waits 3 s, then for up to 20 s leads the
 * target using its velocity, spins and steers the tire transforms, and moves a CharacterController
 * with its own vertical speed. On the server the car is destroyed through the manager when it
 * times out, gets stuck or falls. A box hit, or a nearby sound of one frequency, cancels all this
 * and launches the car on a spinning 3-second flight that ends in an explosion.
 */
using System.Collections;
using DG.Tweening;
using Mirror;
using UnityEngine;

public class NaberMudurCharger : NetworkBehaviour, IBoxable, ITrambolinable {

    [SerializeField] private float acceleration = 5f;
    [SerializeField] private float speed = 15f;
    [SerializeField] private float steer = 3f;

    [SerializeField] private GameObject lightsObject;
    [SerializeField] private AudioSource mudurSource;
    [SerializeField] private AudioClip seenClip;
    [SerializeField] private AudioClip laughClip;

    [SerializeField] private AnimationCurve predictCurve;
    [SerializeField] private AnimationCurve steerCurve;
    [SerializeField] private float allTiresTurnAmount = 750f;
    [SerializeField] private float frontTurnMultiplier = 9f;
    [SerializeField] private float frontTurnMax = 45f;
    [Space]
    [SerializeField] private Transform[] allTires;

    [SerializeField, ShowOnly] private float velocity;
    [SerializeField, ShowOnly] private float distance;
    /// <summary>
    /// With no target the point one unit ahead is returned, so the car keeps driving straight along
    /// its facing.
    /// </summary>
    private Vector3 TargetPosition {
        get {
            if (target != null)
                return target.Position;
            return transform.position + transform.forward;
        }
    }

    private float? targetYVelocity;
    /// <summary>
    /// The getter always reports 0. A value set here is held until the next driving frame, which
    /// adopts it as the vertical speed. XZVelocity ignores writes.
    /// </summary>
    public float YVelocity { get => 0; set => targetYVelocity = value; }
    public Vector3 XZVelocity { get => Vector3.zero; set { } }

    private bool laughed;
    private Vector3[] tireRots;
    private bool exploded;
    private bool holyShitItsAFlyingCar;

    /// <summary>
    /// Caches the controller and each tire's starting local Euler angles, which the driving loop
    /// then edits in place, so allTires must be assigned before Awake.
    /// </summary>
    void Awake() {
        cc = GetComponent<CharacterController>();
        var len = allTires.Length;
        tireRots = new Vector3[len];
        for (int i = 0; i < len; i++) {
            tireRots[i] = allTires[i].localEulerAngles;
        }
    }

    public void Initialize(PlayerController ply) {
        Charge(ply);
    }

    public override void OnStartServer() {
        WorldServer.OnSoundHeard += WorldServer_OnSoundHeard;
        base.OnStartServer();
    }


    public override void OnStopServer() {
        WorldServer.OnSoundHeard -= WorldServer_OnSoundHeard;
        base.OnStopServer();
    }

    /// <summary>
    /// Reacts only to sounds of frequency 1.5 that are in range. sqrMagnitude·0.2 &lt; 25 means
    /// sqrMagnitude &lt; 125, about 11.2 units. The push direction points from the sound to the
    /// car.
    /// </summary>
    private void WorldServer_OnSoundHeard(EnemyHearableSoundData data) {
        if (data.frequency != 1.5f)
            return;

        var diff = (transform.position - data.position);
        if (diff.sqrMagnitude * 0.2f < 25) {
            OnBoxedOnServer(data.position, diff.normalized, 25);
        }
    }

    public void OnBoxedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power) => GetBoxedRpc(cameraPos, cameraForward, power);

    [ClientRpc]
    private void GetBoxedRpc(Vector3 cameraPos, Vector3 cameraForward, float power) {
        if (holyShitItsAFlyingCar)
            return;

        holyShitItsAFlyingCar = true;
        const float anglesPerSecond = 200f;

        StopAllCoroutines();

        target = null;
        var localPoint = transform.InverseTransformPoint(cameraPos);
        var up = Vector3.Cross(localPoint.normalized, cameraForward);
        up = up.normalized * anglesPerSecond;

        // Setting y to sin 20° ≈ 0.342 before normalizing tilts a horizontal unit push about 19°
        // upward. The flight then covers 90 units per second for 3 s, 270 units in all.
        cameraForward.y = Mathf.Sin(Mathf.Deg2Rad * 20);
        cameraForward = cameraForward.normalized;

        IEnumerator DoDaFlyingScene() {
            var tPassed = 0f;
            while (tPassed < 3f) {
                transform.Rotate(up * Time.deltaTime, Space.Self);
                transform.position += 90f * Time.deltaTime * cameraForward;
                tPassed += Time.deltaTime;
                yield return null;
            }

            // Only the server broadcasts the explosion and removes the car, so clients only
            // animate the flight.
            if (NetworkServer.active) {
                NetworkServer.SendToReady(new ExplosionMessage(transform.position, ExplosionType.Generic));
                YozgatThink.MudurManager.DestroyCharger();
            }
            yield break;
        }


        StartCoroutine(DoDaFlyingScene());
    }

    [ClientRpc]
    public void OnHitAnybodyRpc() {
        if (laughed)
            return;

        laughed = true;
        mudurSource.PlayOneShot(laughClip, 2f);
    }

    private PlayerController target;
    CharacterController cc;
    private Vector3 lastPosition;

    /// <summary>
    /// Both coroutines run on whichever side calls this, so server and clients simulate the drive
    /// independently from the same start.
    /// </summary>
    public void Charge(PlayerController chargeTo) {
        target = chargeTo;
        StartCoroutine(DoFeedMsg());
        StartCoroutine(BakilmissaSleep());
    }

    IEnumerator DoFeedMsg() {
        // Faces the target on the horizontal plane. During the 3-second wait that follows, the
        // lights and engine sound start but the car does not move.
        transform.forward = (TargetPosition - transform.position).WithoutYAxis().normalized;

        lightsObject.SetActive(true);
        mudurSource.Play();

        yield return new WaitForSeconds(3f);

        var tPassed = 0f;
        var yVelocity = Physics.gravity.y;

        while (tPassed < 20) {
            var dt = Time.deltaTime;
            tPassed += dt;
            distance = (TargetPosition - transform.position).magnitude;

            // Leads the target by its horizontal velocity, scaled by predictCurve at the current
            // distance. With no target there is no lead.
            Vector3 predict = target != null ? predictCurve.Evaluate(distance) * target.data.velocityXZ : Vector3.zero;
            var targetDirection = (TargetPosition + predict - transform.position).WithoutYAxis().normalized;

            // The turn per frame is dt × steer × steerCurve(distance), so the curve sets how
            // sharply the car corners at each range.
            transform.forward = Vector3.MoveTowards(transform.forward, targetDirection, dt * steer * steerCurve.Evaluate(distance));

            var targetInverse = (targetDirection - transform.forward).WithoutYAxis().normalized;

            // Indexes 0 and 1 get this yaw as front tires, with Mathf.Min limiting the angle from
            // above to frontTurnMax.
            float turn = frontTurnMultiplier * Vector3.SignedAngle(transform.forward, targetInverse, Vector3.up);
            turn = Mathf.Min(turn, frontTurnMax);
            for (int ii = 0; ii < 2; ii++) {
                tireRots[ii].y = turn;
            }

            for (int i = 0, len = allTires.Length; i < len; i++) {
                // Every tire rolls forward at allTiresTurnAmount degrees per second around its
                // local x axis.
                tireRots[i].x += allTiresTurnAmount * Time.deltaTime;
            }

            for (int i = 0, len = allTires.Length; i < len; i++) {
                allTires[i].localRotation = Quaternion.Euler(tireRots[i]);
            }

            // Speed eases exponentially toward the cap. From 0, with speed 15, acceleration 5 and
            // dt 0.02, it gains 1.5 in the first frame.
            velocity = velocity + ((speed - velocity) * dt * acceleration);
            // lastPosition is taken before both moves, so the stuck check below measures this
            // frame's full travel.
            lastPosition = transform.position;
            cc.Move(dt * yVelocity * Vector3.up);
            cc.Move(dt * velocity * transform.forward);

            if (targetYVelocity.HasValue) {
                yVelocity = targetYVelocity.Value;
                targetYVelocity = null;
            }

            // Crossing down through y = 0 zeroes the vertical speed. While it equals gravity.y
            // exactly it stays there as a constant fall; any other value accelerates by gravity
            // each frame.
            if (transform.position.y < 0f && lastPosition.y >= 0f)
                yVelocity = 0;

            if (yVelocity != Physics.gravity.y) {
                yVelocity += Physics.gravity.y * dt;
            }

            // This stuck check runs only on the server, after 5 s of driving. A frame that travels
            // less than half its intended horizontal step counts as stuck, and the first such
            // frame plays the can't-move sound. The count is never reset.
            if (NetworkServer.active && !exploded && tPassed > 5) {
                var movedDiff = (transform.position - lastPosition).WithoutYAxis().magnitude;

                if (movedDiff < dt * velocity * 0.5f && ++notEnoughMovement == 1)
                    NetworkServer.SendToReady(new Audio3DMessage(transform.position, (int)AudioNetworkedClips.MudurCantMove));

                // exploded is set at once, so this fires only once. After 0.3 s the explosion is
                // sent only if a player is within 56 units, but the car is destroyed either way.
                if (notEnoughMovement >= 100 || transform.position.y < -6f) {
                    exploded = true;
                    this.InvokeIn(0.3f, () => {
                        if (EntityUtils.HasAnyPlayerInRange(transform.position, 56, out _)) {
                            NetworkServer.SendToReady(new ExplosionMessage(transform.position, ExplosionType.Generic));
                        }
                        YozgatThink.MudurManager.DestroyCharger();
                    });
                }
            }

            yield return null;
        }

        // Timing out after 20 s destroys the car on the server, unless the stuck path already did.
        if (NetworkServer.active && !exploded) {
            YozgatThink.MudurManager.DestroyCharger();
        }
    }

    private IEnumerator BakilmissaSleep() {
        // Checks each physics step whether the local player can see a point 4 units above the car,
        // then plays the seen clip once and stops. It also stops if the local player isn't
        // targettable. This local target is the local player, not the charge target.
        while (true) {

            PlayerController target = PlayerController.PlayerClient.Value;

            if (!EntityUtils.IsTargettablePlayer(target))
                yield break;

            if (target.HasLineOfSightToPosition(transform.position + Vector3.up * 4f, 5f, 150, 10f)) {
                mudurSource.PlayOneShot(seenClip, 2f);
                break;
            }

            yield return new WaitForFixedUpdate();
        }
    }

    private int notEnoughMovement = 0;

    /// <summary>
    /// The target is sent only in the initial state. Clients read it back in OnDeserialize and
    /// start their own charge.
    /// </summary>
    public override void OnSerialize(NetworkWriter writer, bool initialState) {
        if (initialState) {
            writer.WriteNetworkBehaviour(target);
        }

        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        if (initialState) {
            Initialize(reader.ReadNetworkBehaviour<PlayerController>());
        }

        base.OnDeserialize(reader, initialState);
    }

    public override bool Weaved() {

        return true;
    }
}
