// Stand-in for UnityEngine.Canvas and CanvasRenderer: draws nothing; a root screen-space canvas sizes its
// RectTransform to the screen (divided by its scale factor) as Unity's canvas does.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases preWillRenderCanvases;

        RenderMode m_RenderMode;
        int m_SortingOrder;
        bool m_OverrideSorting;
        float m_ScaleFactor = 1f;
        Camera m_WorldCamera;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; FitToScreen(); }
        }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public Camera worldCamera { get { return m_WorldCamera; } set { m_WorldCamera = value; } }
        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value > 0f ? value : 1f; FitToScreen(); }
        }

        bool IsRoot
        {
            get
            {
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        /// <summary>The top-most canvas above this one (itself when it is a root).</summary>
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        /// <summary>A root canvas that is not in world space covers the screen: its rect is the screen in canvas units.</summary>
        internal void FitToScreen()
        {
            if (gameObject == null || m_RenderMode == RenderMode.WorldSpace || !IsRoot) return;
            var rt = transform as RectTransform;
            if (rt == null) return;
            var size = new Vector2(Screen.width / m_ScaleFactor, Screen.height / m_ScaleFactor);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }

        public static void ForceUpdateCanvases() { SendWillRenderCanvases(); }

        /// <summary>Raises preWillRenderCanvases and brings every enabled canvas up to date (screen size, scale),
        /// as Unity does before it draws a frame and in ForceUpdateCanvases.</summary>
        internal static void SendWillRenderCanvases()
        {
            preWillRenderCanvases?.Invoke();
            foreach (var c in FindObjectsOfType<Canvas>())
                if (c.enabled) c.FitToScreen();
        }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component { }
}
