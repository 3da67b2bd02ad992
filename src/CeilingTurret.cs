using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class CeilingTurret : NetworkBehaviour
{
    [SerializeField] Transform gunParent;

    [SerializeField] CeilingTurretRotationMatcher matcher;

    [SerializeField] float gundownTime = 2.4f;
    [SerializeField] float shootMinInterval = 0.2f;
    [SerializeField] float shootMaxInterval = 0.3f;
    [SerializeField] float recoil = 0.5f;
    [SerializeField] float recoilControl = 0.2f;
    [SerializeField] float spread = 0.2f;
    [SerializeField] float spreadControl = 0.2f;
    [SerializeField] float warmness = 0.2f;
    [SerializeField] float cooling = 0.2f;
    [SerializeField] float turnSpeed = 90;
    [SerializeField] float thinkTimer = 0.1f;
    [SerializeField] int minDamage = 5;
    [SerializeField] int maxDamage = 11;

    [SerializeField] ParticleSystem shootVfx;
    [SerializeField] AudioClip shootClip;
    [SerializeField, LabeledArray(typeof(BulletHitSurface), false)] AudioClip[] hitClips;
    [SerializeField] AudioSource source;
    [SerializeField] AudioSource engineSource;
    [Space, SerializeField] LineRenderer bulletPrefab;
    [SerializeField, LabeledArray(typeof(BulletHitSurface), false)] ParticleSystem[] bulletImpactPrefabs;
    
    [Space, SerializeField, ShowOnly] float currentRecoil;
    [SerializeField, ShowOnly] float currentSpread;


    LineRenderer[] bulletPool;
    ParticleSystem[,] impactsPool;
    Quaternion targetRotation;
    Queue<Transform> targets;
    WaitForSeconds waiter;
    float temperature;

    private const int BULLET_POOLING = 54;
    private const int IMPACT_POOLING = 15;

    private readonly Vector3 offset = new Vector3(0f, 0.5f, 0f);

    int lastBulletIndex;
    int[] lastImpactIndex;
    IEnumerator shootRoutine;
    IEnumerator engineRevving;

    public override void OnStartServer()
    {
        base.OnStartServer();
        targets = new Queue<Transform>();
        waiter = new WaitForSeconds(thinkTimer);
        StartCoroutine(Lifetime());
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        bulletPool = new LineRenderer[BULLET_POOLING];
        // Divides out the prefab's world scale so tracers keep unit scale under this transform. A
        // lossy scale of 2 gives a local scale of 0.5.
        var scale = Vector3.one / (bulletPrefab.transform.lossyScale.x);
        for (int i = 0; i < BULLET_POOLING; i++)
        {
            var newBulletObject = Instantiate(bulletPrefab, transform);
            newBulletObject.transform.localScale = scale;
            bulletPool[i] = newBulletObject;
        }
        int bulletTypes = bulletImpactPrefabs.Length;
        // Impact pools are indexed by the BulletHitSurface value, so the prefab array must follow
        // the enum order.
        impactsPool = new ParticleSystem[bulletTypes, IMPACT_POOLING];
        lastImpactIndex = new int[bulletTypes];
        for (int i = 0; i < bulletTypes; i++)
        {
            for (int j = 0; j < IMPACT_POOLING; j++)
            {
                impactsPool[i, j] = Instantiate(bulletImpactPrefabs[i], transform);
            }
        }
    }

    public void AddTarget(Transform target)
    {
        // The queue exists only on the server, so calls elsewhere are ignored.
        if (!NetworkServer.active) return;
        targets.Enqueue(target);
    }

    void Update()
    {
        gunParent.rotation = Quaternion.RotateTowards(gunParent.rotation, targetRotation, Time.deltaTime * turnSpeed);
#if UNITY_EDITOR
        if (Input.GetKeyDown(KeyCode.C))
        {
            foreach (var character in GameData.AllCharacters)
            {
                AddTarget(character.Transform);
            }
        }
#endif
    }

    IEnumerator Lifetime()
    {
        while (true)
        {
            // Decay runs once per think tick: with the defaults, recoil and spread each drop by
            // 0.02 per 0.1 s tick, never below zero.
            currentRecoil = Mathf.Max(0, currentRecoil - recoilControl * thinkTimer);
            currentSpread = Mathf.Max(0, currentSpread - spreadControl * thinkTimer);
            // Only one target is engaged at a time; queued targets wait until shootRoutine is
            // cleared.
            if (shootRoutine == null && targets.TryDequeue(out var target))
            {
                shootRoutine = GunDownATarget(target);
                StartCoroutine(shootRoutine);
            }
            yield return waiter;
        }
    }

    IEnumerator GunDownATarget(Transform target)
    {
        if (target == null)
        {
            // shootRoutine must be cleared on every exit path, or Lifetime never starts another
            // target.
            shootRoutine = null;
            yield break;
        }
        float timePassed = 0;
        // Tagged characters are aimed 1.5 times higher than other targets: 0.75 instead of 0.5
        // above their pivot.
        Vector3 offset = target.CompareTag("Skinwalker") || target.CompareTag("Player") ? this.offset * 1.5f : this.offset;
        Vector3 lastPos = target.position + offset;
        // The start rotation is sent to clients before the 0.3 s wind-up, so the model turns
        // toward the target while the engine revs.
        StartShootingRpc(Quaternion.LookRotation(lastPos - gunParent.position));
        yield return new WaitForSeconds(0.3f);
        float startTime = Time.time;
        while (timePassed < gundownTime)
        {
            // Ramps the fire rate up over the first second: dividing by 0.5 doubles the early
            // intervals, and from 1 s on they are unscaled. For example, a 0.25 s draw fires every
            // 0.5 s at first.
            float takenTime = Mathf.Clamp(Time.time - startTime, 0.5f, 1f);
            // interval between shooting
            float t = Random.Range(shootMinInterval / WorldServer.ChaosValue_1_15, shootMaxInterval / WorldServer.ChaosValue_1_15) / takenTime;
            // The engagement ends once the summed intervals reach gundownTime, not after that much
            // wall time. The 0.3 s wind-up is not counted.
            timePassed += t;
            yield return new WaitForSeconds(t);
            if (target == null)
            {
                break;
            }
            Vector3 predictedPos;
            // If ground blocks the line to the target, the last known position is kept. This gives
            // zero velocity, so the gun holds its aim instead of leading through the wall.
            if (Physics.Linecast(gunParent.position, target.position + offset, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
            {
                predictedPos = lastPos;
            }
            else
            {
                predictedPos = target.position + offset;
            }
            // t is the interval just waited, so this is the target's measured velocity over that
            // interval.
            Vector3 velocity = (predictedPos - lastPos) / t;
            var predictedDir = predictedPos - gunParent.position;
            // Assumes a bullet speed of 50 units per second: a target 25 units away is led by 0.5
            // s of its velocity.
            float predictedTime = predictedDir.magnitude / 50f;
            Vector3 aim = predictedPos + velocity * predictedTime;
            // add spread and recoil
            float rdmX = Random.Range(-currentSpread, currentSpread);
            float rdmY = Random.Range(-currentSpread, currentSpread);
            // The ray follows the barrel's current rotation, not the new aim. Shots therefore land
            // where the turning gun points this frame.
            var direction = gunParent.rotation * Vector3.forward;
            Vector3 endPos, normal;
            BulletHitSurface surface;
            // Reach is 24 units; a miss draws the tracer to full range and faces the impact back
            // along the ray.
            if (Physics.Raycast(gunParent.position, direction, out var hit, 24, LayerManager.HitLayer, QueryTriggerInteraction.Ignore))
            {
                normal = hit.normal;
                var damagable = hit.transform.GetComponentInParent<IDamagable>();
                if (damagable != null) 
                {
                    var damage = new DamageContext
                    {
                        position = hit.point,
                        normal = hit.normal,
                        damage = Random.Range(minDamage, maxDamage),
                        damageType = DamageType.Turret,
                        deathType = DeathType.Normal,
                        force = 12,
                    };
                    surface = BulletHitSurface.Flesh;
                    damagable.TakeDamageOnServer(damage);
                }
                else if(hit.transform.CompareTag("Glass"))
                {
                    surface = BulletHitSurface.Glass;
                }
                else
                {
                    surface = BulletHitSurface.General;
                }
                endPos = hit.point;                
            }
            else
            {
                endPos = gunParent.position + direction * 24;
                normal = -direction;
                surface = BulletHitSurface.General;
            }
            // Recoil and spread grow with the time between shots and are capped at their
            // configured maxima. With t = 0.25, recoil rises by 0.125 up to 0.5.
            currentRecoil = Mathf.Min(recoil, currentRecoil + recoil * t);
            currentSpread = Mathf.Min(spread, currentSpread + spread * t);
            ShootRpc(endPos, normal, surface);
            var rot = Quaternion.LookRotation(aim - gunParent.position);
            // Recoil pitches the aim up, and the random spread is added on both axes.
            SetTargetRotation(rot * Quaternion.Euler(-currentRecoil + rdmX, rdmY, 0));
            // Marks the state dirty so OnSerialize sends the new targetRotation to clients.
            SetDirty();
            lastPos = predictedPos;
        }
        StopShootingRpc();
        shootRoutine = null;
    }

    void SetTargetRotation(Quaternion rot)
    {
        targetRotation = rot;
    }

    [ClientRpc]
    void ShootRpc(Vector3 endPos, Vector3 normal, BulletHitSurface surface)
    {
        // The surface value indexes both hitClips and the impact pools.
        int surfaceInt = (int)surface;
        var pooledBullet = bulletPool[lastBulletIndex];
        pooledBullet.gameObject.SetActive(true);
        var startPos = gunParent.position + gunParent.forward * 0.4f;
        var dir = endPos - startPos;
        pooledBullet.transform.SetPositionAndRotation(startPos, Quaternion.LookRotation(dir));
        pooledBullet.SetPosition(1, new Vector3(0, 0, dir.magnitude));
        this.InvokeIn(0.02f, () =>
        {
            pooledBullet.gameObject.SetActive(false);
        });
        // Ring buffer: after 54 shots, the oldest tracer is reused.
        lastBulletIndex = (lastBulletIndex + 1) % BULLET_POOLING;
        var pooledImpact = impactsPool[surfaceInt, lastImpactIndex[surfaceInt]];
        pooledImpact.gameObject.SetActive(true);
        pooledImpact.transform.position = endPos;
        pooledImpact.transform.forward = normal;
        pooledImpact.Play(true);
        this.InvokeIn(0.75f, () =>
        {
            pooledImpact.gameObject.SetActive(false);
        });
        lastImpactIndex[surfaceInt] = (lastImpactIndex[surfaceInt] + 1) % IMPACT_POOLING;

        source.pitch = Random.Range(0.7f, 1.2f);
        source.PlayOneShot(shootClip);
        AudioPooling.UseVfx().PlaySound(endPos, hitClips[surfaceInt], 0.64f, Random.Range(0.7f, 1.3f));
    }

    [ClientRpc]
    void StartShootingRpc(Quaternion startRotation)
    {
        SetTargetRotation(startRotation);
        matcher.turretTopRotationOffset = 180f;
        engineSource.volume = 0f;
        engineSource.pitch = 0.5f;
        // Any running rev or cool routine is stopped first, so only one of them drives
        // temperature.
        if(engineRevving != null) StopCoroutine(engineRevving);
        engineRevving = RevUpEngine();
        StartCoroutine(engineRevving);
    }

    IEnumerator RevUpEngine()
    {
        // Temperature rises at warmness per second; at 0.2 a full rev takes 5 s. The shot effect
        // starts 0.3 s after reaching 1.
        while(temperature != 1f)
        {
            temperature = Mathf.Min(1f, temperature + warmness * Time.deltaTime);
            engineSource.volume = temperature;
            engineSource.pitch = 0.5f + temperature * 0.5f;
            matcher.minigunRotation = temperature;
            yield return null;
        }
        TryUtils.InvokeIn(this, 0.3f, () =>
        {
            shootVfx.Play(true);    
        });        
        engineRevving = null;
    }

    [ClientRpc]
    void StopShootingRpc()
    {
        engineSource.volume = 1f;
        engineSource.pitch = 1f;
        matcher.turretTopRotationOffset = 0;
        if(engineRevving != null) StopCoroutine(engineRevving);
        engineRevving = CoolDownEngine();
        StartCoroutine(engineRevving);
    }

    IEnumerator CoolDownEngine()
    {
        shootVfx.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        while(temperature != 0f)
        {
            temperature = Mathf.Max(0f, temperature - cooling * Time.deltaTime);
            engineSource.volume = temperature;
            engineSource.pitch = 0.5f + temperature * 0.5f;
            matcher.minigunRotation = temperature;
            yield return null;
        }        
        engineRevving = null;
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        // The rotation is written only for delta updates, and OnDeserialize reads it under the
        // same condition; both sides must stay matched.
        if(!initialState) writer.WriteQuaternion(targetRotation);
        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if(!initialState) SetTargetRotation(reader.ReadQuaternion());
        base.OnDeserialize(reader, initialState);
    }
}
