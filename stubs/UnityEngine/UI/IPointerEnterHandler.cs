// Stand-in for UnityEngine.EventSystems.IPointerEnterHandler: receives pointer enter events.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
