/*
 * Server-side hook given a camera position, a camera forward vector and a power value.
 */
using UnityEngine;

public interface IBoxable
{
    void OnBoxedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power);
}
