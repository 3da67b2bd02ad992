/// <summary>
/// Sources of damage, with General as the default zero value.
/// </summary>
public enum DamageType
{
    General,
    Dexter,
    Osmis,
    Bottle,
    Silent,
    Turret,
    Opera,
    Stumped,
    Zoomie,
    Mudur,
    Boxing,
    Explotano,
    Car,
    Boomerang,
    Snowball
}
