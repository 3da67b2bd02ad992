/*
 * Go-and-do behaviour that walks a skinwalker to a spot, either a fixed position or a moving
 * ground's position and yaw. Each Do call claims the given ForceLook for that skinwalker.
 * Subclasses call base.Do first and then add their own input.
 */
using UnityEngine;

public class SkinwalkerUseForceLook : GoAndDoSomethingBehaviour
{
	protected readonly ForceLook forceLook;
	protected readonly SkinwalkerBase skinwalker;

	public SkinwalkerUseForceLook(SkinwalkerBase skinwalker,
		ForceLook forceLook, Vector3 pos, float yaw) : base(null, pos, yaw)
	{
		this.forceLook = forceLook;
		this.skinwalker = skinwalker;
	}

	public SkinwalkerUseForceLook(SkinwalkerBase skinwalker, ForceLook forceLook, MoveWithGround ground) :
		base(ground, ground.GroundPosition, ground.GroundYaw)
	{
		this.forceLook = forceLook;
		this.skinwalker = skinwalker;
	}

	public override void Do(float timePassed, ref PlayerInput input, PlayerMoveData data)
	{
		forceLook.SetOccuppier(skinwalker);
	}
}
