// Stand-in for UnityEngine.UI.Slider: a value kept within its range, with a change event.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Value, range and whole-number changes all go through Set, which clamps, rounds when whole,
    /// and raises onValueChanged only on a real change with notify.
    /// </summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float current;
        private float min;
        private float max = 1f;
        private bool whole;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => current;
            set => Set(value, true);
        }

        public float minValue
        {
            get => min;
            set
            {
                min = value;
                Set(current, true);
            }
        }

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                Set(current, true);
            }
        }

        public bool wholeNumbers
        {
            get => whole;
            set
            {
                whole = value;
                Set(current, true);
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool notify)
        {
            float next = Mathf.Clamp(input, min, max);
            if (whole)
            {
                next = System.MathF.Round(next);
            }
            if (next == current)
            {
                return;
            }
            current = next;
            if (notify)
            {
                onValueChanged.Invoke(current);
            }
        }
    }
}
