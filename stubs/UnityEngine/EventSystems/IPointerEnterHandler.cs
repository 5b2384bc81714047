// Stand-in for UnityEngine.EventSystems.IPointerEnterHandler: receives a pointer enter sent by the host.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
