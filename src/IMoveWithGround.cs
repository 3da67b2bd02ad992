/*
 * Keeps current MoveWithGround objects in a HashSet, so each counts once, takes each ground's
 * position and rotation updates, and can raise ForceEndMovingWithGround.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IMoveWithGround
{
    HashSet<MoveWithGround> CurrentGrounds { get; }

    void ThinkActiveGround();

    void UpdateCurrentMovingGroundPosition(MoveWithGround ground, Vector3 groundPosition, Quaternion groundRotation);

    event Action<IMoveWithGround> ForceEndMovingWithGround;
}
