using System;

/// <summary>
/// An event about a state that may already hold: a handler subscribed while isReady() is true
/// is called at once, so a late subscriber does not miss an event that has already happened.
/// Invoke() tells every subscriber; unless invokeWhenNotReady is set, it does nothing while
/// isReady() is false.
/// </summary>
public class InstantEvent
{
    private readonly Func<bool> isReady;
    private readonly bool invokeWhenNotReady;
    private Action handlers;

    public InstantEvent(Func<bool> isReady, bool invokeWhenNotReady = false)
    {
        this.isReady = isReady;
        this.invokeWhenNotReady = invokeWhenNotReady;
    }

    public void SubscribeToEvent(Action handler)
    {
        handlers += handler;
        if (isReady())
        {
            handler();
        }
    }

    public void UnsubscribeToEvent(Action handler)
    {
        handlers -= handler;
    }

    public void Invoke()
    {
        if (invokeWhenNotReady || isReady())
        {
            handlers?.Invoke();
        }
    }
}

/// <summary>
/// <see cref="InstantEvent"/> whose handlers receive the current value, read by current() at
/// each call.
/// </summary>
public class InstantEvent<T>
{
    private readonly Func<bool> isReady;
    private readonly Func<T> current;
    private readonly bool invokeWhenNotReady;
    private Action<T> handlers;

    public InstantEvent(Func<bool> isReady, Func<T> current, bool invokeWhenNotReady = false)
    {
        this.isReady = isReady;
        this.current = current;
        this.invokeWhenNotReady = invokeWhenNotReady;
    }

    public void SubscribeToEvent(Action<T> handler)
    {
        handlers += handler;
        if (isReady())
        {
            handler(current());
        }
    }

    public void UnsubscribeToEvent(Action<T> handler)
    {
        handlers -= handler;
    }

    public void Invoke()
    {
        if (invokeWhenNotReady || isReady())
        {
            handlers?.Invoke(current());
        }
    }
}
