/// <summary>
/// Provides a speed multiplier and a flag saying whether jumping is blocked.
/// </summary>
public interface IPlayerSlower
{
    float SpeedMultiplier
    {
        get;
    }

    bool PreventJumping
    {
        get;
    }
}
