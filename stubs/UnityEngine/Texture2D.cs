// Stand-in for UnityEngine.Texture2D: keeps its size, format and pixels in an array; Apply uploads nothing.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color[] pixels = new Color[0];

        public TextureFormat format { get; private set; } = TextureFormat.ARGB32;

        public Texture2D()
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        /// <summary>
        /// Ignores wrapMode: out-of-range coordinates read another row or throw, where Unity clamps
        /// or repeats them.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            return pixels[y * width + x];
        }

        public void Apply()
        {
        }
    }

    public enum TextureFormat
    {
        ARGB32 = 5
    }
}
