// Stand-in for UnityEngine.RenderTexture: keeps its size, depth and format; nothing is rendered into it.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public bool Create()
        {
            return true;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            // Each call makes a new texture, and ReleaseTemporary keeps nothing, whereas Unity may
            // hand back a pooled texture released earlier.
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7
    }
}
