/*
 * A networked seller car. Initialize places it at point1 facing point2 and drives it there using
 * the manager's curve. The server then waits 10 seconds and checks every second until no character
 * is within 11 units, then tells clients to drive away. Driving away reverses the path and plays a
 * teleport particle at point1, and the server then destroys the object. Boxing replaces the
 * running routines with a spin-and-fly motion that ends in an explosion. Both points are synced,
 * and deserializing them calls Initialize.
 */
using System.Collections;
using Mirror;
using Mirror.RemoteCalls;
using UnityEngine;

public class YozgatSeller : NetworkBehaviour, IBoxable
{
	private const float CAR_INTRO_TIME = 2.6666667f;

	private const float CAR_AWAY_TIME = 2.6666667f;

	private static readonly int HASH_INTRO = Animator.StringToHash("DriveIntro");

	private static readonly int HASH_AWAY = Animator.StringToHash("DriveAway");

	private static readonly int HASH_BUY = Animator.StringToHash("DriveBuy");

	[SerializeField]
	private Animator anim;

	[SerializeField]
	private AudioClip driveAwayClip;

	private Vector3 point1;

	private Vector3 point2;

	public void Initialize(in Vector3 p1, in Vector3 p2)
	{
		point1 = p1;
		point2 = p2;
		anim.CrossFadeInFixedTime(HASH_INTRO, 0f);
		StartCoroutine(ArriveEntrance());
		IEnumerator ArriveEntrance()
		{
			transform.SetPositionAndRotation(point1, Quaternion.LookRotation(point2 - point1));
			float timePassed = 0f;
			while (timePassed < 1f)
			{
				// Dividing by the intro duration takes timePassed from 0 to 1 in about 2.67 s; at
				// 60 fps each frame adds about 0.00625.
				timePassed += Time.deltaTime / 2.6666667f;
				transform.position = Vector3.Lerp(point1, point2, YozgatThink.SellerManager.comeCurve.Evaluate(timePassed));
				yield return null;
			}
			// Snaps to the exact end point, because the last step can overshoot 1.
			transform.position = point2;
			if (NetworkServer.active)
			{
				// Only the server decides when to leave; the 10 s wait plus at least one 1 s poll
				// means the earliest departure is 11 s after arrival.
				yield return new WaitForSeconds(10f);
				WaitForSeconds waiter = new WaitForSeconds(1f);
				do
				{
					yield return waiter;
				}
				while (EntityUtils.HasAnyCharacterInRange(transform.position, 11f, out var _));
				DriveAwayRpc();
			}
		}
	}

	[ClientRpc]
	public void DriveAwayRpc()
	{
		NetworkWriterPooled networkWriterPooled = NetworkWriterPool.Get();
		SendRPCInternal("System.Void YozgatSeller::DriveAwayRpc()", 1906618979, networkWriterPooled, 0, includeOwner: true);
		NetworkWriterPool.Return(networkWriterPooled);
	}

	protected void UserCode_DriveAwayRpc()
	{
		anim.CrossFadeInFixedTime(HASH_AWAY, 0.2f);
		GetComponent<AudioSource>().PlayOneShot(driveAwayClip);
		StartCoroutine(DriveAwayAndDestroy());
		IEnumerator DriveAwayAndDestroy()
		{
			yield return new WaitForSeconds(2f);
			float timePassed = 0f;
			// The particle fires 1.67 s into the drive, which is 3.67 s after the RPC arrives.
			TryUtils.InvokeIn(this, 1.6666667f, () => YozgatThink.SellerManager.PlayTeleportParticleAt(point1));
			while (timePassed < 1f)
			{
				timePassed += Time.deltaTime / 2.6666667f;
				transform.position = Vector3.Lerp(point2, point1, YozgatThink.SellerManager.goCurve.Evaluate(timePassed));
				yield return null;
			}
			transform.position = point1;
			if (NetworkServer.active)
			{
				// Only the server destroys the object; clients keep it until the network destroy
				// reaches them.
				NetworkServer.Destroy(base.gameObject);
			}
		}
	}

	protected static void InvokeUserCode_DriveAwayRpc(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC DriveAwayRpc called on server.");
		}
		else
		{
			((YozgatSeller)obj).UserCode_DriveAwayRpc();
		}
	}

	private void OnDestroy()
	{
		// Clears the manager's seller reference whenever this object is destroyed.
		YozgatThink.SellerManager.SetSellerAsNone();
	}

	public void OnBoughtSomething()
	{
		anim.CrossFadeInFixedTime(HASH_BUY, 0.2f, 0);
	}

	public override void OnSerialize(NetworkWriter writer, bool initialState)
	{
		writer.WriteVector3(point1);
		writer.WriteVector3(point2);
		// The point order must match the reads in OnDeserialize.
		base.OnSerialize(writer, initialState);
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		Vector3 p = reader.ReadVector3();
		Vector3 p2 = reader.ReadVector3();
		// initialState is not checked, so every deserialization calls Initialize and restarts the
		// intro.
		Initialize(in p, in p2);
		base.OnDeserialize(reader, initialState);
	}

	public void OnHitAnyDamagable(IDamagable dmg)
	{
		NetworkServer.SendToReady(new Audio3DMessage(anim.transform.position, 26, 1f, 1f, 24f));
		if (dmg is ITelvivanCharacter telvivanCharacter)
		{
			// Pushes the character horizontally away from the car with a force of 13.42.
			telvivanCharacter.GetPushedByForceOnServer(MathUtils.WithoutYAxis(telvivanCharacter.Position - anim.transform.position).normalized * 13.42f);
		}
	}

	public void OnBoxedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power)
	{
		GetBoxedRpc(cameraPos, cameraForward, power);
	}

	[ClientRpc]
	private void GetBoxedRpc(Vector3 cameraPos, Vector3 cameraForward, float power)
	{
		NetworkWriterPooled networkWriterPooled = NetworkWriterPool.Get();
		networkWriterPooled.WriteVector3(cameraPos);
		networkWriterPooled.WriteVector3(cameraForward);
		networkWriterPooled.WriteFloat(power);
		SendRPCInternal("System.Void YozgatSeller::GetBoxedRpc(UnityEngine.Vector3,UnityEngine.Vector3,System.Single)", 360170596, networkWriterPooled, 0, includeOwner: true);
		NetworkWriterPool.Return(networkWriterPooled);
	}

	protected void UserCode_GetBoxedRpc__Vector3__Vector3__Single(Vector3 cameraPos, Vector3 cameraForward, float power)
	{
		// Stops the arrival and departure routines so only the boxing motion moves the car.
		StopAllCoroutines();
		StartCoroutine(BoxAndDestroyRoutine());
		IEnumerator BoxAndDestroyRoutine()
		{
			float num = 200f;
			float timePassed = 0f;
			// The spin axis is perpendicular to both the local camera direction and the camera
			// forward; the car spins at 200 degrees per second around it.
			Vector3 normalized = Vector3.Cross(transform.InverseTransformPoint(cameraPos).normalized, cameraForward);
			normalized.Normalize();
			Vector3 vector = normalized * num;
			// The y component is replaced with sin(pi/9), about 0.342, before normalizing, so a
			// forward of (0,0,1) becomes about (0,0.324,0.946).
			cameraForward.y = Mathf.Sin((float)System.Math.PI / 9f);
			cameraForward = cameraForward.normalized;
			while (timePassed < 3f)
			{
				transform.Rotate(vector * Time.deltaTime, Space.World);
				// Moves at 90 units per second for 3 s, about 270 units in total.
				transform.position += 90f * Time.deltaTime * cameraForward;
				timePassed += Time.deltaTime;
				yield return null;
			}
			if (NetworkServer.active)
			{
				NetworkServer.SendToReady(new ExplosionMessage(transform.position, ExplosionType.Generic));
				NetworkServer.Destroy(base.gameObject);
			}
		}
	}

	protected static void InvokeUserCode_GetBoxedRpc__Vector3__Vector3__Single(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC GetBoxedRpc called on server.");
		}
		else
		{
			((YozgatSeller)obj).UserCode_GetBoxedRpc__Vector3__Vector3__Single(reader.ReadVector3(), reader.ReadVector3(), reader.ReadFloat());
		}
	}

	static YozgatSeller()
	{
		// Registers both handlers under the same name strings that the sending methods use.
		RemoteProcedureCalls.RegisterRpc(typeof(YozgatSeller), "System.Void YozgatSeller::DriveAwayRpc()", InvokeUserCode_DriveAwayRpc);
		RemoteProcedureCalls.RegisterRpc(typeof(YozgatSeller), "System.Void YozgatSeller::GetBoxedRpc(UnityEngine.Vector3,UnityEngine.Vector3,System.Single)", InvokeUserCode_GetBoxedRpc__Vector3__Vector3__Single);
	}
}
