/*
 * Turns a networked object into a switch that flips on when hit by one of its accepted damage
 * types. Boxing, boomerang and explosion callbacks each build a DamageContext and pass it to
 * TakeDamageOnServer, which sets IsActivated, raises OnActivate and sends ActivateRpc so that
 * clients repeat the same steps. An optional timer later clears the flag on each side separately,
 * without raising any event.
 */
using System;
using DG.Tweening;
using Mirror;
using UnityEngine;

public class ActivateByHit : Mirror.NetworkBehaviour, IActivator, IDamagable, IBoxable, IExplodable, IBoomerangable
{
    public bool IsActivated { get; private set; }

    public Optional<float> deactivateIn;

    [SerializeField]
    private DamageType[] acceptedDamageTypes;

    public event Action OnActivate;
    public int Health => 0;

    /// <summary>
    /// An active switch reports itself dead, and IsDead turns false again once a deactivateIn timer
    /// clears the flag.
    /// </summary>
    public bool IsDead => IsActivated;

    public bool ConsideredExplodable => true;
    public Vector3 FeetPosition => transform.position;


    bool IDamagable.TakeDamageOnServer(in DamageContext context)
    {
        return TakeDamageOnServer(in context);
    }

    public bool TakeDamageOnServer(in DamageContext context)
    {
        // Hits are ignored while the switch is active; after the timer resets the flag, the next
        // accepted hit activates it again.
        if (IsActivated)
        {
            return false;
        }

        // Only the type decides; the damage amount in the context is never read.
        if (!IsDamageTypeAccepted(context.damageType))
        {
            return false;
        }

        Debug.Log($"vuruldum!!! {context.damageType}");

        IsActivated = true;
        OnActivate?.Invoke();
        ActivateRpc();

        if (deactivateIn.Enabled)
        {
            this.InvokeIn(deactivateIn.Value, () => IsActivated = false);
        }

        return true;
    }

    private bool IsDamageTypeAccepted(DamageType damageType)
    {
        // Linear scan over the inspector list, so an empty array rejects every damage type.
        foreach (DamageType aDamageType in acceptedDamageTypes)
        {
            if (aDamageType == damageType)
            {
                return true;
            }
        }
        return false;
    }

    [ClientRpc]
    private void ActivateRpc()
    {
        // On a host the server path has already set the flag and raised OnActivate, so returning
        // here stops the event from firing twice.
        if (NetworkServer.active)
        {
            return;
        }
        IsActivated = true;
        OnActivate?.Invoke();

        if (deactivateIn.Enabled)
        {
            this.InvokeIn(deactivateIn.Value, () => IsActivated = false);
        }
    }

    public void OnBoxedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power)
    {
        var dmgContext = new DamageContext();
        dmgContext.damageType = DamageType.Boxing;
        dmgContext.damage = 5;
        // The result is discarded, and the damage of 5 has no effect because only the Boxing type
        // is checked.
        TakeDamageOnServer(in dmgContext);
    }

    public bool OnBoomeranged(Boomerang boomerang, Vector3 checkPosition, Transform rotatorTransform)
    {
        // On a pure client this returns false without hitting, so only the server's boomerang
        // check can activate the switch.
        if (!NetworkServer.active)
        {
            return false;
        }

        var dmgContext = new DamageContext();
        dmgContext.damageType = DamageType.Boomerang;
        dmgContext.damage = 70;
        return TakeDamageOnServer(in dmgContext);
    }

    public bool ExplotanoOnServer(Vector3 position, float force)
    {
        var dmgContext = new DamageContext();
        dmgContext.damageType = DamageType.Explotano;
        dmgContext.damage = 150;
        return TakeDamageOnServer(in dmgContext);
    }
}
