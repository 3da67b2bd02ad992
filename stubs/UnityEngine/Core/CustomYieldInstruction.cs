// Stand-in for UnityEngine.CustomYieldInstruction and its engine kinds (WaitUntil, WaitWhile, WaitForSecondsRealtime).
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>A wait that lasts while keepWaiting is true; checked once a frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    /// <summary>Waits the given seconds of unscaled time, counted from the first check.</summary>
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        double until = -1d;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0d)
                {
                    until = Time.realtimeSinceStartupAsDouble + seconds;
                }
                return Time.realtimeSinceStartupAsDouble < until;
            }
        }
    }
}
