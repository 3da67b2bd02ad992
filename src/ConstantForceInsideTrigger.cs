/*
 * Pushes rigidbodies while they are inside this trigger. Entering and leaving the trigger updates
 * the tracked set. Each physics step, non-kinematic bodies get a world force, a torque and a force
 * rotated by the trigger, and then have their velocity scaled by velocityMultiplier.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ConstantForceInsideTrigger : MonoBehaviour
{
    public Vector3 force;
    public Vector3 torque;
    public Vector3 relativeForce;
    /// <summary>
    /// 1 leaves velocity unchanged; 0.9 removes a tenth every physics step.
    /// </summary>
    public float velocityMultiplier = 1;

    private readonly HashSet<Rigidbody> rbs = new();

    private void FixedUpdate()
    {
        // Destroyed bodies compare equal to null in Unity and are dropped before forces are
        // applied.
        rbs.RemoveWhere(x => x == null);

        foreach (var rb in rbs.ToArray())
        {
            if (rb.isKinematic)
                continue;

            rb.AddForce(force);
            rb.AddTorque(torque);
            rb.AddForce(transform.rotation * relativeForce);
            rb.velocity *= velocityMultiplier;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody != null)
            rbs.Add(other.attachedRigidbody);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.attachedRigidbody != null)
            rbs.Remove(other.attachedRigidbody);
    }
}
