/*
 * Position, base speed, targettability, and a settable multiplier that outside code can change.
 */
using UnityEngine;

public interface IMoveSpeedAdjustable
{
    Vector3 Position { get; }

    float MoveSpeed { get; }

    bool IsNotTargettable { get; }

    float MoveSpeedMultiplier { get; set; }
}
