/*
 * Spawns items and projectiles on the server when a client asks, and plays particle effects from
 * reusable pools. Each command finds the sender's player, spawns from the chosen inventory slot
 * through SpawnManager, and then empties that slot. Explosions arrive as an ExplosionMessage.
 * Every client plays sound, light and camera effects for it, and where the server is active,
 * nearby explodables are also pushed or damaged. The static pools are built in Awake, so the
 * effect methods need Awake to have run first.
 */
using DG.Tweening;
using Mirror;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.ParticleSystem;

public class SpawnManagerNetworked : StaticInstanceNetworked<SpawnManagerNetworked>
{
    /// <summary>
    /// Passed as the range to GetExplodablesInRange when the server applies explosion damage.
    /// </summary>
    public const float RANGE_EXPLOTANO_SQR = 64f;

    [SerializeField] private ParticleSystem explosionPrefab;
    [SerializeField] private ParticleSystem bottleCracksPrefab;
    [SerializeField] private ParticleSystem snowballHitPrefab;
    private static VFXPool explosionsPool;
    private static VFXPool bottleCracksPool;
    private static VFXPool snowballHitPool;

    /// <summary>
    /// Fixed ring of particle instances, all created up front and left inactive. Reuse hands them
    /// out in turn, so with maxAmount 3 the calls take indices 0, 1, 2, 0, and the fourth call
    /// restarts the first instance.
    /// </summary>
    public class VFXPool
    {
        private readonly int maxAmount;
        private readonly ParticleSystem[] pool;
        private int lastUsedParticleIndex;

        public VFXPool(ParticleSystem prefab, Transform parent, int maxAmount)
        {
            this.maxAmount = maxAmount;
            this.pool = new ParticleSystem[maxAmount];
            for (int i = 0; i < maxAmount; i++)
            {
                var instance = Instantiate(prefab, parent);
                instance.gameObject.SetActive(false);
                pool[i] = instance;
            }
        }

        public ParticleSystem Reuse(Vector3 pos, Quaternion rot, float lifetime)
        {
            var pooled = pool[lastUsedParticleIndex];
            lastUsedParticleIndex = (lastUsedParticleIndex + 1) % maxAmount;
            pooled.transform.SetPositionAndRotation(pos, rot);
            pooled.gameObject.SetActive(true);
            pooled.Play();
            // Scheduled on InitUI.Instance because VFXPool has no base class to run the delay
            // itself; after lifetime seconds the instance is stopped and hidden.
            TryUtils.InvokeIn(InitUI.Instance,lifetime, () =>
            {
                pooled.Stop();
                pooled.gameObject.SetActive(false);
            });
            return pooled;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Three explosions, five bottle cracks and three snowball hits can play at once before the
        // oldest one is recycled.
        explosionsPool = new VFXPool(explosionPrefab, transform, 3);
        bottleCracksPool = new VFXPool(bottleCracksPrefab, transform, 5);
        snowballHitPool = new VFXPool(snowballHitPrefab, transform, 3);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Every client, including the host, handles ExplosionMessage here; OnStopClient removes
        // the handler again.
        NetworkClient.RegisterHandler<ExplosionMessage>(OnExplosionHappened);
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        NetworkClient.UnregisterHandler<ExplosionMessage>();
    }

    [Command(requiresAuthority = false)]
    public void RequestSpawnBowlingBallCmd(Vector3 pos, Quaternion rot, float force, int slotIndex, NetworkConnectionToClient conn = null)
    {
        // The commands need no authority, so Mirror fills conn with the caller's connection; if
        // that connection has no player, nothing is spawned or removed.
        if (!PlayerController.GetPlayerFromConnection(conn, out var zortchar))
            return;

        var inv = zortchar.Inventory;

        if (EntityUtils.IsTargettablePlayer(zortchar))
        {
            var slot = inv.GetSlot(slotIndex);
            if (slot.HasItem())
                SpawnManager.SpawnDroppedItemWithData(pos, rot, slot.AsItemData().Value, -1, zortchar.data.velocityXZ, zortchar.Forward, force);
        }

        // The slot is emptied even when the player is not targettable or the slot was empty.
        inv.RemoveItem(slotIndex);
    }

    [Command(requiresAuthority = false)]
    public void RequestSpawnDroppedItemCmd(Vector3 pos, Quaternion rot, int slotIndex, NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out var zortchar))
            return;

        var inv = zortchar.Inventory;

        var itemData = inv.GetSlot(slotIndex);

        if(itemData.HasItem())
            SpawnManager.SpawnDroppedItem(pos, rot, itemData.AsItemData().Value, -1);

        inv.RemoveItem(slotIndex);
    }

    [Command(requiresAuthority = false)]
    public void RequestSpawnProjectileCmd(ProjectileType projectile, Vector3 pos, Vector3 forward, float force, int slotIndex, NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out var zortchar))
            return;

        // Flares skip the targettable and inventory checks and leave the slot as it is.
        if(projectile == ProjectileType.FLARE)
        {
            SpawnManager.SpawnProjectileInAir(projectile, zortchar, pos, forward, force);
            return;
        }

        var inv = zortchar.Inventory;

        if(EntityUtils.IsTargettablePlayer(zortchar) && inv.GetSlot(slotIndex).HasItem())
            SpawnManager.SpawnProjectileInAir(projectile, zortchar, pos, forward, force);

        inv.RemoveItem(slotIndex);
    }

    [Command(requiresAuthority = false)]
    public void RequestSpawnBoomerangCmd(Vector3 pos, Quaternion rot, float force, int slotIndex, NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out var zortchar))
            return;

        var inv = zortchar.Inventory;

        if (EntityUtils.IsTargettablePlayer(zortchar))
        {
            var slot = inv.GetSlot(slotIndex);
            if (slot.HasItem())
                SpawnManager.SpawnDroppedItemWithData(pos, rot, slot.AsItemData().Value, int.MaxValue, rot * Vector3.forward, force);
        }

        inv.RemoveItem(slotIndex);
    }

    void OnExplosionHappened(ExplosionMessage msg)
    {
        // Cannonballs scale everything down: the shake becomes 0.168 instead of 0.7, and the
        // damage strength 24 instead of 100.
        float bignessMultiplier = msg.explosionType == ExplosionType.Cannonball ? 0.24f : 1f;

        SoundManager.PlayClientside3DAudio(new Audio3DMessage(msg.position,25));

        var explosion = explosionsPool.Reuse(msg.position, Quaternion.identity, 4f);

        var light = explosion.GetComponentInChildren<Light>();

        // The light jumps to 47 in 0.05 s, then fades to 0 over 1.95 s, which ends within the
        // pool's 4 s lifetime.
        light.DOIntensity(47f, 0.05f).SetEase(Ease.OutExpo).
            OnComplete(() => 
            {
                light.DOIntensity(0, 1.95f).SetEase(Ease.Linear);
            });


        CameraBasics.ShakeOnce(msg.position, 2f, 0.7f * bignessMultiplier);

        if (PlayerController.PlayerClient.Enabled)
            PlayerController.PlayerClient.Value.CameraPunch(-30 * bignessMultiplier * (1 - Mathf.Clamp01((msg.position - CameraBasics.Current.transform.position).magnitude/50)));

        if (NetworkServer.active)
        {
            WorldServer.OnExplosionHappenedOnServer(msg);
            TryUtils.InvokeIn(this, 0.1f, () =>
            {
                int count = 0;
                int playerCount = PlayerController.AllPlayers.Count;
                float strength = bignessMultiplier*100;
                // Nearest first by feet position, so the player counter below reaches playerCount
                // on the farthest player.
                foreach (var item in EntityUtils.GetExplodablesInRange(msg.position, RANGE_EXPLOTANO_SQR).OrderBy(x => (x.FeetPosition - msg.position).sqrMagnitude))
                {
                    if (msg.explosionType == ExplosionType.Cannonball)
                        if (item is ITelvivanCharacter telvivan)
                            telvivan.GetPushedByForceOnServer((telvivan.Position - msg.position).normalized *4.5f);

                    // With more than one player, the last player counted is only pushed, with
                    // force 14, and is not exploded. This happens only when every player is in
                    // range: with two players both in range, the nearer one takes the explosion
                    // and the farther one is pushed.
                    if (playerCount > 1 && item is PlayerController telvivanPlayer)
                    {
                        count++;
                        if (count >= playerCount)
                        {
                            telvivanPlayer.GetPushedByForceOnServer((telvivanPlayer.Position - msg.position).normalized * 14);
                            continue;
                        }
                    }

                    item.ExplotanoOnServer(msg.position, strength);
                }


            });
        }
    }

    public void SpawnBottleCracks(Vector3 pos, Quaternion rot)
    {
        bottleCracksPool.Reuse(pos, rot, 5f);
    }

    public void SpawnSnowballHit(Vector3 pos, Quaternion rot)
    {
        snowballHitPool.Reuse(pos, rot, 5f);
    }
}
