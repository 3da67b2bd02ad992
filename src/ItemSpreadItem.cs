/*
 * Serializable pairing of an item kind with one byte of extra data.
 */
using System;

[Serializable]
public struct ItemSpreadItem
{
    public AllItems item;

    public byte data;
}
