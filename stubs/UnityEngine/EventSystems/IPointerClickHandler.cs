// Stand-in for UnityEngine.EventSystems.IPointerClickHandler: receives a pointer click sent by the host.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
