/*
 * Runs the sea map on the server: each think tick keeps one Badboat alive and advances the shark
 * manager. StartServer loads a JSON save from persistent data, restores the story and player boat,
 * and installs the returnable-bounce hook. Static helpers project points onto the water and find
 * the nearest boat horizontally. A coroutine lifts the Kumpas transforms, aims them at players,
 * destroys them and calls DungeonDiz. After that, cellPositions lets items thrown in the cells
 * bounce toward each thrower's return point, and a cupcake landing in the valid box releases the
 * cell monster once.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using Mirror;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public partial class SeagateThink : MapThinkBase
{
    /// <summary>
    /// When set, MapThink does nothing and StartServer destroys PirateSkinwalker objects after a
    /// 0.2 second delay.
    /// </summary>
    [SerializeField] private bool disableAllThings = false;

    /// <summary>
    /// GetClosestBoat searches this set.
    /// </summary>
    public static readonly HashSet<Boat> Boats = new();


    /// <summary>
    /// Null when the base Instance is not a SeagateThink, and ProjectPointOnWater checks for that
    /// before touching Water.
    /// </summary>
    public static SeagateThink ST => Instance as SeagateThink;
    public static PlayerBoat PlayerBoat { get; private set; }
    [field: SerializeField] public Vector3 WindDirection { get; private set; }
    [SerializeField] private WaterSurface water;
    public static WaterSurface Water => ST.water;
    [SerializeField] private SeagateSharkManager sharkManager;
    public SeagateStory Story { get; private set; } = new();
    public SeagateSaveData Save { get; private set; }

    /// <summary>
    /// Reports zero and discards any value assigned to it.
    /// </summary>
    protected override int MaxSkinwalkers { get => 0; set { } }
    public override int MaxCollectibles => 5;
    public override float ThinkRate => 0.1f;

    [SerializeField] private Transform key;
    [SerializeField] private bool dontReadSaveFile;

    private static WaterSearchParameters searchParameters;
    /// <summary>
    /// Kept between calls so that each projection starts from the previous result's candidate
    /// location.
    /// </summary>
    private static WaterSearchResult searchResult;
    private const string SAVE_FILE_NAME = "seagatesave.bin";

    private Badboat activeBadboat;
    /// <summary>
    /// Holds up to 120 colliders for the gas can overlap query; overlaps beyond 120 are not seen.
    /// </summary>
    private Collider[] colsCachedForCasCounting;

    protected override void Awake()
    {
        base.Awake();
        // Water search stops within 0.01 of the surface or after 8 iterations, and includes
        // surface deformation.
        searchParameters.error = 0.01f;
        searchParameters.maxIterations = 8;
        searchParameters.includeDeformation = true;
    }

    [Space, Header("Pirate Island Kumpas"), SerializeField]
    private Transform[] kumpasForwards;
    [SerializeField] private float kumpasGoUp = 3f;
    [SerializeField] private float kumpasLookDuration = 3f;

    protected override IEnumerator MapThink(float deltaTime)
    {
        if (disableAllThings)
        {
            yield break;
        }

        // Only one Badboat is kept at a time: a replacement spawns, with a coin-flip argument,
        // once the current reference becomes null.
        if (activeBadboat == null)
        {
            activeBadboat = SpawnManager.SpawnBadboat(Random.value > 0.5f);
        }

        sharkManager.Think(deltaTime);
    }

    public static void SetPlayerBoat(PlayerBoat boat)
    {
        PlayerBoat = boat;
    }

    protected override void StartServer()
    {
        // GetFuelHasTotal uses this buffer, so it needs StartServer to have run first.
        colsCachedForCasCounting = new Collider[120];
        ReturnableInAir.ShouldReturnableBounce = OnReturnableContact;
        // When dontReadSaveFile is set, the file is skipped; a missing or unreadable file also
        // gives null, and both cases fall back to empty save data.
        SeagateSaveData localbackup = dontReadSaveFile ? null : LoadMap();
        if (localbackup != null)
        {
            Story = localbackup.story;
            // PlayerBoat must already be set through SetPlayerBoat when a save exists.
            PlayerBoat.LoadOnServer(localbackup.playerBoat);
        }
        else
        {
            localbackup = new();
        }
        // Save is non-null from here on, and SaveMap writes the story and boat into it.
        Save = localbackup;

        if (disableAllThings)
        {
            // Disable obsolete skinwalkers
            TryUtils.InvokeIn(this, 0.2f, () =>
            {
                foreach (PirateSkinwalker energy in Object.FindObjectsByType<PirateSkinwalker>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                {
                    NetworkServer.Destroy(energy.gameObject);
                }
            });
        }
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        // The simulation start is written before the base data, so OnDeserialize must read it in
        // the same order.
        writer.WriteDateTime(water.simulationStart);
        base.OnSerialize(writer, initialState);
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        water.simulationStart = reader.ReadDateTime();
        base.OnDeserialize(reader, initialState);
    }

    public static bool ProjectPointOnWater(Vector3 pos, out float seaHeight)
    {
        if (ST == null)
        {
            seaHeight = 0;
            return false;
        }

        searchParameters.startPositionWS = searchResult.candidateLocationWS;
        searchParameters.targetPositionWS = pos;
        // On failure seaHeight is 0 and the result is false, the same as when no SeagateThink
        // instance exists.
        if (Water.ProjectPointOnWaterSurface(searchParameters, out searchResult))
        {
            seaHeight = searchResult.projectedPositionWS.y;
            return true;
        }

        seaHeight = 0;
        return false;
    }
    /// <summary>
    /// Compares squared horizontal distances only: pos (0,5,0) against a center at (3,0,4) gives
    /// 25. An empty Boats set returns null with float.MaxValue.
    /// </summary>
    public Boat GetClosestBoat(Vector3 pos, out float closestDistanceSQR)
    {
        Boat closestBoat = null;
        closestDistanceSQR = float.MaxValue;
        foreach (var b in Boats)
        {
            float distSQR = MathUtils.WithoutYAxisSqrMgntd(pos - b.BoatCenter);
            if (distSQR < closestDistanceSQR)
            {
                closestBoat = b;
                closestDistanceSQR = distSQR;
            }
        }
        return closestBoat;
    }

    public void KumpasBegin()
    {
        StartCoroutine(KumparsGone());
    }
    IEnumerator KumparsGone()
    {
        int count = kumpasForwards.Length;

        Vector3 kumpasMoveUp = new(0, kumpasGoUp, 0);
        for (int i = 0; i < count; i++)
        {
            // Each Kumpas rises by kumpasGoUp over a random 0.5 to 1.1 seconds; the tweens run
            // alongside the aiming loop below.
            kumpasForwards[i].DOLocalMove(kumpasForwards[i].localPosition + kumpasMoveUp, Random.Range(.5f, 1.1f));
        }

        float timePassed = 0;
        while (timePassed < kumpasLookDuration)
        {
            timePassed += Time.deltaTime;

            for (int i = 0; i < count; i++)
            {
                // Kumpas wrap over players, so with 5 Kumpas and 2 players, indices 0, 2 and 4 aim
                // at player 0 and indices 1 and 3 aim at player 1. They are re-aimed every frame
                // for kumpasLookDuration seconds.
                kumpasForwards[i].LookAt(PlayerController.AllPlayers[i % PlayerController.AllPlayers.Count].followTransform);
            }

            yield return null;
        }
        yield return new WaitForSeconds(2);

        for (int i = 0; i < count; i++)
        {
            Destroy(kumpasForwards[i].gameObject);
        }
        // Calls the local routine rather than the RPC, so the fade and teleport run on whichever
        // instance ran this coroutine.
        DungeonDiz();
    }

    [Header("Pirate Island Dungeon")]
    [Space]
    [SerializeField] private Transform cellSpawnpoints;
    [SerializeField] private Transform cellReturnLandPointsParent;
    [SerializeField] private BoxCollider cupcakeLandValidBox;
    [SerializeField] private Transform cellMonsterDotTransform;
    /// <summary>
    /// Player-to-cell index map that DungeonDiz fills on the server; while it is null,
    /// OnReturnableContact ignores every contact.
    /// </summary>
    Dictionary<PlayerController, int> cellPositions;

    void ProgressCellMonster(ReturnableInAir cupcake)
    {
        // The story flag lets only one cupcake release the monster; it is cleared again if the
        // cupcake vanishes before resting.
        if (Story.givenCupcakeToCellMonster)
        {
            return;
        }

        Story.givenCupcakeToCellMonster = true;

        StartCoroutine(ReleaseCupcakeMonster());
        IEnumerator ReleaseCupcakeMonster()
        {
            // A squared speed of 0.04 is a speed of 0.2 units per second.
            while (cupcake != null && cupcake.Rigidbody.velocity.sqrMagnitude > 0.04f)
            {
                // Wait until cupcake comes to rest
                yield return null;
            }
            if (cupcake != null)
            {
                // Cupcake is finally landed outside of the cell
                NetworkServer.Destroy(cupcake.gameObject);
                yield return new WaitForSeconds(2);
                DebugUtils.LogColored("YARATIK CUPCAKEYI SEVDI!!!", Color.green);
                // Spawn Cell Monster
                SpawnManager.SpawnProjectileInAir(ProjectileType.SEVOR, PlayerController.AllPlayers[0], cellMonsterDotTransform.position, cellMonsterDotTransform.forward, 4);
            }
            else
            {
                // Cupcake was not landed
                Story.givenCupcakeToCellMonster = false;
            }
            yield break;
        }
    }
    /// <summary>
    /// Produces a vector only for throws by players who hold a cell index; every other case returns
    /// null.
    /// </summary>
    Vector3? OnReturnableContact(PlayerController thrower, ReturnableInAir returnable, Collision collision, ContactPoint point)
    {
        if (cellPositions == null || thrower == null || !cellPositions.TryGetValue(thrower, out int index))
        {
            return null;
        }
        // ClosestPoint returns the point unchanged only when the point lies inside or on the box,
        // so this tests whether the cupcake hit inside the valid area.
        if (returnable.ProjectileType == ProjectileType.CUPCAKE && cupcakeLandValidBox.ClosestPoint(point.point) == point.point)
        {
            ProgressCellMonster(returnable);
            return null;
        }

        Vector3 towards = cellReturnLandPointsParent.GetChild(index).position - point.point;
        // No vector is given within 1 unit of the thrower's return point.
        if (towards.sqrMagnitude < 1)
        {
            return null;
        }

        // Blends the direction to the return point half and half with the surface normal and
        // scales to length 4. For example, a direction along +x with a normal along +y gives about
        // (0.71, 0.71, 0) times 4.
        return Vector3.Lerp(towards.normalized, point.normal, 0.5f).normalized * 4;
    }

    #region Save & Load
    public void SaveMap()
    {
        // FileMode.Create overwrites any existing save.
        string filePath = Application.persistentDataPath + "/" + SAVE_FILE_NAME;

        try
        {
            using FileStream file = new FileStream(filePath, FileMode.Create);
            using StreamWriter writer = new StreamWriter(file);
            JsonSerializer serializer = new JsonSerializer();
            // Copies the current story and boat state into Save before writing it.
            Save.story = Story;
            Save.playerBoat = PlayerBoat.OnSaveServer();
            serializer.Serialize(writer, Save);
            Debug.Log("Seagate saved successfully at: " + filePath);
        }
        catch (System.Exception e)
        {
            // Save errors are logged, not thrown.
            Debug.LogError("Failed to save Seagate! : " + e.Message);
        }
    }
    private SeagateSaveData LoadMap()
    {
        string filePath = Application.persistentDataPath + "/" + SAVE_FILE_NAME;

        // Check if the save file exists
        if (File.Exists(filePath))
        {
            try
            {
                using FileStream fileStream = new FileStream(filePath, FileMode.Open);
                using StreamReader reader = new StreamReader(fileStream);
                JsonSerializer serializer = new JsonSerializer();
                SeagateSaveData saveData = (SeagateSaveData)serializer.Deserialize(reader, typeof(SeagateSaveData));
                Debug.Log("Loaded Seagate successfully!");
                return saveData;
            }
            catch (System.Exception e)
            {
                // A read or parse failure is logged and ends in null, the same as a missing file.
                Debug.LogError("Failed to load Seagate! : " + e.Message);
            }
        }
        else
        {
            Debug.Log("Seagate save file not found... This is fine.");
        }
        return null;

    }
    #endregion

    #region Scary Things
    public override bool Weaved()
    {
        return true;
    }
    #endregion
}
