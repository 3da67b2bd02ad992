/*
 * Slows the flare's fall while it burns. On each physics step where it is moving downward it gains
 * upward force, until burnTime runs out or it hits something.
 */
using UnityEngine;
using Mirror;

public class FlareInAir : ProjectileInAir
{
    [SerializeField]
    private float upwardForce = 2f;
    [SerializeField]
    private float drag = 0.5f;

    [SerializeField]
    private float burnTime = 10f;

    private float burnTimer;

    public override void OnStartClient()
    {
        base.OnStartClient();
        rb.drag = drag;

        burnTimer = burnTime;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (burnTimer > 0)
        {
            // Force is added only while falling, so the rise is never boosted.
            if (rb.velocity.y < 0)
            {
                rb.AddForce(Vector3.up * upwardForce, ForceMode.Force);
            }

            burnTimer -= Time.fixedDeltaTime;
        }
    }

    protected override void ContactBehaviour(Collision collision, in ContactPoint contact)
    {
        // Any contact ends the burn support at once.
        burnTimer = 0;
    }
}
