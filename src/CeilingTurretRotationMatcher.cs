/*
 * Each frame, the turret model's parts follow a driving transform, each part smoothed on a single
 * axis with damped angles. Yaw drives the top and bottom parts, pitch drives the turret part, and
 * the front spins at a rate set by minigunRotation. CeilingTurret writes turretTopRotationOffset
 * and minigunRotation from its shooting and engine routines.
 */
using UnityEngine;

public class CeilingTurretRotationMatcher : MonoBehaviour
{
    [SerializeField] Transform follow;
    [SerializeField] Transform topPart;
    [SerializeField] Transform bottomPart;
    [SerializeField] Transform turretPart;
    [SerializeField] Transform turretFront;
    [Space, SerializeField] float topDamping = 0.1f;
    [SerializeField] float bottomDamping = 0.1f;
    [SerializeField] float turretDamping = 0.1f;
    [SerializeField] float minigunRotationMultiplier = 90;
    [Space] public float turretTopRotationOffset;

    public float minigunRotation;
    /// <summary>
    /// Each smoothed axis keeps its own SmoothDampAngle velocity between frames.
    /// </summary>
    float topVelocityY;
    float bottomVelocityY;
    float turretVelocityX;

    void LateUpdate()
    {
        var followRot = follow.rotation;
        var followEuler = followRot.eulerAngles;
        followEuler.y += 90;
        // Only the top part adds turretTopRotationOffset, so at 180 it faces opposite the bottom
        // part.
        float yTop = Mathf.SmoothDampAngle(
            topPart.eulerAngles.y, followEuler.y + turretTopRotationOffset, ref topVelocityY, topDamping);
        topPart.rotation = Quaternion.Euler(topPart.eulerAngles.x, yTop, topPart.eulerAngles.z);

        float yBottom = Mathf.SmoothDampAngle(
            bottomPart.eulerAngles.y, followEuler.y, ref bottomVelocityY, bottomDamping);
        bottomPart.rotation = Quaternion.Euler(bottomPart.eulerAngles.x, yBottom, bottomPart.eulerAngles.z);

        float xTurret = Mathf.SmoothDampAngle(
            turretPart.eulerAngles.x, followEuler.x, ref turretVelocityX, turretDamping);
        turretPart.rotation = Quaternion.Euler(xTurret, turretPart.eulerAngles.y, turretPart.eulerAngles.z);
        // The spin is in degrees per second: at minigunRotation 1 with the default multiplier, the
        // front turns 90 degrees each second.
        turretFront.Rotate(0, 0, minigunRotationMultiplier * minigunRotation * Time.deltaTime, Space.Self);
    }
}
