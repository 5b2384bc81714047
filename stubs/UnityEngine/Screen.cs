// Stand-in for UnityEngine.Screen: a 1080 x 1920 portrait screen; SetResolution records the new size.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset()
        {
            width = 1080;
            height = 1920;
        }
    }
}
