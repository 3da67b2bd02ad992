/*
 * Spawns gore effects: a set number of gibs, each launched in a random upward direction, and a
 * blood explosion that faces along a surface normal.
 */
using UnityEngine;

public class BloodManager : StaticInstance<BloodManager>
{
    [SerializeField] private Gib gibPrefab;
    [SerializeField] private int gibsToSpawn = 5;
    [SerializeField] private float velocityMin = 2;
    [SerializeField] private float velocityMax = 5;
    [Space]
    [SerializeField] private GameObject bloodExplosionPrefab;

    public void SpawnGibs(Vector3 origin)
    {
        for (int i = 0; i < gibsToSpawn; i++)
        {
            SpawnGib(origin);
        }
    }

    public void SpawnGib(Vector3 origin)
    {
        var velocityDirection = Random.onUnitSphere;
        velocityDirection.y = Mathf.Abs(velocityDirection.y); // no ground gibs
        var gib = Instantiate(gibPrefab, origin, Quaternion.identity);
        // The unit direction goes through MathUtils.ClampMagnitude with the minimum and maximum
        // speeds to give the launch velocity.
        gib.Initialize(MathUtils.ClampMagnitude(velocityDirection, velocityMin, velocityMax));
    }

    public void SpawnBloodExplosion(Vector3 pos, Vector3 normal)
    {
        var exp = Instantiate(bloodExplosionPrefab, pos, Quaternion.LookRotation(normal));
        // Each explosion object is removed 1.5 s after it spawns.
        Destroy(exp, 1.5f);
    }
}
