// Stand-in for UnityEngine.Time: simulated game time, advanced by Driver.FrameTime each frame so runs repeat exactly.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Time of the current frame, and of the current fixed step.</summary>
        internal static double now, fixedNow;
        static float frameDelta;
        static bool inFixedStep;
        internal static int frameCount;

        /// <summary>Time.time as a double; the moment waits, delayed calls and delayed destroys count from.</summary>
        internal static double Current => inFixedStep ? fixedNow : now;

        /// <summary>Whether the frame's time has reached due (a hair of tolerance for the summed frame steps).</summary>
        internal static bool Reached(double due) => now + 1e-6 >= due;

        /// <summary>The frame's step; inside FixedUpdate it is fixedDeltaTime, as in Unity.</summary>
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;

        public static float time => (float)(inFixedStep ? fixedNow : now);

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float unscaledDeltaTime => frameDelta;

        /// <summary>Simulated too (no wall clock), so that runs repeat exactly.</summary>
        public static float realtimeSinceStartup => (float)now;

        public static double realtimeSinceStartupAsDouble => now;

        internal static void Reset()
        {
            now = 0d;
            fixedNow = 0d;
            frameDelta = 0f;
            inFixedStep = false;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            frameDelta = Driver.FrameTime;
            now += frameDelta;
        }

        /// <summary>Starts the next fixed step if one is due by the frame's time (as many as fit, as in Unity).</summary>
        internal static bool BeginFixedStep()
        {
            if (fixedNow + fixedDeltaTime > now + 1e-9)
            {
                return false;
            }
            fixedNow += fixedDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep() => inFixedStep = false;
    }
}
