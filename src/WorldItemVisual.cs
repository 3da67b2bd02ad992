/*
 * Holds no code; Unity requires a WorldItem on the same GameObject.
 */
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(WorldItem))]
public class WorldItemVisual : MonoBehaviour
{
}
