// Stand-in for UnityEngine.EventSystems.IPointerDownHandler: receives a pointer down sent by the host.
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
