/// <summary>
/// Lists enemy kinds, numbered from zero in declaration order.
/// </summary>
public enum Enemies
{
    ManSlender,
    FriendlySkinwalker,
    Dexter,
    Osmis,
    Giant,
    NaberMudur,
    Zoomie
}
