// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture and Sprite: plain data, nothing is drawn.
// A Texture2D keeps its pixels in memory; a Sprite keeps its texture, rect, pivot and pixels-per-unit and computes
// its bounds from them. Missing art loads as a blank 0x0 placeholder (see Resources).
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Clamp = 1 }
    public enum SpriteMeshType { FullRect = 0 }

    public class Texture : Object, IArtAsset
    {
        internal int m_Width, m_Height;
        FilterMode m_FilterMode = FilterMode.Bilinear;
        TextureWrapMode m_WrapMode;

        protected Texture() { }

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public FilterMode filterMode { get { return m_FilterMode; } set { m_FilterMode = value; } }
        public TextureWrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
    }

    public sealed class Texture2D : Texture
    {
        TextureFormat m_Format = TextureFormat.RGBA32;
        Color[] m_Pixels = new Color[0];
        static Texture2D s_White;

        Texture2D() { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture2D: invalid size " + width + "x" + height);
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_Pixels = new Color[width * height];
        }

        /// <summary>Unity's built-in 4x4 white texture.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    for (int i = 0; i < s_White.m_Pixels.Length; i++) s_White.m_Pixels[i] = new Color(1f, 1f, 1f, 1f);
                }
                return s_White;
            }
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            int n = m_Width * m_Height;
            if (colors.Length < n) throw new ArgumentException("Texture2D.SetPixels: the array has " + colors.Length + " pixels, the texture " + n);
            if (m_Pixels.Length != n) m_Pixels = new Color[n];
            Array.Copy(colors, m_Pixels, n);
        }

        /// <summary>Uploads to the GPU in Unity; here the pixels already are the texture's data.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class RenderTexture : Texture
    {
        int m_Depth;
        RenderTextureFormat m_Format;
        bool m_Created, m_UseMipMap, m_AutoGenerateMips = true;
        int m_AntiAliasing = 1;

        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
            m_Format = format;
        }

        public int depth { get { return m_Depth; } }
        public RenderTextureFormat format { get { return m_Format; } }
        public int antiAliasing { get { return m_AntiAliasing; } set { m_AntiAliasing = value; } }
        public bool useMipMap { get { return m_UseMipMap; } set { m_UseMipMap = value; } }
        public bool autoGenerateMips { get { return m_AutoGenerateMips; } set { m_AutoGenerateMips = value; } }

        public bool Create() { m_Created = true; return true; }
        public bool IsCreated() { return m_Created; }
        public void Release() { m_Created = false; }
    }

    public sealed class Sprite : Object, IArtAsset
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;            // in pixels, from the rect's bottom-left corner
        float m_PixelsPerUnit = 100f;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.FullRect);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            if ((object)texture == null) throw new ArgumentNullException(nameof(texture));
            if (pixelsPerUnit <= 0f) throw new ArgumentException("Sprite.Create: pixelsPerUnit must be positive");
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit,
            };
        }

        /// <summary>The sprite's texture; a blank placeholder sprite gets a blank 0x0 texture of its name.</summary>
        public Texture2D texture
        {
            get
            {
                if ((object)m_Texture == null) m_Texture = new Texture2D(0, 0, TextureFormat.RGBA32, false) { name = name };
                return m_Texture;
            }
        }
        public Rect rect { get { return m_Rect; } }
        /// <summary>The pivot in pixels, from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get { return m_Pivot; } }
        /// <summary>The alpha texture of an ETC1 split-alpha sprite: sprites made here have none.</summary>
        public Texture2D associatedAlphaSplitTexture { get { return null; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

        /// <summary>Local bounds in world units: the rect around the pivot, scaled by pixels per unit.</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
                var center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
