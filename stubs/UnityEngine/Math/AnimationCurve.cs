// Stand-in for UnityEngine.AnimationCurve: Hermite interpolation over keys, clamped outside them.
using System;

namespace UnityEngine
{
    public class AnimationCurve
    {
        private readonly Keyframe[] keys;

        /// <summary>Keys are sorted by time.</summary>
        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        /// <summary>A curve with no keys (as a serialized curve left unset) gives 0.</summary>
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe k1 = keys[i];
                if (time > k1.time)
                {
                    continue;
                }
                Keyframe k0 = keys[i - 1];
                if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                {
                    return k0.value;
                }
                float dt = k1.time - k0.time;
                float s = (time - k0.time) / dt;
                float s2 = s * s;
                float s3 = s2 * s;
                return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                    + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
            }
            // Past the last key this always clamps, and before the first key it does the same.
            // Unity's AnimationCurve can instead loop or ping-pong through its preWrapMode and
            // postWrapMode, which this stub does not have.
            return keys[keys.Length - 1].value;
        }
    }
}
