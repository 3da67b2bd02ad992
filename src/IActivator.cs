/*
 * Exposes an OnActivate event plus an IsActivated flag that listeners can query.
 */
using System;

public interface IActivator
{
    event Action OnActivate;

    bool IsActivated { get; }
}
