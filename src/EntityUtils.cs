/*
 * Answers targeting questions about characters and players: who can be seen, who is in range, who
 * is closest, and which player to pick by weighted chance. Each query first filters candidates
 * through a rule, where a null rule falls back to IsTargettableRuleDefault, and then applies a
 * distance, cone-and-raycast or weight test. Candidates come from the shared lists
 * GameData.AllCharacters and PlayerController.AllPlayers. Many results are lazy iterators, so a
 * list is only read when the caller enumerates it. Other helpers step an index along cached corner
 * arrays, test box overlaps and explosion ranges, and pass a character's position and gravity to
 * the jump solvers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class EntityUtils
{
    /// <summary>
    /// Yields each targettable character whose DefaultHeadHeight point lies inside the view cone
    /// from from along forward and is not blocked by ground geometry. Every parameter passes
    /// unchanged to HasLineOfSightToPosition.
    /// </summary>
    public static IEnumerable<ITelvivanCharacter> GetCharactersThatCanBeSeen(
        Vector3 from,
        Vector3 forward,
        float width = 45,
        int range = 60,
        float proximityAwareness = -1,
        bool dontCareAboutPitch = false,
        Func<ITelvivanCharacter, bool> rule = null
    )
    {
        foreach (var ch in TargettableCharacters(rule))
        {
            if (
                HasLineOfSightToPosition(
                    from,
                    forward,
                    ch.DefaultHeadHeight,
                    width,
                    range,
                    proximityAwareness,
                    dontCareAboutPitch
                )
            )
                yield return ch;
        }
    }

    public static IEnumerable<ITelvivanCharacter> TargettableCharacters(Func<ITelvivanCharacter, bool> rule = null)
    => TargettableCharacters(GameData.AllCharacters, rule);

    public static IEnumerable<ITelvivanCharacter> TargettableCharacters(
        IEnumerable<ITelvivanCharacter> characters,
        Func<ITelvivanCharacter, bool> rule = null
    )
    {
        foreach (var character in characters)
        {
            if (IsTargettableCharacter(character, rule))
                yield return character;
        }
    }

    /// <summary>
    /// A null target is rejected before the rule runs, so rules never receive null. With a null
    /// rule, the target only has to lack IsNotTargettable.
    /// </summary>
    public static bool IsTargettableCharacter(ITelvivanCharacter target, Func<ITelvivanCharacter, bool> rule = null)
    {
        if (target == null) return false;
        if (rule == null) rule = IsTargettableRuleDefault;
        return rule(target);
    }

    /// <summary>
    /// Returns the first targettable character whose InReachOf accepts the point and the plain
    /// range. The order follows GameData.AllCharacters, so firstCharacter need not be the nearest.
    /// Unlike HasAnyPlayerInRange, the range is passed here without squaring it.
    /// </summary>
    public static bool HasAnyCharacterInRange(
        Vector3 point,
        float range,
        out ITelvivanCharacter firstCharacter,
        Func<ITelvivanCharacter, bool> rule = null
    )
    {
        foreach (var ch in TargettableCharacters(rule))
        {
            if (ch.InReachOf(in point, range))
            {
                firstCharacter = ch;
                return true;
            }
        }
        firstCharacter = null;
        return false;
    }

    /// <summary>
    /// Applies the same cone and raycast test as GetCharactersThatCanBeSeen, but over
    /// PlayerController.AllPlayers and with a rule typed to PlayerController.
    /// </summary>
    public static IEnumerable<PlayerController> GetPlayersThatCanBeSeen(
        Vector3 from,
        Vector3 forward,
        float width = 45,
        int range = 60,
        float proximityAwareness = -1,
        bool dontCareAboutPitch = false,
        Func<PlayerController, bool> rule = null
    )
    {
        foreach (var ch in TargettablePlayers(rule))
        {
            if (
                HasLineOfSightToPosition(
                    from,
                    forward,
                    ch.DefaultHeadHeight,
                    width,
                    range,
                    proximityAwareness,
                    dontCareAboutPitch
                )
            )
                yield return ch;
        }
    }

    /// <summary>
    /// Reverses the viewpoint. Each player is asked, through its own HasLineOfSightToPosition,
    /// whether it can see pos, instead of testing from pos towards the players.
    /// </summary>
    public static IEnumerable<PlayerController> GetPlayersLookingAt(
        Vector3 pos,
        float width = 45,
        int range = 60,
        float proximityAwareness = -1,
        bool dontCareAboutPitch = false,
        Func<PlayerController, bool> rule = null
    )
    {
        foreach (var ch in TargettablePlayers(rule))
        {
            if (
                ch.HasLineOfSightToPosition(
                    pos,
                    width,
                    range,
                    proximityAwareness,
                    dontCareAboutPitch
                )
            )
                yield return ch;
        }
    }

    public static IEnumerable<PlayerController> GetTargettablePlayersInRange(
        Vector3 point,
        float range,
        Func<PlayerController, bool> rule = null
    )
    {
        // A non-null rule is wrapped so that non-player characters fail it and players are cast
        // before the check. With a null rule, the default rule runs over every character and
        // OfType then drops the non-players.
        return GetTargettableCharactersInRange(
            point,
            range,
            rule == null ? null : c => c is PlayerController a && rule(a)
        ).OfType<PlayerController>();
    }

    public static IEnumerable<ITelvivanCharacter> GetTargettableCharactersInRange(
        Vector3 point,
        float range,
        Func<ITelvivanCharacter, bool> rule = null
    )
    {
        foreach (var ch in TargettableCharacters(rule))
        {
            if (ch.InReachOf(in point, range))
                yield return ch;
        }
    }

    public static bool IsAnyPlayerIsLookingAt(
        Vector3 pos,
        out PlayerController firstPlayer,
        float width = 45,
        int range = 60,
        float proximityAwareness = -1,
        bool dontCareAboutPitch = false,
        Func<PlayerController, bool> rule = null
    )
    {
        // Only the first yielded player is needed. GetPlayersLookingAt is lazy, so players after
        // the first match are never tested.
        foreach (var player in GetPlayersLookingAt(
            pos,
            width,
            range,
            proximityAwareness,
            dontCareAboutPitch,
            rule)
        )
        {
            firstPlayer = player;
            return true;
        }
        firstPlayer = null;
        return false;
    }

    public static bool HasAnyPlayerInRange(
        Vector3 point,
        float range,
        out PlayerController firstPlayer,
        Func<PlayerController, bool> rule = null
    )
    {
        // The range is squared once so that each player check compares squared distances; a range
        // of 5 becomes 25.
        range *= range;
        foreach (var ply in TargettablePlayers(rule))
        {
            if (((ITelvivanCharacter)ply).InReachOfSqr(in point, range))
            {
                firstPlayer = ply;
                return true;
            }
        }
        firstPlayer = null;
        return false;
    }
    public static bool HasAnyPlayerInRangeExcept(
        Vector3 point,
        float range,
        PlayerController exception,
        Func<PlayerController, bool> rule = null
    )
    {
        range *= range;
        // The exception is skipped by reference before the rule runs. A null exception therefore
        // excludes nothing that the targettable check would keep.
        foreach (var ply in TargettablePlayersExcept(exception, rule))
        {
            if (((ITelvivanCharacter)ply).InReachOfSqr(in point, range))
            {
                return true;
            }
        }
        return false;
    }

    public static PlayerController GetClosestTargettablePlayer(Vector3 point, Func<PlayerController, bool> rule = null)
    {
        // With exactly one player, that player is returned if the rule (or the default) accepts
        // it, otherwise null, and no distance is measured.
        if (PlayerController.AllPlayers.Count == 1)
        {
            if (rule == null) rule = IsTargettableRuleDefault;
            return rule(PlayerController.AllPlayers[0]) ? PlayerController.AllPlayers[0] : null;
        }
        PlayerController closestPly = null;
        float closestDistance = -1;
        foreach (var ply in TargettablePlayers(rule))
        {
            // Squared distances put players in the same order as real distances. The -1 start
            // value is never compared, because the first targettable player replaces it. A tie
            // keeps the earlier player, and the result is null when nobody is targettable.
            float dist = (point - ply.transform.position).sqrMagnitude;
            if (closestPly == null)
            {
                closestPly = ply;
                closestDistance = dist;
            }
            else if (dist < closestDistance)
            {
                closestPly = ply;
                closestDistance = dist;
            }
        }
        return closestPly;
    }

    /// <summary>
    /// The three rule presets grow stricter in turn. The default checks only IsNotTargettable, the
    /// sanity preset also rejects StoppedByBlackScreen, and the enemy preset further rejects
    /// players holding the NoEnemyTargetting safe flag.
    /// </summary>
    public static bool IsTargettableRuleDefault(ITelvivanCharacter target)
    => !target.IsNotTargettable;
    public static bool IsTargettableRuleSanityInteractionsDefault(PlayerController target)
    => !target.IsNotTargettable && !target.StoppedByBlackScreen;
    public static bool IsTargettableRuleEnemyDefault(PlayerController target)
    => !target.IsNotTargettable && !target.StoppedByBlackScreen && !((ITelvivanCharacter)target).HasSafeFlagAny(SafeFlags.NoEnemyTargetting);

    public static bool IsTargettablePlayer(this PlayerController target, Func<PlayerController, bool> rule = null)
    {
        if (target == null) return false;
        if (rule == null) rule = IsTargettableRuleDefault;
        return rule(target);
    }

    public static IEnumerable<PlayerController> TargettablePlayers(Func<PlayerController, bool> rule = null)
    => TargettablePlayers(PlayerController.AllPlayers, rule);

    /// <summary>
    /// The extension form filters any player collection; the parameterless overload passes
    /// PlayerController.AllPlayers.
    /// </summary>
    public static IEnumerable<PlayerController> TargettablePlayers(
        this IEnumerable<PlayerController> players,
        Func<PlayerController, bool> rule = null
    )
    {
        foreach (var ply in players)
        {
            if (IsTargettablePlayer(ply, rule))
                yield return ply;
        }
    }

    public static IEnumerable<PlayerController> TargettablePlayersExcept(
        PlayerController exception,
        Func<PlayerController, bool> rule = null
    )
    => TargettablePlayersExcept(PlayerController.AllPlayers, exception, rule);

    public static IEnumerable<PlayerController> TargettablePlayersExcept(
        IEnumerable<PlayerController> players,
        PlayerController exception,
        Func<PlayerController, bool> rule = null
    )
    {
        foreach (var ply in players)
        {
            if (ply != exception && IsTargettablePlayer(ply, rule))
                yield return ply;
        }
    }

    /// <summary>
    /// Picks a player with a chance proportional to how far below the highest ParanoiaGainedTotal
    /// they are. Example: totals 10, 4 and 7 give weights 0, 6 and 3 (sum 9). A roll of 0.5 becomes
    /// 4.5, and the second player's running sum of 6 is the first to reach it.
    /// </summary>
    public static PlayerController CalculateTargetWeightedTowardsLeastParanoid(Func<PlayerController, bool> rule = null)
    {
        var players = TargettablePlayers(rule).ToArray();
        switch (players.Length)
        {
            case 0: return null;
            case 1: return players[0];
        }
        float maxParanoia = players.Max(player => player.Syncer.ParanoiaGainedTotal);
        float totalWeight = 0f;
        foreach (var player in players)
        {
            totalWeight += maxParanoia - player.Syncer.ParanoiaGainedTotal;
        }
        // Equal totals give every player zero weight, so the pick is then even.
        if (totalWeight <= 0f) return players[UnityEngine.Random.Range(0, players.Length)];
        float randomWeight = UnityEngine.Random.value * totalWeight;
        float currentWeight = 0f;
        for (int i = 0; i < players.Length; i++)
        {
            currentWeight += maxParanoia - players[i].Syncer.ParanoiaGainedTotal;
            if (randomWeight <= currentWeight)
            {
                return players[i];
            }
        }
        throw new Exception("wtf");
    }
    /// <summary>
    /// Makes the same weighted pick, but each weight is how much smaller the player's FriendGroup
    /// is than the largest group in PlayerSync.Groups. Example: with three players in a group of 3
    /// and one player alone, the weights are 0, 0, 0 and 2, so the lone player wins unless the roll
    /// is exactly 0.
    /// </summary>
    public static PlayerController CalculateTargetWeightedTowardsLoneliest(Func<PlayerController, bool> rule = null)
    {
        var players = TargettablePlayers(rule).ToArray();
        switch (players.Length)
        {
            case 0: return null;
            case 1: return players[0];
        }
        // With no groups there is no largest size to measure against, and Max over an empty
        // sequence would throw.
        if (PlayerSync.Groups.Count == 0)
        {
            return null;
        }
        int maxAmountInGroup = PlayerSync.Groups.Max(x => x.AmountOfPlayersInGroup);
        int totalWeight = 0;
        // Any exception while reading a player's group size, such as a null FriendGroup, makes the
        // whole pick return null.
        try
        {
            foreach (var player in players)
            {
                totalWeight += maxAmountInGroup - player.Syncer.FriendGroup.AmountOfPlayersInGroup;
            }
        }
        catch
        {
            return null;
        }
        // The weights sum to zero when every player is in a group of the largest size, so the pick
        // becomes uniform.
        if (totalWeight == 0)
        {
            UnityEngine.Debug.Log("butun gruplar esit kiside!!");
            return players[UnityEngine.Random.Range(0, players.Length)];
        }
        float randomWeight = UnityEngine.Random.value * totalWeight;
        float currentWeight = 0f;
        for (int i = 0, l = players.Length; i < l; i++)
        {
            currentWeight += maxAmountInGroup - players[i].Syncer.FriendGroup.AmountOfPlayersInGroup;
            if (randomWeight <= currentWeight)
            {
                return players[i];
            }
        }
        throw new InvalidOperationException("Unable to select a player due to unexpected logic error.");
    }
    /// <summary>
    /// The chance falls off linearly with squared distance. normalizedDistance is the squared
    /// distance times targettableRangeInversed, players at 1 or more are dropped, and each
    /// remaining player weighs 1 minus that value. Example: a factor of 0.01 keeps players within
    /// 10 units, and a player at 5 units has 0.25 and weight 0.75.
    /// </summary>
    public static PlayerController CalculateTargetWeightedTowardsClosest(
        Vector3 position,
        float targettableRangeInversed,
        Func<PlayerController, bool> rule = null
    )
    {
        var players = TargettablePlayers(rule).ToArray();
        switch (players.Length)
        {
            case 0: return null;
            // A lone targettable player is returned before any distance is measured, so the range
            // test does not apply to them.
            case 1: return players[0];
        }

        var playersWithDistance = players.Select(
            x => (
                ply: x,
                normalizedDistance: (x.transform.position - position).sqrMagnitude * targettableRangeInversed
            )
        ).Where(
            x => x.normalizedDistance < 1f
        ).ToArray();

        switch (playersWithDistance.Length)
        {
            // Returns null when nobody is inside the range; with one player inside, that player is
            // returned without a roll.
            case 0: return null;
            case 1: return playersWithDistance[0].ply;
        }

        float totalWeight = 0f;
        foreach (var player in playersWithDistance)
        {
            totalWeight += 1f - player.normalizedDistance;
        }
        float randomWeight = UnityEngine.Random.value * totalWeight;
        float currentWeight = 0f;
        for (int i = 0; i < playersWithDistance.Length; i++)
        {
            currentWeight += 1f - playersWithDistance[i].normalizedDistance;
            if (randomWeight <= currentWeight)
            {
                return playersWithDistance[i].ply;
            }
        }
        throw new Exception("wtf");
    }

    /// <summary>
    /// Returns a flat unit direction towards the current corner while the remaining path length is
    /// at least stoppingDistance. Both ref values are updated for the caller to keep between calls.
    /// The catch covers only the direction step, so errors inside GetDistanceToPointOnPath still
    /// reach the caller.
    /// </summary>
    public static Vector3 GetNextPathDirection(
        Vector3 sourcePosition,
        Vector3[] pathCached,
        float stoppingDistance,
        int corners,
        ref int pathIndex,
        ref float distanceToTarget
    )
    {
        // geri kalmış path corner noktalarının uzunluğunu alarak distanceToTarget değişkenini update edelim
        distanceToTarget = GetDistanceToPointOnPath(sourcePosition, pathCached, pathIndex, corners);
        if (distanceToTarget < stoppingDistance)
        {
            return Vector3.zero;
        }
        try
        {
            Vector3 distance = (pathCached[pathIndex] - sourcePosition).WithoutYAxis();
            // Within about 0.89 units (0.8 squared) in XZ the corner counts as reached and the
            // index moves on, but never past the last corner. The direction returned this call
            // still points at the old corner.
            if (distance.sqrMagnitude < 0.8f && pathIndex < corners - 1)
            {
                pathIndex++;
            }
            return distance.normalized;
        }
        catch
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// This variant tracks no distance. Within the 0.8 squared XZ threshold it advances pathIndex
    /// and aims at the new corner in the same call. It returns zero once pathIndex reaches corners.
    /// </summary>
    public static Vector3 GetNextPathDirection(
        Vector3 sourcePosition,
        Vector3[] pathCached,
        int corners,
        ref int pathIndex
    )
    {
        if (pathIndex >= corners)
        {
            return Vector3.zero;
        }
        try
        {
            if ((sourcePosition - pathCached[pathIndex]).WithoutYAxisSqrMgntd() < 0.8f)
            {
                pathIndex++;
                if (pathIndex >= corners)
                {
                    return Vector3.zero;
                }
            }

            return (pathCached[pathIndex] - sourcePosition).WithoutYAxis().normalized;
        }
        catch
        {
            return Vector3.zero;
        }
    }
    
    /// <summary>
    /// Builds a ray from pos along forward and passes it to the Ray overload.
    /// </summary>
    public static bool HasLineOfSightToPosition(
        Vector3 pos,
        Vector3 forward,
        Vector3 target,
        float width = 45f,
        int range = 60,
        float proximityAwareness = -1,
        bool dontCareAboutPitch = false
    )
    => HasLineOfSightToPosition(new Ray(pos, forward), target, width, range, proximityAwareness, dontCareAboutPitch);

    /// <summary>
    /// True when the target is within range, inside the cone or the proximity radius, and no
    /// ground-layer collider lies on the straight line from the origin to the target.
    /// </summary>
    public static bool HasLineOfSightToPosition(
        Ray ray,
        Vector3 target,
        float width = 45f,
        int range = 60,
        float proximityAwareness = -1,
        bool dontCareAboutPitch = false
    )
    {
        Vector3 origin = ray.origin;
        Vector3 betweenPositions = target - origin;
        // Flattening both vectors makes the angle test yaw-only and the distance horizontal, and
        // the blocking raycast then also runs level from the origin.
        if (dontCareAboutPitch)
        {
            ray.direction = ray.direction.WithoutYAxis();
            betweenPositions.y = 0f;
        }
        float distanceSqr = betweenPositions.sqrMagnitude;

        // Example: a target 30 units across and 40 ahead is 50 away, squared 2500, which is inside
        // range 60 squared (3600).
        range *= range;
        if (distanceSqr > range)
        {
            return false;
        }

        // Squaring also turns the default of -1 into 1, so by default a target within one unit
        // passes without the angle test.
        proximityAwareness *= proximityAwareness;

        // Vector3.Angle returns 0 to 180 degrees, so width is a half-angle: 45 gives a cone 90
        // degrees wide. The ray is cast for the true distance and ignores triggers, so only ground
        // colliders between viewer and target block sight.
        return (distanceSqr < proximityAwareness || (Vector3.Angle(ray.direction, betweenPositions) < width))
            && !Physics.Raycast(
                origin,
                betweenPositions,
                Mathf.Sqrt(distanceSqr),
                LayerManager.GroundLayer,
                QueryTriggerInteraction.Ignore
            );
    }

    /// <summary>
    /// Sums the straight distance to path[pathIndex] and every later segment below pathLength,
    /// measured in 3D. Example: from the origin with corners (3,0,4) and (3,0,10), index 0 and
    /// length 2 give 5 + 6 = 11.
    /// </summary>
    public static float GetDistanceToPointOnPath(
        Vector3 currentPosition,
        Vector3[] path,
        int pathIndex,
        int pathLength
    )
    {
        float distance = Vector3.Distance(currentPosition, path[pathIndex]);
        for (int i = pathIndex + 1; i < pathLength; i++)
        {
            distance += Vector3.Distance(path[i - 1], path[i]);
        }
        return distance;
    }
    /// <summary>
    /// Builds the world-space box of col, taking its center from TransformPoint and its
    /// half-extents from size scaled by lossyScale, and returns at the first player the rule
    /// accepts. A null rule accepts any player. Overlaps beyond the length of colsCached are not
    /// written and so are never seen.
    /// </summary>
    public static bool AnyPlayersInsideBoxCollider(
       BoxCollider col,
       Collider[] colsCached,
       Func<PlayerController, bool> rule = null
   )
    {
        int size = Physics.OverlapBoxNonAlloc(
            col.transform.TransformPoint(col.center),
            Vector3.Scale(col.size, col.transform.lossyScale) * 0.5f,
            colsCached,
            col.transform.rotation,
            LayerManager.PlayerLayer
        );
        for (int i = 0; i < size; i++)
        {
            // GetComponentInParent also checks the collider's own object, so colliders on child
            // parts map to the player that owns them.
            PlayerController player = colsCached[i].GetComponentInParent<PlayerController>();
            if (player != null)
            {
                if (rule == null || rule(player))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static HashSet<PlayerController> FindPlayersInsideBoxCollider(
        BoxCollider col,
        Collider[] colsCached,
        Func<PlayerController, bool> rule = null
    )
    {
        int size = Physics.OverlapBoxNonAlloc(
            col.transform.TransformPoint(col.center),
            Vector3.Scale(col.size, col.transform.lossyScale) * 0.5f,
            colsCached,
            col.transform.rotation,
            LayerManager.PlayerLayer
        );
        // The set collapses a player whose several colliders all overlap the box into one entry.
        HashSet<PlayerController> players = new HashSet<PlayerController>();
        for (int i = 0; i < size; i++)
        {
            PlayerController player = colsCached[i].GetComponentInParent<PlayerController>();
            if (player != null)
            {
                if (rule == null || rule(player))
                {
                    players.Add(player);
                }
            }
        }
        return players;
    }

    /// <summary>
    /// rangeSqr must already be squared. Objects that are not ConsideredExplodable are skipped, and
    /// distance is measured from FeetPosition with a strict less-than.
    /// </summary>
    public static IEnumerable<IExplodable> GetExplodablesInRange(
        Vector3 point,
        float rangeSqr
    )
    {
        foreach (var exp in GameData.AllExplotanables.Where(x => x.ConsideredExplodable))
        {
            if ((exp.FeetPosition - point).sqrMagnitude < rangeSqr)
            {
                yield return exp;
            }
        }
    }

    /// <summary>
    /// Extension wrappers that pass the character's own position and gravity to the MathUtils
    /// solvers, with the timing out values passed through.
    /// </summary>
    public static Vector3 GetVelocityRequiredToReachPosition(
        this ITelvivanCharacter cc, Vector3 to,
        out float timeToPeak, out float totalTime, float additionalYHeight = 0f
    )
    => MathUtils.GetVelocityRequiredToReachPosition(
            cc.Position,
            to,
            cc.Gravity,
            out timeToPeak,
            out totalTime,
            additionalYHeight
        );

    public static float GetYVelocityRequiredToReachHeight(
        this ITelvivanCharacter cc, float to,
        out float timeToPeak, out float totalTime
    )
    => MathUtils.GetYVelocityRequiredToReachHeight(
            cc.Position.y,
            to,
            cc.Gravity,
            out timeToPeak,
            out totalTime
        );
}
