/*
 * Defines a togglable open state with default open, close and toggle methods. It also defines a
 * door that flips between open and closed on each activation. The server pushes the resulting
 * state to clients, which cross-fade the animator to the matching state.
 */
using Mirror;
using UnityEngine;

public interface ITogglable
{
    public bool IsOpen { get; set; }

    public void Open()
    {
        IsOpen = true;
    }

    public void Close()
    {
        IsOpen = false;
    }

    public void Toggle()
    {
        IsOpen = !IsOpen;
    }
}

[SelectionBase]
public class PuzzleDoor : NetworkBehaviour, IActivatable
{
    [SerializeField] private bool opensOnce = false;
    [SerializeField] private bool startsOpen = false;

    [SerializeField] private Animator anim;

    private static readonly int HASH_DOOR_OPEN = Animator.StringToHash("Open");
    private static readonly int HASH_DOOR_CLOSE = Animator.StringToHash("Close");

    // true = open, false = close;
    private bool isOpen;

    private void Awake()
    {
        this.isOpen = startsOpen;
    }

    public void Activate()
    {
        // With opensOnce set, a door that is already open ignores further activations and so never
        // closes again.
        if (opensOnce && isOpen) return;

        isOpen = !isOpen;

        if (isServer)
            ChangeStateRpc(isOpen);
    }

    [ClientRpc]
    private void ChangeStateRpc(bool state)
    {
        // Clients adopt the server's state, which overwrites whatever their own Activate call
        // toggled.
        isOpen = state;

        anim.CrossFadeInFixedTime(state ? HASH_DOOR_OPEN : HASH_DOOR_CLOSE, 0f);
    }
}
