// Stand-in for Unity's UnityEngine.Time: advanced by EngineLoop.RunFrame.
namespace UnityEngine
{
    public static class Time
    {
        private static double scaledTotal;
        private static double unscaledTotal;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float time
        {
            get { return (float)scaledTotal; }
        }

        public static float unscaledTime
        {
            get { return (float)unscaledTotal; }
        }

        /// <summary>
        /// The frame-advanced total, the same as unscaledTime; Unity reads the real clock, so its
        /// value moves within a frame.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return (float)unscaledTotal; }
        }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTotal += dt;
            scaledTotal += (double)dt * timeScale;
            frameCount++;
        }

        internal static void ResetAll()
        {
            scaledTotal = 0;
            unscaledTotal = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
        }
    }
}
