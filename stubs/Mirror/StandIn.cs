// Stand-in hooks for the Mirror stand-in: what the engine driver (UnityEngine.Driver) calls to reset the world and to run a frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    internal static class StandIn
    {
        /// <summary>
        /// What crosses the in-process link (messages, connects, disconnects), in the order sent. As in Mirror's host
        /// mode, it is delivered later: at the start of the next frame.
        /// </summary>
        static readonly Queue<Action> pending = new Queue<Action>();

        internal static void Enqueue(Action delivery) => pending.Enqueue(delivery);

        /// <summary>Runs a callback into the game; an exception is logged and the rest goes on, as in Unity and Mirror.</summary>
        internal static void Call(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Called by UnityEngine.Driver.Reset: forget all state (a fresh world for the next test).</summary>
        internal static void Reset()
        {
            pending.Clear();
            NetworkServer.Reset();
            NetworkClient.Reset();
            NetworkManager.singleton = null;
            NetworkManager.networkSceneName = "";
            NetworkManager.loadingSceneAsync = null;
            Transport.active = null;
        }

        /// <summary>Called by UnityEngine.Driver at the start of each frame: delivers what was sent before it.</summary>
        internal static void Frame()
        {
            for (int count = pending.Count; count > 0; count--)
            {
                Call(pending.Dequeue());
            }
        }
    }
}
