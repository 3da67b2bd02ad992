/*
 * Acts as a spawn point that hands out its active child transforms in random order without
 * repeats, and returns null once all have been taken. The list is built on the first call, so
 * children activated later are not included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RandomItemSpawnParent : MonoBehaviour, IItemSpawnPoint, ISetFakeParent {
    [SerializeField]
    private Transform parent;
    
    [SerializeField]
    private float itemScalar = 1f;
    public float Scalar => itemScalar;

    private List<Transform> children;
	
	public IEnumerable<Transform> AllChildren() => parent.ChildrenActive();

	public Transform GetChild(System.Random rng) {
		if (children == null) {
			children = AllChildren().ToList();
		}

		if (children.Count == 0) {
			return null;
		}

		int idx = rng.Next(children.Count);

		Transform onTransform = children[idx];
		// Removing the picked child keeps it from being returned twice.
		children.RemoveAt(idx);
		
		return onTransform;
	}
}
