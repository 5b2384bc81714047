// Stand-in for UnityEngine.GameObject: a named holder of components with a Transform, active state, layer and tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool inScene;
        internal bool keptOnLoad;

        public int layer;
        public string tag = "Untagged";

        internal GameObject()
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = new Transform();
            t.go = this;
            this.components.Add(t);
            EngineHost.objects.Add(this);
            inScene = true;
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return activeSelfField; }
        }

        public bool activeInHierarchy
        {
            get
            {
                var p = transform.parentTransform;
                return activeSelfField && ((object)p == null || p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value)
            {
                return;
            }
            activeSelfField = value;
            if (inScene)
            {
                EngineHost.RefreshTree(this);
            }
        }

        public bool CompareTag(string tag)
        {
            // Unity reports an error for a tag that is not defined; here any string is simply
            // compared for equality.
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(transform))
                {
                    var replacement = (Transform)Activator.CreateInstance(type, true);
                    replacement.go = this;
                    replacement.TakeOver(transform);
                    components[0] = replacement;
                }
                return transform;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var required in r.types)
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            JsonUtility.ApplyDefaults(c);
            components.Add(c);
            if (inScene)
            {
                EngineHost.RefreshComponent(c);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return Cast<T>(GetComponents(typeof(T)));
        }

        public Component[] GetComponents(Type type)
        {
            return components.FindAll(type.IsInstanceOfType).ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            Collect(type, found, includeInactive, true);
            return found.Count > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            Collect(type, found, includeInactive, false);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            // By default Unity skips components on inactive objects in this search; this loop
            // returns a match from any object up the parent chain, active or not.
            for (var t = transform; (object)t != null; t = t.parentTransform)
            {
                var c = t.gameObject.GetComponent(type);
                if ((object)c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in components.ToArray())
            {
                // Unity's default options log an error when no component has the method; here a
                // missing receiver is silently ignored.
                EngineHost.Send(c, methodName, value);
            }
        }

        // Active state is judged from the searched object down, so a prefab kept under an inactive holder can be searched.
        void Collect(Type type, List<Component> found, bool includeInactive, bool first)
        {
            if (!includeInactive && !activeSelfField)
            {
                return;
            }
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    found.Add(c);
                    if (first)
                    {
                        return;
                    }
                }
            }
            foreach (var child in transform.children)
            {
                child.gameObject.Collect(type, found, includeInactive, first);
                if (first && found.Count > 0)
                {
                    return;
                }
            }
        }

        static T[] Cast<T>(Component[] found)
        {
            var result = new T[found.Length];
            for (int i = 0; i < found.Length; i++)
            {
                result[i] = (T)(object)found[i];
            }
            return result;
        }
    }
}
