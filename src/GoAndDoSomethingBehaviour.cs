/*
 * Base for skinwalker input behaviours that walk to a ground point and, once there, turn to a set
 * yaw and perform an action on every update.
 */
using UnityEngine;

public abstract class GoAndDoSomethingBehaviour : SkinwalkerBase.RandomInputBehaviour
{
    private readonly MoveWithGround ground;
    private readonly Vector3 groundPosition;
    private readonly float groundYaw;

    public Vector3 GroundPosition => groundPosition;

    public GoAndDoSomethingBehaviour(MoveWithGround ground, Vector3 groundPos, float groundYaw)
    {
        this.ground = ground;
        this.groundPosition = groundPos;
        // The yaw is normalized once here; any MoveWithGround yaw is added at each update.
        this.groundYaw = MathUtils.NormalizeAngle(groundYaw);
    }



    public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
    {
        // Arrival requires being within 0.5 units horizontally, since the squared distance must be
        // at most 0.25, and being grounded.
        if (MathUtils.WithoutYAxisSqrMgntd(data.groundPosition - groundPosition) <= 0.25f && data.isGrounded)
        {
            data.velocityXZ = Vector3.zero;

            var gGroundYaw = ground != null ? ground.GroundYaw : 0;

            gGroundYaw += groundYaw;
            // Steers the camera by the remaining yaw difference. Do runs only once the difference
            // is within 10 degrees.
            input.camX += gGroundYaw - data.yaw;
            if (Mathf.Abs(Mathf.DeltaAngle(data.yaw, gGroundYaw)) < 10f)
            {
                Do(timePassed, ref input, data);
            }
        }

        // Always returns false, whether or not the point has been reached.
        return false;
    }

    public abstract void Do(float timePassed, ref PlayerInput input, PlayerMoveData data);
}
