// Stand-in for UnityEngine.UI's mesh effects and masks (BaseMeshEffect, Shadow, Outline, VertexHelper, RectMask2D)
// and the canvas helpers CanvasScaler and GraphicRaycaster. No mesh is built or drawn; CanvasScaler computes the
// canvas scale factor from the screen as Unity's does.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }
}

namespace UnityEngine.UI
{
    /// <summary>The vertices and triangle indices of a graphic's mesh.</summary>
    public class VertexHelper
    {
        readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount { get { return m_Vertices.Count; } }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Vertices[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Vertices[i] = vertex; }

        /// <summary>The triangle list: one vertex per index.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var i in m_Indices) stream.Add(m_Vertices[i]);
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set { m_EffectDistance = new Vector2(Mathf.Clamp(value.x, -600f, 600f), Mathf.Clamp(value.y, -600f, 600f)); }
        }

        /// <summary>No mesh is built, so there is no shadow to add to it.</summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }

    /// <summary>
    /// Outline only inherits the empty ModifyMesh here, whereas Unity's Outline adds four offset
    /// copies of the mesh.
    /// </summary>
    public class Outline : Shadow { }

    /// <summary>
    /// This mask clips nothing in this stub, whereas Unity's RectMask2D hides child graphics
    /// outside its rect.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour { }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; Handle(); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; Handle(); } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; Handle(); } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; Handle(); } }

        protected override void OnEnable() { Handle(); }
        protected virtual void Update() { Handle(); }

        /// <summary>Sets the root canvas' scale factor for the current screen size.</summary>
        void Handle()
        {
            if (gameObject == null || !isActiveAndEnabled) return;
            var canvas = GetComponent<Canvas>();
            if (canvas == null || canvas.renderMode == RenderMode.WorldSpace || canvas.rootCanvas != canvas) return;
            // ConstantPhysicalSize falls through to the fixed factor in this stub, whereas Unity's
            // scaler derives that mode's factor from Screen.dpi and its physical-unit settings.
            float scale = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float w = Screen.width, h = Screen.height;
                float rx = w / m_ReferenceResolution.x, ry = h / m_ReferenceResolution.y;
                switch (m_ScreenMatchMode)
                {
                    case ScreenMatchMode.MatchWidthOrHeight:
                        float logW = (float)Math.Log(rx, 2), logH = (float)Math.Log(ry, 2);
                        scale = (float)Math.Pow(2, logW + (logH - logW) * m_MatchWidthOrHeight);
                        break;
                    case ScreenMatchMode.Expand: scale = Math.Min(rx, ry); break;
                    case ScreenMatchMode.Shrink: scale = Math.Max(rx, ry); break;
                }
            }
            canvas.scaleFactor = scale;
        }
    }
}
