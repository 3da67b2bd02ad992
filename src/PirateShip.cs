/*
 * A boat that ignores spline following and, on the server every two seconds, sends the captain to
 * the wheel and the first crew member to the first cannon while the captain is on board. Both
 * behaviours are built once in OnStartServer and reused on each think. The coroutine is kept so
 * OnStopServer can stop it. stickToWater is snapped to the reported sea height and serves as the
 * search position.
 */
using Mirror;
using UnityEngine;
using Unity.Mathematics;

/// <summary>
/// Pirate Ships need to be decorated place for crew (PirateSkinwalker) and captain(CaptainSkinwalker).
/// </summary>
public class PirateShip : Boat {
	
	[SerializeField] private Transform stickToWater;
	[SerializeField] private CrewSkinwalker[] crew;
	[SerializeField] private CaptainPirateSkinwalker captain;
	[SerializeField] private Cannon[] cannons;
	[SerializeField] private ShipWheel wheel;
	
	protected override bool IsFollowingSpline => false;

	private const float thinkRate = 2f;

	private WaitForSeconds waiter;
	private System.Collections.IEnumerator lifetime;
	private PirateUseWheel useWheelBehaviour;
	private PirateUseCannon cannonUse0;

	public override float3 SearchPosition => stickToWater.position;

	public override void OnStartServer() {
		base.OnStartServer();
		waiter   = new WaitForSeconds(thinkRate);
		useWheelBehaviour = new(captain, wheel, Ground);
		// Needs at least one crew member and one cannon assigned.
		cannonUse0 = new(crew[0], cannons[0], Ground);
		lifetime = ShipRoutine();
		StartCoroutine(lifetime);
	}
	public override void OnStopServer() {
		base.OnStopServer();
		StopCoroutine(lifetime);
	}
	protected override void OnSearchResultCame(float seaHeight) => stickToWater.position = MathUtils.AsOfY(stickToWater.position, seaHeight);
	private System.Collections.IEnumerator ShipRoutine()
	{
		while (true) {
			yield return waiter;
			ShipThink();
		}
	}

	private void ShipThink()
	{
		if (OnBoard.Contains(captain))
		{
			captain.SetTargetPosition(useWheelBehaviour.GroundPosition, true);
			captain.SetCustomBehaviour(useWheelBehaviour);
			crew[0].SetTargetPosition(cannonUse0.GroundPosition, true);
			crew[0].SetCustomBehaviour(cannonUse0);
		}
	}
	
	public class PirateUseWheel : SkinwalkerUseForceLook
	{
		public PirateUseWheel(SkinwalkerBase skinwalker, ShipWheel wheel, MoveWithGround ground) : base(skinwalker, wheel.ForceLook, ground) { }

		public override void Do(float timePassed, ref PlayerInput input, PlayerMoveData data)
		{
			base.Do(timePassed, ref input, data);
			// Sweeps steering between -1 and 1, with one full cycle about every 31 seconds (2π /
			// 0.2).
			input.x = Mathf.Sin(timePassed * 0.2f);
		}
	}
	public class PirateUseCannon : SkinwalkerUseForceLook
	{
		public PirateUseCannon(SkinwalkerBase skinwalker, Cannon cannon, MoveWithGround ground) : base(skinwalker, cannon.ForceLook, ground) { }

		public override void Do(float timePassed, ref PlayerInput input, PlayerMoveData data)
		{
			base.Do(timePassed, ref input, data);
			
			Vector3 dir = PlayerController.AllPlayers[0].Position - skinwalker.Position;
			Vector3 toPlayerXZ = dir.WithoutYAxis().normalized;
			// Atan2(x, z) gives 0 degrees along +Z and 90 degrees along +X.
			float yAngle = Mathf.Atan2(toPlayerXZ.x, toPlayerXZ.z) * Mathf.Rad2Deg;
			float pitchAngle = -Vector3.SignedAngle(toPlayerXZ, dir.normalized, Vector3.Cross(toPlayerXZ, Vector3.up));
			// Adds the gap between the target angles and the current yaw and pitch as look input.
			input.camX += yAngle - data.yaw;
			input.camY += pitchAngle - data.pitch;

			// Holds use on every tick, so the cannon is fired repeatedly.
			input.useItem = true;
		}
	}
}
