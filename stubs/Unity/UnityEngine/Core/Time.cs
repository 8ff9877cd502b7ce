// Stand-in for the Unity engine API (UnityEngine.Time); not Unity's code.
// Advanced only by the player loop (Engine.Tick), by a fixed step per frame: deterministic.
// realtimeSinceStartup is the unscaled loop time, not the wall clock.
namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;
        static double s_Time, s_UnscaledTime;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedTime => time;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void AdvanceFrame(float frameTime)
        {
            frameCount++;
            unscaledDeltaTime = frameTime;
            deltaTime = frameTime * s_TimeScale;
            s_UnscaledTime += frameTime;
            s_Time += (double)frameTime * s_TimeScale;
            unscaledTime = (float)s_UnscaledTime;
            time = (float)s_Time;
        }

        internal static void ResetTime()
        {
            s_Time = 0; s_UnscaledTime = 0;
            time = 0f; deltaTime = 0f; unscaledTime = 0f; unscaledDeltaTime = 0f; frameCount = 0; s_TimeScale = 1f;
        }
    }
}
