// Stand-in for the immediate-mode GUI (GUI, GUIStyle) used by an OnGUI debug overlay: plain data; the screen keeps the
// labels drawn in the last frame (the Player prints them).
using System.Collections.Generic;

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
        static readonly List<string> s_Labels = new List<string>();
        static int s_Frame = -1;

        /// <summary>Draws a label on the screen: it is kept as this frame's text.</summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (s_Frame != Time.frameCount) { s_Labels.Clear(); s_Frame = Time.frameCount; }
            s_Labels.Add(text);
        }

        /// <summary>The labels on the screen: those drawn in the last frame.</summary>
        public static string[] Shown { get { return s_Frame == Time.frameCount ? s_Labels.ToArray() : new string[0]; } }
    }
}
