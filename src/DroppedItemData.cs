/// <summary>
/// Immutable record pairing an ItemData value with an integer uniqueIndex.
/// </summary>
public class DroppedItemData
{
    public readonly int uniqueIndex;
    public readonly ItemData itemData;
    

    public DroppedItemData(int uniqueIndex, in ItemData itemData)
    {
        this.itemData = itemData;
        this.uniqueIndex = uniqueIndex;
    }
}
