// Stand-in for the Android player's Java class com.unity3d.player.UnityPlayer: its static field currentActivity,
// the game's activity, which the game hands to the Java plugins; and its window's decor view and android.view.View,
// which UIManager's immersive mode calls (nothing here shows the system UI, so the flags set are not kept).
using System.Collections.Generic;
using UnityEngine;

namespace Stubs.Android
{
    public class UnityPlayer : IJavaStandIn
    {
        public static readonly UnityPlayer Instance = new UnityPlayer();
        static readonly Activity currentActivity = new Activity();

        public object Call(string methodName, object[] args)
        {
            if (methodName == "get:currentActivity") return currentActivity;
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
        }

        /// <summary>The activity: passed along; runs UI-thread work at once (this loop is the UI thread) and has the
        /// window whose decor view takes UIManager's immersive-mode flags.</summary>
        class Activity : IJavaStandIn
        {
            readonly Window window = new Window();

            public object Call(string methodName, object[] args)
            {
                if (methodName == "runOnUiThread") { ((AndroidJavaRunnable)args[0])(); return null; }
                if (methodName == "getWindow") return window;
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
            }
        }

        class Window : IJavaStandIn
        {
            readonly View decorView = new View();

            public object Call(string methodName, object[] args)
            {
                if (methodName == "getDecorView") return decorView;
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
            }
        }
    }

    /// <summary>Stand-in for android.view.View: its SYSTEM_UI_FLAG_* constants (Android's values), and a view that takes
    /// the system UI visibility.</summary>
    public class View : IJavaStandIn
    {
        static readonly Dictionary<string, int> flags = new Dictionary<string, int> {
            { "SYSTEM_UI_FLAG_HIDE_NAVIGATION", 0x2 }, { "SYSTEM_UI_FLAG_FULLSCREEN", 0x4 },
            { "SYSTEM_UI_FLAG_LAYOUT_STABLE", 0x100 }, { "SYSTEM_UI_FLAG_LAYOUT_HIDE_NAVIGATION", 0x200 },
            { "SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN", 0x400 }, { "SYSTEM_UI_FLAG_IMMERSIVE_STICKY", 0x1000 },
        };

        public object Call(string methodName, object[] args)
        {
            if (methodName.StartsWith("get:") && flags.TryGetValue(methodName.Substring(4), out int flag)) return flag;
            if (methodName == "setSystemUiVisibility") return null;
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
        }
    }
}
