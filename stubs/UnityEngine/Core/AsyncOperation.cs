// Stand-in for UnityEngine.AsyncOperation: a scene load or unload that completes over frames.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        public float progress { get; internal set; }
    }
}
