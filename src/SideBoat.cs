/*
 * Runs a small rope-tethered boat that can be docked onto a parent, dropped into the water,
 * steered by its occupant and fired out of. While docked it is kinematic and follows the dock
 * through FakeParent, and network rigidbody sync is off. Undocking free-falls it to the water
 * level at y = 0, then hands it back to physics. Each FixedUpdate applies the occupant's input as
 * forces and pulls the boat back with an impulse when the rope is overstretched. Server handlers
 * add cannon backfire, and client handlers show usage objects and ammo lights. Eject throws the
 * occupant onto the ejectTo boat, aiming where that boat is predicted to be on landing.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class SideBoat : NetworkBehaviour
{
    /// <summary>
    /// Scales ropeLength; 0.5 with the default 24 gives a 12-unit rope.
    /// </summary>
    public float NormalizedRopeLength { get; set; } = 1f;
    [SerializeField]
    private Transform ropeTransform;
    [SerializeField]
    private Transform cannonForceTransform;

    [Space]
    [SerializeField]
    private Animator boatAnimator;
    [SerializeField]
    private AudioClip ejectClip;
    
    [Space]
    [SerializeField]
    private MeshRenderer ejectLight;
    [SerializeField]
    private MeshRenderer[] bombLights;
    [SerializeField]
    private FakeParent fakeParent;
    [SerializeField]
    private Transform dockTransform;
    [SerializeField]
    private Transform attachedTransform;
    [SerializeField]
    private NetworkRigidbodyUnreliable syncer;

    [SerializeField]
    private Boat ejectTo;
    [SerializeField]
    private MassActivation activationOnUsage;
    
    [SerializeField]
    private float ropeLength = 24f;
    [SerializeField]
    private float ropeTension = 15f;
    [SerializeField]
    private float shootBackfire = 50f;

    private MaterialPropertyBlock lightOffBlock;

    private Cannon cannon;
    private Rigidbody rb;
    private ForceLook forceLook;

    private bool isDocked;

    private IEnumerator dockRoutine;

    [Space]
    [Header("Player Controls")]
    [SerializeField]
    private float acceleration = 5;
    [SerializeField]
    private float moveSpeed = 5;
    [SerializeField]
    private float rotateSpeed = 5;

    /// <summary>
    /// The hash comes from the name of Eject, so the animator state must use that name.
    /// </summary>
    private static readonly int HASH_ANIM_EJECT = Animator.StringToHash(nameof(Eject));

    private ITelvivanCharacter OccupierServer => forceLook.OccupierServer;

    public bool IsDocked => isDocked;
    
    public float MaxDistance => ropeLength * NormalizedRopeLength;
    
    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        cannon = GetComponent<Cannon>();
        forceLook = GetComponent<ForceLook>();

        // Lifting the caps keeps rope and backfire impulses from being clamped.
        rb.maxAngularVelocity = float.PositiveInfinity;
        rb.maxLinearVelocity = float.PositiveInfinity;

        lightOffBlock = new MaterialPropertyBlock();
        // Black emission is the "off" look; a null block restores the material's own emission.
        lightOffBlock.SetColor(ZortageneLight.HASH_EMISSION, Color.black);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        
        cannon.OnShootOnServer += SideBoat_OnShootOnServer;
        forceLook.OnStartedOccupiedServer.AddListener(OnOccuppierAddedServer);
        forceLook.OnStoppedOccupiedServer.AddListener(OnOcuppierRemovedServer);
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        // Any exception while detaching during shutdown is swallowed so OnStopServer always
        // completes.
        try
        {
            cannon.OnShootOnServer -= SideBoat_OnShootOnServer;
            forceLook.OnStartedOccupiedServer.RemoveListener(OnOccuppierAddedServer);
            forceLook.OnStoppedOccupiedServer.RemoveListener(OnOcuppierRemovedServer);
        }
        catch
        {
            
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        
        forceLook.OnStartedOccupied.AddListener(OnOccuppierAddedClient);
        forceLook.OnStoppedOccupied.AddListener(OnOcuppierRemovedClient);
        cannon.OnShootOnClients += UpdateAmmoCount;
        
        // Usage objects start hidden until someone occupies the boat.
        activationOnUsage.SetActive(false);
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        
        forceLook.OnStartedOccupied.RemoveListener(OnOccuppierAddedClient);
        forceLook.OnStoppedOccupied.RemoveListener(OnOcuppierRemovedClient);
        cannon.OnShootOnClients -= UpdateAmmoCount;
    }

    private void SideBoat_OnShootOnServer(Vector3 shootDirection)
    {
        // Pushes the boat opposite the cannon's forward by shootBackfire as an impulse.
        rb.AddForce(-cannonForceTransform.forward * shootBackfire, ForceMode.Impulse);
    }

    public void Attach(Transform dockTransform, Transform attachedTransform)
    {
        this.dockTransform = dockTransform;
        this.attachedTransform = attachedTransform;
        
        // A newly attached boat snaps straight onto its dock.
        Dock(true);
    }

    public void Dock(bool instantly)
    {
        isDocked = true;
        
        // Sync off and kinematic so the fake parent alone drives the transform while docked.
        syncer.enabled = false;
        syncer.ResetState();
        rb.isKinematic = true;
        fakeParent.SetParent(dockTransform, instantly);

        if (instantly) return;
        
        if (dockRoutine != null) StopCoroutine(dockRoutine);
        
        // The handle is kept so a later dock or undock can stop this lerp.
        dockRoutine = LerpDock();
        StartCoroutine(dockRoutine);
    }

    private IEnumerator LerpDock()
    {
        const float duration = 0.5f;
        Transform follow = fakeParent.Follow;
        
        follow.GetLocalPositionAndRotation(out var fromPos, out var fromRotation);

        float timePassed = 0f;
        while (timePassed < 1f)
        {
            timePassed += Time.deltaTime / duration;

            // Quadratic ease-in: at half the time (0.25 s) the boat has covered a quarter of the
            // way.
            float curve = timePassed * timePassed;
            
            follow.SetLocalPositionAndRotation(Vector3.Lerp(fromPos, Vector3.zero, curve),  
                Quaternion.Slerp(fromRotation, Quaternion.identity, curve));
            yield return null;
        }
        
        // The final snap guarantees an exact local zero despite the last frame's step.
        follow.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
    }

    public void Undock()
    {
        isDocked = false;
        if (dockRoutine != null) StopCoroutine(dockRoutine);

        dockRoutine = LerpUndock();
        StartCoroutine(dockRoutine);
    }

    private IEnumerator LerpUndock()
    {
        Transform t = fakeParent.Follow;
        float startY = t.position.y;
        float g = Physics.gravity.y;
        // Hand-integrated free fall from the current height until the follow target drops below y
        // = 0; with gravity −9.81 a 3-unit drop takes about 0.78 s.
        float v = 0f;
        float yMove = 0f;
        
        while (t.position.y > 0f)
        {
            v += g * Time.deltaTime;
            yMove += v * Time.deltaTime;

            Vector3 to = MathUtils.AsOfY(t.position, startY + yMove);
            // Levels pitch and roll toward upright at 900 degrees per second while keeping yaw.
            t.SetPositionAndRotation(to, Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(0f, transform.eulerAngles.y, 0f), 900f * Time.deltaTime));
            yield return null;
        }
        
        // continue through
        fakeParent.SetParent(null, false);
        // Puts the boat exactly on y = 0 and level before physics takes over.
        transform.SetPositionAndRotation(MathUtils.AsOfY(transform.position, 0f), Quaternion.Euler(0f, transform.eulerAngles.y, 0f));

        syncer.enabled = true;
        // The body is aligned to the transform and its velocities are zeroed, so it does not
        // resume with stale motion when kinematic mode ends.
        rb.position = transform.position;
        rb.rotation = transform.rotation;
        rb.angularVelocity = Vector3.zero;
        rb.velocity = Vector3.zero;
        rb.isKinematic = false;
    }

    private void FixedUpdate()
    {
        // Without an anchor there is neither rope nor steering.
        if (attachedTransform == null) return;

        if (OccupierServer != null)
        {
            UpdatePlayer(Time.deltaTime);
        }
        
        // Only horizontal distance counts, so height differences never pull the rope.
        Vector3 distanceVector = (attachedTransform.position - ropeTransform.position).WithoutYAxis();
        float distanceSqr = distanceVector.sqrMagnitude;
        float maxDistance = MaxDistance;
        
        if (distanceSqr > maxDistance * maxDistance)
        {
            Vector3 direction = distanceVector.normalized;
            // Applied at the rope point, so the pull also turns the boat, and it repeats every
            // physics step while the rope is overstretched.
            rb.AddForceAtPosition(direction * ropeTension, ropeTransform.position, ForceMode.Impulse);
        }
    }

    private void UpdatePlayer(float deltaTime)
    {
        if (!EntityUtils.IsTargettableCharacter(OccupierServer, null)) return;

        // Sign turns input digital: any left/right or forward/back input becomes −1, 0 or 1.
        float rotateAmount = System.Math.Sign(OccupierServer.LastInputOnServer.x);
        float verticalAmount = System.Math.Sign(OccupierServer.LastInputOnServer.z);
        
        // apply direction
        Vector3 velocityVector = moveSpeed * verticalAmount * transform.forward.WithoutYAxis() - rb.velocity.WithoutYAxis();
        rb.AddForce(acceleration * deltaTime * velocityVector, ForceMode.Acceleration);
        // Yaw rate builds up by rotateSpeed per second of input, while pitch and roll rates are
        // zeroed each step.
        rb.angularVelocity = new Vector3(0f, rb.angularVelocity.y + rotateSpeed * rotateAmount * deltaTime);
    }

    private void OnOccuppierAddedServer(ITelvivanCharacter character)
    {
        
    }

    private void OnOcuppierRemovedServer()
    {
        
    }

    private void OnOccuppierAddedClient()
    {
        activationOnUsage.SetActive(true);
    }
    
    private void OnOcuppierRemovedClient()
    {
        activationOnUsage.SetActive(false);   
    }

    #region Eject

    /// <summary>
    /// Plans a jump that peaks heightOffset above the target boat's centre, with gravity taken as
    /// negative. The fall phase is then always heightOffset tall. Example: gravity −10 and
    /// heightStatic 3 give a take-off of √300 ≈ 17.32, a rise of 1.73 s, a 12-unit fall of 1.55 s
    /// and about 3.28 s in total. That total is used to predict where the boat will be.
    /// </summary>
    public void EjectButton()
    {
        if (forceLook.OccupierServer == null)
        {
            return;
        }

        float gravity = forceLook.OccupierServer.Gravity;

        float successPosY = ejectTo.BoatCenter.y;
        float startPosY = forceLook.OccupierServer.FeetPosition.y;
        float heightOffset = 12f;

        float heightStatic = successPosY - startPosY;
        
        float jumpPhaseTakeOffVelocityYRequired = Mathf.Sqrt(-2f * (heightStatic + heightOffset) * gravity);
        float jumpPhaseTakeOffTime = jumpPhaseTakeOffVelocityYRequired / -gravity;
        float fallPhaseHeight = jumpPhaseTakeOffVelocityYRequired * jumpPhaseTakeOffVelocityYRequired / (-2f * gravity) - heightStatic;

        float fallPhaseTime = Mathf.Sqrt(2f * fallPhaseHeight / -gravity);
        
        float totalTime = jumpPhaseTakeOffTime + fallPhaseTime;

        var landPosition = ejectTo.BoatCenter + ejectTo.PredictFutureAddition(totalTime);
        Eject(landPosition);
    }

    public void Eject(Vector3 landPosition)
    {
        if (forceLook.OccupierServer == null)
        {
            return;
        }
        
        // Yields a full velocity; the vertical push value goes in as the push's third argument.
        Vector3 velocity = EntityUtils.GetVelocityRequiredToReachPosition(forceLook.OccupierServer, landPosition, out float yTime, out float yPush, 12f);

        // The occupier is cached because it is read through forceLook, and occupancy ends before
        // the push.
        ITelvivanCharacter character = forceLook.OccupierServer;
        forceLook.ForceStopOccupying(forceLook.OccupierServer);
        // Horizontal and vertical parts of the velocity are passed separately.
        character.GetPushedByForceOnServer(velocity.WithoutYAxis(), velocity.y, yPush);

        EjectRpc();
    }

    [ClientRpc]
    private void EjectRpc()
    {
        // Plays the eject sound at the boat on each client, with a range of 24.
        AudioPooling.UseVfx().PlaySound(transform.position, ejectClip, 1f, 1f, 24f, true);
        boatAnimator.CrossFadeInFixedTime(HASH_ANIM_EJECT, 0f, 0);
    }
    #endregion
    
    private void UpdateAmmoCount(int ammoCount)
    {
        // Light i stays lit while i < ammoCount: with 2 shots and 4 lights, the first two are on.
        for (int i = 0, cnt = bombLights.Length; i < cnt; i++)
        {
            SetLight(bombLights[i], i < ammoCount);
        }
    }

    private void SetLight(MeshRenderer renderer, bool state)
    {
        // A null block clears the override on material 0 so the light glows.
        renderer.SetPropertyBlock(state ? null : lightOffBlock, 0);
    }
    
    /**
     * Weavers
     */
    public override bool Weaved() { return true; }
}
