// Stand-in for UnityEngine.UIElements.VisualElement: the UI Toolkit namespace src imports (no member of it is used).
namespace UnityEngine.UIElements
{
    public class VisualElement
    {
    }
}
