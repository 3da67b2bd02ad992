/// <summary>
/// Ways a death can play out, with Normal as the zero default.
/// </summary>
public enum DeathType
{
    Normal,
    Decap,
    Explotano,
    Silent
}
