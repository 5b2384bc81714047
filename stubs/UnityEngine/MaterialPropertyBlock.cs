// Stand-in for UnityEngine.MaterialPropertyBlock: keeps the per-draw property values it is given.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// No Get methods here, unlike Unity, so values can't be read back.
    /// </summary>
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void SetColor(string name, Color value) { properties[name] = value; }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
    }
}
