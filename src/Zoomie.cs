/*
 * Drives a networked enemy that walks toward a target with a NavMeshAgent, climbs to a fixed point
 * when its target is at the concert, grabs and bites players, and dies by falling, collapsing or
 * being launched. Initialize seeds a System.Random from a seed that OnSerialize puts in the spawn
 * payload, so each client's OnDeserialize replays Initialize and rolls the same speeds, runner
 * flag and animator override. Server-only code decides attacks, damage and destruction, then
 * ClientRpc methods apply animations and agent state on every peer. The flags isStunned,
 * isClimbing and climbed are shared between the coroutines, and each routine checks them after
 * waiting so that a later stun, climb or death stops it.
 */
using System;
using System.Collections;
using DG.Tweening;
using Mirror;
using UnityEngine;

public class Zoomie : NetworkBehaviour, IZoomie, IDamagable, IInteractable, IBoxable, IExplodable, IBoomerangable, ITrambolinable
{
    /// <summary>
    /// Animator parameter and state ids are hashed once so calls pass ints, and PlayAnimationRpc
    /// compares the received int against HASH_ANIM_ATTACKING to find out which state was requested.
    /// </summary>
    private static readonly int HASH_PARAM_SPEED = Animator.StringToHash("speed");

    private static readonly int HASH_ANIM_CLIMBING = Animator.StringToHash("Climbing");

    private static readonly int HASH_ANIM_CLIMBEND = Animator.StringToHash("ClimbingEnd");

    private static readonly int HASH_ANIM_ATTACKING = Animator.StringToHash("Attacking");

    private static readonly int HASH_ANIM_CAUGHT = Animator.StringToHash("Caught");

    private static readonly int HASH_ANIM_LOCOMOTION = Animator.StringToHash("Locomotion");

    private static readonly int HASH_ANIM_STUN = Animator.StringToHash("Stun");

    private static readonly int HASH_ANIM_PUNCHED = Animator.StringToHash("Punched");

    /// <summary>
    /// Starts at 5 and is lowered by TakeDamageOnServer; FlyOnServer and FlyRpc set it to -1, which
    /// makes IsDead true. On clients it is copied from the server inside OnTookDamageClientRpc.
    /// </summary>
    public int Health { get; private set; } = 5;

    /// <summary>
    /// Rolled in Initialize: rng.Next(0, 11) yields 0 to 10, and only 9 or 10 pass, so about 2
    /// zoomies in 11 ignore Opera damage while climbing.
    /// </summary>
    private bool unableToFallDueToOperaKill;

    private bool isStunned;

    public bool IsDead => Health <= 0;

    public Transform headTransform;

    public Transform HeadTransform => headTransform;

    public Vector3? ShowAt => headTransform.position;

    /// <summary>
    /// Set once the climb routine finishes; after that SetState stops redirecting the zoomie to
    /// climbPosition and allows attacks at the concert.
    /// </summary>
    private bool climbed;

    /// <summary>
    /// True only while the Climb routine runs. During that time stuns wait, Opera damage may be
    /// ignored, death becomes a fall and players can kick the zoomie.
    /// </summary>
    private bool isClimbing;

    [SerializeField]
    private Animator anim;

    [SerializeField]
    private AnimatorOverrideController[] overrides;

    [SerializeField]
    private UnityEngine.AI.NavMeshAgent agent;

    [SerializeField]
    private GameObject slower;

    /// <summary>
    /// The player currently being held and bitten, set by CatchPlayerOnServer and cleared by
    /// LeavePlayerRpc and FlyOnServer.
    /// </summary>
    private PlayerController eatingPlayer;

    private int seed;

    private System.Random rng;

    private Vector3 climbPosition;

    private float startSpeed;

    private float climbSpeed;

    public bool ConsideredExplodable => !IsDead;

    private Cooldown attackCooldown;

    private bool isRunner;

    public Vector3 FeetPosition => transform.position;

    /// <summary>
    /// Reading always gives 0. Any write on the server launches the zoomie with power 35, as if it
    /// were hit from one unit in front of itself, so it flies backwards.
    /// </summary>
    public float YVelocity
    {
        get
        {
            return 0;
        }
        set
        {
            if (NetworkServer.active)
                FlyOnServer(transform.position - transform.forward, 35);
        }
    }

    /// <summary>
    /// Horizontal velocity always reads as zero, and writes are ignored.
    /// </summary>
    public Vector3 XZVelocity
    {
        get
        {
            return Vector3.zero;
        }
        set
        {

        }
    }

    /// <summary>
    /// Draws from rng in a fixed order, so peers with the same seed get identical values;
    /// reordering or adding draws would desync clients. climbSpeed falls in [0.5, 2) and startSpeed
    /// in [1, 2). The runner roll passes 20% of the time when the multiplier is 1 and more often
    /// when it is larger, and runners move at speed 5.
    /// </summary>
    public void Initialize(int seed, Vector3 climbPosition)
    {
        if (MultiplayerNetworkManager.IsGameFinishing)
        {
            return;
        }

        GameData.AddExplotanable(this);
        this.seed = seed;
        this.climbPosition = climbPosition;
        rng = new System.Random(seed);
        unableToFallDueToOperaKill = rng.Next(0, 11) > 8;
        climbSpeed = 0.5f + ((float)rng.NextDouble() * 1.5f);
        startSpeed = 1 + (float)rng.NextDouble();
        isRunner = (float)rng.NextDouble() * WorldServer.ChaosValue_1_3 > 0.8f;

        if (isRunner)
        {
            startSpeed = 5;
        }

        agent.speed = startSpeed;

        AudioPooling.UseVfx().PlaySound(transform.position, YozgatThink.ZoomieManager.awakeningClips.GetClip(), 0.4f);
        YozgatThink.ZoomieManager.RegisterNormalZoomie(this);
        // The override controller and one of Awakening0 to Awakening2 are picked from the seeded
        // rng, so every peer plays the same variant.
        anim.runtimeAnimatorController = overrides[rng.Next(0, overrides.Length)];
        anim.CrossFadeInFixedTime("Awakening" + rng.Next(0, 3), 0);
        // The agent stays off for 3 seconds so the awakening plays in place, and SetState does
        // nothing until the agent is enabled.
        agent.enabled = false;
        attackCooldown = new Cooldown();
        this.InvokeIn(3f, () =>
        {
            agent.enabled = true;
        });
    }

    /// <summary>
    /// On the server, any player still marked as held by this zoomie is released. Any exception
    /// from unregistering is contained by TryUtils.Try.
    /// </summary>
    private void OnDestroy()
    {
        GameData.RemoveExplotanable(this);
        if (NetworkServer.active)
        {
            foreach (var player in PlayerController.AllPlayers)
            {
                if (player.ZoomieEating == this)
                {
                    player.SetZoomieEating(null);
                }
            }
        }
        TryUtils.Try(() =>
        {
            YozgatThink.ZoomieManager.UnregisterNormalZoomie(this);
        });
    }

    /// <summary>
    /// While the target is at the concert and the zoomie hasn't climbed yet, the destination is
    /// replaced by climbPosition at speed 5. The animator speed is the agent's squared speed scaled
    /// by OneOverSpeedSqr.
    /// </summary>
    public void SetState(Vector3 targetPosition, bool targetAtConcert)
    {
        if (!agent.enabled)
            return;

        bool climbingTowards = false;
        if (targetAtConcert && !climbed)
        {
            if (agent.speed != 5)
            {
                agent.speed = 5;
            }

            climbingTowards = true;
            targetPosition = climbPosition;
        }

        agent.SetDestination(targetPosition);
        float speed = agent.velocity.sqrMagnitude * YozgatZoomieManager.OneOverSpeedSqr;
        anim.SetFloat(HASH_PARAM_SPEED, speed);

        // Within about 0.71 units horizontally (squared 0.5), the server asks the concert manager
        // to start the climb, and the zoomie doesn't attack this frame.
        if (climbingTowards && (targetPosition - transform.position).WithoutYAxisSqrMgntd() < 0.5f)
        {
            if (NetworkServer.active)
                YozgatThink.ConcertManager.ClimbZoomieRpc(this, transform.position);
            return;
        }

        // An attack starts on the server only when the target is within 0.9 vertically, in front
        // of the zoomie and within 1.2 horizontally. For example, dir (1, 0.2, 0.5) gives a
        // squared distance of 1.25, which is under 1.44. The 0.9 s cooldown stops repeated
        // triggers.
        if (NetworkServer.active && (climbed || !targetAtConcert) && !attackCooldown.InCooldown())
        {
            Vector3 dir = targetPosition - transform.position;
            if (Mathf.Abs(dir.y) < 0.9f)
            {
                if (Vector3.Dot(dir.WithoutYAxis().normalized, transform.forward) > 0)
                {
                    if (dir.WithoutYAxisSqrMgntd() < 1.2f * 1.2f)
                    {
                        attackCooldown.SetCooldown(0.9f);
                        TryAttackOnServer();
                    }
                }
            }
        }
    }

    private void TryAttackOnServer()
    {
        // The RPC disables the agent on every peer, so the zoomie stands still until
        // FailedToCatchPlayerRpc or LeavePlayerRpc turns it back on.
        PlayAnimationRpc(HASH_ANIM_ATTACKING);
        StartCoroutine(TryAttackRoutineOnServer());
    }

    /// <summary>
    /// Runs 10 ticks 0.2 s apart. The hit check runs only when timePassed is 0.6, 0.8 or 1.0,
    /// because the counter is raised before waiting; that is 0.4 s, 0.6 s and 0.8 s after the
    /// start.
    /// </summary>
    private IEnumerator TryAttackRoutineOnServer()
    {
        float timePassed = 0;
        WaitForSeconds waiter = new WaitForSeconds(0.2f);
        while (timePassed < 2)
        {
            timePassed += 0.2f;
            if (timePassed > 0.5f && timePassed < 1.1f)
            {
                if (EntityUtils.HasAnyCharacterInRange(transform.position, 1.2f, out var telvivan, TargetCondition))
                {
                    // A player in range is grabbed and the window ends. Other characters take 100
                    // damage, and the loop goes on, so they can be hit again on a later tick.
                    if (telvivan is PlayerController p)
                    {
                        CatchPlayerOnServer(p);
                        yield break;
                    }

                    telvivan.TakeDamageOnServer(new DamageContext
                    {
                        damage = 100,
                        deathType = DeathType.Normal,
                        damageType = DamageType.Zoomie,
                        position = (telvivan.Position + transform.position) * 0.5f,
                        normal = Vector3.up
                    });
                }
            }
            yield return waiter;
        }

        // If nothing was grabbed and the zoomie is alive after 2 seconds, its agent is turned back
        // on for all peers.
        if (IsDead)
            yield break;

        FailedToCatchPlayerRpc();
    }

    /// <summary>
    /// Uses the same geometry as the attack trigger in SetState, a front half-plane and a vertical
    /// gap under 0.9, before asking the manager.
    /// </summary>
    private bool TargetCondition(ITelvivanCharacter target)
    {
        Vector3 realPos = target.Position;
        Vector3 dir = realPos - transform.position;

        if (Vector3.Dot(dir.WithoutYAxis().normalized, transform.forward) <= 0)
        {
            return false;
        }

        if (Mathf.Abs(dir.y) >= 0.9f)
        {
            return false;
        }

        return YozgatThink.ZoomieManager.CanTarget(target);
    }

    private void CatchPlayerOnServer(PlayerController target)
    {
        if (IsDead)
            return;

        // Nothing is held if the player refuses to be marked as held by this zoomie.
        if (!target.SetZoomieEating(this))
            return;
        eatingPlayer = target;
        StartCoroutine(EatRoutineOnServer());
    }

    private bool CanCatchPlayer()
    {
        return !isStunned && !IsDead && EntityUtils.IsTargettablePlayer(eatingPlayer, YozgatZoomieManager.CanTargetWhileEating);
    }

    /// <summary>
    /// Each bite cycle lasts 1.25 s: the Caught animation, a 0.5 s wait, a recheck, 24 damage, then
    /// 0.75 s. The loop ends when the zoomie is stunned or dead or the player can no longer be
    /// targeted.
    /// </summary>
    private IEnumerator EatRoutineOnServer()
    {
        WaitForSeconds eatWaiter = new WaitForSeconds(0.5f);
        WaitForSeconds totalWaiter = new WaitForSeconds(0.75f);
        while (CanCatchPlayer())
        {
            PlayAnimationRpc(HASH_ANIM_CAUGHT);
            yield return eatWaiter;
            if (!CanCatchPlayer())
                break;
            eatingPlayer.TakeDamageOnServer(new DamageContext
            {
                damage = 24,
                deathType = DeathType.Normal,
                damageType = DamageType.Zoomie,
                position = (eatingPlayer.Position + transform.position) * 0.5f,
                normal = Vector3.up
            });
            yield return totalWaiter;
        }

        if (isStunned) // Already executed RPC
            yield break;

        // A normal release goes through LeavePlayerRpc, which also stuns the zoomie itself.
        if (!IsDead)
        {
            LeavePlayerRpc();
        }
    }

    [ClientRpc]
    private void PlayAnimationRpc(int hash)
    {
        if (hash == HASH_ANIM_ATTACKING) // Attack
        {
            AudioPooling.UseVfx().PlaySound(transform.position, YozgatThink.ZoomieManager.tryHitClip, 0.2f);
            agent.enabled = false;
        }
        anim.CrossFadeInFixedTime(hash, 0.2f, 0);
    }

    [ClientRpc]
    private void FailedToCatchPlayerRpc()
    {
        if (isStunned) // Obstacle got first
            return;

        agent.enabled = true;
    }

    /// <summary>
    /// Runs on every peer, and only a host clears the player's hold flag. The 5 s attack cooldown
    /// outlasts the 2.4 s stun, so after recovering the zoomie walks for 2.6 s before it can attack
    /// again. A death during the stun stops the recovery.
    /// </summary>
    [ClientRpc]
    private void LeavePlayerRpc()
    {
        if (NetworkServer.active && eatingPlayer != null)
        {
            eatingPlayer.SetZoomieEating(null);
        }
        slower.SetActive(false);
        isStunned = true;
        anim.CrossFadeInFixedTime(HASH_ANIM_STUN, 0.2f, 0);
        agent.enabled = false;
        eatingPlayer = null;

        attackCooldown.SetCooldown(5);

        this.InvokeIn(2.4f, () =>
        {
            if (IsDead)
                return;

            slower.SetActive(true);
            agent.enabled = true;
            agent.speed = startSpeed;
            isStunned = false;
            anim.CrossFadeInFixedTime(HASH_ANIM_LOCOMOTION, 0.5f, 0);
        });
    }

    /// <summary>
    /// isStunned is set even when dead, so a running bite loop or failed-attack RPC sees it. The
    /// release waits until any climb has finished.
    /// </summary>
    public void GetStunned()
    {
        isStunned = true;
        if (IsDead)
            return;

        StartCoroutine(GetStunnedRoutine());
    }

    private IEnumerator GetStunnedRoutine()
    {
        while (isClimbing)
        {
            yield return null;
        }
        LeavePlayerRpc();
    }

    /// <summary>
    /// Checks run in order: dead or non-positive damage, Boxing (ignored), Mudur or Car (launch at
    /// power 15), Opera during a climb for rolled zoomies, Stumped (instant destroy), then plain
    /// subtraction. For example, 500 General damage on 5 health leaves -495, which counts as dead.
    /// </summary>
    public bool TakeDamageOnServer(in DamageContext context)
    {
        if (IsDead || context.damage <= 0)
            return false;

        if (context.damageType == DamageType.Boxing)
            return false;

        if (context.damageType == DamageType.Mudur || context.damageType == DamageType.Car)
        {
            bool worked = FlyOnServer(context.position, 15);
            if (worked)
            {
                // The 3D sound is sent to ready clients only when the launch actually happened.
                NetworkServer.SendToReady(new Audio3DMessage
                (
                    position: context.position,
                    soundIndex: 26,
                    volume: 0.7f,
                    randomPitch: UnityEngine.Random.Range(0.8f, 1.2f),
                    maxDistance: 24f
                ));
            }
            return worked;
        }

        if (unableToFallDueToOperaKill && isClimbing && context.damageType == DamageType.Opera)
        {
            return false;
        }

        if (context.damageType == DamageType.Stumped)
        {
            NetworkServer.Destroy(gameObject);
            return true;
        }

        Health -= context.damage;

        if (IsDead && eatingPlayer != null)
        {
            eatingPlayer.SetZoomieEating(null);
        }

        OnTookDamageClientRpc(Health, context.damageType == DamageType.Boxing, context.playerIndex);
        return true;
    }

    /// <summary>
    /// Half the time adds 2 to 7 money, since the integer Random.Range excludes its upper bound.
    /// </summary>
    private static void GiveMoney()
    {
        if (UnityEngine.Random.value > 0.5f)
        {
            WorldServer.Instance.Money += UnityEngine.Random.Range(2, 8);
        }
    }

    /// <summary>
    /// The host already holds the new health, so only clients copy it. Everything after the death
    /// check runs once the zoomie is dead, and the hit marker appears only for the local player
    /// whose index matches.
    /// </summary>
    [ClientRpc]
    private void OnTookDamageClientRpc(int newHealth, bool gotBoxed, byte? playerIndex)
    {
        if (!isServer)
            Health = newHealth;

        if (!IsDead)
            return;

        if (!gotBoxed && playerIndex != null)
        {
            if (PlayerController.PlayerClient.Value.playerIndex == playerIndex.Value)
            {
                InGameUI.Instance.HitMarker();
            }
        }

        // Stopping coroutines ends any attack, bite or climb routine before the death animation
        // plays, and removing the collider stops further hits.
        StopAllCoroutines();
        UnityEngine.Object.Destroy(slower);
        UnityEngine.Object.Destroy(GetComponent<CapsuleCollider>());
        agent.enabled = false;
        TryUtils.Try(() =>
        {
            YozgatThink.ZoomieManager.UnregisterNormalZoomie(this);
        });

        AudioPooling.UseVfx().PlaySound(transform.position, YozgatThink.ZoomieManager.deathClips.GetClip(), 0.2f);

        if (isClimbing)
        {
            // Falls begin after a delay of 0, 0.1, 0.2 or 0.3 s. The zoomie then moves for 0.5 s
            // backward, down and randomly left, straight or right, at 3 to 5 units per second.
            float waitForDeath = rng.Next(0, 4) * 0.1f;
            this.InvokeIn(waitForDeath, () =>
            {
                anim.CrossFadeInFixedTime(ZoomieBalloon.HASH_ANIM_FALL, 0.7f, 0);
                StartCoroutine(FallRoutineOnServer());
            });
            System.Collections.IEnumerator FallRoutineOnServer()
            {
                float timePassed = 0;
                float speed = 3 + ((float)rng.NextDouble() * 2f);
                Vector3 randomDirection = (transform.right * rng.Next(-1, 2));
                while (timePassed < 0.5f)
                {
                    timePassed += Time.deltaTime;
                    transform.position += speed * Time.deltaTime * (-transform.forward * 0.5f + randomDirection * 0.2f + Vector3.down);
                    yield return null;
                }
            }
        }
        else
        {
            float waitForDeath = rng.Next(0, 4) * 0.1f;
            this.InvokeIn(waitForDeath, () =>
            {
                // A grounded death plays Die0, Die1 or Die2 at animator speed 0.7 to 1.4.
                anim.speed = 0.7f + ((float)rng.NextDouble() * 0.7f);
                anim.CrossFadeInFixedTime("Die" + rng.Next(0, 3), 0.2f, 0);
            });
        }

        // The server destroys the body after 5 s, and a money roll happens only when the damage
        // named a player.
        if (NetworkServer.active)
        {
            this.InvokeIn(5, () =>
            {
                if (playerIndex != null)
                {
                    GiveMoney();
                }
                NetworkServer.Destroy(gameObject);
            });
        }
    }

    /// <summary>
    /// Raycasts horizontally from 0.5 up toward the pivot, up to 4 units on the ground layer, to
    /// find the wall. The zoomie starts at the hit point at pivot height + 0.7 and faces into the
    /// wall, or starts from its own position and facing if nothing is hit. The end height is the
    /// start + climbYAmount - 0.7: a pivot at y 2 with climbYAmount 3 gives a start at 2.7 and an
    /// end at 5.
    /// </summary>
    public void Climb(Vector3 climbTowardsPivot, float climbYAmount, Vector3 extraMoveAmountAfterEnd, AnimationCurve climEndCurve, float climbEndTime)
    {
        agent.velocity = Vector3.zero;
        anim.SetFloat(HASH_PARAM_SPEED, 0);
        agent.enabled = false;
        isClimbing = true;
        anim.CrossFadeInFixedTime(HASH_ANIM_CLIMBING, 0.2f, 0);

        Vector3 faceDirection;
        Vector3 startClimbPos;
        if (Physics.Raycast(transform.position + new Vector3(0, 0.5f, 0), (climbTowardsPivot - transform.position).WithoutYAxis(), out var hit, 4, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
        {

            startClimbPos = hit.point.AsOfY(climbTowardsPivot.y + 0.7f);
            faceDirection = -hit.normal;
        }
        else
        {
            startClimbPos = transform.position;
            faceDirection = transform.forward;
        }

        Vector3 endClimbPos = startClimbPos + new Vector3(0, climbYAmount - 0.7f, 0);
        StartCoroutine(Routine());

        IEnumerator Routine()
        {
            transform.DORotateQuaternion(Quaternion.LookRotation(faceDirection), 0.5f);
            // Moves stop within about 0.32 units (squared 0.1): first to the wall at 5 units per
            // second, then up at the seeded climbSpeed.
            while ((transform.position - startClimbPos).sqrMagnitude >= 0.1f)
            {
                transform.position = Vector3.MoveTowards(transform.position, startClimbPos, Time.deltaTime * 5);
                yield return null;
            }

            while ((transform.position - endClimbPos).sqrMagnitude >= 0.1f)
            {
                transform.position = Vector3.MoveTowards(transform.position, endClimbPos, Time.deltaTime * climbSpeed);
                yield return null;
            }

            AudioPooling.UseVfx().PlaySound(transform.position, YozgatThink.ZoomieManager.climbClip, 0.5f);

            anim.CrossFadeInFixedTime(HASH_ANIM_CLIMBEND, 0.2f, 0);

            float currentTime = 0;
            Vector3 startPos = endClimbPos;
            // The extra move is rotated by the current facing, eased by the curve over
            // climbEndTime seconds, and then snapped exactly to its end.
            Vector3 extraPos = endClimbPos + transform.rotation * extraMoveAmountAfterEnd;
            while (currentTime < 1)
            {
                currentTime += Time.deltaTime / climbEndTime;
                transform.position = Vector3.Lerp(startPos, extraPos, climEndCurve.Evaluate(currentTime));
                yield return null;
            }
            transform.position = extraPos;

            climbed = true;
            isClimbing = false;

            // The agent resumes only for a living, unstunned zoomie; a pending stun runs its
            // release once isClimbing turns false.
            if (IsDead)
                yield break;

            if (isStunned)
                yield break;

            agent.enabled = true;
            agent.speed = startSpeed;
        }
    }

    /// <summary>
    /// Seed and climb position go only into the spawn payload. OnDeserialize reads them in the same
    /// order and calls Initialize, so the write and read order must match.
    /// </summary>
    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            writer.WriteInt(seed);
            writer.WriteVector3(climbPosition);
        }
        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            Initialize(reader.ReadInt(), reader.ReadVector3());
        }
        base.OnDeserialize(reader, initialState);
    }

    /// <summary>
    /// Only the player being held, or anyone while the zoomie climbs, can interact, and the kick
    /// prompt appears only during a climb.
    /// </summary>
    public bool CanInteract(PlayerController player)
    {
        return player.ZoomieEating == this || isClimbing;
    }

    public void OnStartedLooking(PlayerController player)
    {
        if (!isClimbing)
            return;

        InGameUI.Instance.UpdateInteractionSprite(InteractionSprite.Kick);
        InGameUI.Instance.ShowInteraction();
    }

    public void OnStoppedLooking()
    {
        InGameUI.Instance.StopShowingInteraction();
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        return false;
    }

    public void Interact(PlayerController player)
    {
        ForceStopEatingMePleaseCmd();
    }

    /// <summary>
    /// Any client may call this. A climbing zoomie takes 500 damage, enough to kill it, while
    /// otherwise the manager's StunAtPoint is called at its position with 5.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void ForceStopEatingMePleaseCmd()
    {
        if (isClimbing)
        {
            NetworkServer.SendToReady(new Audio3DMessage
            (
                position: headTransform.position,
                soundIndex: 12,
                volume: 1,
                randomPitch: 1,
                maxDistance: 24f
            ));
            TakeDamageOnServer(new DamageContext
            {
                damage = 500,
                damageType = DamageType.General,
                position = transform.position,
                normal = Vector3.up
            });
        }
        else
        {
            YozgatThink.ZoomieManager.StunAtPoint(transform.position, 5);
        }
    }

    public void OnBoxedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power)
    {
        FlyOnServer(cameraPos, power);
    }

    /// <summary>
    /// Explosion force is tripled before launching.
    /// </summary>
    public bool ExplotanoOnServer(Vector3 position, float force)
    {
        return FlyOnServer(position, force * 3);
    }

    /// <summary>
    /// Set on the first launch and never cleared, so each zoomie is launched at most once before it
    /// is destroyed.
    /// </summary>
    private bool flyingOnServer;

    /// <summary>
    /// Health -1 makes the zoomie dead, so later damage and explodable checks reject it. The push
    /// is horizontal and away from the hit, and a hit from directly above normalizes to zero, which
    /// gives no horizontal push.
    /// </summary>
    private bool FlyOnServer(Vector3 hitFrom, float power)
    {
        if (flyingOnServer)
            return false;

        Health = -1;
        Vector3 dir = (transform.position - hitFrom).WithoutYAxis().normalized;

        if (eatingPlayer != null)
        {
            eatingPlayer.SetZoomieEating(null);
        }

        eatingPlayer = null;
        flyingOnServer = true;
        FlyRpc(transform.position, dir, power);
        return true;
    }

    public bool OnBoomeranged(Boomerang boomerang, Vector3 checkPosition, Transform rotatorTransform)
    {
        if (!NetworkServer.active)
            return false;

        return FlyOnServer(checkPosition, 30);
    }

    /// <summary>
    /// Each peer snaps to the server's horizontal position while keeping its own height, faces the
    /// hit source and flies backward.
    /// </summary>
    [ClientRpc]
    private void FlyRpc(Vector3 position, Vector3 direction, float power)
    {
        Health = -1;
        Destroy(GetComponent<CapsuleCollider>());
        StopAllCoroutines();
        agent.enabled = false;
        transform.position = position.AsOfY(transform.position.y);
        transform.forward = -direction;

        StartCoroutine(MoveOnServer());


        IEnumerator MoveOnServer()
        {
            float currentTime = 0;
            float speed = 15;
            this.InvokeIn(0.7f, () =>
            {
                TryUtils.Try(() =>
                {
                    AudioPooling.UseVfx().PlaySound(transform.position, YozgatThink.ZoomieManager.deathClips.GetClip(), 0.4f);
                });
            });

            // The arc lasts 1 s. The vertical speed starts at 15 and changes by twice gravity per
            // second, ending near -4.6 with the default gravity. Horizontal travel is 0.5 × power
            // per second, so a boomerang at power 30 moves the zoomie 15 units.
            while (currentTime < 1)
            {
                speed += Time.deltaTime * Physics.gravity.y * 2;
                transform.position += 0.5f * power * Time.deltaTime * direction;
                transform.position += Time.deltaTime * speed * Vector3.up;
                currentTime += Time.deltaTime;
                yield return null;
            }

            // Only the server waits 3 more seconds, rolls money and destroys the object.
            if (!NetworkServer.active)
                yield break;

            yield return new WaitForSeconds(3);
            GiveMoney();
            NetworkServer.Destroy(gameObject);
        }

        anim.CrossFadeInFixedTime(HASH_ANIM_PUNCHED, 0.2f, 0);
    }
}
