using System.Collections.Generic;
using UnityEngine;

public static class TransformUtils
{
	/// <summary>Returns an enumerator to iterate through all direct children of the Transform</summary>
	public static IEnumerable<Transform> Children(this Transform tr)
	{
		// The child count is read once before the loop.
		for (int i = 0, k = tr.childCount; i < k; i++)
		{
			yield return tr.GetChild(i);
		}
	}

	/// <summary>Returns an enumerator to iterate through all direct active children of the Transform</summary>
	public static IEnumerable<Transform> ChildrenActive(this Transform tr)
	{
		// activeSelf checks only the child's own flag, so a child under an inactive parent still
		// counts.
		foreach (var child in tr.Children())
			if (child.gameObject.activeSelf)
				yield return child;
	}

	/// <summary>A direct child picked with UnityEngine.Random; the Transform must have children.</summary>
	public static Transform GetRandomChild(this Transform tr)
	{
		return tr.GetChild(Random.Range(0, tr.childCount));
	}
}
