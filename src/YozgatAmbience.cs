/*
 * Plays random ambient clips for the client's player: once that player is set, a coroutine
 * repeatedly waits a random time, then picks a clip set from the player's safe-zone flags. It ends
 * when the client is gone or the map is ending, and the point of no return also unsubscribes both
 * events and stops coroutines.
 */
using System;
using System.Collections;
using UnityEngine;

public class YozgatAmbience : MonoBehaviour
{
	private void Awake()
	{
		PlayerController.OnPlayerClientSet.SubscribeToEvent(this.OnClientReady);
		MultiplayerNetworkManager.EndGamePointOfNoReturn += this.PointOfNoReturn;
	}

	private void OnDestroy()
	{PointOfNoReturn();}

	private void PointOfNoReturn()
	{
		PlayerController.OnPlayerClientSet.UnsubscribeToEvent(this.OnClientReady);
		MultiplayerNetworkManager.EndGamePointOfNoReturn -= this.PointOfNoReturn;
		base.StopAllCoroutines();
	}

	private void OnClientReady(PlayerController controller)
	{
		this.client = controller;
		base.StartCoroutine(this.Lifetime());
	}

	private IEnumerator Lifetime()
	{
		while (true)
		{
			// With the default fields this waits between 30 and 150 seconds.
			yield return new WaitForSeconds(UnityEngine.Random.Range(this.thinkTimeMin, this.thinkTimeMax));
			if (this.client == null || MultiplayerNetworkManager.MapIsEnding)
			{
				yield break;
			}
			ITelvivanCharacter izortCharacter = this.client;
			if (this.client.IsNotTargettable || this.client.InChase || this.client.InCutscene || izortCharacter.HasSafeFlagAny(SafeFlags.InConcertZone))
			{
				continue;
			}
			if (izortCharacter.HasSafeFlagAny(SafeFlags.InRathole))
			{
				this.PlayClip(ref this.ratholeClips);
			}
			else if (!izortCharacter.HasSafeFlagAny(SafeFlags.InCabin))
			{
				if (izortCharacter.HasSafeFlagAny(SafeFlags.InHouse))
				{
					this.PlayClip(ref this.friendlyZoneClips);
				}
				else if (UnityEngine.Random.value > 0.8f)
				{
					this.PlayClip(ref this.darknessClips);
				}
				else if (this.client.Syncer.IsAlone || PlayerController.AllPlayers.Count == 1)
				{
					this.PlayClip(ref this.aloneClips);
				}
				else
				{
					this.PlayClip(ref this.darknessClips);
				}
			}
		}
	}

	private void PlayClip(ref AudioClipMultiple clip)
	{
		InitUI.PlayUISFX(clip.GetClip(), 1f);
	}

	[Space]
	[SerializeField]
	private float thinkTimeMin = 30f;

	[SerializeField]
	private float thinkTimeMax = 150f;

	[SerializeField]
	private AudioClipMultiple friendlyZoneClips;

	[SerializeField]
	private AudioClipMultiple aloneClips;

	[SerializeField]
	private AudioClipMultiple ratholeClips;

	[SerializeField]
	private AudioClipMultiple darknessClips;

	private PlayerController client;
}
