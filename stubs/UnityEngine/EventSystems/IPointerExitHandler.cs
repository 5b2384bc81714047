// Stand-in for UnityEngine.EventSystems.IPointerExitHandler: receives a pointer exit sent by the host.
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
