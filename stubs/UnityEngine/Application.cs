// Stand-in for UnityEngine.Application: a desktop Linux player in English; OpenURL only writes to the log.
namespace UnityEngine
{
    public static class Application
    {
        public static string version { get; set; } = "1.0";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

    }
}
