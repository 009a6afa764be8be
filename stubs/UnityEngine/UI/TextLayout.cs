// Stand-in for the engine's text generation (TextGenerator, TextGenerationSettings, Font and the text enums).
// Nothing is drawn; sizes come from a plain font metric: a line is as high as the font size times the line
// spacing, a full-width (CJK) character is as wide as the font size and any other character half as wide.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    /// <summary>A font (art asset): no glyphs are loaded, the metric of TextLayout is used.</summary>
    public class Font : Object, IArtAsset { }

    public struct TextGenerationSettings
    {
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public bool resizeTextForBestFit;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public Vector2 generationExtents;
    }

    public sealed class TextGenerator
    {
        int m_LineCount;

        public int lineCount { get { return m_LineCount; } }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_LineCount = TextLayout.Lines(str, settings).Count;
            return true;
        }

        /// <summary>Height in pixels of the text laid out at the settings' width (extents are in canvas units, scaled by scaleFactor).</summary>
        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            return TextLayout.Height(TextLayout.Lines(str, settings).Count, settings);
        }

        /// <summary>Width in pixels of the widest line of the text, unwrapped.</summary>
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            return TextLayout.PreferredWidth(str, settings);
        }
    }

    internal static class TextLayout
    {
        static readonly Regex s_Tags = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.Compiled);

        static float Scale(TextGenerationSettings s) { return s.scaleFactor > 0f ? s.scaleFactor : 1f; }

        static string Visible(string str, bool richText)
        {
            str = str ?? "";
            return richText ? s_Tags.Replace(str, "") : str;
        }

        /// <summary>Full-width characters: Hangul Jamo, CJK (radicals to Yi), Hangul syllables, CJK compatibility,
        /// vertical and full-width forms, and the dashes, ellipsis and quotes a Chinese font draws full width.</summary>
        internal static bool IsWide(char c)
        {
            return c >= 0x1100 && c <= 0x115F || c >= 0x2E80 && c <= 0xA4CF || c >= 0xAC00 && c <= 0xD7A3
                || c >= 0xF900 && c <= 0xFAFF || c >= 0xFE30 && c <= 0xFE4F || c >= 0xFF00 && c <= 0xFF60 || c >= 0xFFE0 && c <= 0xFFE6
                || c == 0x2014 || c == 0x2026 || c == 0x201C || c == 0x201D;
        }

        internal static float CharWidth(char c, float size) { return IsWide(c) ? size : size * 0.5f; }

        internal static float Width(string line, float size)
        {
            float w = 0f;
            foreach (var c in line) w += CharWidth(c, size);
            return w;
        }

        /// <summary>Splits the visible text into lines: at newlines and, when wrapping, where the next word passes the width.</summary>
        internal static List<string> Lines(string str, TextGenerationSettings s)
        {
            float scale = Scale(s), size = s.fontSize * scale;
            float maxWidth = s.horizontalOverflow == HorizontalWrapMode.Wrap ? s.generationExtents.x * scale : float.PositiveInfinity;
            var lines = new List<string>();
            foreach (var para in Visible(str, s.richText).Replace("\r", "").Split('\n'))
            {
                var line = new StringBuilder();
                float width = 0f;
                foreach (var word in Words(para))
                {
                    float ww = Width(word, size);
                    if (line.Length > 0 && width + ww > maxWidth && word != " ")
                    {
                        lines.Add(line.ToString().TrimEnd());
                        line.Clear();
                        width = 0f;
                    }
                    if (ww > maxWidth)
                    {
                        // a word longer than the line breaks between characters
                        foreach (var c in word)
                        {
                            float cw = CharWidth(c, size);
                            if (line.Length > 0 && width + cw > maxWidth) { lines.Add(line.ToString()); line.Clear(); width = 0f; }
                            line.Append(c);
                            width += cw;
                        }
                        continue;
                    }
                    if (line.Length == 0 && word == " ") continue;
                    line.Append(word);
                    width += ww;
                }
                lines.Add(line.ToString());
            }
            return lines;
        }

        /// <summary>Words: runs of half-width non-space characters; each space and each full-width character on its own.</summary>
        static IEnumerable<string> Words(string para)
        {
            int i = 0;
            while (i < para.Length)
            {
                char c = para[i];
                if (c == ' ' || IsWide(c)) { yield return c.ToString(); i++; continue; }
                int start = i;
                while (i < para.Length && para[i] != ' ' && !IsWide(para[i])) i++;
                yield return para.Substring(start, i - start);
            }
        }

        internal static float Height(int lines, TextGenerationSettings s)
        {
            return lines * s.fontSize * s.lineSpacing * Scale(s);
        }

        /// <summary>Width in pixels of the widest line when nothing wraps.</summary>
        internal static float PreferredWidth(string str, TextGenerationSettings s)
        {
            s.horizontalOverflow = HorizontalWrapMode.Overflow;
            float size = s.fontSize * Scale(s), w = 0f;
            foreach (var line in Lines(str, s)) w = Math.Max(w, Width(line, size));
            return w;
        }
    }
}
