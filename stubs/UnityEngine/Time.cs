// Stand-in for the Unity engine: Time, a fixed step of 1/60 s per frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal const float step = 1f / 60f; // stand-in
        static Stopwatch clock = Stopwatch.StartNew();

        public static float timeScale = 1f;
        public static int frameCount { get; internal set; }
        public static float time { get; internal set; }
        /// <summary>
        /// Fixed at 1/60 s times timeScale in this stub, while Unity measures the real time of the
        /// last frame.
        /// </summary>
        public static float deltaTime { get { return step * timeScale; } }
        public static float unscaledDeltaTime { get { return step; } }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void Advance() // stand-in
        {
            time += step * timeScale;
            frameCount++;
        }

        internal static void Reset() // stand-in
        {
            time = 0; frameCount = 0; timeScale = 1f;
        }
    }
}
