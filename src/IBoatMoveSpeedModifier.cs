/// <summary>
/// Exposes a single float Addition used for boat move speed adjustment.
/// </summary>
public interface IBoatMoveSpeedModifier
{
    float Addition { get; }
}
