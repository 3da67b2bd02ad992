// Stand-in hooks for the Dissonance stand-in: what the engine driver (UnityEngine.Driver) calls to reset the world and to run a frame.
namespace Dissonance
{
    internal static class StandIn
    {
        /// <summary>Called by UnityEngine.Driver.Reset: forget all state (a fresh world for the next test).</summary>
        internal static void Reset()
        {
            VoiceBroadcastTrigger.ClientBroadcast = null;
            Config.DebugSettings.Reset();
        }

        /// <summary>Called by UnityEngine.Driver once per frame (see Driver for the point in the frame).</summary>
        internal static void Frame()
        {
        }
    }
}
