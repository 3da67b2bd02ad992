// Stand-in for Mirror.NetworkReader and Mirror.Reader<T>: reads a byte segment front to back, and the read slot of each type.
using System;
using System.IO;
using UnityEngine;

namespace Mirror
{
    /// <summary>A binary reader; the typed reads are the extension methods in NetworkReaderExtensions.</summary>
    public class NetworkReader
    {
        readonly ArraySegment<byte> buffer;
        int position;

        public NetworkReader(ArraySegment<byte> segment)
        {
            buffer = segment;
        }

        /// <summary>The bytes not read yet.</summary>
        public int Remaining => buffer.Count - position;

        /// <summary>Takes the next size bytes; reading past the end throws, as in Mirror.</summary>
        internal ArraySegment<byte> Take(int size)
        {
            if (size < 0 || size > Remaining)
            {
                throw new EndOfStreamException($"NetworkReader: cannot read {size} bytes, {Remaining} of {buffer.Count} left");
            }
            ArraySegment<byte> segment = buffer.Slice(position, size);
            position += size;
            return segment;
        }

        /// <summary>Reads a T with Reader&lt;T&gt;.read; a type without a reader is an error, as in Mirror.</summary>
        public T Read<T>()
        {
            Func<NetworkReader, T> read = Reader<T>.read;
            if (read == null)
            {
                Debug.LogError($"No reader found for {typeof(T)}. Use a type supported by Mirror or define a custom reader extension for {typeof(T)}.");
                return default;
            }
            return read(this);
        }
    }

    /// <summary>The reader of T, filled by src/Mirror/GeneratedNetworkCode.cs.</summary>
    public static class Reader<T>
    {
        public static Func<NetworkReader, T> read;
    }
}
