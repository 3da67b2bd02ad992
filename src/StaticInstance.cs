using UnityEngine;

/// <summary>
/// Base of the scene-wide single MonoBehaviours: <see cref="Instance"/> holds the object of type T
/// that woke last, and is null while none exists.
/// </summary>
public abstract class StaticInstance<T> : MonoBehaviour where T : StaticInstance<T>
{
    private static T instance;

    /// <summary>
    /// Null once the object is destroyed, even for subclasses whose own private OnDestroy hides
    /// the base one.
    /// </summary>
    public static T Instance => instance != null ? instance : null;

    protected virtual void Awake()
    {
        instance = (T)this;
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
