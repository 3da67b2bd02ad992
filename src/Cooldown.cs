using UnityEngine;

/// <summary>
/// A timer over game time (Time.time): in cooldown until the set number of seconds has passed.
/// A new Cooldown is not in cooldown.
/// </summary>
public class Cooldown
{
    private float endTime = float.NegativeInfinity;

    /// <summary>Starts the cooldown for the given seconds; 0 ends it at once.</summary>
    public void SetCooldown(float seconds)
    {
        endTime = Time.time + seconds;
    }

    public bool InCooldown()
    {
        return Time.time < endTime;
    }
}
