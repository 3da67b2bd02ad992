/*
 * Synchronized random choice among Transform items, using the base class unchanged.
 */
using UnityEngine;

public class RandomTransform : RandomSynced<Transform> {
}
