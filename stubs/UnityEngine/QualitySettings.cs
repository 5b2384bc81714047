// Stand-in for UnityEngine.QualitySettings: keeps the quality level and shadow distance.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int level;

        public static float shadowDistance { get; set; } = 18f;

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = index;
        }
    }
}
