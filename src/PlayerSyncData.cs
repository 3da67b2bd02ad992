/*
 * Snapshot of one player's input, movement state and held item, for syncing. The first constructor
 * builds it from live input and PlayerMoveData. The other two copy an existing snapshot, replacing
 * either the position alone or both the position and the ground position, and leave every other
 * field unchanged.
 */
using UnityEngine;

public struct PlayerSyncData
{
    public float xInput;
    public float zInput;
    public bool useItemInput;

    public SurfaceType surface;
    public Vector3 pos;
    public Vector3 groundPos;
    public MoveWithGround currentGround;
    public Vector3 lastSafePos;
    public float pitch;
    public float yaw;
    public float normalizedSpeed;
    public bool isGrounded;
    public bool isConstrained;
    public Vector3 velocityXZ;
    public float velocityY;
    public bool isRunning;
    public bool isCrouching;
    public bool isSmall;
    /// <summary>
    /// Nullable and copied as it is given, so a null passed in stays null in the snapshot.
    /// </summary>
    public ItemData? itemInHand;

    public PlayerSyncData(in PlayerInput input, PlayerMoveData data, in ItemData? itemData)
    {
        pos = data.position;
        groundPos = data.groundPosition;
        lastSafePos = data.lastSafePosition;
        pitch = data.pitch;
        yaw = data.yaw;

        // Only the x, z and useItem parts of the input are kept.
        xInput = input.x;
        zInput = input.z;

        surface = data.surface;
        currentGround = data.currentGround;

        isGrounded = data.isGrounded;
        isConstrained = data.isConstrainted;
        velocityXZ = data.velocityXZ;
        velocityY = data.velocityY;

        isRunning = data.isRunning;
        isCrouching = data.isCrouching;
        normalizedSpeed = data.normalizedSpeed;

        isSmall = data.isSmall;

        itemInHand = itemData;

        useItemInput = input.useItem;
    }

    /// <summary>
    /// Every field is assigned explicitly in each constructor, so a field added to the struct must
    /// also be added to all three constructors.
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
    /// Unlike the two-argument copy, this one takes groundPos from the argument rather than from
    /// old.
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
