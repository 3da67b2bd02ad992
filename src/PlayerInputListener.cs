/*
 * Watches one player's input while they stand inside this trigger and detects a required sequence
 * of actions, like a combination lock. LateUpdate turns input edges into discrete actions and
 * sends each one to the server as a command. The server keeps the latest actions newest-first in a
 * list capped at the sequence length. Once that list, read oldest-first, matches requiredActions,
 * the server sets IsActivated and raises OnActivate.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class PlayerInputListener : NetworkBehaviour, IActivator
{
    public enum PlayerActions
    {
        WalkLeft,
        WalkRight,
        WalkForward,
        WalkBackwards,
        Jump,
        Crouch,
        UseItem,
        Interact,
    }

    [SerializeField] private List<PlayerActions> savedActions;
    [SerializeField] private PlayerActions[] requiredActions;

    private PlayerController listeningPlayer;
    private PlayerInput lastInput;

    public bool IsActivated { get; private set; }

    public event System.Action OnActivate;

    private void Awake()
    {
        // Sets the capacity to the sequence length and replaces any serialized contents.
        savedActions = new List<PlayerActions>(requiredActions.Length);
    }

    private void LateUpdate()
    {
        if (listeningPlayer == null || IsActivated) return;

        var pi = listeningPlayer.CurrentInput;

        // Fires only when the axis is nonzero and its sign differs from last frame's. Holding a
        // direction therefore counts once, and flipping straight from left to right counts as a
        // new action.
        if (pi.x != 0f && System.Math.Sign(pi.x) != System.Math.Sign(lastInput.x))
        {
            if (pi.x > 0f)
                AppendActionCmd(PlayerActions.WalkRight);
            else
                AppendActionCmd(PlayerActions.WalkLeft);
        }

        if (pi.z != 0f && System.Math.Sign(pi.z) != System.Math.Sign(lastInput.z))
        {
            if (pi.z > 0f)
                AppendActionCmd(PlayerActions.WalkForward);
            else
                AppendActionCmd(PlayerActions.WalkBackwards);
        }

        if (pi.interact && !lastInput.interact)
            AppendActionCmd(PlayerActions.Interact);

        if (pi.crouch && !lastInput.crouch)
            AppendActionCmd(PlayerActions.Crouch);

        if (pi.jump && !lastInput.jump)
            AppendActionCmd(PlayerActions.Jump);

        if (pi.useItem && !lastInput.useItem)
            AppendActionCmd(PlayerActions.UseItem);

        lastInput = pi;
    }

    [Command(requiresAuthority = false)]
    private void AppendActionCmd(PlayerActions action)
    {
        if (IsActivated) return;

        // Sliding window: when the list is full, the oldest action at the end is dropped before
        // the new one is inserted at the front.
        if (savedActions.Count == requiredActions.Length)
            savedActions.RemoveAt(savedActions.Count - 1);

        savedActions.Insert(0, action);

        IsActivated = CheckActivation();

        if (IsActivated)
            OnActivate?.Invoke();
    }

    private bool CheckActivation()
    {
        if (savedActions.Count != requiredActions.Length)
            return false;

        for (int i = 0; i < requiredActions.Length; i++)
        {
            // savedActions is newest-first, so index Length-1-i walks it oldest-first. Example:
            // with required [Jump, Crouch] and inputs Jump then Crouch, the list is [Crouch,
            // Jump]; i=0 reads index 1 (Jump) and i=1 reads index 0 (Crouch), so both match.
            if (savedActions[requiredActions.Length - i - 1] != requiredActions[i])
                return false;
        }

        return true;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the controller held in PlayerController.PlayerClient.Value is tracked; any other
        // collider, including other players, is ignored.
        if (other.GetComponent<PlayerController>() == PlayerController.PlayerClient.Value)
        {
            listeningPlayer = PlayerController.PlayerClient.Value;
            // Seeding lastInput with the current input keeps keys already held on entry from
            // counting as new presses.
            lastInput = listeningPlayer.CurrentInput;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<PlayerController>() == PlayerController.PlayerClient.Value)
        {
            listeningPlayer = null;
        }
    }
}
