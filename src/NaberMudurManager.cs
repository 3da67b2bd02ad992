/*
 * Runs on the server to keep at most one charger alive, spawned against a randomly ordered,
 * targetable player who is not safe. ThinkServer drives HandleCharger, which waits for the
 * cooldown and for no active charger. It then asks GetSpawnPointForCharger for a ground point a
 * fixed distance from the target, away from the angles of the other players. That point's navmesh
 * path to the target must turn less than 50 degrees in total. OnStartServer must run first, since
 * it creates the cooldown, path and corner buffer the other methods reuse, and DestroyCharger
 * frees the slot for the next spawn.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

public class NaberMudurManager : StaticInstanceNetworked<NaberMudurManager>
{
	[Space]
	[SerializeField]
	private float chargerMinSpawnTime = 30;

    [SerializeField]
    private float chargerMaxSpawnTime = 90;

    [SerializeField]
    private float chargetSpawnDistance = 70;

    /// <summary>
    /// Set after each spawn to a random time between the min and max, divided by the chaos value.
    /// </summary>
    private Cooldown chargerCooldown;

    private NavMeshPath path;

    /// <summary>
    /// Fixed buffer of 36 corners filled by GetCornersNonAlloc, so measuring a path's turning
    /// allocates nothing per query.
    /// </summary>
    private Vector3[] pathCached;

    /// <summary>
    /// While this is non-null no further charger spawns; DestroyCharger clears it.
    /// </summary>
    private NaberMudurCharger activeCharger;

    [field: SerializeField]
    public bool DisableMudur { get; set; }

    public override void OnStartServer()
    {
        base.OnStartServer();
        pathCached = new Vector3[36];
        path = new NavMeshPath();
        chargerCooldown = new Cooldown();
    }

    public void ThinkServer()
    {
        HandleCharger();
    }

    private void HandleCharger()
    {
        if (chargerCooldown.InCooldown() || activeCharger != null)
        {
            return;
        }

        // Players are tried in random order, and the first unsafe one with a usable spawn point
        // gets the charger.
        foreach (var player in EntityUtils.TargettablePlayers().Randomize())
        {
            if (!((ITelvivanCharacter)player).IsSafe && GetSpawnPointForCharger(player, out var point))
            {
                // The charger starts facing from its spawn point toward the player.
                var rotation = Quaternion.LookRotation(player.transform.position - point);
                activeCharger = SpawnManager.SpawnMudurCharger(point, rotation, player);
                // Example: a random 60 s divided by a chaos value of 5 gives a 12 s cooldown, so
                // higher chaos spawns chargers more often.
                chargerCooldown.SetCooldown(Random.Range(chargerMinSpawnTime, chargerMaxSpawnTime) / WorldServer.ChaosValue_1_10);
                return;
            }
        }
    }

    public void DestroyCharger()
    {
        if (activeCharger != null)
        {
            NetworkServer.Destroy(activeCharger.gameObject);
        }
        activeCharger = null;
    }

    private bool GetSpawnPointForCharger(PlayerController target, out Vector3 spawnPosition)
    {
        // Horizontal yaw of the vector from each other player to the target; candidate angles
        // within 30 degrees of any of these are skipped.
        var differences = EntityUtils.TargettablePlayersExcept(target)
            .Select(x => MathUtils.CalculateYAngle((target.Position - x.Position).WithoutYAxis().normalized)).ToArray();

        // Starts at a random integer in [-360, 0) and steps by 15 up to below 360, giving 25
        // candidates when starting at -1 and 48 when starting at -360, so some directions are
        // tried twice.
        for (var angle = Random.Range(-360, 0); angle < 360; angle += 15)
        {
            if (IsAnyPlayerNearSpawnPoint(differences, angle))
            {
                continue;
            }

            // Casts down up to 90 units from 15 above a point chargetSpawnDistance away along the
            // candidate angle to find ground, then needs a navmesh path from there to the target
            // whose summed turning is under 50 degrees.
            if (!Physics.Raycast(target.Position + MathUtils.Direction(angle) * chargetSpawnDistance + new Vector3(0, 15, 0), Vector3.down, out var raycast, 90, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore)
                || !CalculatePathTowardsPlayer(raycast.point, target.Position, out var totalRotation, out var finalPoint)
                || totalRotation >= 50)
            {
                continue;
            }

            spawnPosition = finalPoint;
            return true;
        }

        spawnPosition = Vector3.zero;
        return false;
    }

    private static bool IsAnyPlayerNearSpawnPoint(float[] differences, float angle)
    {
        for (var i = 0; i < differences.Length; i++)
        {
            // DeltaAngle takes the shortest difference, so e.g. 350 and 10 are 20 apart and count
            // as near.
            if (Mathf.Abs(Mathf.DeltaAngle(angle.NormalizeAngle(), differences[i])) < 30)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Snaps both ends onto the navmesh within 5 units using the big-thing filter, computes a path
    /// into the shared buffer, and sums the absolute horizontal turn at each inner corner.
    /// finalStartPoint returns the snapped start, or the raw start if that first sample fails.
    /// </summary>
    public bool CalculatePathTowardsPlayer(Vector3 startPoint, Vector3 endPoint, out float totalRotation, out Vector3 finalStartPoint)
    {
        totalRotation = 0f;
        finalStartPoint = startPoint;

        if (!NavMesh.SamplePosition(startPoint, out var navMeshHit, 5, NavMeshQueryFilterManager.BigThingFilter))
        {
            return false;
        }

        startPoint = navMeshHit.position;
        finalStartPoint = startPoint;

        if (!NavMesh.SamplePosition(endPoint, out navMeshHit, 5, NavMeshQueryFilterManager.BigThingFilter))
        {
            return false;
        }
        endPoint = navMeshHit.position;

        if (!NavMesh.CalculatePath(startPoint, endPoint, NavMeshQueryFilterManager.BigThingFilter, path))
        {
            return false;
        }

        var cornerCount = path.GetCornersNonAlloc(pathCached);
        // Fewer than two corners gives no segment to follow, so the path is rejected.
        if (cornerCount < 2)
        {
            return false;
        }

        // Only inner corners have a turn: a straight two-corner path sums to 0, while turns of 30
        // and -30 degrees sum to 60 and fail the caller's under-50 rule.
        for (var i = 1; i < cornerCount - 1; i++)
        {
            var dir1 = (pathCached[i] - pathCached[i - 1]).WithoutYAxis().normalized;
            var dir2 = (pathCached[i + 1] - pathCached[i]).WithoutYAxis().normalized;

            var angle = Vector3.SignedAngle(dir1, dir2, Vector3.up);
            totalRotation += Mathf.Abs(angle);
        }

        return true;
    }
}
