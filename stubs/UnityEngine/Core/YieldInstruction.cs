// Stand-in for UnityEngine.YieldInstruction and the engine's waits (WaitForSeconds, WaitForFixedUpdate, WaitForEndOfFrame).
namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Waits the given seconds of game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Waits for the next FixedUpdate step.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>Waits for the end of the frame (after LateUpdate and the frame's destroys).</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
