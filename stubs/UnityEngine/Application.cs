// Stand-in for the Unity engine: Application (scene loading by build index or name, Quit) and AsyncOperation.
namespace UnityEngine
{
    public static class Application
    {
        public static int loadedLevel { get; internal set; }
        public static void LoadLevel(int index) { EngineLoop.levelToLoad = index; }
        public static void LoadLevel(string name) { EngineLoop.levelToLoad = EngineLoop.scenes.IndexOf(name); EngineLoop.levelNameToLoad = name; }
        public static AsyncOperation LoadLevelAsync(int index) { LoadLevel(index); return new AsyncOperation(); }
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        public static void Quit() { EngineLoop.Quit(); }
    }

    public class AsyncOperation { }
}
