// Stand-in hooks for the DOTween stand-in: what the engine driver (UnityEngine.Driver) calls to reset the world and to run a frame.
using System.Collections.Generic;

namespace DG.Tweening
{
    internal static class StandIn
    {
        /// <summary>The live tweens, oldest first.</summary>
        internal static readonly List<Tweener> Tweens = new List<Tweener>();

        /// <summary>Called by UnityEngine.Driver.Reset: forget all state (a fresh world for the next test).</summary>
        internal static void Reset()
        {
            Tweens.Clear();
        }

        /// <summary>Called by UnityEngine.Driver once per frame, after Update: advances every live tween by the frame's time.</summary>
        internal static void Frame()
        {
            float dt = UnityEngine.Time.deltaTime;
            foreach (var tween in Tweens.ToArray())
            {
                if (tween.Target == null)
                {
                    tween.Killed = true;
                }
                if (!tween.Killed)
                {
                    tween.Step(dt);
                }
            }
            Tweens.RemoveAll(tween => tween.Killed);
        }

        /// <summary>Kills (after completing, if asked) every live tween of the target; gives how many there were.</summary>
        internal static int KillAll(UnityEngine.Object target, bool complete)
        {
            int count = 0;
            foreach (var tween in Tweens.ToArray())
            {
                if (!tween.Killed && ReferenceEquals(tween.Target, target))
                {
                    if (complete)
                    {
                        tween.Complete();
                    }
                    tween.Killed = true;
                    count++;
                }
            }
            Tweens.RemoveAll(tween => tween.Killed);
            return count;
        }
    }
}
