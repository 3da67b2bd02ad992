/*
 * Moves this object's transform to a given pose or another transform's pose.
 */
using UnityEngine;

public class Teleporter : MonoBehaviour
{
    public void TeleportTo(Transform t)
    {
        TeleportTo(t.position, t.rotation);
    }

    public void TeleportTo(Vector3 pos, Quaternion rot)
    {
        transform.SetPositionAndRotation(pos, rot);
    }
}
