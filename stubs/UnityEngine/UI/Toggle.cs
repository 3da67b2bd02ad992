// Stand-in for UnityEngine.UI.Toggle: an on/off value with a change event.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        /// <summary>
        /// Unlike Unity's Toggle, this stub has no toggle group handling and no graphic update.
        /// </summary>
        private void Set(bool value, bool notify)
        {
            if (on == value)
            {
                return;
            }
            on = value;
            if (notify)
            {
                onValueChanged.Invoke(on);
            }
        }
    }
}
