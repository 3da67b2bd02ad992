// Stand-in for DOTween's shortcut extensions (DG.Tweening.ShortcutExtensions and its audio/UI modules): tweens started on engine objects.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Each shortcut makes a Tweener whose startup reads the target's current value only when the
    /// tween begins, after any delay, and returns a setter that moves from that captured start
    /// toward the end value by the eased progress from 0 to 1; StandIn.Frame steps these tweens
    /// once per frame.
    /// </summary>
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return To(target, duration, () => target.volume, value => target.volume = value, endValue);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return To(target, duration, () => target.alpha, value => target.alpha = value, endValue);
        }

        public static Tweener DOIntensity(this Light target, float endValue, float duration)
        {
            return To(target, duration, () => target.intensity, value => target.intensity = value, endValue);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => target.position, value => target.position = value, endValue);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => target.localPosition, value => target.localPosition = value, endValue);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return To(target, duration, () => target.localScale, value => target.localScale = value, new Vector3(endValue, endValue, endValue));
        }

        /// <summary>Turns to the end angles, each axis the short way round (DOTween's RotateMode.Fast).</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.rotation.eulerAngles;
                Vector3 change = endValue - start;
                change = new Vector3(ShortWay(change.x), ShortWay(change.y), ShortWay(change.z));
                return p => target.rotation = Quaternion.Euler(start + change * p);
            });
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Quaternion start = target.rotation;
                return p => target.rotation = Quaternion.Slerp(start, endValue, p);
            });
        }

        /// <summary>
        /// Shakes the local position along strength, changing side vibrato times a second, and ends where it started.
        /// The shake runs along strength without random turns (randomness, snapping and randomnessMode are not simulated).
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut, ShakeRandomnessMode randomnessMode)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                float halfCycles = vibrato * duration;
                return p =>
                {
                    float size = (float)Math.Sin(Math.PI * halfCycles * p) * (fadeOut ? 1f - p : 1f);
                    target.localPosition = p >= 1f ? start : start + strength * size;
                };
            });
        }

        /// <summary>Kills the target's tweens where they are; gives how many there were.</summary>
        public static int DOKill(this Component target)
        {
            return StandIn.KillAll(target, false);
        }

        /// <summary>Sends the target's tweens to their end (running their completion callbacks) and kills them.</summary>
        public static int DOComplete(this Component target)
        {
            return StandIn.KillAll(target, true);
        }

        private static Tweener To(UnityEngine.Object target, float duration, Func<float> getter, Action<float> setter, float endValue)
        {
            return new Tweener(target, duration, () =>
            {
                float start = getter();
                return p => setter(start + (endValue - start) * p);
            });
        }

        private static Tweener To(UnityEngine.Object target, float duration, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = getter();
                return p => setter(Vector3.LerpUnclamped(start, endValue, p));
            });
        }

        private static float ShortWay(float angle)
        {
            return angle > 180f ? angle - 360f : angle < -180f ? angle + 360f : angle;
        }
    }
}
