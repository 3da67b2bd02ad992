using UnityEngine;

/// <summary>
/// Snapshot of one player's input and movement state for syncing; the extra constructors copy every
/// field and only swap positions.
/// </summary>
public readonly struct PlayerSyncData
{
    public readonly float xInput;
    public readonly float zInput;
    public readonly bool useItemInput;

    public readonly SurfaceType surface;
    public readonly Vector3 pos;
    public readonly Vector3 groundPos;
    public readonly MoveWithGround currentGround;
    public readonly Vector3 lastSafePos;
    public readonly float pitch;
    public readonly float yaw;
    public readonly float normalizedSpeed;
    public readonly bool isGrounded;
    public readonly bool isConstrained;
    public readonly Vector3 velocityXZ;
    public readonly float velocityY;
    public readonly bool isRunning;
    public readonly bool isCrouching;
    public readonly bool isSmall;
    public readonly ItemData? itemInHand;

    public PlayerSyncData(in PlayerInput input, PlayerMoveData data, in ItemData? itemData)
    {
        pos = data.position;
        groundPos = data.groundPosition;
        lastSafePos = data.lastSafePosition;
        pitch = data.pitch;
        yaw = data.yaw;

        xInput = input.x;
        zInput = input.z;

        surface = data.surface;
        currentGround = data.currentGround;

        isGrounded = data.isGrounded;
        // The move data field is spelled isConstrainted; the snapshot field is isConstrained.
        isConstrained = data.isConstrainted;
        velocityXZ = data.velocityXZ;
        velocityY = data.velocityY;

        isRunning = data.isRunning;
        isCrouching = data.isCrouching;
        normalizedSpeed = data.normalizedSpeed;

        isSmall = data.isSmall;

        // Null when no item is held.
        itemInHand = itemData;

        useItemInput = input.useItem;
    }

    /// <summary>
    /// Copies everything except pos; ground position keeps its old value.
    /// </summary>
    public PlayerSyncData(PlayerSyncData old, Vector3 pos)
    {
        this.pos = pos;

        groundPos = old.groundPos;
        lastSafePos = old.lastSafePos;
        pitch = old.pitch;
        yaw = old.yaw;

        xInput = old.xInput;
        zInput = old.zInput;

        surface = old.surface;

        isGrounded = old.isGrounded;
        isConstrained = old.isConstrained;
        currentGround = old.currentGround;

        velocityXZ = old.velocityXZ;
        velocityY = old.velocityY;

        isRunning = old.isRunning;
        isCrouching = old.isCrouching;
        normalizedSpeed = old.normalizedSpeed;

        isSmall = old.isSmall;

        useItemInput = old.useItemInput;
        itemInHand = old.itemInHand;
    }

    /// <summary>
    /// Like the constructor above but replaces groundPos too; any new field must be copied in all
    /// three constructors.
    /// </summary>
    public PlayerSyncData(PlayerSyncData old, Vector3 pos, Vector3 groundPos)
    {
        this.pos = pos;
        this.groundPos = groundPos;

        lastSafePos = old.lastSafePos;
        pitch = old.pitch;
        yaw = old.yaw;

        xInput = old.xInput;
        zInput = old.zInput;

        surface = old.surface;

        isGrounded = old.isGrounded;
        isConstrained = old.isConstrained;
        currentGround = old.currentGround;
        velocityXZ = old.velocityXZ;
        velocityY = old.velocityY;

        isRunning = old.isRunning;
        isCrouching = old.isCrouching;
        normalizedSpeed = old.normalizedSpeed;

        isSmall = old.isSmall;

        useItemInput = old.useItemInput;
        itemInHand = old.itemInHand;
    }
}
