// Stands in for Unity's engine (UnityEngine): Time — game time advanced by the stand-in Player loop.
namespace UnityEngine
{
    public static class Time
    {
        static float s_LevelLoadTime;
        static double s_Time, s_UnscaledTime;
        public static float time => (float)s_Time;
        public static float deltaTime { get; private set; } = StandIn.Player.FrameTime;
        public static float unscaledTime => (float)s_UnscaledTime;
        public static float unscaledDeltaTime { get; private set; } = StandIn.Player.FrameTime;
        /// <summary>Unscaled game time: the stand-in's clock is the frame loop, not the wall clock.</summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = StandIn.Player.FrameTime;
            deltaTime = unscaledDeltaTime * timeScale;
            s_Time += deltaTime;
            s_UnscaledTime += unscaledDeltaTime;
        }
        /// <summary>True once game time has reached t (with a little slack for float rounding).</summary>
        internal static bool Reached(float t) => s_Time + 1e-4 >= t;
        internal static void LevelLoaded() => s_LevelLoadTime = time;
        internal static void Reset()
        {
            s_Time = s_UnscaledTime = 0; fixedTime = s_LevelLoadTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = StandIn.Player.FrameTime;
        }
    }
}
