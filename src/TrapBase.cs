/*
 * An abstract networked base whose subclasses define what Activate does.
 */
using Mirror;
using UnityEngine;

public abstract class TrapBase : NetworkBehaviour, IActivatable
{
    public abstract void Activate();
}
