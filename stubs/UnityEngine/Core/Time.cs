// Stand-in for UnityEngine.Time: a simulated clock advanced by the frame loop (EngineLoop.RunFrame).
namespace UnityEngine
{
    public static class Time
    {
        static double s_Realtime;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)s_Realtime; } }
        public static double realtimeSinceStartupAsDouble { get { return s_Realtime; } }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            // realtimeSinceStartup grows by the simulated frame step dt here, not by wall-clock
            // time as it does in Unity.
            s_Realtime += dt;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = System.Math.Min(dt, maximumDeltaTime) * timeScale;
            time += deltaTime;
        }
    }
}
