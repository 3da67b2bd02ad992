/*
 * Carries one frame of player input, from look deltas and movement axes to action flags and an
 * optional forced item; None marks empty input with toolSwitchIndex -1.
 */
#region USING
using Mirror;
using UnityEngine;
#endregion

[System.Serializable]
public struct PlayerInput
{
	#region VARIABLES
	public float camX, camY;

	public float x;
	public float z;

	public bool jump;
	public bool fart;
	public bool crouch;
	public bool interact;

	public int toolSwitchIndexScroll;
	public int toolSwitchIndex;

	public bool emote;
	public bool drop;
	public bool run;

	public bool useItem;

	public bool lockYaw;
	public bool noXZVelocityChange;

	public bool noEmotes;
	public ItemData? forceItem;

	public static readonly PlayerInput None = new PlayerInput()
	{
		toolSwitchIndex = -1,
	};
	#endregion
}

public class SwimData
{
	public float lastSeaHeight;
	public bool lastJumpInput;
}
