// Stand-in for UnityEngine.JsonUtility: JSON to and from an object's serialized fields; also holds the serializer's field rule and defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
        static readonly Dictionary<Type, bool> referenceFieldCache = new Dictionary<Type, bool>();
        static readonly Dictionary<(string, Type), Type> typeCache = new Dictionary<(string, Type), Type>();

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null)
            {
                return "";
            }
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
            {
                Write(writer, obj, obj.GetType(), 0);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            // A ScriptableObject type is created and filled here; Unity's FromJson refuses types
            // derived from UnityEngine.Object, which must be filled with FromJsonOverwrite on an
            // existing instance instead.
            var obj = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Create(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                Fill(objectToOverwrite, doc.RootElement);
            }
        }

        static void Fill(object target, JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (e.TryGetProperty(f.Name, out JsonElement value))
                {
                    f.SetValue(target, Read(value, f.FieldType, f.GetValue(target)));
                }
            }
            if (target is ISerializationCallbackReceiver receiver)
            {
                receiver.OnAfterDeserialize();
            }
        }

        static object Read(JsonElement e, Type t, object existing)
        {
            var kind = e.ValueKind;
            if (kind == JsonValueKind.Null)
            {
                return t.IsValueType ? existing ?? Create(t) : null;
            }
            if (t == typeof(string))
            {
                return kind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (t == typeof(bool))
            {
                return kind == JsonValueKind.True || (kind == JsonValueKind.Number && e.GetDouble() != 0);
            }
            if (t.IsEnum)
            {
                return kind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
            }
            if (t.IsPrimitive)
            {
                object number = t == typeof(float) || t == typeof(double) ? e.GetDouble() : e.GetDecimal();
                return Convert.ChangeType(number, t, CultureInfo.InvariantCulture);
            }
            if (t.IsArray || IsList(t))
            {
                if (kind != JsonValueKind.Array)
                {
                    return existing;
                }
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var item in e.EnumerateArray())
                {
                    items.Add(Read(item, element, null));
                }
                IList result = t.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    if (t.IsArray)
                    {
                        result[i] = items[i];
                    }
                    else
                    {
                        result.Add(items[i]);
                    }
                }
                return result;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                bool isAsset = typeof(ScriptableObject).IsAssignableFrom(t);
                if (isAsset && kind == JsonValueKind.Object)
                {
                    // A nested ScriptableObject is read inline as a new instance, its class taken
                    // from a "$type" short name when one matches and otherwise from the field's
                    // type; Unity's JsonUtility has no such inline or polymorphic form.
                    var type = e.TryGetProperty("$type", out JsonElement typeName) ? FindType(typeName.GetString(), t) ?? t : t;
                    if (type.IsAbstract)
                    {
                        return existing;
                    }
                    var so = (ScriptableObject)Activator.CreateInstance(type, true);
                    ApplyDefaults(so);
                    Fill(so, e);
                    ScriptableObject.Loaded(so);
                    return so;
                }
                bool byPath = isAsset || t == typeof(Object) || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
                if (byPath)
                {
                    // Other engine objects are looked up with Resources.Load from a path string,
                    // and any other JSON keeps the field's current value; Unity instead matches
                    // such references by instance ID.
                    return kind == JsonValueKind.String ? Resources.Load(e.GetString(), t) : existing;
                }
                if (t.IsAbstract)
                {
                    return existing;
                }
                var art = (Object)Activator.CreateInstance(t);
                if (kind == JsonValueKind.String)
                {
                    art.name = e.GetString();
                }
                return art;
            }
            if (t.IsValueType || IsSerializableClass(t))
            {
                if (kind != JsonValueKind.Object)
                {
                    return existing;
                }
                var obj = existing ?? Create(t);
                Fill(obj, e);
                return obj;
            }
            return existing;
        }

        static void Write(Utf8JsonWriter w, object v, Type declared, int depth)
        {
            switch (v)
            {
                case null:
                    if (declared == typeof(string))
                    {
                        w.WriteStringValue("");
                    }
                    else
                    {
                        w.WriteNullValue();
                    }
                    return;
                case string s:
                    w.WriteStringValue(s);
                    return;
                case bool b:
                    w.WriteBooleanValue(b);
                    return;
                case Enum _:
                    w.WriteNumberValue(Convert.ToInt64(v));
                    return;
                case float f:
                    w.WriteNumberValue(f);
                    return;
                case double d:
                    w.WriteNumberValue(d);
                    return;
                case ulong u:
                    w.WriteNumberValue(u);
                    return;
            }
            var type = v.GetType();
            if (type.IsPrimitive)
            {
                w.WriteNumberValue(Convert.ToInt64(v));
                return;
            }
            if (v is IList list)
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                foreach (var item in list)
                {
                    Write(w, item, element, depth + 1);
                }
                w.WriteEndArray();
                return;
            }
            if (depth > 10)
            {
                w.WriteNullValue();
                return;
            }
            // A nested engine object other than a ScriptableObject is written as its name string;
            // Unity writes an instance ID for such references.
            if (v is Object o && depth > 0 && !(v is ScriptableObject))
            {
                w.WriteStringValue(o.name);
                return;
            }
            if (v is ISerializationCallbackReceiver receiver)
            {
                receiver.OnBeforeSerialize();
            }
            w.WriteStartObject();
            if (v is ScriptableObject && type != declared)
            {
                w.WriteString("$type", type.Name);
            }
            foreach (var field in SerializedFields(type))
            {
                if (Supported(field.FieldType))
                {
                    w.WritePropertyName(field.Name);
                    Write(w, field.GetValue(v), field.FieldType, depth + 1);
                }
            }
            w.WriteEndObject();
        }

        static bool Supported(Type t)
        {
            if (t.IsArray)
            {
                return Supported(t.GetElementType());
            }
            if (IsList(t))
            {
                return Supported(t.GetGenericArguments()[0]);
            }
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsSerializableClass(t);
        }

        // The serializer's rule: instance fields that are public or [SerializeField], not [NonSerialized], not readonly; base class fields first.
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            if (!fieldCache.TryGetValue(type, out List<FieldInfo> fields))
            {
                fields = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    var level = new List<FieldInfo>();
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly)
                        {
                            level.Add(f);
                        }
                    }
                    fields.InsertRange(0, level);
                }
                fieldCache[type] = fields;
            }
            return fields;
        }

        // What the engine's serializer gives a freshly made object: empty arrays, lists and strings, and new [Serializable] class values.
        internal static void ApplyDefaults(object obj)
        {
            ApplyDefaults(obj, new HashSet<Type> { obj.GetType() });
        }

        static void ApplyDefaults(object obj, HashSet<Type> open)
        {
            foreach (var f in SerializedFields(obj.GetType()))
            {
                var t = f.FieldType;
                var value = f.GetValue(obj);
                if (t.IsValueType)
                {
                    if (!t.IsPrimitive && !t.IsEnum && HasReferenceFields(t) && open.Add(t))
                    {
                        ApplyDefaults(value, open);
                        open.Remove(t);
                        f.SetValue(obj, value);
                    }
                    continue;
                }
                if (value != null)
                {
                    continue;
                }
                if (t == typeof(string))
                {
                    value = "";
                }
                else if (t.IsArray)
                {
                    value = Array.CreateInstance(t.GetElementType(), 0);
                }
                else if (IsList(t))
                {
                    value = Activator.CreateInstance(t);
                }
                else if (t == typeof(AnimationCurve))
                {
                    value = new AnimationCurve();
                }
                else if (IsSerializableClass(t) && open.Add(t))
                {
                    value = New(t);
                    ApplyDefaults(value, open);
                    open.Remove(t);
                }
                if (value != null)
                {
                    f.SetValue(obj, value);
                }
            }
        }

        static object Create(Type t)
        {
            var obj = New(t);
            ApplyDefaults(obj);
            return obj;
        }

        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.IsArray && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && !(t.Namespace ?? "").StartsWith("System");
        }

        internal static bool HasReferenceFields(Type t)
        {
            if (!referenceFieldCache.TryGetValue(t, out bool has))
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var ft = f.FieldType;
                    has |= !ft.IsValueType || (!ft.IsPrimitive && !ft.IsEnum && ft != t && HasReferenceFields(ft));
                }
                referenceFieldCache[t] = has;
            }
            return has;
        }

        // A class by its short name in any loaded assembly (for Resources file names and "$type").
        internal static Type FindType(string name, Type baseType)
        {
            if (typeCache.TryGetValue((name, baseType), out Type found))
            {
                return found;
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types;
                }
                foreach (var t in types)
                {
                    if (t != null && t.Name == name && !t.IsAbstract && baseType.IsAssignableFrom(t))
                    {
                        typeCache[(name, baseType)] = t;
                        return t;
                    }
                }
            }
            return null;
        }
    }
}
