/*
 * Builds star rating rows for vehicle skins and a list of such rows that scrolls when needed. Each
 * row pairs the skin name, drawn with a gold outlined label, with one icon per star level. Levels
 * 1 to 6 share one star sprite that is drawn in code and tinted by tier. Level 7 uses a crystal
 * sprite from resources. Each crystal icon gets a glint overlay, and the component added to that
 * row animates the glint from a shared atlas. Sprites, atlas frames and outline materials live in
 * static caches shared by every row.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    public sealed class VehicleSkinStars : MonoBehaviour
    {
        const float RowHeight = 48f;
        const float StarSize = 22f;
        const float StarSpacing = 23f;
        const float CrystalSize = 28f;
        const float CrystalSpacing = 30f;
        /// <summary>
        /// The glint atlas is a grid of 112 px cells with 8 columns. It holds 32 edge frames
        /// followed by 16 face frames, so frame indices run from 0 to 47.
        /// </summary>
        const int GlintCell = 112;
        const int GlintColumns = 8;
        const int EdgeFrames = 32;
        const int FaceFrames = 16;

        static readonly Color Iron = new Color32(100, 107, 118, 255);
        static readonly Color Silver = new Color32(208, 223, 240, 255);
        static readonly Color Gold = new Color32(255, 199, 42, 255);
        static readonly Color GoldLabel = new Color32(255, 220, 108, 255);
        /// <summary>
        /// Keyed by the label's source material, so every label that uses the same font material
        /// shares one outlined copy.
        /// </summary>
        static readonly Dictionary<Material, Material> GoldOutlineMaterials =
            new Dictionary<Material, Material>();
        static readonly Sprite[] glintFrames = new Sprite[EdgeFrames + FaceFrames];

        static Sprite outlinedStarSprite;
        static Sprite rainbowStarSprite;
        static Texture2D glintAtlas;

        Image[] glintLayers;
        Sprite shownGlint;

        internal static Sprite SpriteForLevel(int stars)
        {
            // Both sprites are loaded or generated once, on first request, and then reused.
            return stars == 7
                ? rainbowStarSprite ?? (rainbowStarSprite =
                    Resources.LoadAll<Sprite>("VehicleSkins/SkinStarRainbow7")[0])
                : outlinedStarSprite ?? (outlinedStarSprite = MakeStar(true));
        }

        internal static Color ToneForLevel(int stars)
        {
            // Levels 1 to 2 get iron, 3 to 4 silver and 5 to 6 gold. Level 7 gets white, which
            // leaves the crystal sprite's own colours untinted.
            return stars <= 2 ? Iron : stars <= 4 ? Silver : stars <= 6 ? Gold : Color.white;
        }

        internal static Sprite GlintAt(float time)
        {
            // The glint loops every 2.56 s. From 0 to 1.48 it plays edge frames 0 to 31, and from
            // 1.6 to 2.33 it plays face frames 32 to 47. The gaps return null, which hides the
            // overlay. For example, time 3.0 gives phase 0.44, and 0.44 / 1.48 × 32 = 9.5, so
            // frame 9 is shown.
            float phase = Mathf.Repeat(time, 2.56f);
            int frame;
            if (phase < 1.48f) frame = Mathf.Min(31, (int)(phase / 1.48f * EdgeFrames));
            else if (phase >= 1.6f && phase < 2.33f)
                frame = EdgeFrames + Mathf.Min(15, (int)((phase - 1.6f) / 0.73f * FaceFrames));
            else return null;
            if (glintFrames[frame] != null) return glintFrames[frame];
            if (glintAtlas == null)
                glintAtlas = Resources.Load<Texture2D>("VehicleSkins/SkinStarGlint");
            // Each frame's cell is cut from the atlas on first use. Frame 9 maps to column 1, row
            // 1, which is the rect at (112, 112). Frame 40 maps to column 0, row 5, which is the
            // rect at (0, 560).
            return glintFrames[frame] = Sprite.Create(glintAtlas,
                new Rect(frame % GlintColumns * GlintCell, frame / GlintColumns * GlintCell, GlintCell, GlintCell),
                Vector2.one * 0.5f, GlintCell);
        }

        internal static GameObject CreateRow(Transform parent, TMP_FontAsset font,
            float x, float y, float width, string family, int stars)
        {
            // Returns null for families that cannot merge or for levels outside 1 to 7, and
            // callers rely on that null to skip the row.
            if (!WorldBossVehicleSkins.CanMerge(family) || stars < 1 || stars > 7) return null;
            var root = Node(parent, "皮肤星级", x, y, width, RowHeight);
            var name = Node(root, "皮肤名称", 0, 0, 134, RowHeight).gameObject.AddComponent<TextMeshProUGUI>();
            name.font = font;
            name.fontSize = StarSize;
            name.alignment = TextAlignmentOptions.Left;
            name.raycastTarget = false;
            name.richText = false;
            name.text = WorldBossVehicleSkins.SkinName(family);
            GoldOutline(name);
            bool crystal = stars == 7;
            var starSprite = SpriteForLevel(stars);
            var starTone = ToneForLevel(stars);
            var glints = crystal ? new Image[stars] : null;
            float spacing = crystal ? CrystalSpacing : StarSpacing;
            float iconSize = crystal ? CrystalSize : StarSize;
            for (int i = 0; i < stars; i++)
            {
                // Crystal rows stack their icons. Icons 0 to 3 sit on the top line, and icons 4 to
                // 6 sit 22 px lower, shifted half a step. Icon 5, for example, lands at left = 144
                // + 1.5 × 30 = 189 and top = 22. Plain stars are centred vertically at (48 − 22) /
                // 2 = 13.
                bool lower = crystal && i >= 4;
                float left = 144 + (lower ? i - 4 + 0.5f : i) * spacing;
                float top = crystal ? (lower ? StarSize : 0) : (RowHeight - iconSize) / 2f;
                var icon = AddIcon(root, "五角星", left, top, iconSize, starSprite, starTone);
                if (!crystal) continue;
                var glint = AddIcon(icon.transform, "高光", 0, 0, iconSize, null, Color.white);
                glint.enabled = false;
                glints[i] = glint;
            }
            // Only crystal rows get the component, so only they run Update.
            if (crystal) root.gameObject.AddComponent<VehicleSkinStars>().glintLayers = glints;
            return root.gameObject;
        }

        internal static void GoldOutline(TMP_Text label)
        {
            label.color = GoldLabel;
            var source = label.fontSharedMaterial;
            // The cached material is rebuilt when its entry is missing or has been destroyed,
            // since Unity compares destroyed objects as equal to null.
            if (!GoldOutlineMaterials.TryGetValue(source, out var material) || material == null)
            {
                material = new Material(source);
                material.SetColor(ShaderUtilities.ID_OutlineColor, Color.black);
                material.SetFloat(ShaderUtilities.ID_OutlineWidth, 0.19f);
                GoldOutlineMaterials[source] = material;
            }
            label.fontSharedMaterial = material;
            // Recomputes the mesh padding for the new outline width, so the outline is not
            // clipped.
            label.UpdateMeshPadding();
        }

        public static void AddProfileList(Transform parent, TMP_FontAsset font, float x, float y,
            float width, float height, List<string> families, List<int> stars)
        {
            // The two lists are read by index, so stars needs at least as many entries as
            // families.
            if (families.Count == 0) return;
            var viewport = Node(parent, "皮肤列表", x, y, width, height);
            var content = Node(viewport, "皮肤", 0, 0, width, height);
            int rows = 0;
            for (int i = 0; i < families.Count; i++)
            {
                // Rows are placed using the count of accepted rows rather than the index, so
                // skipped families leave no gaps.
                var row = CreateRow(content, font, 8, rows * RowHeight,
                    width - 16, families[i], stars[i]);
                if (row != null) rows++;
            }
            if (rows == 0)
            {
                Destroy(viewport.gameObject);
                return;
            }
            float extent = rows * RowHeight;
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, extent);
            // Scrolling is added only when the content is taller than the viewport. For example, 5
            // rows need 240 px, which overflows a height of 200. The clear Image lets the viewport
            // receive drag input, and RectMask2D clips the rows that overflow.
            if (extent <= height) return;
            viewport.gameObject.AddComponent<Image>().color = Color.clear;
            viewport.gameObject.AddComponent<RectMask2D>();
            var scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewport;
            scroll.content = content;
            scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = CrystalSpacing;
        }

        void Update()
        {
            // Unscaled time keeps the glint running when Time.timeScale is changed. The comparison
            // means the images are touched only when the frame changes.
            var frame = GlintAt(Time.unscaledTime);
            if (frame == shownGlint) return;
            shownGlint = frame;
            foreach (var layer in glintLayers)
            {
                layer.sprite = frame;
                layer.enabled = frame != null;
            }
        }

        /// <summary>
        /// Both the pivot and the anchor are at the top left, so y counts downward from the
        /// parent's top edge. That is why y is negated.
        /// </summary>
        static RectTransform Node(Transform parent, string name, float x, float y, float w, float h)
        {
            var node = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            node.SetParent(parent, false);
            node.pivot = new Vector2(0, 1);
            node.anchorMax = node.anchorMin = new Vector2(0, 1);
            node.anchoredPosition = new Vector2(x, -y);
            node.sizeDelta = new Vector2(w, h);
            return node;
        }

        static Image AddIcon(Transform parent, string name, float left, float top, float size,
            Sprite sprite, Color color)
        {
            var icon = Node(parent, name, left, top, size, size).gameObject.AddComponent<Image>();
            icon.raycastTarget = false;
            icon.sprite = sprite;
            icon.color = color;
            return icon;
        }

        static Vector2[] StarPoints(float radius)
        {
            // The 10 vertices alternate between the outer radius and an inner radius of 0.47 ×
            // radius. They start at the top (π/2) and step 36° each time.
            var points = new Vector2[10];
            for (int i = 0; i < points.Length; i++)
            {
                float angle = Mathf.PI * (0.5f + i * 0.2f);
                points[i] = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) *
                    (i % 2 == 0 ? radius : radius * 0.47f);
            }
            return points;
        }

        static float EdgeDistance(Vector2 point, Vector2[] points)
        {
            // Returns a signed distance to the polygon boundary, positive inside and negative
            // outside. An even-odd ray crossing test decides inside or outside, and the nearest
            // point on each edge segment gives the distance.
            bool inside = false;
            float best = float.PositiveInfinity;
            for (int i = 0; i < points.Length; i++)
            {
                var a = points[i];
                var b = points[(i + 1) % points.Length];
                if ((a.y > point.y) != (b.y > point.y) &&
                    point.x < a.x + (b.x - a.x) * (point.y - a.y) / (b.y - a.y))
                    inside = !inside;
                var edge = b - a;
                float t = Mathf.Clamp01(Vector2.Dot(point - a, edge) / edge.sqrMagnitude);
                best = Mathf.Min(best, (point - (a + t * edge)).sqrMagnitude);
            }
            float distance = Mathf.Sqrt(best);
            return inside ? distance : -distance;
        }

        static Sprite MakeStar(bool outlined)
        {
            const int IconSize = 64;
            const float BodyRadius = IconSize * 0.375f;
            float featherDistance = outlined ? 4.5f : 0.5f;
            var points = StarPoints(BodyRadius);
            var pixels = new Color[IconSize * IconSize];
            for (int y = 0; y < IconSize; y++)
            {
                for (int x = 0; x < IconSize; x++)
                {
                    // Pixels are centred on a grid around 31.5, and the body radius is 24 px.
                    float signed = EdgeDistance(new Vector2(x - (IconSize - 1) / 2f,
                        y - (IconSize - 1) / 2f), points);
                    // Fill is the opaque body. In outlined mode, coverage reaches 4.5 px outside
                    // the edge, so the ring around the body is nearly black. A pixel 2 px outside
                    // has fill 0 and coverage 1, giving an opaque dark outline, while 4 px outside
                    // has coverage 0.5.
                    float fill = Mathf.Clamp01(signed + 0.5f);
                    float coverage = Mathf.Clamp01(signed + featherDistance);
                    // The shade runs from 0.66 up to 1 between rows 8 and 54. Texture rows start
                    // at the bottom, so the star is brighter at the top.
                    float shade = Mathf.Lerp(0.66f, 1f,
                        Mathf.InverseLerp(8f, 54f, y));
                    float value = outlined ? Mathf.Lerp(0.026f, shade, fill) : shade;
                    pixels[y * IconSize + x] = new Color(value, value, value, coverage);
                }
            }
            return CreateSprite(outlined ? "描边五角星" : "五角星", IconSize, pixels);
        }

        static Sprite CreateSprite(string name, int size, Color[] pixels)
        {
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = name,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
            };
            texture.SetPixels(pixels);
            // Passing true for the second argument makes the texture non-readable after upload,
            // which frees its CPU-side pixel copy.
            texture.Apply(false, true);
            // Setting pixels per unit to the texture size makes the sprite one world unit wide.
            var sprite = Sprite.Create(texture, new Rect(0, 0, size, size),
                Vector2.one * 0.5f, size);
            sprite.name = name;
            return sprite;
        }
    }
}
