// Stand-in for UnityEngine.EventSystems.BaseEventData: the base of the data passed to handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }
}
