/*
 * Holds the data that player movement works on. DamageContext describes one hit, PlayerMoveData
 * holds the live movement state that ApplySyncData overwrites from a received PlayerSyncData, and
 * MoveConfig holds tuning values.
 */
using System;
using UnityEngine;

public struct DamageContext
{
    public byte? playerIndex;
    public Vector3 position;
    public Vector3 normal;
    public int damage;
    public float force;
    public DamageType damageType;
    public DeathType deathType;
    public float backroomsDeMultiplier;

    /// <summary>
    /// Damage is force rounded to the nearest integer, so 12.6 gives 13; playerIndex stays null and
    /// backroomsDeMultiplier stays 0.
    /// </summary>
    public static DamageContext CreateFromExplosion(Vector3 position, float force)
    {
        return new DamageContext()
        {
            position = position,
            force = force,
            damageType = DamageType.Explotano,
            damage = Mathf.RoundToInt(force),
            deathType = DeathType.Explotano,
            normal = Vector3.up
        };
    }
}

[Serializable]
public class PlayerMoveData
{
    public Vector3 position;
    public Vector3 groundPosition;
    public Vector3 lastSafePosition;
    public MoveWithGround currentGround;

    public float pitch, yaw;
    public Vector3 velocityXZ;
    public SurfaceType surface;
    public float velocityY;
    public bool isGrounded;

    public bool isConstrainted;
    public bool isCrouching;
    public bool isRunning;
    public bool isSmall;
    public bool isSwimming;
    public float normalizedSpeed;

    public bool noclip;
    public float noclipFloatY;
    public float? forcedAcceleration;
    public bool forceNoSwim;

    /// <summary>
    /// Copies position, ground, look, velocity and state flags from the snapshot; fields it does
    /// not assign, such as isCrouching, isSmall, isSwimming and the noclip values, keep their
    /// current values.
    /// </summary>
    public void ApplySyncData(in PlayerSyncData data)
    {
        position = data.pos;
        groundPosition = data.groundPos;
        lastSafePosition = data.lastSafePos;
        currentGround = data.currentGround;
        pitch = data.pitch;
        yaw = data.yaw;
        velocityXZ = data.velocityXZ;
        surface = data.surface;
        velocityY = data.velocityY;
        isGrounded = data.isGrounded;
        isConstrainted = data.isConstrained;
        isRunning = data.isRunning;
        normalizedSpeed = data.normalizedSpeed;
        isConstrainted = data.isConstrained;
    }
}

#region DATA
[Serializable]
public class MoveConfig
{
    /// <summary>
    /// PlayerAnimator divides horizontal velocity by this value, so moving at base speed gives a
    /// movement value of 1.
    /// </summary>
    public float baseMoveSpeed = 5;
    public float groundedAcceleration = 5;
    public float groundedDeceleration = 5;
    public float airAcceleration = 1;
    public float airDeceleration = 1;
    public float groundedYVelocity = -5;
    public float jumpHeight = 1;
    public float gravityMultiplier = 2;
    public float crouchHeight = 1.5f;
    public float swimSpeed = 7;
    public float swimAcceleration = 6;
    public Vector3 crouchedCameraPosition = new Vector3(0, 1.2f, 0);

    [Space]
    public float noclipAcceleration = 5;
    public float noclipDeceleration = 1;
    public float noclipSpeed = 15;
}
#endregion
