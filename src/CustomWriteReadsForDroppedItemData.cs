/*
 * Mirror NetworkWriter and NetworkReader extensions that serialize DroppedItemData as a 4-byte
 * index followed by the two ItemData bytes; each reader must consume fields in the same order its
 * writer wrote them.
 */
using Mirror;

public static class CustomWriteReadsForDroppedItemData
{
    public static void WriteDroppedItemData(this NetworkWriter writer, DroppedItemData value)
	{
		writer.WriteInt(value.uniqueIndex);
		WriteItemData(writer, value.itemData);
	}

	public static DroppedItemData ReadDroppedItemData(this NetworkReader reader)
	{
		int uniqueIndex = reader.ReadInt();
		ItemData itemData = reader.ReadItemData();

		return new DroppedItemData(uniqueIndex, itemData);
	}

	public static void WriteItemData(this NetworkWriter writer, ItemData value)
	{
		writer.WriteByte(value.itemIndex);
		writer.WriteByte(value.data);
	}

	public static ItemData ReadItemData(this NetworkReader reader)
	{
		// C# evaluates arguments left to right, so the first byte goes to the first parameter,
		// matching the itemIndex-then-data write order.
		return new ItemData(reader.ReadByte(), reader.ReadByte());
	}

	public static void WriteItemDataNullable(this NetworkWriter writer, ItemData? value)
	{
		if (value == null)
		{
			writer.WriteByte(0);
			return;
		}
		else
		{
			writer.WriteByte(1);
			WriteItemData(writer, ((ItemData)value));
		}
	}

	public static ItemData? ReadItemDataNullable(this NetworkReader reader)
	{
		// Only a flag of 1 reads item bytes; any other flag gives null.
		if (reader.ReadByte() == 1)
		{
			return reader.ReadItemData();
		}
		else
		{
			return null;
		}
	}
}
