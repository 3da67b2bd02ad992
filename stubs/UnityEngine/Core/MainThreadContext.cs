// Stand-in engine internals: Unity's main-thread SynchronizationContext, so that an awaiting async method goes on inside the player loop.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue((d, state));
            }
        }

        /// <summary>Runs what was posted before this frame's turn; what those post runs on the next frame.</summary>
        internal void Run()
        {
            int count;
            lock (queue)
            {
                count = queue.Count;
            }
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback callback, object state) item;
                lock (queue)
                {
                    item = queue.Dequeue();
                }
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }
    }
}
