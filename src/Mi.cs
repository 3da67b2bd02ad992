/*
 * A flying creature, driven by the server, that chases a random eligible player, hovers near their
 * head and yells at random intervals. Boxing, interaction or damage makes it flinch once. It is
 * then launched from the hitter's camera, gives nearby players sanity, and is destroyed three
 * seconds later. It also removes itself when it has no valid target or when the game is about to
 * end. It stays registered in the explosion and game-end lists from Awake to OnDestroy.
 */
using System;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;

public class Mi : NetworkBehaviour, IBoxable, IDamagable, IInteractable, IExplodable, IGameEnd
{
    [SerializeField] private AudioClipMultiple yellClips;
    [SerializeField] private AudioClip flinchClip;

    private AudioSource aSource;
    private PlayerController targetPlayer;
    private Rigidbody rb;
    private bool gotFlinched;
    private float changeTargetTimer;
    private Cooldown yellCooldown;
    private float rotationSpeed;

    public Vector3? ShowAt => transform.position;
    /// <summary>
    /// Health starts at 1 and is set to 0 only by a flinch, so any other value means dead.
    /// </summary>
    public bool IsDead => Health != 1;
    public bool ConsideredExplodable => !gotFlinched;
    public Vector3 FeetPosition => transform.position;
    public int Health { get; private set; } = 1;
    
    private void Awake()
    {
        rotationSpeed = UnityEngine.Random.Range(2f, 7f);
        yellClips.ShuffleLastPlayedClip();
        
        rb = GetComponent<Rigidbody>();
        aSource = GetComponent<AudioSource>();
        
        GameData.AddExplotanable(this);
        MapThinkBase.OnGameEnds.Add(this);
    }

    private void OnDestroy()
    {
        MapThinkBase.OnGameEnds.Remove(this);
        GameData.RemoveExplotanable(this);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        yellCooldown = new Cooldown();
        yellCooldown.SetCooldown(UnityEngine.Random.Range(4f, 9f));
    }

    private void FixedUpdate()
    {
        if (!NetworkServer.active || gotFlinched)
            return;

        // The timer starts at zero, so the first physics step picks a target; after that a new
        // random target is drawn every five seconds.
        changeTargetTimer -= Time.deltaTime;
        if (changeTargetTimer <= 0)
        {
            targetPlayer = EntityUtils.TargettablePlayers(YozgatThink.TargettablePlayerRuleYozgat)
                .Randomize()
                .FirstOrDefault();
            
            changeTargetTimer = 5f;
        }

        // With no eligible player, FirstOrDefault gives null and the creature destroys itself
        // here.
        if (!EntityUtils.IsTargettablePlayer(targetPlayer, YozgatThink.TargettablePlayerRuleYozgat))
        {
            NetworkServer.Destroy(gameObject);
            return;
        }
        
        var deltaPos = targetPlayer.DefaultHeadHeight - rb.position;
        // Distance is measured horizontally: beyond 3 units (9 squared) it accelerates toward the
        // head while its speed is under 7 (49 squared). Height does not count toward the distance
        // but does steer the force.
        if (deltaPos.WithoutYAxisSqrMgntd() > 3 * 3)
        {
            if (rb.velocity.sqrMagnitude < 49f)
                rb.AddForce(deltaPos.normalized * 10f, ForceMode.Acceleration);
        }
        else
        {
            if (!yellCooldown.InCooldown())
            {
                PlayYellRpc();
                yellCooldown.SetCooldown(UnityEngine.Random.Range(4f, 9f));
            }

            // Within range it loses 10% of its velocity each physics step and turns toward the
            // target at its own random rate.
            rb.velocity *= 0.9f;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(deltaPos.normalized), rotationSpeed * Time.deltaTime);
        }
    }
    
    public void OnBoxedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power)
    {
        GetFlinchedOnServer(cameraPos, cameraForward, power, true);
    }
    
    private bool GetFlinchedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power, bool playAwpSound)
    {
        // Only the first flinch counts; later calls return false so callers know nothing happened.
        if (gotFlinched)
            return false;
        
        this.Health = 0;
        gotFlinched = true;

        // Replacing y with sin 20° tilts the launch upward. A flat forward (1,0,0) becomes about
        // (0.95,0.32,0), and with power 35 the velocity is about (66,23,0).
        cameraForward.y = Mathf.Sin(20 * Mathf.Deg2Rad);
        cameraForward = cameraForward.normalized;
        var forcex = 2f * power * cameraForward;
        
        rb.isKinematic = false;
        // Transform and rigidbody are both moved to the camera so the launch starts from the
        // hitter's viewpoint.
        transform.position = cameraPos;
        transform.forward = forcex;
        rb.position = cameraPos;
        rb.velocity = forcex;

        PlayFlinchRpc();

        foreach (var ply in EntityUtils.GetTargettablePlayersInRange(transform.position, 24f))
        {
            ply.Syncer.Sanity += 30f;
        }

        // Only boxing and interaction pass true; damage flinches play just the flinch clip.
        if (playAwpSound)
        {
            NetworkServer.SendToReady(
                new Audio3DMessage(cameraPos, (byte) AudioNetworkedClips.AWP, 1f, UnityEngine.Random.Range(0.7f, 0.9f)));
        }
        
        TryUtils.InvokeIn(this, 3f, () => NetworkServer.Destroy(gameObject));
        return true;
    }

    public bool CanInteract(PlayerController player)
    {
        return !gotFlinched;
    }

    public void OnStartedLooking(PlayerController player)
    {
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
        byte? itemIndex = player.Interaction.CurrentSlot == null
            ? null
            : player.Interaction.CurrentSlot.itemIndex;
        
        var ray = player.GetRay();
        // The client sends its camera ray, and the command needs no authority, so any client can
        // trigger the flinch.
        InteractedWithItemCmd(ray.origin, ray.direction, itemIndex);
    }

    [Command(requiresAuthority = false)]
    private void InteractedWithItemCmd(Vector3 cameraPos, Vector3 cameraForward, byte? itemIndex)
    {
        GetFlinchedOnServer(cameraPos, cameraForward, 2f * 17.5f, true);
    }

    [ClientRpc]
    private void PlayFlinchRpc()
    {
        aSource.maxDistance = 150f;
        aSource.PlayOneShot(flinchClip);
    }
    
    [ClientRpc]
    private void PlayYellRpc()
    {
        aSource.PlayOneShot(yellClips.GetClip());
    }

    public bool TakeDamageOnServer(in DamageContext context)
    {
        switch (context.damageType)
        {
            // Boxing damage is refused here; punches reach this class through OnBoxedOnServer
            // instead.
            case DamageType.Boxing:
                return false;
            case DamageType.General:
            default:
                var dir = context.normal;
                // Explosions push it away from the blast centre, while other damage uses the hit's
                // normal. The launch starts from its own position.
                if (context.deathType == DeathType.Explotano)
                    dir = (transform.position - context.position).normalized;
                
                return GetFlinchedOnServer(transform.position, dir, 2f * 17.5f, false);
        }
    }

    public bool ExplotanoOnServer(Vector3 position, float force)
    {
        var context = DamageContext.CreateFromExplosion(position, force);
        return TakeDamageOnServer(context);
    }
    
    public void OnGameIsGonnaEnd()
    {
        if (NetworkServer.active)
        {
            NetworkServer.Destroy(gameObject);
        }
    }
}
