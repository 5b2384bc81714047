// Stand-in for UnityEngine.Material: keeps its shader, named properties and keywords; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>();
        private HashSet<string> keywords = new HashSet<string>();

        public Shader shader { get; set; }

        public Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        /// <summary>
        /// Bound to "_Color" and "_MainTex" by name here; Unity's color and mainTexture use the
        /// shader's [MainColor] and [MainTexture] properties when it marks them, falling back to
        /// these names.
        /// </summary>
        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            properties = new Dictionary<string, object>(mat.properties);
            keywords = new HashSet<string>(mat.keywords);
        }

        public void SetColor(string propertyName, Color value) { properties[propertyName] = value; }
        public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
        public void SetVector(string propertyName, Vector4 value) { properties[propertyName] = value; }
        public void SetTexture(string propertyName, Texture value) { properties[propertyName] = value; }
        public Color GetColor(string propertyName) { return Get<Color>(propertyName); }
        public float GetFloat(string propertyName) { return Get<float>(propertyName); }
        public Vector4 GetVector(string propertyName) { return Get<Vector4>(propertyName); }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName); }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

        private T Get<T>(string propertyName)
        {
            object v;
            return properties.TryGetValue(propertyName, out v) && v is T t ? t : default(T);
        }
    }
}
