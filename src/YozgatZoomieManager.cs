/*
 * Runs the zoomie enemies of a level: the server spawns them on a timer, tracks the live ones in
 * sets, and damages them from sounds the world reports, while every instance steers normal zoomies
 * toward one chosen target each physics step and plays looping group audio and pooled air-wave
 * effects. Awake scales the limits and fills the static fields; OnStartServer then subscribes to
 * sound and player-count events and calls ThinkServer every second. Spawning, steering, damage and
 * audio all read the same alive sets, which the Register and Unregister methods keep current.
 * Balloon pops are counted toward continuing the concert.
 */
using DG.Tweening;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class YozgatZoomieManager : NetworkBehaviour
{
	/// <summary>
	/// Static and set in Awake to one over zoomieSpeed squared, so with the default speed of 5 it
	/// holds 0.04; every instance writes the same field.
	/// </summary>
	public static float OneOverSpeedSqr;

	/// <summary>
	/// Static world positions of the active children of attackPointsParent, filled in Awake; a
	/// flying zoomie spawn picks one of them at random.
	/// </summary>
	public static Vector3[] attackPositions;

	private readonly HashSet<ZoomieBalloon> balloonsAlive = new HashSet<ZoomieBalloon>();

	private readonly HashSet<Zoomie> normalZoomiesAlive = new HashSet<Zoomie>();

	private readonly HashSet<FlyingZoomie> flyingZoomiesAlive = new HashSet<FlyingZoomie>();

	/// <summary>
	/// Holds both normal and flying zoomies, so its count equals the two typed sets combined as
	/// long as each Register and Unregister pair is used.
	/// </summary>
	private readonly HashSet<IZoomie> allZoomiesAlive = new HashSet<IZoomie>();

	[field: SerializeField]
	public bool DisableZoomies { get; set; }

	[SerializeField]
	private float voiceDamageCooldownTime;

	[SerializeField]
	private Transform concertBottom;

	[SerializeField]
	private Transform attackPointsParent;

	[SerializeField]
	private Transform concertSpawnParent;

	[SerializeField]
	private Transform concertClimbParent;

	[SerializeField]
	private Transform balloonZoomiesSpawnpoints;

	public AudioClipMultiple fireworksClips;

	public AudioClipMultiple awakeningClips;

	public AudioClip climbClip;

	public AudioClipMultiple deathClips;

	public AudioClip tryHitClip;

	[Space(5f)]
	[SerializeField]
	private float zoomieSpeed = 5f;

	[SerializeField]
	private float damageMin = 15f;

	[SerializeField]
	private float damageMax = 80f;

	[SerializeField]
	private float damageDistance = 6f;

	[SerializeField]
	private AnimationCurve dotRemapCurve;

	[SerializeField]
	private AudioSource zoomiesOneSource;

	[SerializeField]
	private AudioSource zoomiesMultipleSource;

	[SerializeField]
	private VolumeMultiplier zoomiesOneVolume;

	[SerializeField]
	private VolumeMultiplier zoomiesMultipleVolume;

	[SerializeField]
	private Transform zoomieSourcesParent;

	[Space(5f)]
	[SerializeField]
	private ParticleSystem airWavePrefab;

	/// <summary>
	/// Ring buffer of seven reusable effects; lastAirWaveIndex points at the next one to reuse.
	/// </summary>
	private AirWaveVfx[] airWavePool;

	private const int MAX_AIR_WAVES = 7;

	private int lastAirWaveIndex;

	[Space(5f)]
	[SerializeField]
	private int maxZoomiesAllGame = 55;

	[SerializeField]
	private int maxFlyingZoomiesAllGame = 4;

	[SerializeField]
	private int maxNormalZoomiesServer;

	[SerializeField]
	private int maxFlyingZoomiesServer;

	[SerializeField]
	private int concertZoomieMultiplier = 2;

	[field: SerializeField]
	public bool ConcertHasBegun { get; set; }

	[SerializeField]
	private float minAmplitudeToKillZoomies = 0.3f;

	public AudioClip getEatenClip;

	public AudioClip jumpscareClip;

	/// <summary>
	/// Counts every pop, including the ones no player caused; balloonsPoppedByPlayer counts only
	/// player pops.
	/// </summary>
	private int balloonsPopped;

	private int balloonsPoppedByPlayer;

	private const float HEAR_RANGE_SQR = 25f;

	private float oneOverDamageDistance;

	/// <summary>
	/// Handles of pending delayed Stop calls; they are cancelled when a zoomie count rises again so
	/// a scheduled stop cannot silence a source that has just restarted.
	/// </summary>
	private IEnumerator singleRoutine;

	private IEnumerator multipleRoutine;

	private IEnumerator zoomiesSuicideRoutine;

	private Cooldown voiceDamageCooldown;

	public int AllZoomiesAlive => allZoomiesAlive.Count;

	public Cooldown FlyingZoomieSpawnCooldown { get; private set; }

	/// <summary>
	/// Average world position of the normal zoomies only; it returns Vector3.zero when none are
	/// alive so there is no division by zero.
	/// </summary>
	public Vector3 ZoomiesCenter
	{
		get
		{
			if (normalZoomiesAlive.Count == 0)
			{
				return Vector3.zero;
			}
			Vector3 vector = Vector3.zero;
			foreach (Zoomie normalZoomie in normalZoomiesAlive)
			{
				vector += normalZoomie.transform.position;
			}
			vector /= (float)normalZoomiesAlive.Count;
			return vector;
		}
	}

	private void Awake()
	{
		// Both game-wide caps are multiplied before OnStartServer derives the per-player limits
		// from them.
		maxZoomiesAllGame *= WorldServer.ChaosValue_1u_5u;
		maxFlyingZoomiesAllGame *= WorldServer.ChaosValue_1u_5u;
		attackPositions = attackPointsParent.ChildrenActive().Select((Transform x) => x.position).ToArray();
		airWavePool = new AirWaveVfx[7];
		for (int i = 0; i < 7; i++)
		{
			ParticleSystem particleSystem = Object.Instantiate(airWavePrefab, base.transform);
			airWavePool[i] = new AirWaveVfx(particleSystem, particleSystem.transform.GetChild(0).gameObject);
		}
		// The prefab is destroyed after the pool is built, so only the seven instances remain.
		Object.Destroy(airWavePrefab.gameObject);
		OneOverSpeedSqr = 1f / (zoomieSpeed * zoomieSpeed);
		oneOverDamageDistance = 1f / damageDistance;
	}

	public override void OnStartServer()
	{
		base.OnStartServer();
		voiceDamageCooldown = new Cooldown();
		WorldServer.OnSoundHeard += WorldServer_OnSoundHeard;
		PlayerController.OnPlayerJoined += PlayerController_OnPlayerCountChanged;
		PlayerController.OnPlayerLeft += PlayerController_OnPlayerCountChanged;
		UpdateMaxZoomiesCount();
		FlyingZoomieSpawnCooldown = new Cooldown();
		// The first spawn check runs 0.5 seconds after the server starts and then once per second.
		InvokeRepeating("ThinkServer", 0.5f, 1f);
	}

	public override void OnStopServer()
	{
		WorldServer.OnSoundHeard -= WorldServer_OnSoundHeard;
		PlayerController.OnPlayerJoined -= PlayerController_OnPlayerCountChanged;
		PlayerController.OnPlayerLeft -= PlayerController_OnPlayerCountChanged;
		base.OnStopServer();
	}

	private void PlayerController_OnPlayerCountChanged(PlayerController a)
	{
		UpdateMaxZoomiesCount();
	}

	private void UpdateMaxZoomiesCount()
	{
		// Scales the cap by players over four, with at least one player counted. With a cap of 55
		// and 2 players, 55 / 4 * 2 = 27.5 rounds to 28; with 5 players 68.75 is clamped to 55.
		// The flying cap of 4 with 3 players gives 3.
		maxNormalZoomiesServer = Mathf.Min(Mathf.RoundToInt((float)maxZoomiesAllGame / 4f * (float)Mathf.Max(1, PlayerController.AllPlayers.Count)), maxZoomiesAllGame);
		maxFlyingZoomiesServer = Mathf.Min(Mathf.RoundToInt((float)maxFlyingZoomiesAllGame / 4f * (float)Mathf.Max(1, PlayerController.AllPlayers.Count)), maxFlyingZoomiesAllGame);
		Debug.Log($"maxZoomies sayisi degisti! yenisi: {maxNormalZoomiesServer}, flying: {maxFlyingZoomiesServer}");
	}

	public void ThinkServer()
	{
		if (DisableZoomies)
		{
			return;
		}
		// With no targetable player the else branch starts a 15 second countdown that kills every
		// zoomie; a player becoming targetable again cancels it here.
		IEnumerable<PlayerController> enumerable = EntityUtils.TargettablePlayers(CanTarget);
		if (enumerable.Any())
		{
			if (zoomiesSuicideRoutine != null)
			{
				StopCoroutine(zoomiesSuicideRoutine);
				zoomiesSuicideRoutine = null;
			}
			// During the concert each tick tries concertZoomieMultiplier spawns (2 by default);
			// otherwise one. The loop stops early at the normal cap.
			int num = (ConcertHasBegun ? concertZoomieMultiplier : 1);
			for (int i = 0; i < num; i++)
			{
				if (normalZoomiesAlive.Count >= maxNormalZoomiesServer)
				{
					break;
				}
				Vector3 pos;
				Quaternion rot;
				if (ConcertHasBegun)
				{
					// The upper bound is exclusive, so num2 runs from 0 to childCount - 2 and the
					// pre-increment picks its neighbour, which stays in range. The spawn point is
					// a random blend along the segment between two adjacent children.
					int num2 = Random.Range(0, concertSpawnParent.childCount - 1);
					Transform child = concertSpawnParent.GetChild(num2);
					Transform child2 = concertSpawnParent.GetChild(++num2);
					child.GetPositionAndRotation(out var position, out var rotation);
					child2.GetPositionAndRotation(out var position2, out var rotation2);
					pos = Vector3.Lerp(position, position2, Random.value);
					rot = Quaternion.Slerp(rotation, rotation2, Random.value);
				}
				else
				{
					PlayerController playerController = enumerable.Randomize().First();
					// Looks for a vent near a random targetable player first and falls back to any
					// vent when none qualifies.
					if (!StaticInstance<VentManager>.Instance.GetVentClosestToPosition(playerController.Position, 10f, 90f, out var vent))
					{
						StaticInstance<VentManager>.Instance.GetVentRandom(out vent);
					}
					pos = vent.pos;
					rot = vent.rot;
				}
				SpawnManager.SpawnZoomie(Random.Range(0, 1000), concertClimbParent.GetRandomChild().position, in pos, in rot);
			}
			// Flying zoomies appear only during the concert, start at concertBottom, and are
			// spaced at least 10 seconds apart by the cooldown.
			if (ConcertHasBegun && flyingZoomiesAlive.Count < maxFlyingZoomiesServer && !FlyingZoomieSpawnCooldown.InCooldown())
			{
				FlyingZoomieSpawnCooldown.SetCooldown(10f);
				PlayerController targetPlayer = enumerable.Randomize().First();
				Vector3 position3 = concertBottom.position;
				SpawnManager.SpawnZoomieFlying(targetPlayer, in position3, in attackPositions[Random.Range(0, attackPositions.Length)]);
			}
		}
		else if (zoomiesSuicideRoutine == null)
		{
			zoomiesSuicideRoutine = ZoomiesSuicideRoutine();
			StartCoroutine(zoomiesSuicideRoutine);
		}
	}

	private IEnumerator ZoomiesSuicideRoutine()
	{
		yield return new WaitForSeconds(15f);
		SuicideAll();
	}

	private void FixedUpdate()
	{
		Vector3 zoomieCenter = ZoomiesCenter;
		zoomieSourcesParent.position = zoomieCenter;
		// Real players sort ahead of other characters, then the one nearest the zoomie center on
		// the horizontal plane wins. The loop breaks after the first item, and with no target the
		// zoomies keep their last state.
		foreach (ITelvivanCharacter item in EntityUtils.TargettableCharacters(CanTarget).OrderByDescending((ITelvivanCharacter x) => x.IsRealPlayer).ThenBy((ITelvivanCharacter x) => (x.Position - zoomieCenter).WithoutYAxisSqrMgntd()))
		{
			bool targetAtConcert = item.HasSafeFlagAny(SafeFlags.InConcertZone);
			UpdateTargetPosition(item.Position, targetAtConcert);
			break;
		}
	}

	private void UpdateTargetPosition(Vector3 targetPos, bool targetAtConcert)
	{
		foreach (Zoomie normalZoomie in normalZoomiesAlive)
		{
			normalZoomie.SetState(targetPos, targetAtConcert);
		}
	}

	private void WorldServer_OnSoundHeard(EnemyHearableSoundData data)
	{
		// Ignores sounds at or below frequency 0.05 and any sound quieter than
		// minAmplitudeToKillZoomies, and does nothing while no normal zoomie is alive.
		if (normalZoomiesAlive.Count == 0 || data.frequency <= 0.05f || data.amplitude < minAmplitudeToKillZoomies)
		{
			return;
		}
		// Sounds at frequency 0.08 can deal damage at most once per voiceDamageCooldownTime.
		if (data.frequency == 0.08f)
		{
			if (voiceDamageCooldown.InCooldown())
			{
				return;
			}
			voiceDamageCooldown.SetCooldown(voiceDamageCooldownTime);
		}
		// Extra directional bias that grows with loudness above 1; an amplitude of 2 gives (2 - 1)
		// * 0.45 = 0.45, and anything up to 1 gives 0.
		float num = Mathf.Max((data.amplitude - 1f) * 0.45f, 0f);
		bool flag = false;
		foreach (IZoomie item in allZoomiesAlive)
		{
			if (item.IsDead)
			{
				continue;
			}
			Vector3 vector = item.HeadTransform.position - data.position;
			float num2 = vector.sqrMagnitude;
			// Dividing the squared distance by five widens the hearing radius for this frequency
			// from 5 to about 11.2 units.
			if (data.frequency == 1.5f)
			{
				num2 *= 0.2f;
			}
			// 25 is HEAR_RANGE_SQR, so only heads within 5 units, or the widened radius above, are
			// hit.
			if (!(num2 > 25f))
			{
				if (data.frequency == 1.5f)
				{
					item.TakeDamageOnServer(new DamageContext
					{
						damage = 500,
						damageType = DamageType.Opera
					});
					continue;
				}
				// The dot is 1 when the zoomie lies along the sound's normal and -1 when it lies
				// behind it; the bias is added before the curve remaps the sum to a multiplier.
				float t = num + Vector3.Dot(data.normal, vector.normalized);
				t = dotRemapCurve.Evaluate(t);
				// Falloff runs from damageMax at the source to damageMin at damageDistance. With
				// the defaults, a head 3 units away gets Lerp(80, 15, 0.5) = 47.5 before the curve
				// multiplier, and because the reach is 5 units the minimum seen is about 25.8.
				float t2 = Mathf.Lerp(damageMax, damageMin, Mathf.Clamp01(Mathf.Sqrt(num2) * oneOverDamageDistance));
				DamageContext ctx = new DamageContext
				{
					damageType = DamageType.Opera,
					damage = Mathf.RoundToInt(t * t2),
					deathType = DeathType.Explotano,
					force = 3f,
					normal = data.normal,
					position = data.position,
					playerIndex = data.playerIndex
				};
				flag |= item.TakeDamageOnServer(in ctx);
			}
		}
		if (flag)
		{
			// The air-wave RPC is skipped for the BloodEating and Poisoned sources; every other
			// source shows it. Opera-frequency kills skip flag entirely, so they never reach
			// this point.
			switch (data.source)
			{
			case NoiseSource.BloodEating:
			case NoiseSource.Poisoned:
				return;
			}
			// Frequency 0.1 shows no air wave, and frequency 1.15 also switches on the notes
			// object of the effect.
			if (!(data.frequency == 0.1f))
			{
				OnSoundHeardRpc(data.position, data.normal, data.frequency == 1.15f);
			}
		}
	}

	[ClientRpc]
	private void OnSoundHeardRpc(Vector3 pos, Vector3 normal, bool isNotes)
	{
		// Reuses the pool in turn, so after index 6 the next call wraps to 0 and restarts the
		// oldest effect.
		AirWaveVfx airWaveVfx = airWavePool[lastAirWaveIndex];
		lastAirWaveIndex = (lastAirWaveIndex + 1) % 7;
		airWaveVfx.particle.transform.position = pos;
		airWaveVfx.particle.transform.forward = normal;
		airWaveVfx.particle.Play(withChildren: true);
		airWaveVfx.notesObject.SetActive(isNotes);
	}

	public void RegisterNormalZoomie(Zoomie zoomie)
	{
		// Unity's overloaded == reports a destroyed object as null, so calls that arrive after
		// this manager is destroyed do nothing.
		if (base.gameObject == null)
		{
			return;
		}
		normalZoomiesAlive.Add(zoomie);
		allZoomiesAlive.Add(zoomie);
		// The single-zoomie loop starts when the first zoomie registers and the group loop when
		// the second does; each cancels any pending delayed stop for its source first.
		if (normalZoomiesAlive.Count == 1)
		{
			zoomiesOneVolume.Volume = 1f;
			if (singleRoutine != null)
			{
				StopCoroutine(singleRoutine);
			}
			zoomiesOneSource.Play();
		}
		else if (normalZoomiesAlive.Count == 2)
		{
			zoomiesMultipleVolume.Volume = 1f;
			if (multipleRoutine != null)
			{
				StopCoroutine(multipleRoutine);
			}
			zoomiesMultipleSource.Play();
		}
	}

	private void StopOneSource()
	{
		zoomiesOneSource.Stop();
	}

	private void StopMultipleSource()
	{
		zoomiesMultipleSource.Stop();
	}

	public void UnregisterNormalZoomie(Zoomie zoomie)
	{
		if (base.gameObject == null)
		{
			return;
		}
		normalZoomiesAlive.Remove(zoomie);
		allZoomiesAlive.Remove(zoomie);
		if (normalZoomiesAlive.Count == 0)
		{
			zoomiesOneVolume.Volume = 0f;
			// The volume drops at once, while the source itself is stopped 0.5 seconds later
			// through InvokeIn, which receives the routine field by ref so Register can cancel it.
			if (singleRoutine != null)
			{
				StopCoroutine(singleRoutine);
			}
			if (base.gameObject != null)
			{
				TryUtils.InvokeIn(this, 0.5f, StopOneSource, ref singleRoutine);
			}
		}
		else if (normalZoomiesAlive.Count == 1)
		{
			zoomiesMultipleVolume.Volume = 0f;
			if (multipleRoutine != null)
			{
				StopCoroutine(multipleRoutine);
			}
			if (base.gameObject != null)
			{
				TryUtils.InvokeIn(this, 0.5f, StopMultipleSource, ref multipleRoutine);
			}
		}
	}

	public void RegisterFlyingZoomie(FlyingZoomie flyingZoomie)
	{
		flyingZoomiesAlive.Add(flyingZoomie);
		allZoomiesAlive.Add(flyingZoomie);
	}

	public void UnregisterFlyingZoomie(FlyingZoomie flyingZoomie)
	{
		flyingZoomiesAlive.Remove(flyingZoomie);
		allZoomiesAlive.Remove(flyingZoomie);
	}

	/// <summary>
	/// Safe characters can be targeted only during the concert and only while they carry the
	/// InConcertZone flag; IsNotTargettable always excludes.
	/// </summary>
	public bool CanTarget(ITelvivanCharacter a)
	{
		if (a.IsNotTargettable)
		{
			return false;
		}
		if (a.IsSafe)
		{
			if (!ConcertHasBegun)
			{
				return false;
			}
			if (!a.HasSafeFlagAny(SafeFlags.InConcertZone))
			{
				return false;
			}
		}
		return true;
	}

	public static bool CanTargetWhileEating(PlayerController a)
	{
		return !a.IsNotTargettableFlags(PlayerController.IgnoreNotTargettable.IsBeingEaten);
	}

	public void DestroyAllBalloons()
	{
		// Iterates over a copy so the set can change while Pop runs without breaking the
		// enumeration.
		ZoomieBalloon[] array = balloonsAlive.ToArray();
		foreach (ZoomieBalloon zoomieBalloon in array)
		{
			zoomieBalloon.Pop(false);
		}
	}

	public void SuicideAll()
	{
		if (!NetworkServer.active)
		{
			return;
		}
		DamageContext ctx = new DamageContext
		{
			damage = 500
		};
		// Applies 500 damage to every live zoomie through copies of the sets, and does nothing off
		// the server.
		FlyingZoomie[] array = flyingZoomiesAlive.ToArray();
		foreach (FlyingZoomie flyingZoomie in array)
		{
			flyingZoomie.TakeDamageOnServer(in ctx);
		}
		Zoomie[] array2 = normalZoomiesAlive.ToArray();
		foreach (Zoomie zoomie in array2)
		{
			zoomie.TakeDamageOnServer(in ctx);
		}
	}

	public void SpawnBalloons()
	{
		if (!NetworkServer.active)
		{
			return;
		}
		// Refills up to five balloons. Balloon i uses spawn children 2i and 2i + 1, so refills
		// always use the first pairs and the parent needs at least ten children.
		int num = 5 - balloonsAlive.Count;
		for (int i = 0; i < num; i++)
		{
			HashSet<ZoomieBalloon> hashSet = balloonsAlive;
			Vector3 position = balloonZoomiesSpawnpoints.GetChild(i * 2).position;
			Vector3 position2 = balloonZoomiesSpawnpoints.GetChild(i * 2 + 1).position;
			hashSet.Add(SpawnManager.SpawnZoomieBalloon(in position, in position2));
		}
	}

	public void OnBalloonPopped(ZoomieBalloon balloon, bool playerPoppedIt)
	{
		balloonsAlive.Remove(balloon);
		balloonsPopped++;
		if (playerPoppedIt)
		{
			balloonsPoppedByPlayer++;
		}
		// The concert continues once players have popped 5 balloons or 10 have popped in total.
		if (balloonsPoppedByPlayer >= 5 || balloonsPopped >= 10)
		{
			YozgatThink.ConcertManager.ContinueConcert();
		}
	}

	public void StunAtPoint(in Vector3 point, float range)
	{
		// The squared range is compared with squared distances, avoiding square roots; a range of
		// 4 becomes 16.
		range *= range;
		foreach (Zoomie normalZoomie in normalZoomiesAlive)
		{
			if ((normalZoomie.transform.position - point).sqrMagnitude < range)
			{
				normalZoomie.GetStunned();
			}
		}
	}

	public Zoomie GetClosestZoomie(Vector3 pos)
	{
		// Returns null when no normal zoomie is alive; flying zoomies are never considered.
		float num = float.PositiveInfinity;
		Zoomie result = null;
		foreach (Zoomie normalZoomie in normalZoomiesAlive)
		{
			float sqrMagnitude = (normalZoomie.transform.position - pos).sqrMagnitude;
			if (sqrMagnitude < num)
			{
				result = normalZoomie;
				num = sqrMagnitude;
			}
		}
		return result;
	}

	private readonly struct AirWaveVfx
	{
		public readonly ParticleSystem particle;

		public readonly GameObject notesObject;

		public AirWaveVfx(ParticleSystem particle, GameObject notesObject)
		{
			this.particle = particle;
			this.notesObject = notesObject;
		}
	}
}
