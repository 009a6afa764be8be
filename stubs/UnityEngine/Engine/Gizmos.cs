// Stand-in for UnityEngine.Gizmos: nothing is drawn (OnDrawGizmos is not called by the frame loop).
// The immediate-mode GUI is in UI/GUI.cs.
namespace UnityEngine
{
    public static class Gizmos
    {
        static Color s_Color = new Color(1f, 1f, 1f, 1f);
        public static Color color { get { return s_Color; } set { s_Color = value; } }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
