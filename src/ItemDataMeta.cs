/// <summary>
/// Values for the data byte of <see cref="ItemData"/>.
/// </summary>
public static class ItemDataMeta
{
    /// <summary>The data a spawned item gets when nothing else is asked for.</summary>
    public const byte DefaultProperties = 0;
}
