/*
 * Runs a large creature's scripted attack on the server and animates it on clients. A server
 * coroutine counts down a random delay in 2-second ticks, then runs the action chosen by
 * bubbieState. In that action, players are launched upward, and the creature waits until the
 * chosen player nears the middle of their fall. It then leaps across the sky through that player's
 * position and activates the repulse airway, which throws caught entities toward the player boat.
 * Motion and animation reach clients only through the two ClientRpc methods. A completed attack
 * sets the state to Idle, and Act then chooses nothing further.
 */
using UnityEngine;
using Mirror;
using System.Collections;
using System.Linq;

public class Bubbie : NetworkBehaviour
{
    [SerializeField] private BubbieState bubbieState;
    
    //RESOURCES
    [SerializeField] private Animator bubbieAnimator;
    [SerializeField] private AnimationCurve midairCurveXZMovement, midairCurveYMovement, midairForwardYCurve;
    
    //SEND FLYING X EAT MIDAIR
    [Space]
    [SerializeField] private float sendFlyingStartTime = 4f;
    [SerializeField] private float sendFlyingAirHeight = 20f;
    [Space]
    [SerializeField] private Airways repulse; //sendFlyingAirHeight a ucan oyunculari bubbie nin burnunun dogusturdugu kuvvetle firlat
    
    //Doga animasyonun baslangicindan tam ortaya kadar 0-1 boyunca duration kadar surecek (1. yari) bekleyecektir
    [Space]
    [SerializeField] private float eatMidairDuration = 2f;
    //Ortadan eat midair animasyonu bitimine kadar 0-1 boyunca duration kadar surecek (2. yari) bekleyecektir
    [SerializeField] private float eatMidairStartError = 1f;
    [SerializeField] private float eatMidairRadius = 50f;

    //pozisyonlara uyguladigimiz "midairCurveXZMovement, midairCurveYMovement" e ek olarak ileri gidis esnasinda dusmek icin
    [SerializeField] private float midairForwardYMultiplier = 10f;
    private static readonly int HASH_ANIM_SENDFLYING = Animator.StringToHash("SendFlying"),
    HASH_ANIM_EATMIDAIR = Animator.StringToHash("EatMidair");
    [Space]
    [SerializeField] private float actionTimerMin = 5f;
    [SerializeField] private float actionTimerMax = 15f;
    /// <summary>
    /// Seconds left until the next action, reduced by THINK_RATE per tick, so the real wait is
    /// rounded up to a multiple of 2 s.
    /// </summary>
    private float actionTimer;

    private const float THINK_RATE = 2f;
    private WaitForSeconds thinkWaiter;
    private IEnumerator lifetimeRoutine;

    /// <summary>
    /// Only the server runs the decision coroutine; clients just receive the RPCs.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        thinkWaiter = new WaitForSeconds(THINK_RATE);
        actionTimer = UnityEngine.Random.Range(actionTimerMin, actionTimerMax);

        lifetimeRoutine = Lifetime();
        StartCoroutine(lifetimeRoutine);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        repulse.OnAirwaysStarted += (a) =>
        {
            // Zeroes forced acceleration on each entity entering the airway.
            a.Data.forcedAcceleration = 0f;
        };
        repulse.OnAirwaysFinished += (a) =>
        {
            // On leaving the airway, each entity gets the velocity needed to land on the player
            // boat's centre. Real players are pushed through the client-side method and other
            // entities on the server.
            Vector3 velocity = a.GetVelocityRequiredToReachPosition(SeagateThink.PlayerBoat.BoatCenter, out float factor, out float duration);
            _ = this.InvokeIn(duration, () => Debug.Log("yere deydimmmm"));
            if (a.IsRealPlayer)
                ((PlayerController)a).GetPushedByForceOnClient(velocity, velocity.y, duration);
            else
                a.GetPushedByForceOnServer(velocity, velocity.y, duration);
        };
        // Removes each child MeshRenderer and its MeshFilter whenever a client starts.
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in renderers)
        {
            Destroy(renderer);
            Destroy(renderer.GetComponent<MeshFilter>());
        }
    }
    private IEnumerator Lifetime()
    {
        while (true)
        {
            yield return thinkWaiter;
            actionTimer -= THINK_RATE;

            if (actionTimer <= 0f)
            {
                if (Act(out IEnumerator enumerator))
                {
                    actionTimer = UnityEngine.Random.Range(actionTimerMin, actionTimerMax); //yeni siradaki aksiyon icin geri geri say
                    // Waiting on the action pauses the countdown until the action ends. The timer
                    // is reset beforehand, so an action that exits early is retried after the next
                    // random delay with its state unchanged.
                    yield return StartCoroutine(enumerator);
                }
            }
        }
    }
    private bool Act(out IEnumerator enumerator)
    {
        // An unset state starts with the flying attack; any state without a case, such as Idle,
        // yields no action.
        if (bubbieState == BubbieState.Unset)
            bubbieState = BubbieState.SendEveryoneFlyingAndEatMidair;

        switch (bubbieState)
        {
            case BubbieState.SendEveryoneFlyingAndEatMidair:
                enumerator = SendEveryoneFlyingAndEatMidair();
                return true;
            default:
                enumerator = null;
                return false;
        }
    }
    private IEnumerator SendEveryoneFlyingAndEatMidair()
    {
        PlayAnimationRpc(HASH_ANIM_SENDFLYING);
        // A forward hop of 3 units, 12 high, spanning the wind-up time before players are
        // launched.
        DoAJumpRpc(transform.position, transform.position + transform.forward * 3f, 12f, sendFlyingStartTime);
        yield return new WaitForSeconds(sendFlyingStartTime);
        float maximumStartEatMidairInTime = 0f;
        if (!EntityUtils.TargettablePlayers(null).Any())
        {
            Debug.Log("hayatta oyuncu yok ki birini yiyim...");
            yield break;
        }
        
        float yHeight = sendFlyingAirHeight, halfYHeight = sendFlyingAirHeight * 0.5f;
        PlayerController validPlayer = null;
        foreach (PlayerController player in MathUtils.Randomize(EntityUtils.TargettablePlayers(null)))
        {
            float groundHeight = player.Position.y;
            halfYHeight = (groundHeight + yHeight) / 2f;
            float gravity = ((ITelvivanCharacter)player).Gravity;

            // Per player, the leap's start time is the rise time from their feet to yHeight, plus
            // the time from there to the halfway height, minus half the eat duration, plus the
            // start error. Example: 1.5 s up and 0.8 s down, with duration 2 and error 1, give 2.3
            // − 1 + 1 = 2.3 s.
            float force = MathUtils.GetYVelocityRequiredToReachHeight(groundHeight, yHeight, gravity, out float timeToReachAirHeight, out _);
            MathUtils.GetYVelocityRequiredToReachHeight(yHeight, halfYHeight, gravity, out float timeToReachCriticalMidairPoint, out _);
            float totalTimeToReachCriticalMidairPoint = timeToReachAirHeight + timeToReachCriticalMidairPoint;
            float startEatMidairInTime = totalTimeToReachCriticalMidairPoint - eatMidairDuration * 0.5f + eatMidairStartError;
            // Players whose start time is not positive are neither pushed nor chosen.
            if (startEatMidairInTime <= 0)
            {
                //boylesine agir ki hicbir geometric yukselis illuzyonu olmasin en azindan
                continue;
            }
            player.GetPushedByForceOnServer(Vector3.zero, force, totalTimeToReachCriticalMidairPoint);
            // The player needing the latest start is chosen, and the single wait below is timed
            // for that player.
            if (startEatMidairInTime > maximumStartEatMidairInTime)
            {
                maximumStartEatMidairInTime = startEatMidairInTime;
                validPlayer = player;
            }
        }
        if (maximumStartEatMidairInTime <= 0)
        {
            Debug.Log("\"BEN ONA YETISEMEM AMK\", dedi mavi balina...");
            yield break;
        }

        yield return new WaitForSeconds(maximumStartEatMidairInTime);

        PlayAnimationRpc(HASH_ANIM_EATMIDAIR);
        // A random horizontal offset of eatMidairRadius; the leap starts on one side of the target
        // point and ends on the opposite side.
        Vector3 rando = MathUtils.Direction(UnityEngine.Random.Range(0f, 360f)) * eatMidairRadius;
        
        Vector3 boatPart = SeagateThink.PlayerBoat.BoatCenter;
        // Falls back to the boat centre if the chosen player is no longer targettable.
        if (EntityUtils.IsTargettablePlayer(validPlayer))
        {
            boatPart = validPlayer.Position.AsOfY(boatPart.y);
        }
        Vector3 startCenteredPosition = boatPart + rando;
        Vector3 endCenteredPosition = boatPart - rando;

        DoAJumpRpc(startCenteredPosition, endCenteredPosition, halfYHeight, eatMidairDuration);

        yield return new WaitForSeconds(eatMidairDuration);

        repulse.Activate();

        // Set only after a full run, so the complete attack happens once.
        bubbieState = BubbieState.Idle;
    }
    

    [ClientRpc]
    private void PlayAnimationRpc(int hash)
    {
        // A zero transition time on layer 0 switches the animation instantly.
        bubbieAnimator.CrossFadeInFixedTime(hash, 0f, 0);
    }

    [ClientRpc]
    private void DoAJumpRpc(Vector3 start, Vector3 end, float height, float duration)
    {
        StartCoroutine(Jump());
        IEnumerator Jump()
        {
            transform.position = start;
            Vector3 forward = (end - start).WithoutYAxis().normalized;
            transform.forward = forward.normalized;
            float timer = 0f;
            // timer is normalized progress from 0 to 1, advanced by frame time over duration. The
            // curves shape horizontal progress, height above the lerped path and the pitch of the
            // facing.
            while (timer < 1f)
            {
                Vector3 xzPositionNow = Vector3.Lerp(start, end, midairCurveXZMovement.Evaluate(timer));
                float heightNow = Mathf.Lerp(0f, height, midairCurveYMovement.Evaluate(timer));
                transform.position = xzPositionNow + new Vector3(0f, heightNow, 0f);
                transform.forward = forward.AsOfY(midairForwardYMultiplier * midairForwardYCurve.Evaluate(timer)).normalized;

                timer += UnityEngine.Time.deltaTime / duration;
                yield return null;
            }
            // Snaps to the exact end, since the last frame can stop short of it.
            transform.position = end;
        }
    }
}
