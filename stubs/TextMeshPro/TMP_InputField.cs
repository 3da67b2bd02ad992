// Stand-in for TMPro.TMP_InputField: an editable text field.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = "";

        /// <summary>True once the field was activated for typing.</summary>
        public bool isFocused { get; private set; }

        public void ActivateInputField()
        {
            isFocused = true;
        }
    }
}
