/*
 * Counts a character's jumps, crouches and nods within a fixed time window, and reports each
 * recorded action, emotes included, through OnAnyAction. Update must be called every frame with
 * the frame time. Once the window elapses, all counts clear at once, so the frequencies cover only
 * the actions since the last reset.
 */
using Mirror;
using System;
using UnityEngine;

public class PlayerActionTracker
{
    private readonly ITelvivanCharacter character;
    private readonly float timeWindow;

    private float jumpCount = 0f;
    private float crouchCount = 0f;
    private float nodCount = 0f;
    /// <summary>
    /// Starts at 1 rather than 0, so the frequency getters never divide by zero, and with no
    /// actions every frequency is 0.
    /// </summary>
    private float totalActions = 1f;

    private float elapsedTime = 0f;

    public event Action<ITelvivanCharacter, PlayerActionType> OnAnyAction;

    public enum PlayerActionType
    {
        Jump,
        Crouch,
        Nod,
        StartedEmoting,
        StoppedEmoting,
    }

    public PlayerActionTracker(ITelvivanCharacter character, float timeWindow)
    {
        this.character = character;
        this.timeWindow = timeWindow;
    }

    public void Update(float deltaTime)
    {
        elapsedTime += deltaTime;

        if (elapsedTime >= timeWindow)
        {
            // Also zeroes elapsedTime, so any time past the window is dropped rather than carried
            // into the next window.
            ResetCounts();
        }
    }

    public void RecordJump()
    {
        jumpCount += 1f;
        totalActions += 1f;
        OnAnyAction?.Invoke(character, PlayerActionType.Jump);
    }

    public void RecordCrouch()
    {
        crouchCount += 1f;
        totalActions += 1f;
        OnAnyAction?.Invoke(character, PlayerActionType.Crouch);
    }

    public void RecordNod()
    {
        nodCount += 1f;
        totalActions += 1f;
        OnAnyAction?.Invoke(character, PlayerActionType.Nod);
    }

    /// <summary>
    /// Emote start and end raise the event but are not counted, so they leave the frequencies
    /// unchanged.
    /// </summary>
    public void RecordEmoteStart()
    {
        OnAnyAction?.Invoke(character, PlayerActionType.StartedEmoting);
    }

    public void RecordEmoteEnd()
    {
        OnAnyAction?.Invoke(character, PlayerActionType.StoppedEmoting);
    }

    public float GetJumpFrequency()
    {
        // Share of counted actions, with the extra 1 in the denominator: after 2 jumps and 1
        // crouch, totalActions is 4, so this returns 0.5.
        return jumpCount / totalActions;
    }

    public float GetCrouchFrequency()
    {
        return crouchCount / totalActions;
    }

    public float GetNodFrequency()
    {
        return nodCount / totalActions;
    }

    private void ResetCounts()
    {
        jumpCount = 0f;
        crouchCount = 0f;
        nodCount = 0f;
        totalActions = 1f;
        elapsedTime = 0f;
    }
}
