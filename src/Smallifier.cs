/*
 * Runs a booth that shrinks a normal-sized player, or restores a small one, depending on
 * turnsToNormal. That flag decides which players qualify (isSmall equal to it) and which door is
 * the entry: the normal door when shrinking, the tiny door when restoring. Interact asks the
 * server to open the entry door while the booth is empty. Activate, on the server, starts Process
 * for exactly one qualifying player inside the box. Process closes both doors, fades and smokes,
 * calls Smallify, then opens the other door as the exit. smallifyRoutine acts as the busy flag.
 */
using System.Collections;
using System.Linq;
using Mirror;
using UnityEngine;

public class Smallifier : NetworkBehaviour, IActivatable, IInteractable
{
	[SerializeField] private bool turnsToNormal;
	[SerializeField] private Cabinet door;
	[SerializeField] private Cabinet tinyDoor;
	[SerializeField] private BoxCollider col;
	[SerializeField] private ParticleSystem smokeParticle;
	[SerializeField] private AudioClip smokeClip;

	private Collider[] colsCached;
	private IEnumerator smallifyRoutine;
	
	private void Awake()
	{
		// Scratch buffer shared by every box query in this component.
		colsCached = new Collider[12];
	}
	
	public override void OnStartClient()
	{
		base.OnStartClient();
		
		// Initial state shows the entry open. For example, with turnsToNormal false, the normal
		// door opens and the tiny door stays shut.
		door.TeleportToStateSilent(!turnsToNormal);
		tinyDoor.TeleportToStateSilent(turnsToNormal);
	}

	public void Activate()
	{
		// Only the server runs the process, and a running process blocks any second activation.
		if (!NetworkServer.active || smallifyRoutine != null)
		{
			return;
		}
		
		var players = EntityUtils.FindPlayersInsideBoxCollider(col, colsCached, player => player.data.isSmall == turnsToNormal);
		
		if (players.Count == 0)
		{
			Debug.Log("ICINDE KIMSE YOK!!!");
			return;
		}

		if (players.Count > 1)
		{
			OnePlayAtATimeRpc();
			return;
		}
		
		smallifyRoutine = Process(players.First(), turnsToNormal);
		StartCoroutine(smallifyRoutine);
	}

	public Vector3? ShowAt => null;

	private IEnumerator Process(PlayerController ply, bool turnBackToNormal)
	{
		door.IsOpen = false;
		tinyDoor.IsOpen = false;
		
		ply.Syncer.SetParanoidnessRpc(10f); // advance paranoidness
		yield return new WaitForSeconds(2f);
		
		// Each stage rechecks the player after the wait. A player who became untargetable skips
		// the change, but the doors below still reopen and the busy flag still clears.
		if (EntityUtils.IsTargettablePlayer(ply, null))
		{
			BeginProcessRpc(ply);
			yield return new WaitForSeconds(2f);
		
			if (EntityUtils.IsTargettablePlayer(ply, null))
			{
				SmallifyRpc(ply, turnBackToNormal);
				yield return new WaitForSeconds(1f);
			}
		}

		// Opens the exit side, the reverse of what OpenDoorForMyUseCmd opens for entry.
		door.IsOpen = turnsToNormal;
		tinyDoor.IsOpen = !turnsToNormal;
		smallifyRoutine = null;
	}

	[ClientRpc]
	private void BeginProcessRpc(PlayerController ply)
	{
		if (ply.isLocalPlayer)
		{
			StaticInstance<InitUI>.Instance.Fade(1f);
		}
		
		AudioPooling.UseVfx().PlaySound(smokeParticle.transform.position, smokeClip, 1f, 1f, 6f, true);
		smokeParticle.Play(true);
		
		// Emission stops after 4 seconds, while particles already emitted play out.
		TryUtils.InvokeIn(this, 4f, 
		() => smokeParticle.Stop(true, ParticleSystemStopBehavior.StopEmitting));
	}
	
	[ClientRpc]
	private void SmallifyRpc(PlayerController ply, bool turnBackToNormal)
	{
		if (ply.isLocalPlayer)
		{
			StaticInstance<InitUI>.Instance.Fade(0f);
		}
		
		ply.Smallify(turnBackToNormal);
	}

	[ClientRpc]
	private void OnePlayAtATimeRpc()
	{
		// Each client repeats the box query locally, so only players standing in the booth see the
		// message.
		var target = EntityUtils
			.FindPlayersInsideBoxCollider(col, colsCached, player => player.data.isSmall == turnsToNormal)
			.Contains(PlayerController.PlayerClient.Value);
		
		if (target)
		{
			StaticInstance<InGameUI>.Instance.ShowInfoText((LocalizedString)"ingame_oneplayeratatime");
		}
	}

	public bool CanInteract(PlayerController player)
	{
		if (player.data.isSmall == turnsToNormal)
		{
			// A dot product above 0.3 means the player stands within about 72 degrees of the
			// booth's forward direction.
			return Vector3.Dot((player.Position - transform.position).normalized, transform.forward) > 0.3f;
		}
		return false;
	}
	
	public void OnStartedLooking(PlayerController player)
	{
		StaticInstance<InGameUI>.Instance.ShowInteraction();
	}

	public void OnStoppedLooking()
	{
		StaticInstance<InGameUI>.Instance.StopShowingInteraction();
	}

	public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
	{
		return false;
	}

	public void Interact(PlayerController player)
	{
		// Checked here for the local view and again in the command, because the server's state may
		// differ from the client's.
		if (EntityUtils.AnyPlayersInsideBoxCollider(col, colsCached, EntityUtils.IsTargettableRuleDefault))
		{
			return;
		}

		var targetDoor = turnsToNormal ? tinyDoor : door;
		if (targetDoor.IsOpen)
		{
			return;
		}
		
		OpenDoorForMyUseCmd();
	}

	[Command(requiresAuthority = false)]
	private void OpenDoorForMyUseCmd()
	{
		if (EntityUtils.AnyPlayersInsideBoxCollider(col, colsCached, EntityUtils.IsTargettableRuleDefault))
		{
			return;
		}
		
		door.IsOpen = !turnsToNormal;
		tinyDoor.IsOpen = turnsToNormal;
	}
}
