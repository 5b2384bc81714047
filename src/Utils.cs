using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Small helpers used across the game: maths on floats and rotations, safe list access, transform
/// and component shortcuts, seeded randomness, sound playing and object removal.
/// </summary>
public static class Utils
{
    // Maths

    public static float Abs(this float f)
    {
        return f < 0f ? -f : f;
    }

    public static float Squared(this float f)
    {
        return f * f;
    }

    public static int RoundToInt(this float f)
    {
        return Mathf.RoundToInt(f);
    }

    public static int CeilToInt(this float f)
    {
        return (int)Math.Ceiling(f);
    }

    /// <summary>
    /// Modulo that is never negative: Mod(-1, 3) is 2.
    /// </summary>
    public static int Mod(this int a, int n)
    {
        return ((a % n) + n) % n;
    }

    public static float Mod(float a, float n)
    {
        return a - n * Mathf.Floor(a / n);
    }

    /// <summary>
    /// 1 - f, turning an amount that rises from 0 to 1 into one that falls.
    /// </summary>
    public static float LinearInverse(float f)
    {
        return 1f - f;
    }

    public static float Sign(bool positive)
    {
        return positive ? 1f : -1f;
    }

    public static bool IsAbout(float a, float b, float tolerance)
    {
        return Abs(a - b) <= tolerance;
    }

    public static float InverseLerpUnclamped(float a, float b, float value)
    {
        return a != b ? (value - a) / (b - a) : 0f;
    }

    /// <summary>
    /// a / b, or 0 when b is 0.
    /// </summary>
    public static float SafeRatio0(this float a, float b)
    {
        return b != 0f ? a / b : 0f;
    }

    /// <summary>
    /// a / b, or 1 when b is 0.
    /// </summary>
    public static float SafeRatio1(this float a, float b)
    {
        return b != 0f ? a / b : 1f;
    }

    /// <summary>
    /// Mathf.MoveTowards that never goes above max.
    /// </summary>
    public static float MoveTowards(float current, float target, float maxDelta, float max)
    {
        return Mathf.Min(Mathf.MoveTowards(current, target, maxDelta), max);
    }

    /// <summary>
    /// Moves an amount within 0..1 towards 1 when target is true, by maxSpeed, or towards 0, by
    /// minSpeed; a negative minSpeed falls at maxSpeed.
    /// </summary>
    public static float MoveUnilateralTowards(float current, bool target, float maxSpeed, float minSpeed)
    {
        if (minSpeed < 0f)
        {
            minSpeed = maxSpeed;
        }
        return Mathf.Clamp01(Mathf.MoveTowards(current, target ? 1f : 0f, target ? maxSpeed : minSpeed));
    }

    public static Vector3 ClampMagnitude(this Vector3 v, float maxLength)
    {
        return v.sqrMagnitude > maxLength * maxLength ? v.normalized * maxLength : v;
    }

    public static Vector3 RotateAroundPoint(Vector3 position, Quaternion rotation, Vector3 point)
    {
        return point + rotation * (position - point);
    }

    /// <summary>
    /// The rotation that, applied after from (from * result), gives to.
    /// </summary>
    public static Quaternion RotationBetween(Quaternion from, Quaternion to)
    {
        return Quaternion.Inverse(from) * to;
    }

    /// <summary>
    /// The shortest turn from one rotation to another, in from's local frame, as axis times angle in
    /// degrees.
    /// </summary>
    public static Vector3 TorqueVectorFromToRotation(Quaternion from, Quaternion to)
    {
        Quaternion q = Normalized(RotationBetween(from, to));
        if (q.w < 0f)
        {
            q = new Quaternion(-q.x, -q.y, -q.z, -q.w);
        }
        Vector3 axis = new Vector3(q.x, q.y, q.z);
        float sin = axis.magnitude;
        if (sin < 1e-7f)
        {
            return Vector3.zero;
        }
        return axis / sin * (2f * Mathf.Atan2(sin, q.w) * Mathf.Rad2Deg);
    }

    public static Quaternion Normalized(this Quaternion q)
    {
        float m = Mathf.Sqrt(Quaternion.Dot(q, q));
        return m > 0f ? new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m) : Quaternion.identity;
    }

    public static Vector3 GetTranslation(this Matrix4x4 m)
    {
        return m.MultiplyPoint(Vector3.zero);
    }

    public static Quaternion GetRotation(this Matrix4x4 m)
    {
        Vector3 origin = m.MultiplyPoint(Vector3.zero);
        return Quaternion.LookRotation(m.MultiplyPoint(Vector3.forward) - origin, m.MultiplyPoint(Vector3.up) - origin);
    }

    /// <summary>
    /// The length of each axis; a mirrored matrix gets a negative x.
    /// </summary>
    public static Vector3 GetScale(this Matrix4x4 m)
    {
        Vector3 origin = m.MultiplyPoint(Vector3.zero);
        Vector3 scale = new Vector3((m.MultiplyPoint(Vector3.right) - origin).magnitude, (m.MultiplyPoint(Vector3.up) - origin).magnitude, (m.MultiplyPoint(Vector3.forward) - origin).magnitude);
        if (m.determinant < 0f)
        {
            scale.x = -scale.x;
        }
        return scale;
    }

    public static Matrix4x4 GetLocalTransformMatrix(this Transform t)
    {
        return Matrix4x4.TRS(t.localPosition, t.localRotation, t.localScale);
    }

    public static void SetLocalTransformMatrix(this Transform t, Matrix4x4 m)
    {
        t.localPosition = m.GetTranslation();
        t.localRotation = m.GetRotation();
        t.localScale = m.GetScale();
    }

    /// <summary>
    /// The time of the curve's last key, 0 for a missing or empty curve.
    /// </summary>
    public static float GetAnimationCurveLength(AnimationCurve curve)
    {
        if (curve == null || curve.keys.Length == 0)
        {
            return 0f;
        }
        return curve.keys[curve.keys.Length - 1].time;
    }

    // Hashing and randomness

    /// <summary>
    /// One step of the sdbm hash, adding value to hash.
    /// </summary>
    public static uint sdbm(uint hash, uint value)
    {
        return unchecked(value + (hash << 6) + (hash << 16) - hash);
    }

    /// <summary>
    /// A float in [0, 1).
    /// </summary>
    public static float NextUnilateral(this System.Random rand)
    {
        return (float)rand.NextDouble();
    }

    public static bool NextBool(this System.Random rand, float chance)
    {
        return rand.NextUnilateral() < chance;
    }

    /// <summary>
    /// A factor between 1 and variation, e.g. variation 0.85 gives 0.85 to 1.
    /// </summary>
    public static float NextScalar(this System.Random rand, float variation)
    {
        return Mathf.LerpUnclamped(1f, variation, rand.NextUnilateral());
    }

    public static bool RandomBool(float chance)
    {
        return UnityEngine.Random.value < chance;
    }

    /// <summary>
    /// A factor between 1 and variation, like NextScalar, from the engine's random numbers.
    /// </summary>
    public static float RandomScalar(float variation)
    {
        return Mathf.LerpUnclamped(1f, variation, UnityEngine.Random.value);
    }

    public static T RandomElement<T>(T[] array)
    {
        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    // Lists, arrays and strings

    public static T GetElementOrDefault<T>(this IList<T> list, int index)
    {
        return list != null && index >= 0 && index < list.Count ? list[index] : default(T);
    }

    public static T GetFirstElementOrDefault<T>(this IList<T> list)
    {
        return list.GetElementOrDefault(0);
    }

    /// <summary>
    /// The element at index clamped into the list, or default for a missing or empty list.
    /// </summary>
    public static T GetClampedElementOrDefault<T>(this IList<T> list, int index)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }
        return list[Mathf.Clamp(index, 0, list.Count - 1)];
    }

    /// <summary>
    /// The element at index wrapped around the list, or default for a missing or empty list.
    /// </summary>
    public static T GetWrappedElementOrDefault<T>(this IList<T> list, int index)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }
        return list[index.Mod(list.Count)];
    }

    /// <summary>
    /// Adds item unless it equals the last element.
    /// </summary>
    public static void AddNew<T>(List<T> list, T item)
    {
        if (list.Count == 0 || !EqualityComparer<T>.Default.Equals(list[list.Count - 1], item))
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// Adds item unless the list has it already; returns whether it was added.
    /// </summary>
    public static bool AddUnique<T>(this List<T> list, T item)
    {
        if (list.Contains(item))
        {
            return false;
        }
        list.Add(item);
        return true;
    }

    public static T[] Append<T>(this T[] array, T item)
    {
        return InsertAt(array, item, array != null ? array.Length : 0);
    }

    public static T[] InsertAt<T>(T[] array, T item, int index)
    {
        var list = new List<T>(array ?? new T[0]);
        list.Insert(index, item);
        return list.ToArray();
    }

    /// <summary>
    /// A copy of the array with the new length, cut or padded with defaults.
    /// </summary>
    public static T[] Resize<T>(this T[] array, int newSize)
    {
        Array.Resize(ref array, newSize);
        return array;
    }

    public static bool IsNullOrEmpty<T>(this T[] array)
    {
        return array == null || array.Length == 0;
    }

    public static bool IsNullOrEmpty(this string s)
    {
        return string.IsNullOrEmpty(s);
    }

    public static bool IsNotNullOrEmpty(this string s)
    {
        return !string.IsNullOrEmpty(s);
    }

    public static void Swap<T>(ref T a, ref T b)
    {
        T swap = a;
        a = b;
        b = swap;
    }

    public static bool StartsWithFromIndex(string s, int index, string prefix)
    {
        return index >= 0 && index + prefix.Length <= s.Length && string.CompareOrdinal(s, index, prefix, 0, prefix.Length) == 0;
    }

    /// <summary>
    /// "m:ss", or "h:mm:ss" from an hour up; a time already passed shows as 0:00.
    /// </summary>
    public static string FormattedTimeString(TimeSpan t)
    {
        if (t < TimeSpan.Zero)
        {
            t = TimeSpan.Zero;
        }
        if (t.TotalHours >= 1)
        {
            return string.Format("{0}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
        }
        return string.Format("{0}:{1:00}", t.Minutes, t.Seconds);
    }

    // Transforms, components and objects

    public static void SetLocalXPosition(this Transform t, float x)
    {
        Vector3 p = t.localPosition;
        p.x = x;
        t.localPosition = p;
    }

    public static void SetLocalYPosition(this Transform t, float y)
    {
        Vector3 p = t.localPosition;
        p.y = y;
        t.localPosition = p;
    }

    public static void SetLocalZPosition(this Transform t, float z)
    {
        Vector3 p = t.localPosition;
        p.z = z;
        t.localPosition = p;
    }

    public static For.EachChildTransformContainer EachChildTransform(this Transform t)
    {
        return For.EachChildTransform(t);
    }

    public static Transform FindDirectChild(this Transform t, string name)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            if (t.GetChild(i).name == name)
            {
                return t.GetChild(i);
            }
        }
        return null;
    }

    public static Transform FindDirectChildWithNameStartingWith(this Transform t, string prefix)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            if (t.GetChild(i).name.StartsWith(prefix))
            {
                return t.GetChild(i);
            }
        }
        return null;
    }

    /// <summary>
    /// The next child of the same parent, or null for the last child or a root.
    /// </summary>
    public static Transform GetNextSibling(this Transform t)
    {
        Transform parent = t.parent;
        if (parent == null)
        {
            return null;
        }
        for (int i = 0; i < parent.childCount - 1; i++)
        {
            if (parent.GetChild(i) == t)
            {
                return parent.GetChild(i + 1);
            }
        }
        return null;
    }

    /// <summary>
    /// The names from the root down to t, joined by "/".
    /// </summary>
    public static string GetPath(Transform t)
    {
        string path = t.name;
        for (Transform p = t.parent; p != null; p = p.parent)
        {
            path = p.name + "/" + path;
        }
        return path;
    }

    public static Mesh GetMesh(Transform t)
    {
        MeshFilter filter = t.GetComponent<MeshFilter>();
        return filter != null ? filter.sharedMesh : null;
    }

    public static T GetOrCreateComponent<T>(this GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        return component != null ? component : go.AddComponent<T>();
    }

    public static T GetOrCreateComponent<T>(this Component c) where T : Component
    {
        return c.gameObject.GetOrCreateComponent<T>();
    }

    public static void DestroyObject(this Component c, bool immediately)
    {
        c.gameObject.DestroyObject(immediately);
    }

    /// <summary>
    /// Removes an object, now or at the end of the frame. A pooled copy goes back to its pool
    /// instead: made inactive and put under the pool now, or in the pool container's LateUpdate
    /// (which is also safe while its parent is being disabled).
    /// </summary>
    public static void DestroyObject(this GameObject go, bool immediately)
    {
        PoolableAsset pooled = go.GetComponent<PoolableAsset>();
        if (pooled != null && pooled.ownerPool != null)
        {
            AssetPoolContainer.DetatchParent(pooled);
            AssetPoolContainer.AttachObjectsToTherePool(immediately);
        }
        else if (immediately)
        {
            UnityEngine.Object.DestroyImmediate(go);
        }
        else
        {
            UnityEngine.Object.Destroy(go);
        }
    }

    /// <summary>
    /// Binds the static method with that name on type (public or not) to the delegate type T, or
    /// returns null when there is none.
    /// </summary>
    public static T GetStaticDelegateWithName<T>(Type type, string methodName) where T : class
    {
        MethodInfo method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
        return method != null ? Delegate.CreateDelegate(typeof(T), method, false) as T : null;
    }

    public static bool IsVisible(MainButtons.ButtonState state)
    {
        return state != null && state.visibility > 0f;
    }

    // Sound

    public static void Play(AudioClip clip, AudioMixerType mixer, float volume)
    {
        if (clip != null)
        {
            MainCamera.PlaySound(clip, mixer, volume);
        }
    }

    public static void PlayUI(AudioClip clip, float volume)
    {
        Play(clip, AudioMixerType.UI, volume);
    }
}
