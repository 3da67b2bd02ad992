/// <summary>
/// Chooses whether a cabinet opens by rotating or by translating.
/// </summary>
public enum CabinetOpenType
{
    Rotate,
    Translate
}
