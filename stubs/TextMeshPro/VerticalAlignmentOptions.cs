// Stand-in for TMPro.VerticalAlignmentOptions: vertical text alignment (TextMeshPro's values).
namespace TMPro
{
    public enum VerticalAlignmentOptions
    {
        Top = 0x100,
        Middle = 0x200,
    }
}
