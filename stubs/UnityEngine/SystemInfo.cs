// Stand-in for UnityEngine.SystemInfo: a device that supports every graphics feature the game asks about.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int graphicsShaderLevel
        {
            get { return 50; }
        }

        public static bool supportsComputeShaders
        {
            get { return true; }
        }

        public static bool supportsImageEffects
        {
            get { return true; }
        }

        public static bool supportsRenderTextures
        {
            get { return true; }
        }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return true;
        }
    }
}
