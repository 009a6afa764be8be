// Stand-in for UnityEngine's renderers (Renderer, SpriteRenderer, MeshRenderer, LineRenderer), MeshFilter, Mesh and
// ParticleSystem: nothing is drawn; they keep what the game sets on them and compute their world bounds from their
// transform and their sprite, mesh or line points.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple = 0 }
    public enum SpriteMaskInteraction { None = 0 }
    public enum SpriteSortPoint { Center = 0 }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        int m_SortingLayerID, m_SortingOrder;
        bool m_ForceRenderingOff;
        PropertySheet m_PropertyBlock = new PropertySheet();
        [NonSerialized] Material m_OwnInstance;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool forceRenderingOff { get { return m_ForceRenderingOff; } set { m_ForceRenderingOff = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>Unity's rule: reading material gives this renderer its own copy of the shared material once.</summary>
        public Material material
        {
            get
            {
                var shared = sharedMaterial;
                if (shared == null || shared == m_OwnInstance) return shared;
                var copy = new Material(shared) { name = shared.name + " (Instance)" };
                sharedMaterial = copy;
                m_OwnInstance = copy;
                return copy;
            }
            set { sharedMaterial = value; m_OwnInstance = value; }
        }

        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        /// <summary>The project's sorting layer table is not known; "Default" (id 0) is the one layer every project has.</summary>
        public string sortingLayerName
        {
            get { return m_SortingLayerID == 0 ? "Default" : ""; }
            set { if (value == "Default") m_SortingLayerID = 0; }
        }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.m_Sheet.CopyFrom(m_PropertyBlock); }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) m_PropertyBlock.Clear(); else m_PropertyBlock.CopyFrom(properties.m_Sheet);
        }

        /// <summary>World-space axis-aligned bounds: the local bounds carried through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds;
                if (WorldSpace) return local;
                return Geometry.TransformBounds(transform.localToWorldMatrix, local);
            }
        }

        internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }
        internal virtual bool WorldSpace { get { return false; } }
    }

    public sealed class SpriteRenderer : Renderer
    {
        static Material s_Default;

        Sprite m_Sprite;
        Color m_Color = new Color(1f, 1f, 1f, 1f);
        bool m_FlipX, m_FlipY;
        SpriteDrawMode m_DrawMode;
        Vector2 m_Size;
        SpriteMaskInteraction m_MaskInteraction;
        SpriteSortPoint m_SortPoint;

        SpriteRenderer()
        {
            // Unity gives a new SpriteRenderer the built-in Sprites-Default material.
            if (s_Default == null) s_Default = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
            sharedMaterial = s_Default;
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                m_Sprite = value;
                if (m_DrawMode == SpriteDrawMode.Simple && value != null) m_Size = (Vector2)value.bounds.size;
            }
        }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }
        public bool flipY { get { return m_FlipY; } set { m_FlipY = value; } }
        public SpriteDrawMode drawMode { get { return m_DrawMode; } set { m_DrawMode = value; } }
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
        public SpriteMaskInteraction maskInteraction { get { return m_MaskInteraction; } set { m_MaskInteraction = value; } }
        public SpriteSortPoint spriteSortPoint { get { return m_SortPoint; } set { m_SortPoint = value; } }

        internal override Bounds LocalBounds
        {
            get
            {
                if (m_Sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
                var b = m_Sprite.bounds;
                var c = b.center;
                if (m_FlipX) c.x = -c.x;
                if (m_FlipY) c.y = -c.y;
                return new Bounds(c, b.size);
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        MeshRenderer() { }

        internal override Bounds LocalBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                var mesh = filter != null ? filter.sharedMesh : null;
                return mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        MeshFilter() { }
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public sealed class Mesh : Object, IArtAsset
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];
        Bounds m_Bounds;

        public Mesh() { }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set { SetTriangles(value, 0); }
        }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channel 0 is kept in this stub and any other channel is dropped without error,
            // whereas Unity stores channels 1 to 7 as the further UV sets (uv2 to uv8).
            if (channel == 0) m_UV = uvs.ToArray();
        }
        public void SetColors(List<Color> inColors) { m_Colors = inColors.ToArray(); }
        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh); }
        /// <summary>
        /// The submesh argument is ignored, so each call replaces the one triangle list this stub
        /// keeps; Unity keeps a separate triangle list for each submesh and uses the index to pick
        /// which one to set.
        /// </summary>
        void SetTriangles(int[] tris, int submesh)
        {
            tris = tris ?? new int[0];
            if (tris.Length % 3 != 0) throw new ArgumentException("Mesh: the triangle list is not a multiple of 3");
            foreach (int i in tris)
                if (i < 0 || i >= m_Vertices.Length) throw new ArgumentException("Mesh: a triangle refers to vertex " + i + " of " + m_Vertices.Length);
            m_Triangles = (int[])tris.Clone();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var min = m_Vertices[0];
            var max = m_Vertices[0];
            foreach (var v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted vertex normals from the triangles.</summary>
        public void RecalculateNormals()
        {
            var normals = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                var n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
            m_Normals = normals;
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        float m_StartWidth = 1f, m_EndWidth = 1f;
        Color m_StartColor = new Color(1f, 1f, 1f, 1f), m_EndColor = new Color(1f, 1f, 1f, 1f);
        bool m_UseWorldSpace = true;
        int m_NumCornerVertices, m_NumCapVertices;

        LineRenderer() { }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) throw new ArgumentOutOfRangeException(nameof(index));
            m_Positions[index] = position;
        }
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i];
        }
        public float startWidth { get { return m_StartWidth; } set { m_StartWidth = value; } }
        public float endWidth { get { return m_EndWidth; } set { m_EndWidth = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }
        public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }
        public int numCornerVertices { get { return m_NumCornerVertices; } set { m_NumCornerVertices = value; } }
        public int numCapVertices { get { return m_NumCapVertices; } set { m_NumCapVertices = value; } }

        internal override bool WorldSpace { get { return m_UseWorldSpace; } }
        internal override Bounds LocalBounds
        {
            get
            {
                if (m_Positions.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                var min = m_Positions[0];
                var max = m_Positions[0];
                foreach (var p in m_Positions)
                {
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                float w = Math.Max(m_StartWidth, m_EndWidth);
                return new Bounds((min + max) * 0.5f, max - min + new Vector3(w, w, 0f));
            }
        }
    }

    /// <summary>Stand-in for a particle system: no particles are simulated (the game only looks for the component).</summary>
    public sealed class ParticleSystem : Component
    {
        ParticleSystem() { }
    }

    /// <summary>Stand-in for the GPU buffer type; the game only imports its name (using static).</summary>
    public sealed class GraphicsBuffer
    {
        GraphicsBuffer() { }
    }
}
