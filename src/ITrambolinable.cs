/*
 * Read-write velocity split into a vertical YVelocity and a horizontal XZVelocity.
 */
using UnityEngine;

public interface ITrambolinable
{
    float YVelocity { get; set; }

    Vector3 XZVelocity { get; set; }

}
