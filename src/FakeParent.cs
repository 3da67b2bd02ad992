using UnityEngine;

/// <summary>
/// Moves this object with a transform without parenting it: a proxy, <see cref="Follow"/>, is the
/// real child of the chosen parent, and each LateUpdate this object takes the proxy's world
/// position and rotation. Moving the proxy locally moves the object relative to its parent.
/// </summary>
public class FakeParent : MonoBehaviour
{
    private Transform parent;
    private Transform follow;

    /// <summary>The proxy under the parent; created on first use.</summary>
    public Transform Follow
    {
        get
        {
            if (follow == null)
            {
                follow = new GameObject(name + " (FakeParent)").transform;
                follow.SetPositionAndRotation(transform.position, transform.rotation);
            }
            return follow;
        }
    }

    /// <summary>Scale of this object; the parent's scale is not followed.</summary>
    public Vector3 localScale
    {
        get => transform.localScale;
        set => transform.localScale = value;
    }

    /// <summary>
    /// Starts following newParent: with snap the object goes to the parent's origin (the proxy's
    /// local pose is reset), otherwise it stays where it is and keeps that offset. Null stops
    /// following and leaves the object where it is.
    /// </summary>
    public void SetParent(Transform newParent, bool snap = true)
    {
        parent = newParent;
        if (newParent == null)
        {
            if (follow != null)
            {
                follow.SetParent(null, true);
            }
            return;
        }
        Follow.SetPositionAndRotation(transform.position, transform.rotation);
        Follow.SetParent(newParent, true);
        if (snap)
        {
            Follow.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
        ForceUpdate();
    }

    /// <summary>Puts the proxy, and so the object, at a world position and rotation now.</summary>
    public void TeleportFollow(Vector3 position, Quaternion rotation)
    {
        Follow.SetPositionAndRotation(position, rotation);
        transform.SetPositionAndRotation(position, rotation);
    }

    public void TeleportFollowPosOnly(Vector3 position)
    {
        Follow.position = position;
        transform.position = position;
    }

    /// <summary>Applies the proxy's pose now instead of at LateUpdate.</summary>
    public void ForceUpdate()
    {
        // The proxy is destroyed with its parent; the object then stays where it was.
        if (parent == null || follow == null)
        {
            return;
        }
        transform.SetPositionAndRotation(follow.position, follow.rotation);
    }

    private void LateUpdate()
    {
        ForceUpdate();
    }

    private void OnDestroy()
    {
        if (follow != null)
        {
            Destroy(follow.gameObject);
        }
    }
}
