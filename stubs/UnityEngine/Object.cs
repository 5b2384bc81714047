// Stand-in for UnityEngine.Object: identity, destroyed-is-null equality, Destroy, Instantiate (deep hierarchy copy), FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public HideFlags hideFlags { get; set; }

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            EngineHost.Destroy(obj, t);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            // allowDestroyingAssets is ignored here, so anything is destroyed, whereas Unity
            // refuses to destroy an asset unless that argument is true.
            EngineHost.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // Any object is marked here, whether child or root, whereas Unity applies
            // DontDestroyOnLoad only to root GameObjects and warns about others.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if ((object)go != null)
            {
                go.keptOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in EngineHost.objects)
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                // Only components are tested against T, so FindObjectsOfType<GameObject>() finds
                // nothing here, whereas Unity returns the active GameObjects.
                foreach (var c in go.components)
                {
                    if (c is T t && !c.destroyed)
                    {
                        found.Add(t);
                    }
                }
            }
            return found.ToArray();
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, false, default, default);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false, default, default);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, default, default);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, true, position, rotation);
        }

        static Object Clone(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)source == null)
            {
                // The copy here is shallow, so arrays, lists and class instances stay shared with
                // the original, whereas Unity's Instantiate copies the serialized fields.
                var copy = (Object)original.MemberwiseClone();
                copy.instanceId = ++nextId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var clone = CloneTree(source, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, pair.Value, map);
                }
            }
            clone.name = source.name + "(Clone)";
            var t = clone.transform;
            if ((object)parent == null && !setPose)
            {
                t.localPosition = source.transform.position;
                t.localRotation = source.transform.rotation;
            }
            if ((object)parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            if (setPose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            Register(clone);
            EngineHost.RefreshTree(clone);
            return map[original] as Object;
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject();
            clone.name = source.name;
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.hideFlags = source.hideFlags;
            clone.activeSelfField = source.activeSelfField;
            map[source] = clone;
            foreach (var c in source.components)
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = clone;
                clone.components.Add(n);
                map[c] = n;
                if (c is Behaviour b)
                {
                    ((Behaviour)n).enabledField = b.enabledField;
                }
            }
            var from = source.transform;
            var to = clone.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            foreach (var child in from.children)
            {
                var cc = CloneTree(child.gameObject, map).transform;
                cc.parentTransform = to;
                to.children.Add(cc);
            }
            return clone;
        }

        static void Register(GameObject go)
        {
            EngineHost.objects.Add(go);
            go.inScene = true;
            foreach (var child in go.transform.children)
            {
                Register(child.gameObject);
            }
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                // Every instance field is copied here, private and [NonSerialized] ones included,
                // whereas Unity's Instantiate copies only serialized fields.
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (CopyValue(f.GetValue(from), map, out object value))
                    {
                        f.SetValue(to, value);
                    }
                }
            }
        }

        // False means "not something the serializer would copy": the copy keeps what its constructor gave it.
        static bool CopyValue(object v, Dictionary<object, object> map, out object result)
        {
            result = v;
            if (v is Delegate)
            {
                return false;
            }
            if (v == null || v is string)
            {
                return true;
            }
            if (v is Object o)
            {
                if (map.TryGetValue(o, out object mapped))
                {
                    result = mapped;
                }
                return true;
            }
            var type = v.GetType();
            if (type.IsValueType)
            {
                // Any struct is copied here, whether marked [Serializable] or not, whereas Unity
                // leaves a non-serializable struct field as the new instance was constructed.
                if (!type.IsPrimitive && !type.IsEnum && JsonUtility.HasReferenceFields(type))
                {
                    result = RuntimeHelpers.GetUninitializedObject(type);
                    CopyFields(v, result, map);
                }
                return true;
            }
            if (v is Array a)
            {
                // A multidimensional array is handed over by reference here, so the clone and the
                // original share it, whereas Unity does not serialize such arrays at all.
                if (a.Rank != 1)
                {
                    return true;
                }
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    CopyValue(a.GetValue(i), map, out object e);
                    na.SetValue(e, i);
                }
                result = na;
                return true;
            }
            if (JsonUtility.IsList(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v)
                {
                    CopyValue(item, map, out object e);
                    list.Add(e);
                }
                result = list;
                return true;
            }
            if (JsonUtility.IsSerializableClass(type))
            {
                // The map keeps one copy per source object, so two fields that share an instance
                // still share one copy here, whereas Unity's serializer gives each field its own
                // copy unless [SerializeReference] is used.
                if (!map.TryGetValue(v, out result))
                {
                    result = JsonUtility.New(type);
                    map[v] = result;
                    CopyFields(v, result, map);
                    (result as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                }
                return true;
            }
            return false;
        }
    }
}
