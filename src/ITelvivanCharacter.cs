/*
 * Gives a character default members built only on its other properties: safe flags merged from
 * SafeTriggers, reach tests against Position, and a swimming step. Swim runs UpdateSwimming, which
 * edits Data and SwimData and may call ForceMove, then stores this tick's jump input and sea
 * height for the next tick.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public interface ITelvivanCharacter : IDamagable, IExplodable, ITrambolinable, IBoomerangable
{
	Vector3 Position { get; }
	MoveConfig MoveConfig { get; }
	PlayerMoveData Data { get; }
	SwimData SwimData { get; }
	PlayerInput LastInputOnServer { get; }
	PlayerAnimator Anims { get; }
	Transform Transform { get; }
	Vector3 DefaultHeadHeight { get; }

	bool IsTelvivanTriggerable { get; }
	bool HasGroundCollision { get; }
	bool IsNotTargettable { get; }

	bool IsRealPlayer { get; }
	bool IsMine { get; }
	NetworkIdentity Identity { get; }

	ICollection<SafeTrigger> SafeTriggers { get; }
	void ForceMove(Vector3 move);
	PlayerActionTracker ActionTracker { get; }
	void SetGroundCollision(bool state);
	void AddVoiceFilter(VoiceFilter filter);
	void RemoveVoiceFilter(VoiceFilter filter);
	void StartRitual(PlayerController chosenOne);
	void StopRitual();
	void GetPushedByForceOnServer(Vector3 force, float? yVelocity = null, float? accelTime = null);
	void GetPushedByCharacterOnServer(ITelvivanCharacter pusher, Vector3 force);

	float Gravity => Physics.gravity.y * MoveConfig.gravityMultiplier;
	bool IsSafe => SafeTriggers.Count > 0;
	SafeFlags SafeFlags
	{
		get
		{
			// With no triggers the result stays None.
			SafeFlags flags = SafeFlags.None;
			foreach (SafeTrigger trigger in SafeTriggers)
			{
				flags |= trigger.SafeFlags;
			}
			return flags;
		}
	}

	bool HasSafeFlagAny(SafeFlags flagToCompare)
	{
		foreach (SafeTrigger trigger in SafeTriggers)
		{
			if ((trigger.SafeFlags & flagToCompare) != 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Needs one single trigger holding every bit; bits spread over several triggers don't count.
	/// With None it is true whenever any trigger exists.
	/// </summary>
	bool HasSafeFlagAll(SafeFlags flagToCompare)
	{
		foreach (SafeTrigger trigger in SafeTriggers)
		{
			if ((trigger.SafeFlags & flagToCompare) == flagToCompare)
			{
				return true;
			}
		}
		return false;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	bool InReachOf(in Vector3 target, float range)
	{
		// Range 3 is compared against 9; the test is strict, so a distance of exactly 3 is out of
		// reach.
		return InReachOfSqr(target, range * range);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	bool InReachOfSqr(in Vector3 target, float rangeSqr)
	{
		return MathUtils.WithoutYAxisSqrMgntd(target - Position) < rangeSqr;
	}

	#region Movement
	void Swim(in PlayerInput input, float seaHeight, float deltaTime)
	{
		UpdateSwimming(input, seaHeight, deltaTime);

		// Stored after the update so the next tick sees the previous values. This runs even when
		// UpdateSwimming returns early.
		SwimData.lastJumpInput = input.jump;
		SwimData.lastSeaHeight = seaHeight;
	}

	private void UpdateSwimming(in PlayerInput input, float seaHeight, float deltaTime)
	{
		if (Data.noclip || Data.forceNoSwim)
		{
			Data.isSwimming = false;
			return;
		}

		// A character rising out of the water is not pulled back in while still moving up.
		if (!Data.isSwimming && Data.velocityY > 0)
		{
			return;
		}

		bool wasSwimming = Data.isSwimming;
		Data.isSwimming = Data.position.y < seaHeight;
		if (!wasSwimming && Data.isSwimming)
		{
			// Makes the first ForceMove delta zero on the tick the character enters the water.
			SwimData.lastSeaHeight = seaHeight;
		}

		if (!Data.isSwimming)
		{
			return;
		}

		Vector3 dir = Quaternion.Euler(Data.pitch, Data.yaw, 0f) * new Vector3(input.x, 0, input.z);
		if (input.jump)
		{
			dir.y++;
		}
		if (input.crouch)
		{
			dir.y--;
		}
		// Input (1,0,1) plus jump has length about 1.73 and is scaled down to 1.
		if (dir.sqrMagnitude > 1f)
		{
			dir.Normalize();
		}

		// Near the surface the character follows changes in sea height. It is pulled toward 1.4
		// below it, for example 0.6 up from 2 below.
		if (Data.position.y + 3.0f >= seaHeight && dir.y >= 0f && Data.velocityY >= -2.0f)
		{
			ForceMove(new Vector3(0, seaHeight - SwimData.lastSeaHeight, 0));
			dir.y = seaHeight - 1.4f - Data.position.y;
			dir.y = Mathf.Clamp(dir.y, -5, 1);

			// Only a fresh press leaves the water, not a held jump.
			if (input.jump && !SwimData.lastJumpInput && Data.velocityY >= -1f)
			{
				Data.isSwimming = false;
				Data.velocityY = EntityUtils.GetYVelocityRequiredToReachHeight(this, seaHeight + MoveConfig.jumpHeight, out _, out _);
				return;
			}
		}

		// The negation of Gravity for one tick.
		float gravityPerTick = -Physics.gravity.y * deltaTime * MoveConfig.gravityMultiplier;
		if (Data.position.y + 1.0f < seaHeight)
		{
			if (Data.isGrounded)
			{
				Data.velocityY *= 0.4f;
				Data.isGrounded = false;
			}
			// add default gravity
			Data.velocityY += gravityPerTick * 0.8f;

			if (Data.position.y + 3.0f >= seaHeight)
			{
				// add additional gravity on top of the water
				Data.velocityY += gravityPerTick * 0.19999999f;
			}
		}

		// Velocity eases toward the target; if swimAcceleration times deltaTime is 0.5, it closes
		// half the gap per tick.
		Data.velocityY += (dir.y * MoveConfig.swimSpeed - Data.velocityY) * MoveConfig.swimAcceleration * deltaTime;
	}
	#endregion
}
