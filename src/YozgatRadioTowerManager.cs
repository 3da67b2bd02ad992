/*
 * Tracks the radio tower progression: towers report activation, airlock locks and door openings
 * here, and it updates counters, tower lights, the computer on/off objects and objectives in
 * response. An airlock lock first runs server-only work (destroying the charger, ending
 * skinwalkers outside the cabin, placing a log note through a client RPC), then lights every tower
 * lamp once. When the opened-door count reaches the tower count, a cinematic plays and a coroutine
 * jumpscares every player unless OnNetDropped stops it first. The first pickup of the heart item
 * unsubscribes the handler and advances the objectives.
 */
using Mirror;
using Mirror.RemoteCalls;
using System.Collections;
using UnityEngine;

public class YozgatRadioTowerManager : NetworkBehaviour
{
	[SerializeField]
	private YozgatRadioTower[] towers;

	[SerializeField]
	private EnemyLogNote[] logNotes;

	[SerializeField]
	private Color activatedTowerColor;

	[SerializeField]
	[Space]
	private GameObject[] computerCompleteStateOffs;

	[SerializeField]
	private GameObject[] computerCompleteStateOns;

	[SerializeField]
	[Space]
	[ShowOnly]
	private int doorsOpened;

	[SerializeField]
	[ShowOnly]
	private int towersActivated;

	private bool lambsActivated;

	private IEnumerator deathRoutineUntilNetIsDropped;

	private int lastPlacedNoteIndex;

	/// <summary>
	/// True from the third opened door on, whatever the length of the towers array.
	/// </summary>
	public bool EncounteredMudur => doorsOpened >= 3;

	public int DoorsOpened => doorsOpened;

	public int TowersActivated => towersActivated;

	private void Awake()
	{
		// OnDestroy removes this subscription, and OnAnyItemPicked also removes it after the first
		// heart pickup.
		SpawnManager.OnItemPicked_C += OnAnyItemPicked;
	}

	private void OnDestroy()
	{
		SpawnManager.OnItemPicked_C -= OnAnyItemPicked;
	}

	private void OnAnyItemPicked(PlayerController a, ItemOnGround item)
	{
		if (item.Is(AllItems.MudurHeart))
		{
			// Unsubscribing before handling means the heart handler runs at most once per manager.
			SpawnManager.OnItemPicked_C -= OnAnyItemPicked;
			OnHeartPickedFirstTime();
		}
	}

	public bool OnRadioTowerActivated(YozgatRadioTower tower)
	{
		if (!GetTowerIndex(tower, out var index))
		{
			UnityEngine.Debug.LogError("YOZGATTA BOYLE BIR KULE YOK!!!!");
			return false;
		}
		// A tower that already reports itself activated is rejected without changing
		// towersActivated.
		if (tower.IsActivated)
		{
			return false;
		}
		towersActivated++;
		tower.targetLight.color = activatedTowerColor;
		int num = 0;
		int num2 = computerCompleteStateOffs.Length;
		// The first towersActivated slots show their "on" object and the rest show "off"; with 2
		// activated and 4 slots, slots 0 and 1 are on and slots 2 and 3 are off.
		// computerCompleteStateOns must be at least as long as computerCompleteStateOffs.
		while (num < num2)
		{
			bool active = num >= towersActivated;
			computerCompleteStateOffs[num].SetActive(active);
			computerCompleteStateOns[num].SetActive(!active);
			num++;
		}
		return true;
	}

	public void OnAirlockLocked(YozgatRadioTower tower)
	{
		if (NetworkServer.active && GetTowerIndex(tower, out var index))
		{
			YozgatThink.MudurManager.DestroyCharger();
			foreach (SkinwalkerBase activeSkinwalker in MapThinkBase.activeSkinwalkers)
			{
				if (!((ITelvivanCharacter)activeSkinwalker).HasSafeFlagAny(SafeFlags.InCabin))
				{
					activeSkinwalker.OnGameIsGonnaEnd();
				}
			}
			// The post-increment sends the current note index and then advances it, so each lock
			// places the next log note at the locking tower; logNotes needs an entry for every
			// lock.
			PlaceNoteRpc(lastPlacedNoteIndex++, index);
		}
		// This and the lamp activation run on every peer, including for a tower that is not in the
		// array.
		YozgatThink.YT.OnAirlockLocked();
		ActivateAllLambs();
	}

	public bool OnDoorOpened(YozgatRadioTower tower)
	{
		// Nothing ties the count to a specific tower, so repeated calls for the same tower still
		// increase it.
		doorsOpened++;
		YozgatThink.YT.miSpawnCooldown = 72f;
		YozgatThink.YT.skinwalkerSpawnCooldown = 47f;
		// Only the call that makes the count equal the tower count starts the cinematic (the third
		// door of three, for example); later calls exceed it and skip this block.
		if (doorsOpened == towers.Length)
		{
			tower.mudurCinematic.Play();
			tower.takeReactorCollider.SetActive(value: true);
			// Kept in a field so OnNetDropped can cancel the pending jumpscare.
			deathRoutineUntilNetIsDropped = MudurJumpAfterCinematic();
			StartCoroutine(deathRoutineUntilNetIsDropped);
			IEnumerator MudurJumpAfterCinematic()
			{
				yield return new WaitForSeconds(12.616667f);
				foreach (PlayerController player in PlayerController.AllPlayers)
				{
					player.GetJumpscared(tower.mudurJumpscare);
				}
			}
		}
		YozgatThink.YT.OnDoorsOpenedChanged(doorsOpened);
		return EncounteredMudur;
	}

	public void OnHeartSpawned()
	{
		YozgatRadioTower[] array = towers;
		foreach (YozgatRadioTower yozgatRadioTower in array)
		{
			// Destroys each tower's light object, which ActivateAllLambs had enabled.
			Object.Destroy(yozgatRadioTower.targetLight.gameObject);
		}
		if (NetworkServer.active)
		{
			// The server marks the tower objective complete and activates the reactor objective
			// for all ready clients.
			NetworkServer.SendToReady(new ObjectiveMessage
			{
				complete = true,
				objectiveName = "yozgat_activatetowers"
			});
			NetworkServer.SendToReady(new ObjectiveMessage
			{
				complete = false,
				objectiveName = "yozgat_takereactor"
			});
		}
	}

	private void OnHeartPickedFirstTime()
	{
		StaticInstance<ObjectiveManager>.Instance.CompleteObjective("yozgat_takereactor");
		StaticInstance<ObjectiveManager>.Instance.ActivateObjective("yozgat_returntotelerick");
		// Any exception in the loop is swallowed, and towers after the failing one are skipped.
		try
		{
			YozgatRadioTower[] array = towers;
			foreach (YozgatRadioTower yozgatRadioTower in array)
			{
				Object.Destroy(yozgatRadioTower.takeReactorCollider);
				Object.Destroy(yozgatRadioTower.antiEnterInCinematic);
			}
		}
		catch
		{
		}
	}

	[ClientRpc]
	private void PlaceNoteRpc(int noteIndex, int towerIndex)
	{
		NetworkWriterPooled networkWriterPooled = NetworkWriterPool.Get();
		networkWriterPooled.WriteInt(noteIndex);
		networkWriterPooled.WriteInt(towerIndex);
		// Writes both indices in the same order that the invoker below reads them back.
		SendRPCInternal("System.Void YozgatRadioTowerManager::PlaceNoteRpc(System.Int32,System.Int32)", 503844, networkWriterPooled, 0, includeOwner: true);
		NetworkWriterPool.Return(networkWriterPooled);
	}

	public void OnNetDropped()
	{
		// The field stays null until the final door has started the jumpscare routine.
		if (deathRoutineUntilNetIsDropped != null)
		{
			StopCoroutine(deathRoutineUntilNetIsDropped);
		}
	}

	/// <summary>
	/// Searches by reference and sets index to -1 when the tower is not in the array.
	/// </summary>
	private bool GetTowerIndex(YozgatRadioTower tower, out int index)
	{
		int num = 0;
		int num2 = towers.Length;
		while (num < num2)
		{
			if (towers[num] == tower)
			{
				index = num;
				return true;
			}
			num++;
		}
		index = -1;
		return false;
	}

	public void ActivateAllLambs()
	{
		// This guard lets the objective messages and the light enabling happen at most once.
		if (!lambsActivated)
		{
			lambsActivated = true;
			if (NetworkServer.active)
			{
				NetworkServer.SendToReady(new ObjectiveMessage
				{
					complete = false,
					objectiveName = "yozgat_activatetowers"
				});
				NetworkServer.SendToReady(new ObjectiveMessage
				{
					complete = true,
					objectiveName = "yozgat_listen"
				});
			}
			try
			{
				YozgatRadioTower[] array = towers;
				foreach (YozgatRadioTower yozgatRadioTower in array)
				{
					yozgatRadioTower.targetLight.gameObject.SetActive(value: true);
				}
			}
			catch
			{
			}
		}
	}

	protected void UserCode_PlaceNoteRpc__Int32__Int32(int noteIndex, int towerIndex)
	{
		// Moves the chosen log note to the pose of the tower's note transform; both indices come
		// from the server.
		towers[towerIndex].noteMoveTransform.GetPositionAndRotation(out var position, out var rotation);
		logNotes[noteIndex].transform.SetPositionAndRotation(position, rotation);
	}

	protected static void InvokeUserCode_PlaceNoteRpc__Int32__Int32(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
	{
		// Logs and skips the call when no client is active.
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError("RPC PlaceNoteRpc called on server.");
		}
		else
		{
			((YozgatRadioTowerManager)obj).UserCode_PlaceNoteRpc__Int32__Int32(reader.ReadInt(), reader.ReadInt());
		}
	}

	static YozgatRadioTowerManager()
	{
		// Registers the handler under the same method name string that PlaceNoteRpc sends, so
		// incoming calls reach InvokeUserCode.
		RemoteProcedureCalls.RegisterRpc(typeof(YozgatRadioTowerManager), "System.Void YozgatRadioTowerManager::PlaceNoteRpc(System.Int32,System.Int32)", InvokeUserCode_PlaceNoteRpc__Int32__Int32);
	}
}
