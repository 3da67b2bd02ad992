// Stand-in for Mirror.NetworkWriterPool and Mirror.NetworkWriterPooled: writers taken and given back for reuse.
using System.Collections.Generic;

namespace Mirror
{
    public class NetworkWriterPooled : NetworkWriter
    {
    }

    public static class NetworkWriterPool
    {
        static readonly Stack<NetworkWriterPooled> pool = new Stack<NetworkWriterPooled>();

        /// <summary>An empty writer.</summary>
        public static NetworkWriterPooled Get()
        {
            NetworkWriterPooled writer = pool.Count > 0 ? pool.Pop() : new NetworkWriterPooled();
            writer.Reset();
            return writer;
        }

        public static void Return(NetworkWriterPooled writer) => pool.Push(writer);
    }
}
