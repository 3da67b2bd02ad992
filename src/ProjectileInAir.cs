/*
 * Networked thrown projectile whose physics and hits are resolved on the server. The server calls
 * InitializeOnServer to set the thrower, type and velocity, and the same data reaches clients in
 * the initial spawn state. For 0.1 seconds a thrown projectile ignores the Player layer, and
 * during its first 0.2 seconds contacts behind its launch point are skipped. The first accepted
 * server collision damages the target by type, reports the hit and a hearable sound to the world,
 * has clients show an effect and hide the projectile, sends a 3D sound, and despawns the object
 * one second later.
 */
using Mirror;
using UnityEngine;

public class ProjectileInAir : NetworkBehaviour, ITrambolinable
{
    protected Rigidbody rb;
    protected PlayerController thrower;

    protected ProjectileType projectileType;

    /// <summary>
    /// Set on the first accepted contact, so further collisions during the remaining second do
    /// nothing.
    /// </summary>
    private bool hasContacted;
    private float spawnTime;

    public Rigidbody Rigidbody => rb;
    public ProjectileType ProjectileType => projectileType;

    public float YVelocity
    {
        get
        {
            return rb.velocity.y;
        }
        set
        {
            rb.velocity = MathUtils.AsOfY(rb.velocity, value);
        }
    }

    public Vector3 XZVelocity
    {
        get
        {
            return MathUtils.WithoutYAxis(rb.velocity);
        }
        set
        {
            rb.velocity = MathUtils.AsOfY(value, rb.velocity.y);
        }
    }

    private void Awake()
    {
        // Spawn time drives the 0.2-second grace window in OnCollisionEnter.
        spawnTime = Time.time;
        rb = GetComponent<Rigidbody>();
    }

    public void InitializeOnServer(PlayerController thrower, ProjectileType projectileType, Vector3 velocity)
    {
        this.thrower = thrower;
        this.projectileType = projectileType;

        rb.velocity = velocity;
        // The spin axis is the velocity turned 90 degrees about world up; a throw of (0, 0, 10)
        // spins at (10, 0, 0), about the X axis.
        rb.angularVelocity = Quaternion.Euler(0f, 90f, 0f) * velocity;

        // The server runs the same client setup locally; remote clients run it from OnDeserialize.
        InitializeOnClients();
    }

    protected virtual void FixedUpdate()
    {
        // Server-only cleanup of projectiles that fell below y = -30.
        if (transform.position.y < -30f && NetworkServer.active)
        {
            NetworkServer.Destroy(gameObject);
        }
    }

    private void InitializeOnClients()
    {
        if (thrower != null)
        {
            // All players, not just the thrower, are excluded for 0.1 seconds, and default then
            // clears the exclusion. Projectiles without a thrower collide with players at once.
            rb.excludeLayers = LayerMask.GetMask("Player");
            TryUtils.InvokeIn(this, .1f, (() => rb.excludeLayers = default));
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Hits are resolved only on the server and only once.
        if (!NetworkServer.active || hasContacted) return;

        var contact = collision.GetContact(0);
        // Within the first 0.2 seconds, a contact is skipped unless it lies ahead, on the
        // horizontal plane, of a point one forward length behind the projectile. A contact two
        // units behind gives a negative dot and is ignored; a contact at the centre gives a
        // positive dot and counts.
        if (Time.time - spawnTime < 0.2f && Vector3.Dot(MathUtils.WithoutYAxis(contact.point - (transform.position - transform.forward)), MathUtils.WithoutYAxis(transform.forward)) <= 0f)
        {
            return;
        }

        ContactBehaviour(collision, in contact);
    }

    protected virtual void ContactBehaviour(Collision collision, in ContactPoint contact)
    {
        hasContacted = true;

        WorldServer.IHitProjectileOnServer(new ProjectileHitData(contact.point, contact.normal, projectileType));
        WorldServer.IMadeSoundOnServer(new EnemyHearableSoundData(NoiseSource.PROJECTILE, transform.position, contact.normal, WorldServer.FREQ_PROJECTILEHIT));
        OnContactRpc(contact.point, contact.normal);

        var damagable = collision.collider.GetComponentInParent<IDamagable>();
        // Null when the projectile has no thrower; it is passed as playerIndex in the damage
        // context.
        byte? indexToIgnore = thrower != null ? thrower.playerIndex : null;

        AudioNetworkedClips clip;
        switch (projectileType)
        {
            case ProjectileType.BOTTLE:
                // A bottle deals 50 damage. The flesh sound plays only when damage was accepted
                // and the target is a character or one of the listed creature types; otherwise the
                // glass sound plays.
                if (damagable != null && damagable.TakeDamageOnServer(new DamageContext()
                {
                    position = contact.point,
                    normal = contact.normal,
                    damage = 50,
                    damageType = DamageType.Bottle,
                    force = 5f,
                    
                    playerIndex = indexToIgnore
                }))
                {
                    if (damagable is ITelvivanCharacter || damagable is IZoomie || damagable is Osmis || damagable is Dexter || damagable is Mi)
                        clip = AudioNetworkedClips.BottleBreakingFlesh;
                    else
                        clip = AudioNetworkedClips.BottleBreaking;
                }
                else
                {
                    clip = AudioNetworkedClips.BottleBreaking;
                }
                break;

            case ProjectileType.SNOWBALL:
                if (damagable != null)
                {
                    // Snowballs deal zero damage but still pass the contact and a force of 5 to
                    // the target.
                    damagable.TakeDamageOnServer(new DamageContext()
                    {
                        position = contact.point,
                        normal = contact.normal,
                        damage = 0,
                        damageType = DamageType.Snowball,
                        force = 5f,
                        
                        playerIndex = indexToIgnore
                    });
                }
                clip = AudioNetworkedClips.SnowballHit;
                break;

            case ProjectileType.CANNONBALL:
                // Cannonballs deal no direct damage here. An explosion message goes to ready
                // clients, and the snowball hit sound is reused.
                NetworkServer.SendToReady(new ExplosionMessage(contact.point, ExplosionType.Cannonball));
                clip = AudioNetworkedClips.SnowballHit;
                break;
            
            default:
                // Any other type plays the web hit sound and deals no damage.
                clip = AudioNetworkedClips.WebHit;
                break;
        }

        // Pitch is 0.9 plus a peaked spread of up to ±0.2, so it ranges from 0.7 to 1.1.
        NetworkServer.SendToReady(new Audio3DMessage(transform.position, (int)clip, 0.9f + (Random.value - Random.value) * .2f));

        // The hidden, kinematic projectile stays for one second before the server despawns it.
        TryUtils.InvokeIn(this, 1f, (() => NetworkServer.Destroy(gameObject)));
    }

    [ClientRpc]
    private void OnContactRpc(Vector3 point, Vector3 normal)
    {
        switch (projectileType)
        {
            case ProjectileType.BOTTLE:
                // The decal sits 0.02 units off the surface, facing into it, with a random roll
                // around the normal.
                StaticInstanceNetworked<SpawnManagerNetworked>.Instance.SpawnBottleCracks(point + normal * .02f, Quaternion.LookRotation(-normal) * Quaternion.Euler(0f, 0f, Random.Range(-360, 360)));
                break;

            case ProjectileType.SNOWBALL:
                StaticInstanceNetworked<SpawnManagerNetworked>.Instance.SpawnSnowballHit(point + normal * .02f, Quaternion.LookRotation(-normal) * Quaternion.Euler(0f, 0f, Random.Range(-360, 360)));
                break;
        }

        // On each client, including a host, the projectile is hidden, stops colliding and stops
        // moving until it is despawned.
        GetComponentInChildren<MeshRenderer>().enabled = false;
        GetComponent<Collider>().enabled = false;
        rb.isKinematic = true;
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        base.OnSerialize(writer, initialState);

        // Thrower, type and velocity are written only in the initial spawn state, in the same
        // order OnDeserialize reads them.
        if (initialState)
        {
            writer.WriteNetworkBehaviour(thrower);
            writer.WriteByte((byte)projectileType);

            writer.Write(rb.velocity);
        }
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);

        if (initialState)
        {
            thrower = reader.ReadNetworkBehaviour<PlayerController>();
            projectileType = (ProjectileType)reader.ReadByte();

            rb.velocity = reader.ReadVector3();

            // Clients apply the same brief Player-layer exclusion as the server.
            InitializeOnClients();
        }
    }
}
