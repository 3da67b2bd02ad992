/*
 * Pulls the player toward a grapple point while the use button is held and lets go on release. On
 * the press, a point is taken from the grappling hook manager along the view ray and the player
 * gets an upward kick. Each later frame steers velocity toward the point using boost factors that
 * decay over time. Once in swing range, the player is kept within 9 units of the point, like a
 * rope.
 */
using Steamworks;
using UnityEngine;

public class GrapplingHookItem : HandItem
{
    private const float MIN_SWING_DISTANCE = 1f;
    private const float MAX_SWING_DISTANCE = 9f;

    private const float TOWARDS_SWING_SPEED = 20f;
    private const float TOWARDS_SWING_ACCELERATION = 5f;

    private const float POWER_DECREASE_RATE = 4f;

    private bool tryingHook;
    private Transform targetHookPoint;

    private float powerLeftXZ;
    private float powerLeftY;

    private bool inSwingRange;

    private bool upForced;

    public override bool UpdateScript(in PlayerInventoryContext context, float deltaTime)
    {
        tryingHook = context.input.useItem;

        if (targetHookPoint != null)
        {
            if (!tryingHook)
            {
                targetHookPoint = null;
            }
        }
        else
        {
            var ray = ply.GetRay();
            StaticInstance<GrapplingHookManager>.Instance.GetPointTowardsLookDirection(ray.origin, ray.direction, out Transform hook);

            if (tryingHook && hook != null)
            {
                targetHookPoint = hook;

                var diff = targetHookPoint.position - ply.Position;
                var diffMagnitude = diff.magnitude;

                if (ply.data.isGrounded)
                {
                    // This is the jump speed sqrt(-2·g·h); gravity.y is negative, so the value
                    // under the root is positive.
                    ply.data.velocityY = Mathf.Sqrt(Physics.gravity.y * -2f * ply.config.jumpHeight * ply.config.gravityMultiplier);
                }
                else
                {
                    ply.data.velocityY = .5f;
                }

                Debug.Log((diffMagnitude - MAX_SWING_DISTANCE) * 0.1f);

                // Each unit beyond 9 adds 0.03, capped at 1. For example, a point 19 units away
                // gives 2 + 0.3 = 2.3.
                powerLeftXZ = 2f + Mathf.Clamp((diffMagnitude - MAX_SWING_DISTANCE) * 0.03f, 0f, 1f);
                powerLeftY = 2f + Mathf.Clamp((diffMagnitude - MAX_SWING_DISTANCE) * 0.03f, 0f, 1f);
            }
        }

        if (targetHookPoint != null)
        {
            var myPos = ply.Position;

            var diff = targetHookPoint.position - myPos;
            var diffNormalized = diff.normalized;
            var horizontalDist = diff.WithoutYAxis().magnitude;
            var diffMagnitude = diff.magnitude;

            // Boosts fall by 4 per second, and the horizontal one stops at 1.1; starting from 2.3
            // it reaches that floor after 0.3 s.
            powerLeftXZ = Mathf.Max(1.1f, powerLeftXZ - deltaTime * POWER_DECREASE_RATE);
            powerLeftY = Mathf.Max(0f, powerLeftY - deltaTime * POWER_DECREASE_RATE);

            var xzVelocity = powerLeftXZ * TOWARDS_SWING_SPEED * diffNormalized.WithoutYAxis();
            var yVelocity = powerLeftY * TOWARDS_SWING_SPEED * diffNormalized.y;

            // On entering range, or once falling, vertical speed is flipped downward a single
            // time, to at least 10.
            if ((diffMagnitude <= MAX_SWING_DISTANCE) || ply.data.velocityY <= 0f)
            {
                if (!inSwingRange)
                {
                    inSwingRange = true;
                    ply.data.velocityY = -Mathf.Max(Mathf.Abs(ply.data.velocityY * 3f), 10f);
                }
            }
            if (horizontalDist > MAX_SWING_DISTANCE)
            {
                ply.data.velocityXZ += deltaTime * TOWARDS_SWING_ACCELERATION * (xzVelocity - ply.data.velocityXZ);
            }
            // The dot product equals how far the point is above the player, so this fires once per
            // grapple when the point is less than 0.1 units above.
            if (!upForced && Vector3.Dot(Vector3.down, -diff) < 0.1f)
            {
                ply.data.velocityY = Mathf.Max(Mathf.Abs(ply.data.velocityY), TOWARDS_SWING_SPEED);
                upForced = true;
            }
            // Each of these velocity updates closes the gap to its target at a rate of 5 per
            // second.
            ply.data.velocityY += (yVelocity - ply.data.velocityY) * deltaTime * TOWARDS_SWING_ACCELERATION;

            ply.data.isGrounded = false;
            ply.data.forcedAcceleration = 0f;

            // This is the rope: a falling player past 9 units is moved back onto the 9-unit sphere
            // around the point.
            if (inSwingRange && diffMagnitude > MAX_SWING_DISTANCE && ply.data.velocityY <= 0f)
            {
                ply.Teleport(targetHookPoint.position + Vector3.ClampMagnitude(-diff, MAX_SWING_DISTANCE));
                ply.data.velocityY = 1f;
            }
        }
        else
        {
            upForced = false;
            // Releasing the grapple clears the once-per-grapple flags so the next hook starts
            // fresh.
            ply.data.forcedAcceleration = null;
            inSwingRange = false;
        }

        return base.UpdateScript(context, deltaTime);
    }
}
