/*
 * Plays the impact sound for its body type at the first contact point when a collision is strong
 * enough.
 */
using UnityEngine;

public class PhysicsSFX : MonoBehaviour
{
    [SerializeField] private PhysicsBodyType bodyType;
    [SerializeField] private float velocityThreshold;

    public PhysicsBodyType BodyType
    {
        get => bodyType;
        set => bodyType = value;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Uses the squared impulse, so an impulse of 3 (squared 9) passes a threshold of 9.
        if (collision.impulse.sqrMagnitude < velocityThreshold)
            return;

        var contact = collision.contacts[0];
        TelvivanSoundManager.SM.OnPhyiscsImpact(bodyType, contact.point);
    }
}
