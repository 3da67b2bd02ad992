/*
 * Server-side trigger on a player: when another collider enters, it finds an IBoxable above it
 * and, unless that is the owner, the owner isn't targettable or the target has NoBoxing, plays a
 * hit sound and hits it.
 */
using Mirror;
using UnityEngine;

public class BoxableTrigger : MonoBehaviour
{
    private PlayerController owner;
    public Vector3 CameraPosition { get; set; }
    public Vector3 CameraForward { get; set; }
    public float Power { get; set; }

    private void Awake()
    {
        owner = GetComponentInParent<PlayerController>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
            return;
        if (!EntityUtils.IsTargettablePlayer(owner, null))
            return;

        IBoxable boxable = other.GetComponentInParent<IBoxable>();
        if (boxable == null || boxable == owner)
            return;

        ITelvivanCharacter zart = boxable as ITelvivanCharacter;
        if (zart != null && zart.HasSafeFlagAny(SafeFlags.NoBoxing))
            return;

        NetworkServer.SendToReady(new Audio3DMessage(other.transform.position, AudioNetworkedClips.BoxHit, 1, Random.Range(.7f, 1.3f)));

        // The owner keeps 20% of horizontal speed; CameraPosition, CameraForward and Power, set
        // elsewhere, are passed to the target.
        owner.data.velocityXZ *= 0.2f;
        owner.CameraPunch(-10);
        boxable.OnBoxedOnServer(CameraPosition, CameraForward, Power);
    }
}
