// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUIStyle, GUIStyleState) and Gizmos: nothing is drawn
// (OnGUI and OnDrawGizmos are not called by the frame loop); styles keep what the game sets on them.
namespace UnityEngine
{
    public sealed class GUIStyleState
    {
        Color m_TextColor;
        public Color textColor { get { return m_TextColor; } set { m_TextColor = value; } }
    }

    public sealed class GUIStyle
    {
        TextAnchor m_Alignment;
        int m_FontSize;
        GUIStyleState m_Normal = new GUIStyleState();

        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public GUIStyleState normal { get { return m_Normal; } set { m_Normal = value; } }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class Gizmos
    {
        static Color s_Color = new Color(1f, 1f, 1f, 1f);
        public static Color color { get { return s_Color; } set { s_Color = value; } }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
