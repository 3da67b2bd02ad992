using System;
using UnityEngine;

/// <summary>
/// A value with an on/off switch. Setting a value (by the constructor, the Value setter or an
/// implicit conversion) switches it on, unless it is a null reference; default is off. For
/// serialized fields the switch is the Inspector toggle.
/// </summary>
[Serializable]
public struct Optional<T>
{
    [SerializeField] private bool enabled;
    [SerializeField] private T value;

    public Optional(T value)
    {
        this.value = value;
        enabled = value != null;
    }

    public bool Enabled => enabled;

    public T Value
    {
        get => value;
        set
        {
            this.value = value;
            enabled = value != null;
        }
    }

    public static implicit operator Optional<T>(T value) => new Optional<T>(value);
}
