// Stand-in for Mirror.NetworkWriter and Mirror.Writer<T>: a growing byte buffer, and the write slot of each type.
using System;
using UnityEngine;

namespace Mirror
{
    /// <summary>A binary writer; the typed writes are the extension methods in NetworkWriterExtensions.</summary>
    public class NetworkWriter
    {
        byte[] buffer = new byte[1500];
        int position;

        /// <summary>Reserves the next size bytes and returns them to be filled.</summary>
        internal Span<byte> Take(int size)
        {
            if (position + size > buffer.Length)
            {
                Array.Resize(ref buffer, Math.Max(buffer.Length * 2, position + size));
            }
            Span<byte> span = buffer.AsSpan(position, size);
            position += size;
            return span;
        }

        internal void Reset() => position = 0;

        public byte[] ToArray() => buffer.AsSpan(0, position).ToArray();

        public ArraySegment<byte> ToArraySegment() => new ArraySegment<byte>(buffer, 0, position);

        /// <summary>Writes value with Writer&lt;T&gt;.write; a type without a writer is an error, as in Mirror.</summary>
        public void Write<T>(T value)
        {
            Action<NetworkWriter, T> write = Writer<T>.write;
            if (write == null)
            {
                Debug.LogError($"No writer found for {typeof(T)}. Use a type supported by Mirror or define a custom writer extension for {typeof(T)}.");
                return;
            }
            write(this, value);
        }
    }

    /// <summary>The writer of T, filled by src/Mirror/GeneratedNetworkCode.cs.</summary>
    public static class Writer<T>
    {
        public static Action<NetworkWriter, T> write;
    }
}
