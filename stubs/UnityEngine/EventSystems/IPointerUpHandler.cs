// Stand-in for UnityEngine.EventSystems.IPointerUpHandler: receives a pointer up sent by the host.
namespace UnityEngine.EventSystems
{
    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
