/*
 * Reports this object's world position as its ShowAt point.
 */
using UnityEngine;

public class OverrideShowAt : MonoBehaviour
{
    public Vector3 ShowAt => transform.position;
}
