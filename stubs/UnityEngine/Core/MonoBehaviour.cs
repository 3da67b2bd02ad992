// Stand-in for UnityEngine.MonoBehaviour: a script component with coroutines and delayed calls by name.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield; it then goes on in the player loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Engine.coroutines)
            {
                if (c.owner == this && c.routine == routine)
                {
                    c.Stop();
                }
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Stop();
            }
        }

        public void StopAllCoroutines() => Engine.StopCoroutines(this);

        /// <summary>Calls the named method of this script after time seconds.</summary>
        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.InvokeCall(this, methodName, Time.Current + time, -1f));

        /// <summary>Calls the named method after time seconds, then every repeatRate seconds.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.invokes.Add(new Engine.InvokeCall(this, methodName, Time.Current + time, repeatRate));

        /// <summary>Cancels the pending calls of the named method, or all of this script's when no name is given.</summary>
        public void CancelInvoke(string methodName = null) => Engine.invokes.RemoveAll(i => i.target == this && (methodName == null || i.method == methodName));
    }
}
