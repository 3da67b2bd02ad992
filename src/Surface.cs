/*
 * Exposes the serialized surface type of this object to callers.
 */
using UnityEngine;

public class Surface : MonoBehaviour
{
	[SerializeField] SurfaceType typeOfSurface;

	public SurfaceType GetSurfaceType()
	{
		return typeOfSurface;
	}
}
