// Stand-in for TMPro.TMP_Dropdown: a list of options with the chosen index, a change event and a caption showing the choice.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> optionList = new List<OptionData>();
        private int index;

        public TMP_Text captionText { get; set; }
        public TMP_Text itemText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options
        {
            get => optionList;
            set
            {
                optionList = value;
                RefreshShownValue();
            }
        }

        public int value
        {
            get => index;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        /// <summary>Shows the chosen option's text on the caption.</summary>
        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                // An index past the end of the list shows an empty caption in this stub, where
                // TextMeshPro clamps to the last option: index 2 after the options shrink to two
                // gives "" rather than the second option's text.
                captionText.text = index < optionList.Count ? optionList[index].text : "";
            }
        }

        private void Set(int input, bool notify)
        {
            int next = Mathf.Clamp(input, 0, Mathf.Max(optionList.Count - 1, 0));
            if (next == index)
            {
                return;
            }
            index = next;
            RefreshShownValue();
            if (notify)
            {
                onValueChanged.Invoke(index);
            }
        }
    }
}
