// Stand-in for UnityEngine.Coroutine: a running IEnumerator of a MonoBehaviour, resumed by the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The point of the frame at which a waiting coroutine may go on.</summary>
    internal enum WaitPhase
    {
        Update,
        FixedUpdate,
        EndOfFrame
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        /// <summary>The routine and the nested IEnumerators it yielded, innermost on top.</summary>
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitingFor;
        WaitPhase phase;
        int readyFrame;
        double readyTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal void Stop() => done = true;

        internal bool IsReady(WaitPhase now)
        {
            if (now != phase)
            {
                return false;
            }
            switch (waitingFor)
            {
                case Coroutine other:
                    return other.done;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return Time.frameCount >= readyFrame && Time.Reached(readyTime);
            }
        }

        /// <summary>Runs the routine up to its next wait; a nested IEnumerator runs in place, as Unity does.</summary>
        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (yielded is Coroutine other && other.done)
                {
                    continue;
                }
                Wait(yielded);
                return;
            }
        }

        void Wait(object yielded)
        {
            waitingFor = yielded is Coroutine || yielded is AsyncOperation ? yielded : null;
            phase = yielded is WaitForFixedUpdate ? WaitPhase.FixedUpdate : yielded is WaitForEndOfFrame ? WaitPhase.EndOfFrame : WaitPhase.Update;
            readyFrame = phase == WaitPhase.Update ? Time.frameCount + 1 : Time.frameCount;
            readyTime = yielded is WaitForSeconds wait ? Time.Current + wait.seconds : 0d;
        }
    }
}
