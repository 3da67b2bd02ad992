/*
 * Runs the house ritual. It shuts off the retro TV and turns the particle and every synced
 * character toward the center. After ritualStartTime it marks the point of no return, picks a
 * random target and mutes voices according to whether the local player is the chosen one. After
 * ritualPointTime the characters face that target, and the ritual completes at ritualEndTime. A
 * cancel after the point of no return damages the chosen player on the server, and RitualEndShared
 * undoes the rotations, mutes, decals and point effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dissonance.Audio.Playback;
using Mirror;
using UnityEngine;
using UnityEngine.Video;

public class YozgatRitualHouse : EmoteRitual
{
	[SerializeField]
	private float ritualStartTime = 13.5f;

	[SerializeField]
	private float ritualPointTime = 3f;

	[SerializeField]
	private float ritualEndTime = 15f;

	[SerializeField]
	[Space]
	private ParticleSystem fullRitualParticle;

	[SerializeField]
	private Transform[] pointAts;

	[SerializeField]
	private Transform decalParentTransform;

	[SerializeField]
	private GameObject[] decals;

	[SerializeField]
	private AudioSource ritualSource;

	[SerializeField]
	private GameObject volumeObject;

	[SerializeField]
	[Space]
	private VideoPlayer retroTvPlayer;

	[SerializeField]
	private SubtitleDispenser retroTvDispenser;

	[SerializeField]
	private InteractHoldOnce retroTvInteract;

	[SerializeField]
	private DelayUnityEvent retroTvDelay;

	private bool reachedPointOfNoReturn;

	protected override void OnRitualCancelled(PlayerController chosenOne)
	{
		fullRitualParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		ritualSource.Stop();
		// Damage applies only on the server and only once ritualStartTime has passed; an earlier
		// cancel only stops the effects.
		if (NetworkServer.active && reachedPointOfNoReturn)
		{
			chosenOne.TakeDamageOnServer(new DamageContext
			{
				position = ritualCenter.position,
				normal = Vector3.up,
				damage = 100,
				deathType = DeathType.Explotano,
				force = 4f,
				backroomsDeMultiplier = 1f
			});
		}
	}

	protected override IEnumerator RitualLifetime(int chosenIndex, PlayerController chosenOne, System.Random rng)
	{
		MapThinkBase.ShutOffRetroTelevision(retroTvPlayer, retroTvDispenser, retroTvInteract, retroTvDelay);
		Vector3 vector = MathUtils.WithoutYAxis(chosenOne.Position - ritualCenter.position);
		// The particle faces the chosen player's horizontal direction, offset by 45 degrees.
		float num = MathUtils.CalculateYAngle(vector.normalized) + 45f;
		fullRitualParticle.transform.localRotation = Quaternion.Euler(0f, num, 0f);
		fullRitualParticle.Play();
		ritualSource.Play();
		foreach (ITelvivanCharacter item in SyncedCharacters())
		{
			vector = MathUtils.WithoutYAxis(ritualCenter.position - item.Data.position);
			float num2 = MathUtils.CalculateYAngle(vector.normalized);
			// Sets both yaw and the forced animation rotation so each character faces the ritual
			// center.
			item.Data.yaw = num2;
			item.Anims.ForceRotation = num2;
		}
		yield return new WaitForSeconds(ritualStartTime);
		reachedPointOfNoReturn = true;
		// The target comes from the supplied rng; with three targets, Next(3) picks 0, 1 or 2.
		Transform transform = pointAts[rng.Next(pointAts.Length)];
		transform.GetPositionAndRotation(out var position, out var rotation);
		decalParentTransform.SetPositionAndRotation(position, rotation);
		ritualPoints[chosenIndex].OnChosen();
		// On the chosen player's own client, the decals, UI effect and volume turn on and every
		// other playable player is muted. Other playable clients mute only the chosen player.
		if (chosenOne.IsMine)
		{
			decalParentTransform.gameObject.SetActive(value: true);
			StaticInstance<InGameUI>.Instance.BroILookedAtManSlender();
			volumeObject.SetActive(value: true);
			foreach (PlayerController player in PlayerController.AllPlayers)
			{
				if (!player.IsMine && player.IsPlayable)
				{
					player.playback.IsMuted = true;
				}
			}
		}
		else if (PlayerController.PlayerClient.Value.IsPlayable)
		{
			chosenOne.playback.IsMuted = true;
		}
		foreach (ITelvivanCharacter item2 in SyncedCharacters())
		{
			item2.StartRitual(chosenOne);
		}
		yield return new WaitForSeconds(ritualPointTime);
		foreach (ITelvivanCharacter item3 in SyncedCharacters())
		{
			if (item3 == chosenOne)
			{
				continue;
			}
			if (item3 is SkinwalkerBase skinwalkerBase)
			{
				skinwalkerBase.DontUpdateBehaviour = true;
			}
			// Non-chosen characters turn toward the picked target. Yaw is set on every peer, but
			// the animation rotation is forced only on the chosen player's client.
			vector = MathUtils.WithoutYAxis(transform.position - item3.Data.position);
			float num3 = MathUtils.CalculateYAngle(vector.normalized);
			if (chosenOne.IsMine)
			{
				item3.Anims.ForceRotation = num3;
			}
			item3.Data.yaw = num3;
		}
		// Subtracting ritualPointTime makes the total after the point of no return equal
		// ritualEndTime; with the defaults, 3 + 12 = 15 seconds.
		yield return new WaitForSeconds(ritualEndTime - ritualPointTime);
		if (chosenOne.IsMine)
		{
			StaticInstance<InGameUI>.Instance.BroILookedAtManSlender();
		}
		RitualComplete();
	}

	protected override void RitualEndShared()
	{
		foreach (ITelvivanCharacter allCharacter in GameData.AllCharacters)
		{
			allCharacter.StopRitual();
		}
		base.RitualEndShared();
		reachedPointOfNoReturn = false;
		volumeObject.SetActive(value: false);
		decalParentTransform.gameObject.SetActive(value: false);
		foreach (ITelvivanCharacter allCharacter2 in GameData.AllCharacters)
		{
			if (allCharacter2 is SkinwalkerBase skinwalkerBase)
			{
				skinwalkerBase.DontUpdateBehaviour = false;
			}
			allCharacter2.Anims.ForceRotation = null;
		}
		foreach (PlayerController player in PlayerController.AllPlayers)
		{
			// Unmutes every non-local player, whether or not the ritual muted them.
			if (!player.IsMine)
			{
				player.playback.IsMuted = false;
			}
		}
		YozgatRitualPoint[] array = ritualPoints;
		foreach (YozgatRitualPoint yozgatRitualPoint in array)
		{
			yozgatRitualPoint.OnNoCharacterLeft();
		}
	}

	public void OnCombinationSet(int index)
	{
		// Keeps only the decal at index and destroys the rest; an index outside the array destroys
		// them all.
		for (int num = decals.Length - 1; num >= 0; num--)
		{
			if (num != index)
			{
				UnityEngine.Object.Destroy(decals[num]);
			}
		}
	}
}
