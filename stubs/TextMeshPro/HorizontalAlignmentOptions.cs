// Stand-in for TMPro.HorizontalAlignmentOptions: horizontal text alignment (TextMeshPro's values).
namespace TMPro
{
    public enum HorizontalAlignmentOptions
    {
        Left = 0x1,
        Center = 0x2,
    }
}
