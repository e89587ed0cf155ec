// Stand-in for Unity's Time, advanced by the host one frame at a time.
namespace UnityEngine
{
    public static class Time
    {
        internal static float timeScale = 1f;
        private static float timeValue, deltaValue, unscaledDeltaValue, unscaledTimeValue;
        private static int frames;

        public static float time => timeValue;
        public static float deltaTime => deltaValue;
        public static float unscaledDeltaTime => unscaledDeltaValue;
        public static float unscaledTime => unscaledTimeValue;
        public static int frameCount => frames;

        internal static void Advance(float dt)
        {
            frames++;
            // Unlike Unity, deltaTime is not capped by maximumDeltaTime here.
            unscaledDeltaValue = dt;
            unscaledTimeValue += dt;
            deltaValue = dt * timeScale;
            timeValue += deltaValue;
        }

        internal static void ResetState()
        {
            timeScale = 1f;
            timeValue = deltaValue = unscaledDeltaValue = unscaledTimeValue = 0f;
            frames = 0;
        }
    }
}
