// Stand-in for the Unity engine: Time, advanced by a fixed step each frame of the player loop.
namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float time { get; internal set; }
        public static float unscaledDeltaTime { get { return EngineLoop.frameTime; } }
        public static float deltaTime { get { return EngineLoop.frameTime * timeScale; } }
        public static float realtimeSinceStartup { get; internal set; }
    }
}
