// Stand-in for UnityEngine.EventSystems.IPointerExitHandler: receives pointer exit events.
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
