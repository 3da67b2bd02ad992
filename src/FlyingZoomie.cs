/*
 * Drives a flying enemy that the server steers and each client animates. Every THINK_TIME seconds
 * the server's Lifetime loop re-picks a target if needed and destroys the enemy if none is left.
 * Otherwise it broadcasts either an attack lunge or a move to another attack position, and each
 * client runs the matching coroutine locally. New clients call Initialize from the target and
 * position sent in the initial sync state. Damage is applied on the server and pushed to clients
 * by RPC; on death every instance plays a knockback tween, and the server destroys the object once
 * the tween ends.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using Mirror;
using UnityEngine;

public class FlyingZoomie : NetworkBehaviour, IZoomie, IDamagable
{
    #region Params
    [SerializeField] private AnimationCurve xzMove;
    [SerializeField] private AnimationCurve yMove;
    [SerializeField] private AnimationCurve attackCurve;
    [SerializeField] private AnimationCurve hitboxCurve;
    [SerializeField] private ParticleSystem gonnaHitParticle;
	[SerializeField] private GameObject hitbox;
	[SerializeField] private Animator anim;
    [Space]
    [SerializeField] private AudioClipMultiple appearClips;
    [SerializeField] private AudioClip attackClip;
    [SerializeField] private AudioClip deathClip;

    private static readonly int ANIM_HASH_ATTACK = Animator.StringToHash("Attack");
    private static readonly int ANIM_HASH_DEATH = Animator.StringToHash("Death");
    #endregion
    #region Vars
    /// <summary>
    /// THINK_TIME is the number of seconds between server decisions. ATTACK_TIME is the length of a
    /// lunge in seconds, because Attack divides its progress by it.
    /// </summary>
    private const float THINK_TIME = 3, ATTACK_TIME = 2;

    /// <summary>
    /// Created only in OnStartServer, so only the server-side Lifetime loop uses it, and the same
    /// instance is reused on every iteration.
    /// </summary>
    private WaitForSeconds waiter;

    public int Health { get; private set; } = 5;

    public bool IsDead => Health <= 0;

    /// <summary>
    /// Holds the latest destination. Lifetime excludes it when choosing the next attack position,
    /// and it is written into the initial sync state.
    /// </summary>
    private Vector3 lastPos;
    private PlayerController target;

    public Transform HeadTransform => transform;
	public Vector3? ShowAt => null;
    
    #endregion

    public void Initialize(PlayerController target, Vector3 pos)
    {
        this.target = target;
        lastPos = pos;

        YozgatThink.ZoomieManager.RegisterFlyingZoomie(this);

        StartCoroutine(SwitchPositions(pos));

        AudioPooling.UseVfx().PlaySound(pos, appearClips.GetClip(), 1, Random.Range(0.9f, 1.1f), 24f, ignoreRepeat: true);
    }

    private void FixedUpdate()
    {
        // On clients the target arrives through the initial sync state or ChangeTargetRpc.
        if (EntityUtils.IsTargettablePlayer(target, null))
            anim.transform.LookAt(target.DefaultHeadHeight);
    }

    private void OnDestroy()
    {
        TryUtils.Try(() => YozgatThink.ZoomieManager.UnregisterFlyingZoomie(this));
    }

    #region Lifecycle
    public override void OnStartServer()
    {
        base.OnStartServer();

        waiter = new(THINK_TIME);

        StartCoroutine(Lifetime());
    }

    private IEnumerator Lifetime()
    {
        while (true)
        {
            yield return waiter;

            if (!EntityUtils.IsTargettablePlayer(target, null))
            {
                // Shuffles the targettable players and takes the first, or null if there are none.
                target = MathUtils.Randomize(EntityUtils.TargettablePlayers(null)).FirstOrDefault();
                ChangeTargetRpc(target);
            }

            if (!EntityUtils.IsTargettablePlayer(target, null))
            {
                NetworkServer.Destroy(gameObject);
                break;
            }

            // About a 70% chance to attack and a 30% chance to reposition.
            if (Random.value > 0.3f)
            {
                AttackRpc();
            }
            else
            {
                // Needs at least one attack position that differs from lastPos.
                SwitchPositionRpc(MathUtils.Randomize(YozgatZoomieManager.attackPositions.Where(x => x != lastPos)).First());
            }
        }
    }

    private IEnumerator Attack()
    {
        var startPoint = transform.position;
        var endPoint = target.HeadHeight(0.5f);
        // Limits the lunge to 15 units from the start. For example, a target 20 units away gives
        // an endpoint 15 units along the same direction.
        endPoint = Vector3.ClampMagnitude(endPoint - startPoint, 15) + startPoint;

        gonnaHitParticle.Play();
        anim.CrossFadeInFixedTime(ANIM_HASH_ATTACK, 0.2f, 0);
        
        AudioPooling.UseVfx().PlaySound(transform.position, attackClip, 1, Random.Range(0.9f, 1.1f), 24f, ignoreRepeat: true);

        float timePassed = 0;

        while (timePassed < 1f)
        {
            // Normalized progress: at 60 fps each frame adds about 0.0083, so progress reaches 1
            // after roughly 2 seconds.
            timePassed += Time.deltaTime / ATTACK_TIME;

            hitbox.SetActive(hitboxCurve.Evaluate(timePassed) > 0);

            // LerpUnclamped lets attackCurve values outside 0 to 1 overshoot the endpoint or pull
            // back behind the start.
            transform.position = Vector3.LerpUnclamped(startPoint, endPoint, attackCurve.Evaluate(timePassed));
            
            yield return null;
        }

        transform.position = startPoint;
    }

    private IEnumerator SwitchPositions(Vector3 endPos)
    {
        float timePassed = 0;

        var startPos = transform.position;

        // Set before the move starts, so a decision made during the flight already excludes this
        // spot.
        lastPos = endPos;

        // The move takes 0.1 s per unit of distance, so 20 units take 2 s. A zero distance makes
        // the division yield infinity, and the loop then ends after one frame.
        var duration = Vector3.Distance(endPos, startPos) * 0.1f;

        while (timePassed < 1f)
        {
            timePassed += Time.deltaTime / duration;

            transform.position = Vector3.Lerp(startPos, endPos, xzMove.Evaluate(timePassed))
                .AsOfY(Mathf.Lerp(startPos.y, endPos.y, yMove.Evaluate(timePassed)));

            yield return null;
        }

        // Snaps to the exact endpoint, because the last frame's progress can pass 1.
        transform.position = endPos;
    }

    public bool TakeDamageOnServer(in DamageContext context)
	{
		// Returns false for an enemy that is already dead or for damage that is not positive, so a
		// kill is reported only once.
		if (IsDead || context.damage <= 0)
		{
			return false;
		}

		Health -= context.damage;
		OnTookDamageClientRpc(Health, context.normal, context.damageType == DamageType.Boxing, context.playerIndex);

		return true;
	}

	[ClientRpc]
	private void AttackRpc()
	{
		StartCoroutine(Attack());
	}

	[ClientRpc]
	private void SwitchPositionRpc(Vector3 pos)
	{
        StartCoroutine(SwitchPositions(pos));
	}

	[ClientRpc]
	private void ChangeTargetRpc(PlayerController newTarget)
	{
		// The host already set its target in Lifetime.
		if (!isServer)
			target = newTarget;
	}

	[ClientRpc]
	private void OnTookDamageClientRpc(int newHealth, Vector3 attackNormal, bool gotBoxed, byte? playerIndex)
	{
		if (!isServer)
			Health = newHealth;

		if (!IsDead)
			return;

        // Only the local player whose index matches the killing, non-boxing hit gets the hit
        // marker.
        if (!gotBoxed && playerIndex.HasValue)
        {
            if (PlayerController.PlayerClient.Value.playerIndex == playerIndex.Value)
            {
                StaticInstance<InGameUI>.Instance.HitMarker();
            }
        }

        AudioPooling.UseVfx().PlaySound(transform.position, deathClip, 0.5f, Random.Range(0.8f, 1.2f), 24, ignoreRepeat: true);

		// Stops any running lunge or move so it does not fight the death tween.
		StopAllCoroutines();

		anim.CrossFadeInFixedTime(ANIM_HASH_DEATH, 0.2f, 0);

		// Tilts the knockback direction by a random whole-degree offset from -30 to 29 around the
		// x and y axes.
		var normal = Quaternion.LookRotation(attackNormal) * Quaternion.Euler(Random.Range(-30, 30), Random.Range(-30, 30), 0) * Vector3.forward;
        var distance = gotBoxed ? 15 : 4;
        var ease = gotBoxed ? Ease.OutCubic : Ease.InQuad;

        transform.DOMove(transform.position + normal * distance, 1.91f).SetEase(ease);
		
		// The delay matches the 1.91 s tween. Only boxing or player-attributed kills may pay out.
		if (isServer)
			TryUtils.InvokeIn(this, 1.91f, () =>
			{
   				if (gotBoxed || playerIndex.HasValue)
				GiveMoney();

				NetworkServer.Destroy(gameObject);
			});
    }

    private static void GiveMoney()
    {
        // A 50% chance to add 2 to 7 money, since the integer Range excludes its maximum.
        if (Random.value > 0.5f)
            StaticInstanceNetworked<WorldServer>.Instance.Money += Random.Range(2, 8);
    }
    #endregion

    public void OnStartedLooking(PlayerController player)
    {
    }

    public void OnStoppedLooking()
    {
    }

    #region Sync
    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        // These values must be written in the same order that OnDeserialize reads them.
        if (initialState)
        {
            writer.WriteNetworkBehaviour(target);
            writer.WriteVector3(lastPos);
        }

        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            // C# evaluates the arguments left to right, so the target is read before the position,
            // matching the write order.
            Initialize(reader.ReadNetworkBehaviour<PlayerController>(), reader.ReadVector3());
        }

        base.OnDeserialize(reader, initialState);
    }
    #endregion

	bool IDamagable.TakeDamageOnServer(in DamageContext context)
	{
		return TakeDamageOnServer(context);
	}
}
