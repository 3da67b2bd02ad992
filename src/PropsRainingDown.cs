/*
 * Trap that, when activated on the server, tells clients to drop its prop locally. Each frame the
 * prop's velocity gains gravity and the prop moves by it, until a ray along this frame's path hits
 * ground; there it snaps to the hit point and stops.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class PropsRainingDown : TrapBase
{
    [SerializeField] private Transform prop;
    [SerializeField] private Vector3 initialVelocity;

    public override void Activate()
    {
        if (isServer)
        {
            RainDownPropsRpc();
        }
    }

    [ClientRpc]
    private void RainDownPropsRpc()
    {
        StartCoroutine(FallToGround());

        IEnumerator FallToGround()
        {
            prop.GetComponent<AudioSource>().Play();

            var velocity = initialVelocity;
            while (true)
            {
                velocity += Physics.gravity * Time.deltaTime;

                if (Physics.Raycast(prop.position, velocity, out var hit, velocity.magnitude * Time.deltaTime, (int)LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
                {
                    prop.position = hit.point;
                    yield break;
                }

                prop.position += velocity * Time.deltaTime;
                yield return null;
            }
        }
    }
}
