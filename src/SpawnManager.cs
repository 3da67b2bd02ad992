/*
 * Creates game objects from prefab references held in a pool asset, mostly networked objects
 * spawned by the server. Awake copies the serialized pool into a static property so the static
 * spawn methods can reach it. It also hooks client start and stop to register and unregister the
 * networked prefabs with Mirror, so clients can instantiate what the server spawns. Most spawn
 * methods instantiate a prefab, initialize it, then call NetworkServer.Spawn. The head, rat and
 * bubble methods only instantiate locally.
 */
using System;
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpawnManager : StaticInstance<SpawnManager>
{
    /// <summary>
    /// Static copy of the pool, set in Awake; every static spawn method reads it, so none can run
    /// before this component has woken.
    /// </summary>
    private static SpawnPoolScriptable Pool { get; set; }
    [SerializeField] private SpawnPoolScriptable pool;

    public static readonly Dictionary<int, IHasFakeParent> SpawnedButDoesntHaveParents = new();

    public static Action<ItemOnGround, int> OnItemSpawned_C;
    public static Action<IHasFakeParent, int> OnRandomItemSpawned_C;
    public static Action<PlayerController, ItemOnGround> OnItemPicked_C;

    protected override void Awake()
    {
        base.Awake();

        Pool = pool;

        // OnClientStart is subscribed through the event's own method while OnClientStop is a plain
        // delegate, so OnDestroy removes each with its matching call.
        MultiplayerNetworkManager.OnClientStart.SubscribeToEvent(OnClientStart);
        MultiplayerNetworkManager.OnClientStop += OnClientStop;
    }

    /// <summary>
    /// Unsubscribes so a destroyed instance is no longer called on later client starts or stops.
    /// </summary>
    private void OnDestroy()
    {
        MultiplayerNetworkManager.OnClientStart.UnsubscribeToEvent(OnClientStart);
        MultiplayerNetworkManager.OnClientStop -= OnClientStop;
    }

    /// <summary>
    /// Each networked prefab the server may spawn must be registered here, or a client cannot
    /// instantiate it when its spawn message arrives. A prefab added here also needs the matching
    /// line in OnClientStop.
    /// </summary>
    private void OnClientStart()
    {
        NetworkClient.RegisterPrefab(pool.droppedItemPrefab.gameObject);

        // Registers each projectile variant in the same list that SpawnProjectileInAir indexes.
        foreach (ProjectileInAir inAir in pool.thrownProjectiles)
            NetworkClient.RegisterPrefab(inAir.gameObject);

        NetworkClient.RegisterPrefab(pool.thrownWebPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.dexterPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.plushieTelvivanPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.osmisPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.spiderMimicPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.skinwalkerPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.skinwalkerBrainlessPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.droppedMoneyPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.mudurChargerPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.zoomiePrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.zoomieFlyingPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.zoomieBalloonPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.miPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.yozgatSellerPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.christmasGiftPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.badboatPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.hotPotatoPrefab.gameObject);
        NetworkClient.RegisterPrefab(pool.blindJohnnyPrefab.gameObject);
    }

    /// <summary>
    /// Mirrors the OnClientStart list entry for entry; the two lists must stay in step.
    /// </summary>
    private void OnClientStop()
    {
        NetworkClient.UnregisterPrefab(pool.droppedItemPrefab.gameObject);

        foreach (ProjectileInAir inAir in pool.thrownProjectiles)
            NetworkClient.UnregisterPrefab(inAir.gameObject);

        NetworkClient.UnregisterPrefab(pool.thrownWebPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.dexterPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.plushieTelvivanPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.osmisPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.spiderMimicPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.skinwalkerPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.skinwalkerBrainlessPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.droppedMoneyPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.mudurChargerPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.zoomiePrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.zoomieFlyingPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.zoomieBalloonPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.miPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.yozgatSellerPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.christmasGiftPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.badboatPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.hotPotatoPrefab.gameObject);
        NetworkClient.UnregisterPrefab(pool.blindJohnnyPrefab.gameObject);
    }

    /// <summary>
    /// Server side: InitializeOnServer runs before NetworkServer.Spawn so the item's initial state
    /// is already set when the object is first sent to clients.
    /// </summary>
    public static DroppedItem SpawnDroppedItem(in Vector3 pos, in Quaternion rot, ItemData itemData, int uniqueIndex = -1)
    {
        var instance = Instantiate(Pool.droppedItemPrefab, pos, rot);

        instance.InitializeOnServer(itemData, uniqueIndex, null);
        NetworkServer.Spawn(instance.gameObject);
        
        return instance;
    }

    /// <summary>
    /// Same as SpawnDroppedItem but hands extraData to InitializeOnServer instead of null; with no
    /// extra arguments, params supplies an empty array rather than null.
    /// </summary>
    public static DroppedItem SpawnDroppedItemWithData(in Vector3 pos, in Quaternion rot, ItemData itemData, int uniqueIndex = -1, params object[] extraData)
    {
        var instance = Instantiate(Pool.droppedItemPrefab, pos, rot);

        instance.InitializeOnServer(itemData, uniqueIndex, extraData);
        NetworkServer.Spawn(instance.gameObject);
        
        return instance;
    }

    /// <summary>
    /// The velocity passed on is forward scaled by force, e.g. forward (0,0,1) with force 3 gives
    /// (0,0,3); forward also sets the facing through LookRotation.
    /// </summary>
    public static WebInAir SpawnWeb(in Vector3 pos, in Vector3 forward, float force = 1f)
    {
        var instance = Instantiate(Pool.thrownWebPrefab, pos, Quaternion.LookRotation(forward));

        instance.InitializeOnServer(forward * force);

        NetworkServer.Spawn(instance.gameObject);

        return instance;
    }

    public static PlushieTelvivan SpawnPlushieTelvivan(in Vector3 pos, Interior interior)
    {
        // Integer Random.Range excludes its upper bound, so the yaw is a whole degree from 0 to
        // 359.
        var instance = Instantiate(Pool.plushieTelvivanPrefab, pos, Quaternion.Euler(0, Random.Range(0, 360), 0));

        instance.SetInterior(interior);
        
        NetworkServer.Spawn(instance.gameObject);

        return instance;
    }

    public static SpiderMimic SpawnSpiderMimic(in Vector3 pos, in Quaternion rot, ItemData itemData, int uniqueIndex = -1)
    {
        var instance = Instantiate(Pool.spiderMimicPrefab, pos, rot);

        instance.InitializeOnServer(itemData, uniqueIndex, null);

        NetworkServer.Spawn(instance.gameObject);

        return instance;
    }

    /// <summary>
    /// Spawned with identity rotation; the facing lives in data.yaw, which is set before Spawn like
    /// the other spawn-time state.
    /// </summary>
    public static FriendlySkinwalker SpawnSkinwalkerFriendly(in Vector3 pos, float yaw)
    {
        var instance = Instantiate(Pool.skinwalkerPrefab, pos, Quaternion.identity);
        
        instance.data.yaw = yaw;

        NetworkServer.Spawn(instance.gameObject);

        return instance;
    }

    public static SkinwalkerBrainless SpawnSkinwalkerBrainless(in Vector3 pos, float yaw)
    {
        var instance = Instantiate(Pool.skinwalkerBrainlessPrefab, pos, Quaternion.identity);
        
        instance.data.yaw = yaw;

        NetworkServer.Spawn(instance.gameObject);

        return instance;
    }
    
    public static DroppedMoney SpawnDroppedMoney(in Vector3 pos, in Quaternion rot, int money, int uniqueIndex = -1)
    {
        var instance = Instantiate(Pool.droppedMoneyPrefab, pos, rot);

        instance.InitializeOnServer(money, uniqueIndex);

        NetworkServer.Spawn(instance.gameObject);
        
        return instance;
    }

    /// <summary>
    /// Picks the prefab by casting the enum to an index, so thrownProjectiles must be ordered like
    /// ProjectileType: value 2 uses element 2, and a value past the list's end throws.
    /// </summary>
    public static ProjectileInAir SpawnProjectileInAir(ProjectileType projectileType, PlayerController thrower, in Vector3 pos, in Vector3 forward, float force)
    {
        var instance = Instantiate(Pool.thrownProjectiles[(int) projectileType], pos, Quaternion.LookRotation(forward));
        
        instance.InitializeOnServer(thrower, projectileType, forward * force);

        NetworkServer.Spawn(instance.gameObject);

        return instance;
    }

    /// <summary>
    /// The seed and climb position are handed to Initialize before the object is spawned on the
    /// network.
    /// </summary>
    public static Zoomie SpawnZoomie(int seed, Vector3 climbPosition, in Vector3 pos, in Quaternion rot)
    {
        var instance = Instantiate(Pool.zoomiePrefab, pos, rot);

        instance.Initialize(seed, climbPosition);

        NetworkServer.Spawn(instance.gameObject);

        return instance;
    }

    public static FlyingZoomie SpawnZoomieFlying(PlayerController target, in Vector3 pos, in Vector3 endPos)
    {
        var instance = Instantiate(Pool.zoomieFlyingPrefab, pos, Quaternion.identity);

        instance.Initialize(target, endPos);

        NetworkServer.Spawn(instance.gameObject);

        return instance;
    }

    public static ZoomieBalloon SpawnZoomieBalloon(in Vector3 pos, in Vector3 targetPosition)
    {
        // Float Random.Range gives any yaw between 0 and 360 degrees, unlike the whole-degree yaw
        // of the plushie.
        var instance = Instantiate(Pool.zoomieBalloonPrefab, pos, Quaternion.Euler(0, Random.Range(0f, 360f), 0));

        instance.Initialize(targetPosition);

        NetworkServer.Spawn(instance.gameObject);
        return instance;
    }

    public static ChristmasGift SpawnChristmasGift(in Vector3 pos)
    {
        var instance = Instantiate(Pool.christmasGiftPrefab, pos, Quaternion.identity);

        NetworkServer.Spawn(instance.gameObject);
        return instance;
    }

    public static Osmis SpawnOsmis(in Vector3 pos, in Quaternion rot, Transform patrolPathParent)
    {
        var instance = Instantiate(Pool.osmisPrefab, pos, rot);
        
        instance.SetPatrolPath(patrolPathParent);
        
        NetworkServer.Spawn(instance.gameObject);
        return instance;
    }

    public static Dexter SpawnDexter(PlayerController target, in Vector3 pos, in Quaternion rot)
    {
        var instance = Instantiate(Pool.dexterPrefab, pos, rot);

        instance.SetTarget(target);
        
        NetworkServer.Spawn(instance.gameObject);
        return instance;
    }

    public static NaberMudurCharger SpawnMudurCharger(Vector3 pos, Quaternion rot, PlayerController target)
    {
        var instance = Instantiate(Pool.mudurChargerPrefab, pos, rot);

        instance.Initialize(target);
        
        NetworkServer.Spawn(instance.gameObject);
        return instance;
    }

    public static YozgatSeller SpawnYozgatSeller(in Vector3 point1, in Vector3 point2)
    {
        // No position or rotation is passed here; only the two points given to Initialize.
        var instance = Instantiate(Pool.yozgatSellerPrefab);

        instance.Initialize(point1, point2);
        
        NetworkServer.Spawn(instance.gameObject);
        return instance;
    }

    public static Mi SpawnMi(in Vector3 point)
    {
        var instance = Instantiate(Pool.miPrefab, point, Quaternion.identity);
        NetworkServer.Spawn(instance.gameObject);
        return instance;
    }

    public static Badboat SpawnBadboat(bool leftSide)
    {
        // Placed at the world origin; leftSide is the only value passed to initialization.
        var instance = Instantiate(Pool.badboatPrefab, Vector3.zero, Quaternion.identity);
        
        instance.InitializeOnServer(leftSide);
        NetworkServer.Spawn(instance.gameObject);

        return instance;
    }

    public static HotPotato SpawnHotPotato(in Vector3 pos)
    {
        var instance = Instantiate(Pool.hotPotatoPrefab, pos, Quaternion.identity);
        instance.InitializeOnServer();
        
        NetworkServer.Spawn(instance.gameObject);
        return instance;
    }

    /// <summary>
    /// The yaw goes into data.yaw with an identity rotation, the same pattern as the skinwalker
    /// spawns.
    /// </summary>
    public static BlindJohnny SpawnBlindJohnny(in Vector3 pos, in float yaw)
    {
        var instance = Instantiate(Pool.blindJohnnyPrefab, pos, Quaternion.identity);
        instance.data.yaw = yaw;
        
        NetworkServer.Spawn(instance.gameObject);
        return instance;
    }

    /// <summary>
    /// Local only, never passed to NetworkServer.Spawn, so it exists on the calling machine alone.
    /// It starts with a random rotation and velocity forward times 5, e.g. (0,0,1) gives (0,0,5).
    /// </summary>
    public static void SpawnHead(in Vector3 pos, in Vector3 forward)
    {
        var instance = Instantiate(Pool.telvivanCharacterHeadPrefab, pos, Random.rotation);
        instance.velocity = forward * 5;
    }
    
    /// <summary>
    /// Also local only; returns the Transform of the new rat.
    /// </summary>
    public static Transform SpawnRat(in Vector3 pos, in Quaternion rot)
    {
        var instance = Instantiate(Pool.ratPrefab, pos, rot);
        return instance;
    }

    /// <summary>
    /// Local only; after Initialize, localScale is set uniformly, e.g. scale 0.5 gives
    /// (0.5,0.5,0.5).
    /// </summary>
    public static Bubble SpawnBubble(in Vector3 pos, BubbleDispenser.BubbleDelay[] bubbles, float scale)
    {
        var instance = Instantiate(Pool.bubblePrefab, pos, Quaternion.identity);
        instance.Initialize(bubbles);
        instance.transform.localScale = new Vector3(scale, scale, scale);
        return instance;
    }
}
