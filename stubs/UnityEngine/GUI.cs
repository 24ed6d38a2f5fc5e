// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUIStyle, GUISkin): styles and settings kept; nothing is drawn.
namespace UnityEngine
{
    public class GUIStyle
    {
        public int fontSize { get; set; }

        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}
