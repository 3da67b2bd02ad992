/// <summary>
/// Timing constants imported with <c>using static</c>.
/// </summary>
public static class BoxVisual
{
    /// <summary>0.5 / 6 s, about 0.083 s: six steps in half a second.</summary>
    public const float HALF_SECOND_DIVIDED_BY_SIX = 0.5f / 6f;
}
