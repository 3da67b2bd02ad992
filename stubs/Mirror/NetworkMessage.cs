// Stand-in for Mirror.NetworkMessage and Mirror's message packing: a message travels as a 2-byte id, then its Writer<T> bytes.
namespace Mirror
{
    public interface NetworkMessage
    {
    }

    internal static class NetworkMessages
    {
        /// <summary>Mirror's stable string hash (FNV-1a) cut to 16 bits: message ids and Rpc function hashes.</summary>
        internal static ushort Hash(string text)
        {
            uint hash = 0x811c9dc5;
            foreach (char c in text)
            {
                hash = (hash ^ (byte)c) * 0x1000193;
            }
            return (ushort)hash;
        }

        /// <summary>The id of a message type: the hash of its full name.</summary>
        internal static ushort Id<T>() => Hash(typeof(T).FullName);

        internal static byte[] Pack<T>(T message) where T : struct, NetworkMessage
        {
            NetworkWriterPooled writer = NetworkWriterPool.Get();
            writer.WriteUShort(Id<T>());
            writer.Write(message);
            byte[] bytes = writer.ToArray();
            NetworkWriterPool.Return(writer);
            return bytes;
        }
    }
}
