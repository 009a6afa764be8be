// Stand-in for the immediate-mode GUI (GUI, GUIStyle) used by an OnGUI debug overlay: plain data, draws nothing.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>Draws a label on the screen; there is no screen, so nothing is drawn.</summary>
        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}
