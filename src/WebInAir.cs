/*
 * A networked web projectile: the server gives it a launch velocity and spin, and on its first
 * collision plays a sound, reports a noise enemies can hear, webs a struck player, tells clients
 * to freeze it and maybe place a web decal, then destroys it a second later. Only the velocity is
 * sent in the initial spawn state.
 */
using Mirror;
using System;
using UnityEngine;

public class WebInAir : NetworkBehaviour
{
	private Rigidbody rb;
	[SerializeField] private GameObject webPrefab;
	private bool hasContacted;
	
	private void Awake()
	{
		this.rb = base.GetComponent<Rigidbody>();
		// Enemy-layer colliders are ignored, so the web flies through enemies.
		this.rb.excludeLayers = LayerMask.GetMask(new string[]
		{
			"Enemy"
		});
	}
	
	public void InitializeOnServer(Vector3 velocity)
	{
		this.rb.velocity = velocity;
		// Spin axis is the velocity turned 90 degrees about world Y, e.g. velocity (1,0,0) gives
		// angular velocity (0,0,-1).
		this.rb.angularVelocity = Quaternion.Euler(0f, 90f, 0f) * velocity;
	}
	
	private void OnCollisionEnter(Collision collision)
	{
		if (!NetworkServer.active || this.hasContacted)
		{
			return;
		}
		// Set first so further contacts during the one-second delay do nothing.
		this.hasContacted = true;
		ContactPoint contactPoint = collision.contacts[0];
		PlayerController componentInParent = collision.transform.GetComponentInParent<PlayerController>();
		// Subtracting two random values gives a pitch between 0.8 and 1.2, most often near 1.0.
		NetworkServer.SendToReady<Audio3DMessage>(new Audio3DMessage(base.transform.position, 9, 0.9f + (UnityEngine.Random.value - UnityEngine.Random.value) * 0.2f, 1f, 24f), Channels.DefaultReliable);
		EnemyHearableSoundData enemyHearableSoundData = new EnemyHearableSoundData(NoiseSource.ENVIRONMENT, base.transform.position, contactPoint.normal, 0.3f, 1f, null);
		WorldServer.IMadeSoundOnServer(in enemyHearableSoundData);
		if (componentInParent != null)
		{
			componentInParent.GetWebbedIdiotRpc();
		}
		// No decal when the hit was another projectile or a player.
		bool createWeb = collision.transform.GetComponentInParent<ProjectileInAir>() == null && componentInParent == null;
		this.OnContactRpc(createWeb, contactPoint.point, contactPoint.normal);
		this.InvokeIn(1f, delegate
		{
			NetworkServer.Destroy(base.gameObject);
		});
	}
	
	[ClientRpc]
	private void OnContactRpc(bool createWeb, Vector3 point, Vector3 normal)
	{
		if (createWeb)
		{
			UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate<GameObject>(this.webPrefab, point + normal * 0.02f, Quaternion.Euler(90f, 0f, 0f) * Quaternion.LookRotation(normal)).gameObject, 20f);
		}
		// Runs on every client so the web stays where it hit until the server destroys it.
		base.GetComponent<Collider>().enabled = false;
		this.rb.isKinematic = true;
	}
	
	
	public override void OnSerialize(NetworkWriter writer, bool initialState)
	{
		base.OnSerialize(writer, initialState);
		if (initialState)
		{
			writer.Write<Vector3>(this.rb.velocity);
			return;
		}
	}
	
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
		if (initialState)
		{
			this.rb.velocity = reader.ReadVector3();
			return;
		}
	}
}
