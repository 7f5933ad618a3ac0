// Stand-in for the Unity engine: the player loop, which is engine-internal in Unity. The start and the tests drive
// it: run frames until Application.Quit or a frame budget, load the scene the game asks for through a hook that
// creates that scene's objects, and reset everything between runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Seconds of game time in one frame.</summary>
        public static float frameTime = 1f / 30f;
        /// <summary>The scenes in build order, as the build settings list them, for LoadLevel by name.</summary>
        public static readonly List<string> scenes = new List<string>();
        /// <summary>Called with the build index and name of a scene being loaded: creates that scene's objects.</summary>
        public static Action<int, string> sceneLoading;
        /// <summary>Exceptions the game's messages and coroutines threw; Unity logs them and goes on.</summary>
        public static readonly List<Exception> errors = new List<Exception>();
        internal static int frameCount;
        public static bool quit { get; private set; }

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Animation> animations = new List<Animation>();
        internal static int? levelToLoad;
        internal static string levelNameToLoad;

        /// <summary>One frame: Start, FixedUpdate, Update, coroutines, the played animations, LateUpdate, then the
        /// destroys and the scene load asked for during it.</summary>
        public static void Frame()
        {
            frameCount++;
            Time.realtimeSinceStartup += frameTime;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.started && mb.Running)
                {
                    mb.started = true;
                    if (MonoBehaviour.FindMethod(mb.GetType(), "Start", 0) != null && mb.Send("Start", null) is IEnumerator r)
                        mb.StartCoroutine(r);
                }
            Send("FixedUpdate");
            foreach (Coroutine c in coroutines.ToArray()) if (c.WaitsForFixedUpdate && c.Ready) c.Step();
            Send("Update");
            foreach (Coroutine c in coroutines.ToArray()) if (!c.WaitsForFixedUpdate && c.Ready) c.Step();
            coroutines.RemoveAll(c => c.done);
            animations.RemoveAll(a => a == null);
            foreach (Animation a in animations) a.Advance();
            Send("LateUpdate");
            foreach (Object o in toDestroy.ToArray()) Object.DestroyImmediate(o);
            toDestroy.Clear();
            if (levelToLoad != null) LoadScene();
            // Frames here take no real time; while a download or a request is under way, they wait a
            // little for it, as a player's frames would.
            if (coroutines.Any(c => c.WaitsForIO)) System.Threading.Thread.Sleep(1);
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.Running) mb.Message(message);
        }

        static void LoadScene()
        {
            int index = levelToLoad.Value;
            string name = levelNameToLoad ?? (index >= 0 && index < scenes.Count ? scenes[index] : index.ToString());
            levelToLoad = null; levelNameToLoad = null;
            foreach (GameObject g in GameObject.AllLive)
                if (g.transform.parent == null && !g.keepOnLoad) g.DestroyNow();
            Application.loadedLevel = index;
            sceneLoading?.Invoke(index, name);
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.Running && MonoBehaviour.FindMethod(mb.GetType(), "OnLevelWasLoaded", 1) != null) mb.Send("OnLevelWasLoaded", index);
        }

        /// <summary>Runs frames until Application.Quit, until the condition holds, or for the budget; returns the
        /// number of frames run.</summary>
        public static int Run(int maxFrames, Func<bool> until = null)
        {
            int n = 0;
            while (n < maxFrames && !quit && (until == null || !until())) { Frame(); n++; }
            return n;
        }

        internal static void Quit()
        {
            if (quit) return;
            quit = true;
            foreach (MonoBehaviour mb in behaviours.ToArray()) mb.Message("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        internal static void Fail(string where, Exception e)
        {
            errors.Add(e);
            Console.WriteLine("[exception] " + where + ": " + e);
        }

        /// <summary>Destroys every object and starts the engine afresh, as a restart of the app does.</summary>
        public static void Reset()
        {
            // Again while an OnDestroy made new objects (a singleton asked for after it was destroyed).
            for (int pass = 0; pass < 3; pass++) foreach (GameObject g in GameObject.AllLive) g.DestroyNow();
            behaviours.Clear(); coroutines.Clear(); toDestroy.Clear(); animations.Clear(); errors.Clear();
            levelToLoad = null; levelNameToLoad = null; quit = false; frameCount = 0;
            Time.time = 0; Time.realtimeSinceStartup = 0; Time.timeScale = 1;
            Application.loadedLevel = 0;
            PlayerPrefs.Forget();
            Resources.assets.Clear();
        }
    }
}
