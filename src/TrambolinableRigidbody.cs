/*
 * Lets a rigidbody be bounced by trampolines by splitting its velocity into vertical and
 * horizontal parts. It respawns the body if it falls below y -50.
 */
using UnityEngine;

public class TrambolinableRigidbody : MonoBehaviour, ITrambolinable
{
    private Rigidbody rb;

    private Vector3 startPos;

    private void Awake()
    {
        // The respawn point is 3 units above where the body started.
        startPos = transform.position + new Vector3(0, 3, 0);
        rb = GetComponent<Rigidbody>();
    }

    public float YVelocity
    {
        get { return rb.velocity.y; }
        set { rb.velocity = rb.velocity.AsOfY(value); }
    }

    public Vector3 XZVelocity
    {
        get { return rb.velocity.WithoutYAxis(); }
        set { rb.velocity =  value.AsOfY(rb.velocity.y);}
    }

    private void FixedUpdate()
    {
        if (transform.position.y < -50)
        {
            transform.position = startPos;
            rb.position = startPos;
            // Both linear and angular velocity are cleared so the body does not keep its fall
            // after the reset.
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
    }
}
