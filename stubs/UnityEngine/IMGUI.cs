// Stand-in for the Unity engine: immediate-mode GUI (debug menus); nothing is drawn and no button is ever pressed.
namespace UnityEngine
{
    public class GUIStyle
    {
        public int fontSize { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static bool enabled { get; set; } = true;
        public static bool Button(Rect position, string text, GUIStyle style) => false;
    }
}
