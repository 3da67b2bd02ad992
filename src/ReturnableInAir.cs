using System;
using Mirror;
using UnityEngine;

/// <summary>
/// Thrown item that may bounce back; the server decides and clients copy the result.
/// </summary>
public class ReturnableInAir : ProjectileInAir {
	/// <summary>
	/// Replaceable hook; a null result means no bounce, which is the default.
	/// </summary>
	public static Func<PlayerController, ReturnableInAir, Collision, ContactPoint, Vector3?> ShouldReturnableBounce = DefaultCheeseBehaviour;

	private static Vector3? DefaultCheeseBehaviour(PlayerController thrower, ReturnableInAir returnable, Collision collision, ContactPoint contact) {
		return null;
	}
	
	// Called on server so that the cheese can bounce back
	public override void OnStartServer() {
		// The dropped item is an item of this projectile's type, cheese or cupcake.
		GetComponent<DroppedItem>().InitializeOnServer(new ItemData(projectileType == ProjectileType.CHEESE ? (byte)AllItems.ThrowableCheese : (byte)AllItems.ThrowableCupcake, 0), int.MaxValue);
		base.OnStartServer();
	}

	protected override void ContactBehaviour(Collision collision, in ContactPoint contact) {
		// Decided on the server only; clients get the result through the RPC.
		Vector3? newVel = ShouldReturnableBounce(thrower, this, collision, contact);

		// non-allocating copy
		var rbPos = rb.position;
		
		// happens on server as well
		ContactBehaviourShared(rbPos, newVel);

		// on clients, applied only if it bounced
		ContactBehaviourRpc(rbPos, newVel);
	}

	[ClientRpc]
	private void ContactBehaviourRpc(Vector3 pos, Vector3? velocity) => ContactBehaviourShared(pos, velocity);

	private void ContactBehaviourShared(Vector3 pos, Vector3? velocity) {
		// Null means no bounce, so nothing is synced.
		if (velocity == null) {
			return;
		}

		// sync the cheese
		transform.position = pos;
		// Position and velocity are set together so clients don't drift from the server.
		rb.position = pos;
		rb.velocity = velocity.Value;
		transform.forward = rb.velocity.normalized;
	}
}
