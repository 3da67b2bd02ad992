// Stand-in for TMPro.TMP_Text: a UI text with its font settings; layout is estimated, no glyphs are drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public HorizontalAlignmentOptions horizontalAlignment { get; set; } = HorizontalAlignmentOptions.Left;
        public VerticalAlignmentOptions verticalAlignment { get; set; } = VerticalAlignmentOptions.Top;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Width of the longest line, taking each character as half the font size wide.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in text.Split('\n'))
                {
                    longest = Mathf.Max(longest, line.Length);
                }
                return longest * fontSize * 0.5f;
            }
        }

        /// <summary>Height of the lines, one font size each.</summary>
        public float preferredHeight => text.Split('\n').Length * fontSize;
    }
}
