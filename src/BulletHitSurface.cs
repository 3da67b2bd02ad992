/// <summary>
/// Kinds of surface a bullet hit can report, General being zero.
/// </summary>
public enum BulletHitSurface
{
    General,
    Flesh,
    Glass
}
