/*
 * An IDamagable that also exposes its head transform.
 */
using UnityEngine;
using UnityEngine.AI;

public interface IZoomie : IDamagable
{
    Transform HeadTransform { get; }
}
