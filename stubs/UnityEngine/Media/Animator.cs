// Stand-in for UnityEngine.Animator: keeps its float parameters and the state last played per layer; no animation is evaluated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> states = new Dictionary<int, int>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>A stable hash of the name (FNV-1a), the same in every run.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }

        public void SetFloat(int id, float value)
        {
            floats[id] = value;
        }

        /// <summary>Damping is not simulated: the target value is taken at once.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            floats[id] = value;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            states[Mathf.Max(layer, 0)] = stateNameHash;
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            states[Mathf.Max(layer, 0)] = stateHashName;
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            CrossFadeInFixedTime(StringToHash(stateName), fixedTransitionDuration, layer, fixedTimeOffset, normalizedTransitionTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            states.TryGetValue(layerIndex, out int hash);
            return new AnimatorStateInfo(hash);
        }

        /// <summary>Evaluates the animator by hand; there is nothing to evaluate here.</summary>
        public void Update(float deltaTime)
        {
        }
    }
}
