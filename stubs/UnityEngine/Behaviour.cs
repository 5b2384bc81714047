// Stand-in for UnityEngine.Behaviour: a component that can be enabled; flips send OnEnable/OnDisable.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value)
                {
                    return;
                }
                enabledField = value;
                if ((object)go != null && go.inScene)
                {
                    EngineHost.RefreshComponent(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledField && (object)go != null && go.activeInHierarchy; }
        }
    }
}
