/*
 * Drives one shark on the server through a coroutine loop that thinks every THINK_TIME seconds.
 * The manager's Attack calls set the target and stamp lastCommandTime, and without a new command
 * for over 10 seconds the target is dropped. With a target the shark circles it until its circling
 * clock passes decideToEatTime. It then runs the eat routine, which launches the target upward and
 * lunges under it. PlayCoroutine keeps at most one routine tracked in currentRoutine, and Lifetime
 * yields on it so the next think waits for that routine to finish.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class Shark : NetworkBehaviour
{
    private const float THINK_TIME = 0.5f;
    
    [field: SerializeField] public float RotateOffset {get; set;}
    [SerializeField] private float surfaceYOffset = -0.42f;
    [Space]
    [SerializeField] private float duration0 = 1f;
    [SerializeField] private float duration1 = 1f;
    [SerializeField] private float decideToEatTime = 12f;

    private ITelvivanCharacter target;
    private bool attackBig;
    private float lastCommandTime;
    private IEnumerator currentRoutine;
    private bool eatTarget;

    public override void OnStartServer()
    {
        base.OnStartServer();

        StartCoroutine(Lifetime());
    }

    private IEnumerator Lifetime()
    {
        WaitForSeconds waiter = new WaitForSeconds(THINK_TIME);
        while (true)
        {
            yield return waiter;

            if (Time.time - lastCommandTime > 10f)
            {
                target = null;
            }

            if (target == null)
            {
                Freeroam();
                continue;
            }

            if (eatTarget)
            {
                eatTarget = false;
                yield return PlayCoroutine(EatRoutine());
                continue;
            }
            
            yield return PlayCoroutine(RotateAroundTarget());
        }
    }

    private void Freeroam()
    {
        
    }

    private IEnumerator RotateAroundTarget()
    {
        // timePassed is both the circle angle and the eat clock, so RotateOffset spreads sharks
        // around the circle and also shortens the wait: an offset of 3 with decideToEatTime 12
        // eats after 9 seconds.
        float timePassed = RotateOffset;
        while (EntityUtils.IsTargettableCharacter(target, SeagateSharkManager.TargettableBySharks))
        {
            // go to target's circle position
            timePassed += Time.deltaTime;

            if (timePassed > decideToEatTime)
            {
                eatTarget = true;
                break;
            }
            
            // The angle advances 90 units per second of timePassed; the circle has a radius of 4
            // around the target's flat position.
            Vector3 direction = MathUtils.Direction(timePassed * 90f);
            
            Vector3 point = MathUtils.WithoutYAxis(target.Position) + direction * 4f;
            // Height comes from the water surface, or 0 when no water is found, then
            // surfaceYOffset sinks the shark slightly.
            if (SeagateThink.ProjectPointOnWater(point, out float waterYPos))
            {
                point.y = waterYPos;
            }
            else
            {
                point.y = 0f;
            }

            point.y += surfaceYOffset;
            transform.position = point;
            // Crossing the reversed radius with up gives the circle's tangent, so the shark faces
            // along its path.
            transform.forward = Vector3.Cross(-direction, Vector3.up);
            
            yield return null;
        }

        // Cleared only when the loop ends on its own.
        currentRoutine = null;
    }

    private IEnumerator EatRoutine()
    {
        float duration;
        float yForce;

        // The target is pushed straight up to reach 2 units of height, and duration is reused to
        // time the lunge.
        float yVelocity = EntityUtils.GetYVelocityRequiredToReachHeight(target, 2f, out duration, out yForce);

        target.GetPushedByForceOnServer(Vector3.zero, yVelocity, duration);

        float seaHeight = transform.position.y;
        Vector3 startPos = MathUtils.WithoutYAxis(transform.position);
        Vector3 endPos = MathUtils.WithoutYAxis(target.Position);
        
        // Starting the lunge half of duration0 early centres it on duration: with duration 1.2 and
        // duration0 1, it waits 0.7 and the lunge's midpoint lands at 1.2.
        yield return new WaitForSeconds(Mathf.Max(duration - duration0 * 0.5f, 0f));
        
        float timePassed = 0f;
        while (timePassed < 1f)
        {
            timePassed += Time.deltaTime / duration0;
            
            // The input runs 0→2, so the ease gives 0→1 over the first half and 1→2 over the
            // second; PingPong folds that into a dip that reaches 1 at the midpoint and returns to
            // 0 (timePassed 0.25 → 0.875, 1 → 0).
            float hve = EaseOutCubic(timePassed * 2f);
            
            float yOffset = Mathf.PingPong(hve, 1f);

            // Slides horizontally from the shark's start to where the target stood when the
            // routine began, dipping below the starting sea height.
            transform.position = Vector3.Lerp(startPos, endPos, timePassed).AsOfY(seaHeight - yOffset);
            yield return null;
        }
    }

    private static float EaseOutCubic(float x) => 1f - Mathf.Pow(1f - x, 3f);

    private Coroutine PlayCoroutine(IEnumerator enumerator)
    {
        // Stopping the previous routine keeps only one movement routine writing the transform.
        if (currentRoutine != null) StopCoroutine(currentRoutine);

        currentRoutine = enumerator;
        return StartCoroutine(currentRoutine);
    }

    public void Attack(ITelvivanCharacter target, bool attackBig)
    {
        this.target = target;
        this.attackBig = attackBig;
        lastCommandTime = Time.time;
    }

    public override bool Weaved() { return true; }
}
