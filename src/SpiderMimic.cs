/*
 * A ground item that is really a spider. A player's touch is checked on the server, which then
 * tells every client to reveal it. Each client then plays the same reveal and walk routine
 * locally. Looking at it for SPIDER_SENSE_TIME makes the interaction prompt shake and switch to a
 * "don't collect" hint. Once it has landed, a fast-moving character touching it gets it kicked.
 * The kick is decided on the server and played on every client by swapping the walk coroutine for
 * a flight coroutine. Only the server destroys the object, after a wall hit or a fall below y -50.
 */
using System.Collections;
using DG.Tweening;
using Mirror;
using UnityEngine;

[SelectionBase]
public class SpiderMimic : ItemOnGround
{
	const float SPIDER_SENSE_TIME = 0.7f; 

	[SerializeField] Animator anim;
	[SerializeField] Animator offsetAnimator;
	[SerializeField] AudioClip revealClip;
	[SerializeField] AudioClip walkingClip;
	[Space(10)]
	[SerializeField] float revealTime = 1.5f;
	[SerializeField] float moveSpeed = 5f;
	[SerializeField] float revealMoveSpeed = 1f;
	[SerializeField] float startYVelocity = -15f;
	[Space(10)]
	[SerializeField] float kickYVelocity = 5;
	[SerializeField] float kickXZVelocity = 7;
	[SerializeField] ParticleSystem kickedHitWallParticle;
	[SerializeField] Collider canBeKickedCollider;

	static readonly int HASH_ANIM_REVEAL = Animator.StringToHash("RevealSelf");
	static readonly int HASH_ANIM_WALK = Animator.StringToHash("Walk");
	static readonly int HASH_ANIM_OFFSET_JUMP = Animator.StringToHash("SpiderMimicOffsetStart");
	static readonly int HASH_ANIM_OFFSET_WALK = Animator.StringToHash("SpiderMimicOffsetWalking");

	AudioSource source;
	float seenFor;
	
	bool revealedThatIsSpider;
	float yVelocity;
	float scaleMultiplier;
	IEnumerator spiderRoutine;
	public static event System.Action<SpiderMimic> OnMimicFound_C;

	public override void OnStartClient()
	{
		base.OnStartClient();
		source = GetComponent<AudioSource>();
	}

	protected override void InitializeOnClient(out Object3DDetailsScriptable details)
	{
		// The spider model starts at zero scale, so it stays hidden until the reveal routine grows
		// it to scaleMultiplier.
		anim.transform.localScale = Vector3.zero;
		base.InitializeOnClient(out details);
		scaleMultiplier = details.spiderScaleMultiplier;
	}

	public override bool CanInteract(PlayerController player)
	{
		return base.CanInteract(player) && !revealedThatIsSpider;
	}

	public override void Interact(PlayerController player)
	{
		RequestTouchCmd();
	}

	[Command(requiresAuthority = false)]
	void RequestTouchCmd(NetworkConnectionToClient conn = null)
	{
		if (!PlayerController.GetPlayerFromConnection(conn, out PlayerController player))
			return;
		
		// revealedThatIsSpider is set here and again by the RPC on clients, so a second touch sent
		// before the first reveal arrives is ignored.
		if (revealedThatIsSpider)
			return;

		// The sanity loss scales with WorldServer.ChaosValue_1_2 from a base of 20.
		player.Syncer.Sanity -= 20 * WorldServer.ChaosValue_1_2;
		player.Syncer.SetParanoidnessRpc(10);
		
		revealedThatIsSpider = true;

		RevealSpiderRpc(player);
		
		EnemyHearableSoundData sound = new EnemyHearableSoundData(NoiseSource.PLAYER, transform.position, Vector3.up, 0.2f);
		WorldServer.IMadeSoundOnServer(sound);
	}
	
	[ClientRpc]
	public void RevealSpiderRpc(PlayerController interactor)
	{
		if (interactor.isLocalPlayer)
			OnMimicFound_C?.Invoke(this);

		fakeParent.SetParent(null, false);
		revealedThatIsSpider = true;
		spiderRoutine = RevealedSpiderRoutine(interactor.Position);
		StartCoroutine(spiderRoutine);
	}

	public override bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
	{
		seenFor += Time.deltaTime;
		// This fires only on the frame where seenFor crosses the threshold. For example, with
		// frames of 0.016 s, going from 0.688 to 0.704 triggers it once, and later frames fail the
		// second test.
		if (seenFor >= SPIDER_SENSE_TIME && seenFor - Time.deltaTime < SPIDER_SENSE_TIME)
		{
			StaticInstance<InGameUI>.Instance.StartShakingInteraction();
			StaticInstance<InGameUI>.Instance.ShowInteraction("interact_dontcollect");
		}
		return false;
	}

	public override void OnStartedLooking(PlayerController player)
	{
		seenFor = 0;
		StaticInstance<InGameUI>.Instance.ShowInteraction(
			new LocalizedString("interact_collect", GameData.FindItem(data.itemData.itemIndex).itemName.SimpleLocalize())
		);
	}

	public override void OnStoppedLooking()
	{
		seenFor = 0;
		StaticInstance<InGameUI>.Instance.StopShakingInteraction();
		StaticInstance<InGameUI>.Instance.StopShowingInteraction();
	}

	IEnumerator RevealedSpiderRoutine(Vector3 revealPosition)
	{
		anim.CrossFadeInFixedTime(HASH_ANIM_REVEAL, 0);
		offsetAnimator.CrossFadeInFixedTime(HASH_ANIM_OFFSET_JUMP, 0);
		AudioPooling.UseVfx().PlaySound(transform.position, revealClip);

		// timePassed runs from 0 to 1 over revealTime seconds. With revealTime 1.5 it gains about
		// 0.67 per second.
		float oneOverRevealTime = 1f / revealTime;
		Quaternion startRot = transform.rotation;
		Vector3 forwardDirection = (revealPosition - transform.position).WithoutYAxis().normalized;
		Quaternion endRot = Quaternion.LookRotation(forwardDirection);

		transform.DOScale(1, 0.2f);
		
		float timePassed = 0;
		while (timePassed < 1)
		{
			timePassed += Time.deltaTime * oneOverRevealTime;
			anim.transform.localScale = scaleMultiplier * timePassed * Vector3.one;
			transform.position += revealMoveSpeed * Time.deltaTime * forwardDirection;
			// Multiplying by 3 finishes the turn toward the interactor in the first third of the
			// reveal, because Slerp clamps t at 1.
			transform.rotation = Quaternion.Slerp(startRot, endRot, timePassed * 3);
			yield return null;
		}
		
		// The last loop step can push timePassed past 1, so the scale is snapped to its exact
		// final value.
		anim.transform.localScale = Vector3.one * scaleMultiplier;
		anim.CrossFadeInFixedTime(HASH_ANIM_WALK, 0);
		offsetAnimator.CrossFadeInFixedTime(HASH_ANIM_OFFSET_WALK, 0);
		yVelocity = startYVelocity;

		source.clip = walkingClip;
		source.Play();

		Vector3 groundOffset = new Vector3(0, 0.05f, 0);
		while (true)
		{
			// Only the server destroys the object; clients keep moving it until the destroy
			// reaches them.
			if (transform.position.y < -50 && NetworkServer.active)
			{
				NetworkServer.Destroy(gameObject);
				yield break;
			}
			
			// The ray reaches 0.1 plus this frame's fall distance, so fast falls don't pass
			// through the ground. For example, yVelocity -15 at dt 0.02 gives a 0.4 reach. A hit
			// enables the kick collider, stops the fall and snaps the spider 0.05 above the hit
			// point.
			if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, 0.1f + -yVelocity * Time.deltaTime, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
			{
				gameObject.layer = LayerMask.NameToLayer("Trigger");
				canBeKickedCollider.enabled = true;
				yVelocity = 0;
				transform.position = hit.point + groundOffset;
			}
			else
			{
				yVelocity += Time.deltaTime * Physics.gravity.y;
			}
			transform.position += Time.deltaTime * yVelocity * Vector3.up;

			transform.position += Time.deltaTime * moveSpeed * forwardDirection;
			yield return null;
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (!other.TryGetComponent(out ITelvivanCharacter player))
			return;

		// The squared speed is compared, so only horizontal speeds above 2.5 kick.
		if (player.Data.velocityXZ.sqrMagnitude <= 6.25f) // 2.5^2
			return;
		
		GetKicked(player.Position);
	}

	bool isKicked;

	void GetKicked(Vector3 from)
	{
		// isKicked is set only on the server and blocks repeat kicks. Triggers on clients stop at
		// the NetworkServer check.
		if (!NetworkServer.active || isKicked)
			return;

		isKicked = true;
		// The server's position is sent so that every client starts the flight from the same
		// point.
		GetKickedRpc(from, transform.position);
	}

	[ClientRpc]
	void GetKickedRpc(Vector3 from, Vector3 pos)
	{
		// spiderRoutine is null on a client that never ran the reveal.
		if (spiderRoutine != null)
			StopCoroutine(spiderRoutine);
		StartCoroutine(KickRoutine(from, pos));
	}

	IEnumerator KickRoutine(Vector3 from, Vector3 pos)
	{
		SoundManager.PlayClientside3DAudio(new Audio3DMessage(source.transform.position, 12));
		
		transform.position = pos;
		Vector3 diff = (from - transform.position).WithoutYAxis().normalized;
		// The spider is turned to face up, with its top pointing away from the kicker.
		transform.rotation = Quaternion.LookRotation(Vector3.up, -diff);

		// This local copy shadows the field, so the walk's vertical speed is not reused.
		float yVelocity = kickYVelocity;
		while (true)
		{
			if (transform.position.y < -50 && NetworkServer.active)
			{
				NetworkServer.Destroy(gameObject);
				yield break;
			}
				
			yVelocity += Physics.gravity.y * Time.deltaTime;
			// The horizontal motion goes away from the kicker at kickXZVelocity. The vertical
			// speed starts at kickYVelocity and gravity reduces it each frame.
			Vector3 movement = Time.deltaTime * (kickXZVelocity * -(Vector3)diff + new Vector3(0, yVelocity, 0));
			// The ray covers exactly this frame's movement. Any ground-layer hit ends the flight
			// with particles, sound and a 0.5 s shrink. The server waits for the shrink before
			// destroying the object.
			if (Physics.Raycast(transform.position, movement, movement.magnitude, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
			{
				kickedHitWallParticle.Play();
				SoundManager.PlayClientside3DAudio(new Audio3DMessage(transform.position, 22));
				transform.DOScale(0, 0.5f);
				if (NetworkServer.active)
				{
					yield return new WaitForSeconds(0.5f);
					NetworkServer.Destroy(gameObject);
				}
				yield break;
			}

			
			transform.position += movement; 
			yield return null;
		}
	}
}
