/*
 * Switches the ball between held and free modes. While held, the rigidbody is kinematic and a
 * coroutine carries the ball at the holder's throw point with a dribble; while free, physics moves
 * it after Thrown or ResetBall. On the server, boxing, explosions and boomerangs throw it through
 * the owning Basketball's ThrowRpc. Collisions mark it dirty at most once a second, which sends
 * position, rotation and velocities; clients apply them only when they have drifted past
 * syncDistance.
 */
using System.Collections;
using UnityEngine;
using Mirror;

public class BasketballBall : NetworkBehaviour, IBoxable, IExplodable, IBoomerangable
{
    [SerializeField]
    private AnimationCurve goDownCurve;
    [SerializeField]
    private AnimationCurve goUpCurve;
    [SerializeField]
    private float dribbleSpeed = 4;
    /// <summary>
    /// Clients snap to the server's state only when more than this far off; 3 means a squared
    /// distance above 9.
    /// </summary>
    [SerializeField]
    private float syncDistance = 3f;
    [SerializeField]
    private AudioClipMultiple touchGroundClips;

    private Vector3 startPosition;
    private Basketball basketball;
    private Rigidbody rb;

    public Vector3 LastThrownPosition { get; private set; }
    public bool BallIsThrown { get; private set; }

    /// <summary>
    /// Set on pickup and whenever the holder has moved at least one unit since the last dribble;
    /// cleared after one down-and-up cycle.
    /// </summary>
    [SerializeField]
    private bool hasToDribble = false;

    [SerializeField]
    private Vector3 lastDribblePosition;

    /// <summary>
    /// Created only on the server in Initialize, so OnCollisionEnter checks for null before using
    /// syncCooldown.
    /// </summary>
    private Cooldown syncCooldown;
    private Cooldown boxedCooldown;

    private IEnumerator lifetimeRoutine;
    /// <summary>
    /// Reset on each pickup so the ball first glides to the hand; later loop passes skip the glide
    /// and snap to the throw point.
    /// </summary>
    private bool gotBackToPositionFirst = false;

    /// <summary>
    /// Latest state read in OnDeserialize.
    /// </summary>
    private Vector3 serverPosition;
    private Quaternion serverRotation;
    private Vector3 serverVelocity;
    private Vector3 serverAngularVelocity;

    public bool ConsideredExplodable => !isDestroyed;

    public Vector3 FeetPosition => transform.position;

    private bool isDestroyed = false;

    private void Awake()
    {
        GameData.AddExplotanable(this);
    }

    private void OnDestroy()
    {
        isDestroyed = true;
        GameData.RemoveExplotanable(this);
    }

    private void FixedUpdate()
    {
        // Any peer whose ball falls below -30 puts it back at its start position.
        if (transform.position.y < -30)
        {
            ResetBall();
        }
    }

    public void Initialize(Basketball basketball)
    {
        this.basketball = basketball;
        // The position at initialization becomes the spot ResetBall returns to.
        startPosition = transform.position;
        rb = GetComponent<Rigidbody>();
        if (NetworkServer.active)
        {
            syncCooldown = new Cooldown();
            boxedCooldown = new Cooldown();
        }
    }

    public void Thrown(Vector3 throwPosition, Vector3 force)
    {
        // Stops the carry coroutine so it no longer overwrites the position once physics takes
        // over.
        if (lifetimeRoutine != null)
        {
            StopCoroutine(lifetimeRoutine);
            lifetimeRoutine = null;
        }

        // Basketball measures scoring distance from this point.
        LastThrownPosition = throwPosition;

        BallIsThrown = true;
        rb.isKinematic = false;
        // Both the transform and the rigidbody are moved so the ball teleports to the throw point
        // before its velocity is applied.
        transform.position = throwPosition;
        transform.forward = force;
        rb.position = throwPosition;
        rb.velocity = force;
    }


    public void PickedUp()
    {
        // Kinematic so physics does not fight the coroutine that positions the ball.
        rb.isKinematic = true;
        BallIsThrown = false;

        if (lifetimeRoutine != null)
            StopCoroutine(lifetimeRoutine);

        gotBackToPositionFirst = false;
        lifetimeRoutine = Lifetime();
        StartCoroutine(lifetimeRoutine);
        hasToDribble = true;
    }

    void OnCollisionEnter(Collision collision)
    {
        // Any contact counts as the throw ending.
        BallIsThrown = false;
        if (collision.collider.CompareTag("Hoop"))
            TelvivanSoundManager.SM.OnPhyiscsImpact(PhysicsBodyType.Hoop, collision.contacts[0].point); 
        else if (collision.collider.CompareTag("Fence"))
            TelvivanSoundManager.SM.OnPhyiscsImpact(PhysicsBodyType.Fence, collision.contacts[0].point);

        // Only the server sends state, and only after Initialize has made the cooldown.
        if (!NetworkServer.active || syncCooldown == null)
            return;

        if (syncCooldown.InCooldown())
            return;

        syncCooldown.SetCooldown(1f);

        // Marks the component dirty so the next sync sends OnSerialize's snapshot.
        base.SetDirty();
    }

    IEnumerator Lifetime()
    {
        // Runs while the ball is kinematic; ResetBall clears that and Thrown stops the coroutine.
        while (rb.isKinematic)
        {
            Vector3 startPosition = transform.position;
            float timePassed = 0;
            while (!gotBackToPositionFirst && timePassed < 1f)
            {
                var throwPosition = basketball.GetThrowPosition(basketball.ControllingPlayer);
                transform.position = Vector3.Lerp(startPosition, throwPosition, timePassed);
                // A rate of 5 makes the glide to the hand take about 0.2 s.
                timePassed += Time.deltaTime * 5f;
                yield return null;
            }

            gotBackToPositionFirst = true;
            var finalThrowPosition = basketball.GetThrowPosition(basketball.ControllingPlayer);
            transform.position = finalThrowPosition;

            // A squared distance of 1 or more means the holder has moved at least one unit, which
            // starts a new dribble.
            if ((lastDribblePosition - finalThrowPosition).sqrMagnitude >= 1)
                hasToDribble = true;

            while (hasToDribble)
            {
                lastDribblePosition = finalThrowPosition;

                timePassed = 0;
                while (timePassed < 1f)
                {
                    finalThrowPosition = basketball.GetThrowPosition(basketball.ControllingPlayer);
                    // Moves between the throw point and 1.5 units below it along goDownCurve;
                    // recomputing the throw point each frame keeps the ball with a moving holder.
                    // With dribbleSpeed 4 each half lasts about 0.25 s.
                    transform.position = Vector3.Lerp(finalThrowPosition, finalThrowPosition.AsOfY(finalThrowPosition.y - 1.5f), goDownCurve.Evaluate(timePassed));
                    timePassed += Time.deltaTime * dribbleSpeed;
                    yield return null;
                }

                // Bounce sound at the bottom of the dribble.
                basketball.Source.PlayOneShot(touchGroundClips.GetClip());

                timePassed = 0;
                while (timePassed < 1f)
                {
                    finalThrowPosition = basketball.GetThrowPosition(basketball.ControllingPlayer);
                    // goUpCurve is sampled from 1 down to 0, so the rising half plays the curve in
                    // reverse.
                    transform.position = Vector3.Lerp(finalThrowPosition, finalThrowPosition.AsOfY(finalThrowPosition.y - 1.5f), goUpCurve.Evaluate(1 - timePassed));
                    timePassed += Time.deltaTime * dribbleSpeed;
                    yield return null;
                }

                transform.position = basketball.GetThrowPosition(basketball.ControllingPlayer);

                hasToDribble = false;
            }

            // Yields so a held ball that is not dribbling does not loop within one frame.
            yield return null;
        }
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {

        // Only delta updates carry data; the four values must be read in this order by
        // OnDeserialize.
        if (!initialState)
        {
            transform.GetPositionAndRotation(out Vector3 pos, out Quaternion rot);
            writer.Write(pos);
            writer.Write(rot);
            writer.Write(rb.velocity);
            writer.Write(rb.angularVelocity);
        }
        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (!initialState)
        {
            serverPosition = reader.ReadVector3();
            serverRotation = reader.ReadQuaternion();

            serverVelocity = reader.ReadVector3();
            serverAngularVelocity = reader.ReadVector3();

            // Small drift is left alone so client physics stays smooth; only a gap above
            // syncDistance snaps to the server's state.
            if ((transform.position - serverPosition).sqrMagnitude > syncDistance * syncDistance)
            {
                transform.SetPositionAndRotation(serverPosition, serverRotation);
                rb.velocity = serverVelocity;
                rb.angularVelocity = serverAngularVelocity;
            }
        }

        base.OnDeserialize(reader, initialState);
    }

    public void ResetBall()
    {
        transform.position = startPosition;
        rb.position = startPosition;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        // Leaves the ball free and non-kinematic, which also ends the Lifetime loop.
        BallIsThrown = true;
        rb.isKinematic = false;
    }

    public void OnBoxedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power)
    {
        // A fixed upward component of about 0.342 is set before normalizing, so a boxed ball
        // always leaves going upward whatever the camera pitch.
        cameraForward.y = Mathf.Sin(20 * Mathf.Deg2Rad);
        cameraForward = cameraForward.normalized;

        Flinch(cameraPos, cameraForward, power);
    }

    public bool ExplotanoOnServer(Vector3 position, float force)
    {
        // Pushes the ball away from the blast center with the given force.
        Flinch(position, (transform.position - position).normalized, force);
        return true;
    }

    private void Flinch(Vector3 cameraPos, Vector3 cameraForward, float power)
    {
        // A 2 s cooldown limits how often boxing or explosions can knock the ball.
        if (boxedCooldown.InCooldown())
            return;

        boxedCooldown.SetCooldown(2f);
        
        // Launches from the hitter's position at 4 times the power, then broadcasts a bounce sound
        // message to all ready clients.
        basketball.ThrowRpc(cameraPos, 4f * power * cameraForward);
        NetworkServer.SendToReady(new Audio3DMessage(cameraPos, AudioNetworkedClips.BasketballBounce, 1, UnityEngine.Random.Range(0.7f, 0.9f), 24f));
    }

    public bool OnBoomeranged(Boomerang boomerang, Vector3 checkPosition, Transform rotatorTransform)
    {
        // Only the server reacts; clients report false.
        if (!NetworkServer.active)
            return false;

        // Sends the ball away from the boomerang at speed 15.
        basketball.ThrowRpc(checkPosition, (checkPosition - boomerang.transform.position).normalized * 15);

        return true;
    }
}
