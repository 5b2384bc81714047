// Stand-in for UnityEngine.ScriptableObject: a data asset; created with the serializer's defaults, then Awake and OnEnable.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            JsonUtility.ApplyDefaults(so);
            Loaded(so);
            return so;
        }

        internal static void Loaded(ScriptableObject so)
        {
            EngineHost.Call(so, "Awake");
            EngineHost.Call(so, "OnEnable");
        }
    }
}
