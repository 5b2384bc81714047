// Stand-in for UnityEngine.AnimationEvent: a named call, with one parameter, that a playing clip sends at its time.
using System.Reflection;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;

        // Sends the call to the owner's components with the parameter that the receiving method takes.
        internal void SendTo(Component owner)
        {
            foreach (var c in owner.GetComponents<Component>())
            {
                foreach (var m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var p = m.GetParameters();
                    if (m.Name != functionName || p.Length > 1)
                    {
                        continue;
                    }
                    owner.SendMessage(functionName, p.Length == 0 ? null : Argument(p[0].ParameterType));
                    return;
                }
            }
        }

        private object Argument(System.Type type)
        {
            if (type == typeof(float)) return floatParameter;
            if (type == typeof(int)) return intParameter;
            if (type == typeof(string)) return stringParameter;
            if (type == typeof(AnimationEvent)) return this;
            return objectReferenceParameter;
        }
    }
}
