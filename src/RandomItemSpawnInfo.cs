/*
 * Serializable spawn settings grouping a spawnpoints parent, items to spread, a mimic count and
 * money spawn values.
 */
using System;

[Serializable]
public struct RandomItemSpawnInfo
{
    public UnityEngine.Transform itemSpawnpointsParent;

    public ItemSpreadItem[] itemsToSpread;

    public int mimicsCount;

    public int[] moneySpawns;
}
