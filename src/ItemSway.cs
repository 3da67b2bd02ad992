/*
 * Tilts a held item toward a rotation built from the frame's look input, scaled by multiplier, and
 * eases its local rotation there.
 */
using UnityEngine;

public class ItemSway : MonoBehaviour
{
    [Header("Sway Settings")]
    [SerializeField] private float smooth;
    [SerializeField] private float multiplier;

    public void UpdateScript(in PlayerInput input, float deltaTime)
    {
        float lookX = input.camX * multiplier;

        Quaternion rotationX = Quaternion.AngleAxis(-input.camY * multiplier, Vector3.right);
        Quaternion rotationY = Quaternion.AngleAxis(lookX, Vector3.up);
        Quaternion targetRotation = rotationX * rotationY;

        // Slerp clamps t to 1, so with smooth 10 at 0.016 s the item closes 16% of the remaining
        // angle per frame.
        Quaternion newRotation = Quaternion.Slerp(transform.localRotation, targetRotation, smooth * deltaTime);

        transform.localRotation = newRotation;
    }
}
