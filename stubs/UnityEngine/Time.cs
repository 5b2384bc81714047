// Stand-in for UnityEngine.Time: game time advanced by EngineHost, 1/60 s a frame scaled by timeScale; fixed steps of fixedDeltaTime.
namespace UnityEngine
{
    public static class Time
    {
        internal static double now, unscaledNow, fixedNow;
        internal static float frameDelta = 1f / 60f;
        internal static bool inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledDeltaTime { get; private set; } = 1f / 60f;
        public static int frameCount { get; private set; }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : frameDelta; }
        }

        public static float time
        {
            get { return (float)(inFixedStep ? fixedNow : now); }
        }

        public static float fixedTime
        {
            get { return (float)fixedNow; }
        }

        public static float unscaledTime
        {
            get { return (float)unscaledNow; }
        }

        internal static void NextFrame()
        {
            frameCount++;
            unscaledDeltaTime = 1f / 60f;
            frameDelta = timeScale / 60f;
            now += frameDelta;
            unscaledNow += unscaledDeltaTime;
        }

        internal static void Reset()
        {
            inFixedStep = false;
            // The real clock runs on; game and fixed time start again from it, and the frames from 0,
            // as on a new start.
            now = fixedNow = unscaledNow;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
