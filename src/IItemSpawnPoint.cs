/*
 * Picks one child transform using a caller-supplied System.Random, or enumerates every child.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public interface IItemSpawnPoint
{
    Transform GetChild(System.Random rng);

    IEnumerable<Transform> AllChildren();
}
