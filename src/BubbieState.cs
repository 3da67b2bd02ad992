/// <summary>
/// Lists Bubbie states; Unset, the last member, has value five.
/// </summary>
public enum BubbieState
{
    Idle,
    Sucking,
    Stunned,
    Diving,
    SendEveryoneFlyingAndEatMidair,
    Unset
}
