/// <summary>
/// Kinds of projectile, numbered from zero with BOTTLE first.
/// </summary>
public enum ProjectileType
{
    BOTTLE,
    SNOWBALL,
    CANNONBALL,
    CHEESE,
    CUPCAKE,
    FLARE,
    SEVOR
}
