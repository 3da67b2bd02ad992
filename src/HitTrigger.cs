/*
 * Applies damage on the server when this trigger touches something damageable, ignoring the player
 * who carries it. It raises an event only for hits the target accepts.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class HitTrigger : MonoBehaviour
{
    [SerializeField] private int damage = 22;
    [SerializeField] private float force = 50f;
    [SerializeField] private DamageType damageType;
    [SerializeField] private float backroomsDeMultiplier;
    
    [SerializeField] private UnityEvent<IDamagable> OnGivenDamage;

    private Collider myCol;
    private PlayerController owner;
    
    private void Awake()
    {
        myCol = GetComponent<Collider>();
        // The owner is found on the parents so the check below can skip the holder's own body.
        owner = GetComponentInParent<PlayerController>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active) return;
        Debug.Log("mudur teeth colliding with " + other.name);

        var damagableThing = other.GetComponentInParent<IDamagable>();
        if (damagableThing == null)
            return;

        if (owner != null && ReferenceEquals(damagableThing, owner))
            return;

        // Hits count only while this collider is enabled and set as a trigger, so switching either
        // off disarms it.
        if (!myCol.enabled)
            return;
        if (!myCol.isTrigger)
            return;

        var context = new DamageContext
        {
            position = other.transform.position,
            normal = transform.forward,
            damage = damage,
            damageType = damageType,
            force = force,
            backroomsDeMultiplier = backroomsDeMultiplier,
        };

        // The event fires only when the target reports that it actually took the damage.
        if (damagableThing.TakeDamageOnServer(context))
            OnGivenDamage.Invoke(damagableThing);

    }
}
