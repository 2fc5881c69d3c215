// Engine stand-in: the immediate-mode GUI types scripts name in OnGUI. Nothing is drawn and OnGUI is not called.
namespace UnityEngine
{
    public class GUIStyleState { public Color textColor { get; set; } }
    public class GUIStyle
    {
        public GUIStyle() { }
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
    public static class GUI
    {
        public static Color backgroundColor { get; set; } = Color.white;
        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}
