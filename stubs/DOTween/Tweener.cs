// Stand-in for DG.Tweening.Tweener: one value animated over engine time toward an end value, with delay, ease and completion callback.
using System;

namespace DG.Tweening
{
    public class Tweener
    {
        /// <summary>The object the tween animates (a destroyed target kills the tween).</summary>
        internal readonly UnityEngine.Object Target;
        internal bool Killed;

        private readonly float duration;
        private readonly Func<Action<float>> startup;
        private Action<float> apply;
        private float delay;
        private float position;
        private bool paused;
        private Ease ease = Ease.OutQuad;
        private Action onComplete;

        /// <summary>startup runs when the tween starts (after its delay): it reads the start value and gives the setter for a progress 0..1.</summary>
        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> startup)
        {
            Target = target;
            this.duration = duration;
            this.startup = startup;
            StandIn.Tweens.Add(this);
        }

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tweener SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        public Tweener OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>Puts the target back to the start value and pauses the tween.</summary>
        public void Rewind(bool includeDelay = true)
        {
            position = includeDelay ? 0f : delay;
            paused = true;
            apply?.Invoke(0f);
        }

        /// <summary>Advances by dt seconds; at the end the completion callback runs and the tween is killed (unless the callback rewound it).</summary>
        internal void Step(float dt)
        {
            if (paused)
            {
                return;
            }
            position += dt;
            if (position < delay)
            {
                return;
            }
            float t = duration > 0f ? Math.Min((position - delay) / duration, 1f) : 1f;
            Goto(t);
        }

        /// <summary>Jumps to the end and completes.</summary>
        internal void Complete()
        {
            Goto(1f);
        }

        private void Goto(float t)
        {
            apply ??= startup();
            apply(EaseFunctions.Evaluate(ease, t));
            if (t < 1f)
            {
                return;
            }
            onComplete?.Invoke();
            if (!paused)
            {
                Killed = true;
            }
        }
    }
}
