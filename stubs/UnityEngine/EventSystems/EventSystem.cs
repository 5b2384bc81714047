// Stand-in for UnityEngine.EventSystems.EventSystem: the enabled one is current; the pointer is over UI only when the host says so.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static bool pointerOverUI;

        public static EventSystem current { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        protected override void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
            base.OnDisable();
        }

        public bool IsPointerOverGameObject()
        {
            return pointerOverUI;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return pointerOverUI;
        }
    }
}
