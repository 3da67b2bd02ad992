/*
 * Spawns a fixed number of cockroaches evenly spaced along the path through the spawn-point
 * positions from ChildrenActive, in that order. Each gets a random yaw and is parented to this
 * object. Every spawn first destroys the previous batch, which the set tracks.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CockroachManager : MonoBehaviour
{
    [SerializeField] private Cockroach cockroachPrefab;
    [SerializeField] private Transform cockroachSpawnPointsParent;
    [SerializeField] private int amountOfCockroachesToSpawn = 50;

    private readonly HashSet<Cockroach> activeCockroaches = new HashSet<Cockroach>();

    public void SpawnCockroaches()
    {
        DespawnCockroaches();

        var cockroachSpawnPoints = cockroachSpawnPointsParent.ChildrenActive().Select(x => x.position).ToArray();

        // A route needs at least two points to form one link.
        if (cockroachSpawnPoints.Length < 2)
            return;

        float routeLength = 0f;
        float[] linkLengths = new float[cockroachSpawnPoints.Length - 1];
        for (int i = 0; i < cockroachSpawnPoints.Length - 1; i++)
        {
            linkLengths[i] = Vector3.Distance(cockroachSpawnPoints[i], cockroachSpawnPoints[i + 1]);
            routeLength += linkLengths[i];
        }

        // This spacing puts the first cockroach on the first point and the last on the final
        // point. Links of 4 and 6 give a length of 10, so with 6 cockroaches the gap is 2 and they
        // sit at 0, 2, 4, 6, 8 and 10.
        float gapDistance = routeLength / (amountOfCockroachesToSpawn - 1);

        int currentRouteLink = 0;
        float currentLinkDistance = 0f;

        // Spawn cockroaches along the route
        int trainIndex = 0;
        while (trainIndex < amountOfCockroachesToSpawn)
        {
            // Advances to the link holding the target distance, but never past the last link. For
            // index 3 above, the target is 6: link 0 is passed because 0 + 4 < 6, which leaves 4
            // behind and a progress of (6 - 4) / 6 = 1/3 on link 1.
            while (currentRouteLink < linkLengths.Length - 1 && currentLinkDistance + linkLengths[currentRouteLink] < gapDistance * trainIndex)
            {
                currentLinkDistance += linkLengths[currentRouteLink];
                currentRouteLink++;
            }

            // Interpolate the position between routePoints
            //     LINK    ____0____1____2____3____ 4
            //  INDEX    0    1    2    3    4    5
            float progress = (gapDistance * trainIndex - currentLinkDistance) / (linkLengths[currentRouteLink]);
            Vector3 position = Vector3.Lerp(cockroachSpawnPoints[currentRouteLink], cockroachSpawnPoints[currentRouteLink + 1], progress);

            activeCockroaches.Add(Instantiate(cockroachPrefab, position, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), transform));

            trainIndex++;
        }
    }

    public void DespawnCockroaches()
    {
        foreach (var c in activeCockroaches)
            Destroy(c.gameObject);
        activeCockroaches.Clear();
    }
}
