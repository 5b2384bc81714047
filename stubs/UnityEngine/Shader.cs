// Stand-in for UnityEngine.Shader: a named, always supported shader; the global properties and keywords are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        private static readonly HashSet<string> globalKeywords = new HashSet<string>();

        public bool isSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Any name, even one that no shader has, gives a new shader, where Unity returns null for
        /// an unknown name.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }

        public static void SetGlobalColor(string name, Color value) { globals[name] = value; }
        public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
        public static Color GetGlobalColor(string name) { return globals.TryGetValue(name, out var v) && v is Color c ? c : default(Color); }
        public static float GetGlobalFloat(string name) { return globals.TryGetValue(name, out var v) && v is float f ? f : 0f; }
        public static Vector4 GetGlobalVector(string name) { return globals.TryGetValue(name, out var v) && v is Vector4 w ? w : default(Vector4); }

        public static void EnableKeyword(string keyword) { globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return globalKeywords.Contains(keyword); }
    }
}
