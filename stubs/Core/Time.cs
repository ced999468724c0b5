// Stand-in for UnityEngine.Time (Unity engine): frame time advanced by Host.Step.
namespace UnityEngine
{
    public static partial class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            // deltaTime is dt times timeScale with no upper cap here, whereas Unity limits it
            // through Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            // Grows by the stepped dt, not by the wall clock that Unity's realtimeSinceStartup
            // reads.
            realtimeSinceStartup += dt;
            timeSinceLevelLoad += deltaTime;
            frameCount++;
        }

        internal static void Clear()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = fixedTime = realtimeSinceStartup = timeSinceLevelLoad = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
