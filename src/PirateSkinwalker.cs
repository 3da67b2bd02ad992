/*
 * Shared server-side logic for pirate skinwalkers. It tracks the boat the pirate stands on through
 * OnMovingGroundChanged and remembers the first boat so it can respawn there. When its boat
 * refreshes nearby boats, it takes a player found on board one of them as the target. While
 * swimming it steers toward a reachable boat. It can also work out a jump toward the target's boat
 * and hand control to CalculatedJump. The MyBoat setter owns the event subscription, so boat
 * changes should go through it.
 */
using UnityEngine;

/// <summary>
/// A centralized skinwalker for DRY, any pirate-related logic Open-For-Extension goes in here!
/// </summary>
public abstract class PirateSkinwalker : SkinwalkerBase
{
	public enum CaptainsOrder
	{
		SuitYourself,
		BoardEnemyShip,
		HandleSails,
		ThrowCannonball
	}
	
	[SerializeField] private Boat myBoat;
	[SerializeField] private float jumpAttemptClosenessRequired = 0.5f;
	
	private CalculatedJump calculatedJump;
	/// <summary>
	/// The first non-null boat passed to the setter, used as the respawn point.
	/// </summary>
	private Boat myFirstBoat;
	private Boat closestBoatWhenSwimming;

	/// <summary>
	/// si tirki sadece myBoat != null ise PirateShip olarak cast alsin
	/// </summary>
	public PirateShip PirateShip {
		get {
			if (MyBoat != null)
			{
				if (MyBoat is PirateShip ship) {
					return ship;
				}
			}

			return null;
		}
	}
	public Boat MyBoat {
		get {
			return myBoat;
		}
		set {
			// The early return keeps the same handler from being added twice.
			if (myBoat == value)
				return;

			if (myFirstBoat == null) {
				myFirstBoat = value;
			}
			
			if (myBoat != null) {
				myBoat.OnProximityBoatsRefreshed -= MyBoat_OnProximityBoatsRefreshed;
			}
			myBoat = value;
			if (myBoat != null) {
				myBoat.OnProximityBoatsRefreshed += MyBoat_OnProximityBoatsRefreshed;
			}
		}
	}
	/// <summary>
	/// Thinks every 0.05 s during a calculated jump, and otherwise at half the base interval.
	/// </summary>
	protected override float THINK_TIME => calculatedJump == currentBehaviour ? 0.05f : base.THINK_TIME * 0.5f;

	public override void OnStartServer()
	{
		base.OnStartServer();
		calculatedJump = new();
		// Routes the inspector-assigned boat through the setter so it is subscribed and kept as
		// the first boat.
		Boat initialBoat = myBoat;
		myBoat = null;
		MyBoat = initialBoat;
	}
	protected override void NormalState(ref PlayerInput input)
	{
		if (data.isSwimming) {
			SwimToTheClosestBoat(ref input);
		}
		
		UpdateCurrentBehaviour(ref input);
	}
	protected override void OnGroundedChanged()
	{
		base.OnGroundedChanged();
		// Reaching ground after swimming drops the swim target and resets the target position.
		if (data.isGrounded && closestBoatWhenSwimming != null)
		{
			closestBoatWhenSwimming = null;
			SetTargetPosition();
		}
	}

	private void SwimToTheClosestBoat(ref PlayerInput input)
	{
		// Picks the first boat whose predicted position lies within 15 m horizontally, predicted
		// for the time needed to swim to its closest edge. For example, a 9 m gap at speed 3
		// predicts 3 s ahead. If no boat qualifies, the boat from an earlier call is kept.
		foreach (var boat in SeagateThink.Boats)
		{
			if (boat.GetClosestEdge(transform.position, out var closest))
			{
				float dis = (closest - transform.position).WithoutYAxis().magnitude;
				float timeToClosest = dis / config.baseMoveSpeed;
				
				Vector3 predictedPos = boat.GetPredictedFuturePosition(timeToClosest);
				if (MathUtils.WithoutYAxisSqrMgntd(predictedPos - transform.position) < 15 * 15)
				{
					closestBoatWhenSwimming = boat;
					break;
				}
			}
		}
		
		if (closestBoatWhenSwimming != null)
		{
			data.pitch = Mathf.Clamp(data.pitch, -89f, -30f);
			// Jumps once within 1.5 m of the edge horizontally.
			if (closestBoatWhenSwimming.GetClosestEdge(transform.position, out var closest) && MathUtils.WithoutYAxisSqrMgntd(closest - transform.position) < 1.5f * 1.5f) {
				input.jump = true;
			}

			Vector3 targetPos = closest;
			Vector3 newPosDiff = targetPos - transform.position;
			newPosDiff = newPosDiff.WithoutYAxis();
			// Stops 1 m short of the edge, on the pirate's side, and then adds the boat's
			// predicted drift over the swim time.
			targetPos += -newPosDiff.normalized;
			
			float timeToClosest = newPosDiff.magnitude / config.baseMoveSpeed;
			targetPos += closestBoatWhenSwimming.PredictFutureAddition(timeToClosest);
			SetTargetPosition(targetPos);
		}
		else
		{
			// With no reachable boat, the pirate crouches and levels its pitch.
			input.crouch = true;
			data.pitch = 0f;
		}
	}

	private void JumpToOtherBoats(ref PlayerInput input)
	{
		if (MyBoat != null && TargetPlayer != null && TargetPlayer.MyBoat != null)
		{
			if (MyBoat != TargetPlayer.MyBoat)
			{
				if (!JumpToOtherBoatThink(ref input)) {
					SetTargetPosition();
					return;
				}
			}
		}
	}
	protected override void OnSwimmingChanged()
	{
		base.OnSwimmingChanged();
		if (!data.isSwimming && closestBoatWhenSwimming != null)
		{
			closestBoatWhenSwimming.GetClosestEdge(transform.position, out var closest);
			// On leaving the water, it heads for the midpoint between the edge and the boat's
			// centre.
			SetTargetPosition((closest + closestBoatWhenSwimming.BoatCenter) * 0.5f);
		}
	}
	
	/// <returns>boat hedefleyip hedefleyemedigi bilgisini dondurur</returns>
	private bool JumpToOtherBoatThink(ref PlayerInput input)
	{
		Boat otherBoat = TargetPlayer.MyBoat;

		if (!otherBoat.GetClosestEdge(data.position, out Vector3 otherBoatEdge))
		{
			return false;
		}
		if (!MyBoat.GetClosestEdge(otherBoatEdge, out Vector3 myBoatEdge))
		{
			return false;
		}
		
		float heightDiff = myBoatEdge.y - otherBoatEdge.y;
		// Gives up when the other edge sits more than jumpHeight above its own edge.
		if (heightDiff < -config.jumpHeight) {
			return false;
		}

		float gravityTimesMultiplier = -Physics.gravity.y * config.gravityMultiplier;

		// Time to the apex is √(2gh)/g. For example, g = 19.62 and h = 1.5 give about 0.39 s. The
		// fall from the apex to the other edge is added to predict where that edge will be on
		// landing.
		float upwardJumpTime = Mathf.Sqrt(2f * gravityTimesMultiplier * config.jumpHeight) / gravityTimesMultiplier;
		float heightDiff2 = (data.position.y + config.jumpHeight) - otherBoatEdge.y;
		float fallTime2 = Mathf.Sqrt(2f * heightDiff2 / gravityTimesMultiplier);
		float totalTime = upwardJumpTime + fallTime2;
		
		Vector3 finalPos2 = otherBoatEdge + otherBoat.PredictFutureAddition(totalTime);

		Debug.DrawRay(myBoatEdge, Vector3.up * 500, Color.red, 0.3f);
		Debug.DrawRay(otherBoatEdge, Vector3.up * 500, Color.red, 0.3f);
		Debug.DrawRay(finalPos2, Vector3.up * 500, Color.green, 0.3f);

		// Horizontal reach at full speed over a rise and a fall of equal height.
		float diff4 = config.baseMoveSpeed * upwardJumpTime * 2;
		Debug.Log($"ziplayica tepeye cikma suren: {upwardJumpTime}, full hizda ziplayica su kadar gidersin: {diff4}");
		
		SetTargetPosition(myBoatEdge);
		// Jumps only when the pirate stands close enough to its own edge and the predicted landing
		// spot is within reach, and reach grows when its own edge is higher. Returns true even
		// while still walking to the edge.
		if (MathUtils.WithoutYAxisSqrMgntd(TargetWorldPosition - data.position) < jumpAttemptClosenessRequired * jumpAttemptClosenessRequired
			&& MathUtils.WithoutYAxisSqrMgntd(finalPos2 - myBoatEdge) < Mathf.Pow(diff4 + heightDiff * config.baseMoveSpeed, 2))
		{
			Vector3 newPosDiff = finalPos2.WithoutYAxis() - myBoatEdge.WithoutYAxis();
			
			// Snaps to the edge and sets horizontal velocity toward the landing spot, which
			// noXZVelocityChange then holds.
			data.position = myBoatEdge;

			newPosDiff.Normalize();
			data.velocityXZ = newPosDiff * config.baseMoveSpeed;
			
			input.jump = true;
			input.noXZVelocityChange = true;
			data.yaw = MathUtils.CalculateYAngle(newPosDiff);
			
			calculatedJump.landPosition = finalPos2;
			calculatedJump.diff = newPosDiff;
			SetCustomBehaviour(calculatedJump);
			SetTargetPosition(otherBoat.BoatCenter);
		}

		return true;
	}
	protected override void OnBehaviourFinished()
	{
		base.OnBehaviourFinished();
		if (currentBehaviour == calculatedJump) {
			// Retargets 0.2 s after a jump ends.
			this.InvokeIn(0.2f, () => SetTargetPosition());
		}
	}
	public class CalculatedJump : RandomInputBehaviour
	{
		public Vector3 landPosition;
		public Vector3 diff;
		
		/// <summary>
		/// Keeps yaw and horizontal velocity fixed until the pirate passes the landing point (the
		/// dot product turns negative). Finishes once grounded after more than 0.1 s.
		/// </summary>
		public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data) {
			input.lockYaw = true;
			input.noXZVelocityChange = true;

			if (Vector3.Dot((landPosition - data.position).WithoutYAxis(), diff) < 0f)
				input.noXZVelocityChange = false;
			
			return timePassed > 0.1f && data.isGrounded;
		}
	}
	
	private void MyBoat_OnProximityBoatsRefreshed()
	{
		// Targets the first player found on any nearby boat; if there is none, the target is left
		// unchanged.
		foreach (var boat in myBoat.ProximityBoats)
		{
			foreach (var ground in boat.OnBoard)
			{
				if (ground is PlayerController ply) {
					TargetPlayer = ply;
					return;
				}
			}
		}
	}
	public override void OnMovingGroundChanged(MoveWithGround ground)
	{
		base.OnMovingGroundChanged(ground);

		if (ground == null)
		{
			MyBoat = null;
		}
		else
		{
			// Ground that is not part of a boat leaves MyBoat unchanged.
			Boat boat = ground.GetComponentInParent<Boat>();
			if (boat != null)
			{
				MyBoat = boat;
			}
		}
	}
	protected override Vector3 OnFallenUnderMap()
	{
		// Respawns 10 units above the first boat's centre when one is known.
		if (myFirstBoat == null) 
			return base.OnFallenUnderMap();
		else
			return myFirstBoat.BoatCenter + Vector3.up * 10f;
	}
}
