/// <summary>
/// Kinds of explosion, with Generic as the default zero value.
/// </summary>
public enum ExplosionType
{
    Generic,
    Mine,
    Cannonball,
    HotPotato
}
