// Stand-in for DG.Tweening.Ease: the easing curves a tween runs on (the ones src names, and OutQuad, DOTween's default).
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        OutCubic,
        InOutCubic,
        OutExpo,
        OutBack,
    }

    internal static class EaseFunctions
    {
        /// <summary>Maps the elapsed part of a tween (0..1) to its eased progress (0 at the start, 1 at the end).</summary>
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return t * (2f - t);
                case Ease.OutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(2f - 2f * t, 3) / 2f;
                case Ease.OutExpo:
                    return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10f * t);
                case Ease.OutBack:
                    const float s = 1.70158f;
                    float u = t - 1f;
                    return u * u * ((s + 1f) * u + s) + 1f;
                default:
                    return t;
            }
        }
    }
}
