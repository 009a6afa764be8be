// Stand-in for TextMesh Pro (TMPro): TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_FontAsset, the text info, links
// and bounds. Nothing is drawn; characters are laid out with the plain font metric of UnityEngine.TextLayout (an em
// is the font size in canvas units for TextMeshProUGUI and a tenth of it in world units for TextMeshPro).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Left = 513, Center = 514, Right = 516 }
    public enum TextOverflowModes { Overflow = 0 }

    /// <summary>A TMP font asset (art): its material is a blank placeholder made on first use.</summary>
    public class TMP_FontAsset : UnityEngine.Object, IArtAsset
    {
        [NonSerialized] Material m_Material;

        internal Material material
        {
            get { return m_Material ?? (m_Material = Resources.GetBuiltinResource<Material>(name + " Material")); }
        }
    }

    public static class ShaderUtilities
    {
        public static readonly int ID_OutlineColor = Shader.PropertyToID("_OutlineColor");
        public static readonly int ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
    }

    public struct TMP_LinkInfo
    {
        internal string id;
        internal string linkText;
        internal int firstCharacter;
        internal int characterCount;

        public string GetLinkID() { return id; }
        public string GetLinkText() { return linkText; }
    }

    public class TMP_TextInfo
    {
        public int lineCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        internal readonly List<Rect> characterRects = new List<Rect>();
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] TMP_FontAsset m_fontAsset;
        [SerializeField] Material m_sharedMaterial;
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] bool m_isRichText = true;
        [SerializeField] bool m_enableWordWrapping = true;
        [SerializeField] TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] Color32 m_outlineColor = new Color32(0, 0, 0, 255);
        [SerializeField] float m_outlineWidth;

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
        public bool richText { get { return m_isRichText; } set { m_isRichText = value; } }
        public bool enableWordWrapping { get { return m_enableWordWrapping; } set { m_enableWordWrapping = value; } }
        public TextOverflowModes overflowMode { get { return m_overflowMode; } set { m_overflowMode = value; } }
        public Color32 outlineColor { get { return m_outlineColor; } set { m_outlineColor = value; } }
        public float outlineWidth { get { return m_outlineWidth; } set { m_outlineWidth = value; } }

        /// <summary>The material shared with the font asset unless one was set.</summary>
        public Material fontSharedMaterial
        {
            get { return m_sharedMaterial != null ? m_sharedMaterial : m_fontAsset != null ? m_fontAsset.material : null; }
            set { m_sharedMaterial = value; }
        }

        /// <summary>The text is laid out on demand, so the mesh is always up to date.</summary>
        public void ForceMeshUpdate() { }
        public void UpdateMeshPadding() { }

        /// <summary>Size of an em in the rect's units.</summary>
        internal abstract float EmSize { get; }

        public TMP_TextInfo textInfo { get { Layout(out var info, out _); return info; } }

        /// <summary>The box around the visible characters, in the text's local space.</summary>
        public Bounds textBounds { get { Layout(out _, out var bounds); return bounds; } }

        static readonly Regex s_Tag = new Regex("<(/?)(b|i|u|s|color|size|link|font|material|mark|alpha|cspace|voffset|sup|sub|smallcaps|lowercase|uppercase|nobr|noparse|line-height|indent|align|width|margin|sprite|br)(=[^>]*)?>",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>Strips the tags; returns the visible characters and the links they hold.</summary>
        string Visible(List<TMP_LinkInfo> links)
        {
            var src = m_text ?? "";
            if (!m_isRichText) return src;
            var sb = new System.Text.StringBuilder();
            int pos = 0, linkStart = -1;
            string linkId = null;
            foreach (Match m in s_Tag.Matches(src))
            {
                sb.Append(src, pos, m.Index - pos);
                pos = m.Index + m.Length;
                string tag = m.Groups[2].Value.ToLowerInvariant();
                if (tag == "br") { sb.Append('\n'); continue; }
                if (tag != "link") continue;
                if (m.Groups[1].Value.Length == 0)
                {
                    linkId = m.Groups[3].Value.TrimStart('=').Trim('"', '\'');
                    linkStart = sb.Length;
                }
                else if (linkId != null)
                {
                    links.Add(new TMP_LinkInfo { id = linkId, firstCharacter = linkStart, characterCount = sb.Length - linkStart, linkText = sb.ToString(linkStart, sb.Length - linkStart) });
                    linkId = null;
                }
            }
            sb.Append(src, pos, src.Length - pos);
            return sb.ToString();
        }

        /// <summary>Lays the characters out in lines (wrapping at the rect's width when word wrapping is on),
        /// aligns the block in the rect and gives each character its box.</summary>
        void Layout(out TMP_TextInfo info, out Bounds bounds)
        {
            info = new TMP_TextInfo();
            var links = new List<TMP_LinkInfo>();
            string vis = Visible(links);
            info.linkInfo = links.ToArray();
            float em = m_fontSize * EmSize;
            var rect = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
            float maxWidth = m_enableWordWrapping && rect.width > 0f ? rect.width : float.PositiveInfinity;

            // break into lines of character indices
            var lines = new List<List<int>>();
            var line = new List<int>();
            float width = 0f;
            int i = 0;
            while (i <= vis.Length)
            {
                if (i == vis.Length || vis[i] == '\n')
                {
                    lines.Add(line); line = new List<int>(); width = 0f; i++;
                    continue;
                }
                int end = i + 1;
                if (vis[i] != ' ' && !TextLayout.IsWide(vis[i]))
                    while (end < vis.Length && vis[end] != ' ' && vis[end] != '\n' && !TextLayout.IsWide(vis[end])) end++;
                float ww = TextLayout.Width(vis.Substring(i, end - i), em);
                if (line.Count > 0 && width + ww > maxWidth && vis[i] != ' ') { lines.Add(line); line = new List<int>(); width = 0f; }
                for (int k = i; k < end; k++)
                {
                    float cw = TextLayout.CharWidth(vis[k], em);
                    if (line.Count > 0 && width + cw > maxWidth && ww > maxWidth) { lines.Add(line); line = new List<int>(); width = 0f; }
                    line.Add(k);
                    width += cw;
                }
                i = end;
            }
            info.lineCount = vis.Length == 0 ? 0 : lines.Count;

            // place the block in the rect
            int h = (int)m_textAlignment & 0xFF, v = (int)m_textAlignment & 0xFF00;
            float blockHeight = lines.Count * em;
            float top = v == 256 ? rect.yMax : v == 1024 ? rect.yMin + blockHeight : rect.center.y + blockHeight * 0.5f;
            float minX = float.PositiveInfinity, minY = float.PositiveInfinity, maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
            var rects = new Rect[vis.Length];
            for (int l = 0; l < lines.Count; l++)
            {
                float lw = 0f;
                foreach (var k in lines[l]) lw += TextLayout.CharWidth(vis[k], em);
                float x = h == 4 ? rect.xMax - lw : h == 2 ? rect.center.x - lw * 0.5f : rect.xMin;
                float y = top - (l + 1) * em;
                foreach (var k in lines[l])
                {
                    float cw = TextLayout.CharWidth(vis[k], em);
                    rects[k] = new Rect(x, y, cw, em);
                    if (!char.IsWhiteSpace(vis[k]))
                    {
                        minX = Math.Min(minX, x); maxX = Math.Max(maxX, x + cw);
                        minY = Math.Min(minY, y); maxY = Math.Max(maxY, y + em);
                    }
                    x += cw;
                }
            }
            info.characterRects.AddRange(rects);
            bounds = minX > maxX ? new Bounds(Vector3.zero, Vector3.zero)
                : new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, 0f), new Vector3(maxX - minX, maxY - minY, 0f));
        }

        /// <summary>The default container size a new text gets when its rect still has the engine's default size.</summary>
        internal abstract Vector2 DefaultSize { get; }

        protected override void Awake()
        {
            var rt = rectTransform;
            if (rt != null && rt.sizeDelta == new Vector2(100f, 100f)) rt.sizeDelta = DefaultSize;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        internal override float EmSize { get { return 1f; } }
        internal override Vector2 DefaultSize { get { return new Vector2(200f, 50f); } }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        internal override float EmSize { get { return 0.1f; } }
        internal override Vector2 DefaultSize { get { return new Vector2(20f, 5f); } }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>The index of the link whose characters contain the position, or -1. The position is taken in the
        /// space of the text's root canvas (screen pixels for an overlay canvas): there is no camera projection.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var local = text.transform.InverseTransformPoint(position);
            var info = text.textInfo;
            for (int l = 0; l < info.linkInfo.Length; l++)
            {
                var link = info.linkInfo[l];
                for (int k = link.firstCharacter; k < link.firstCharacter + link.characterCount; k++)
                    if (info.characterRects[k].Contains(local)) return l;
            }
            return -1;
        }
    }
}
