// Stand-in for UnityEngine.Events.UnityEvent (and its one- and two-argument forms): a list of callbacks invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// There is no inspector here, so the listeners that the start or a test adds stand for the inspector's
    /// (persistent) ones: GetPersistentEventCount counts them and Instantiate copies them, pointed at the clone
    /// when their target is inside the cloned hierarchy.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        internal List<Delegate> calls = new List<Delegate>();

        public int GetPersistentEventCount() => calls.Count;

        protected void AddCall(Delegate call) => calls.Add(call);

        protected void RemoveCall(Delegate call) => calls.Remove(call);

        /// <summary>The callbacks at the moment of the call; one added or removed meanwhile waits for the next Invoke.</summary>
        protected Delegate[] Calls => calls.ToArray();

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (Delegate call in calls)
            {
                copy.calls.Add(call.Target is Object target && map.TryGetValue(target, out Object cloned)
                    ? Delegate.CreateDelegate(call.GetType(), cloned, call.Method)
                    : call);
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);

        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (Delegate call in Calls)
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Calls)
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate call in Calls)
            {
                ((UnityAction<T0, T1>)call)(arg0, arg1);
            }
        }
    }
}
