/*
 * Builds a level badge of a number and a star, places it at a corner of a body's bounds, and can
 * add an animated glowing ring under that body. The constructor creates the root with the text and
 * star children, and `Show` is then called again and again to redo the layout from fresh bounds
 * and time. `Show` rebuilds the text mesh only when the level changes. It creates the glint and
 * the ring lazily, and every badge shares one static set of ring frames. `Hide` turns everything
 * off again, and `RemoveInherited` deletes badge and ring objects that a parent already carries
 * under the same names.
 */
using System.Globalization;
using TorsaVia.WorldBoss;
using TMPro;
using UnityEngine;

#nullable disable

internal sealed class BattleSkinBadge
{
    private const string BadgeName = "战斗皮肤星级";
    private const string AuraName = "沙漠之舟增益光环";
    private const int RingFrameCount = 20;
    private const float RingCycleSeconds = 1.5f;
    private const int GlintLevel = 7;
    /// <summary>
    /// Static cache shared by every badge: all ring frames are built on the first `Show` that asks
    /// for a ring, then reused.
    /// </summary>
    private static Sprite[] desertRingFrames;

    private readonly Transform parent;
    private readonly Transform root;
    private readonly TextMeshPro number;
    private readonly SpriteRenderer star;
    private SpriteRenderer starGlint;
    private SpriteRenderer ring;
    /// <summary>
    /// Starts at 0, so the first `Show` with any nonzero level sets the text and sprite; a first
    /// call with level 0 leaves the text empty.
    /// </summary>
    private int shownLevel;

    internal BattleSkinBadge(Transform parent)
    {
        this.parent = parent;
        var node = new GameObject(BadgeName);
        node.layer = parent.gameObject.layer;
        root = node.transform;
        root.SetParent(parent, false);
        number = Child("星级数字", root).AddComponent<TextMeshPro>();
        number.font = Resources.Load<TMP_FontAsset>("Fonts/FMM1_凤凰点阵体 SDF");
        number.fontSize = 10;
        number.alignment = TextAlignmentOptions.Center;
        number.richText = false;
        number.color = new Color32(255, 245, 218, 255);
        number.outlineColor = Color.black;
        number.outlineWidth = 0.22f;
        // Text and star share sorting order 215; the glint sits one above the star so it draws on
        // top.
        number.GetComponent<MeshRenderer>().sortingOrder = 215;
        star = Child("黄色星星", root).AddComponent<SpriteRenderer>();
        star.sprite = VehicleSkinStars.SpriteForLevel(1);
        star.sortingOrder = 215;
    }

    /// <summary>
    /// Deletes direct children of `parent` that carry the badge or ring names; `Transform.Find`
    /// returns only the first match per name.
    /// </summary>
    internal static void RemoveInherited(Transform parent)
    {
        void Remove(string name)
        {
            var child = parent.Find(name);
            if (child == null)
            {
                return;
            }

            // `Object.Destroy` is deferred to the end of the frame, so the child is deactivated
            // first to stop it rendering at once.
            child.gameObject.SetActive(false);
            Object.Destroy(child.gameObject);
        }

        Remove(BadgeName);
        Remove(AuraName);
    }

    private static GameObject Child(string name, Transform parent)
    {
        var node = new GameObject(name) { layer = parent.gameObject.layer };
        node.transform.SetParent(parent, false);
        return node;
    }

    /// <summary>
    /// Sets the world position, then divides the wanted world size by the parent's lossy scale; for
    /// example a parent scale of (2, 2, 1) and a size of one gives a local scale of (0.5, 0.5, 1).
    /// </summary>
    private static void Place(Transform node, Transform parent, Vector3 position, Vector3 size)
    {
        node.SetPositionAndRotation(position, Quaternion.identity);
        var scale = parent.lossyScale;
        node.localScale = new Vector3(size.x / scale.x, size.y / scale.y, size.z / scale.z);
    }

    internal void Show(Bounds body, int level, bool desert, bool rearOnLeft)
    {
        // Syncs ring visibility before anything else, because a non-desert call returns before the
        // ring code and would otherwise leave an old ring showing.
        if (ring != null)
        {
            ring.enabled = desert;
        }
        if (!root.gameObject.activeSelf)
        {
            root.gameObject.SetActive(true);
        }

        if (shownLevel != level)
        {
            shownLevel = level;
            number.text = level.ToString(CultureInfo.InvariantCulture);
            // Forces the mesh rebuild so `textBounds`, read below, already measures the new digits
            // in this same call.
            number.ForceMeshUpdate();
            star.sprite = VehicleSkinStars.SpriteForLevel(level);
        }
        star.color = VehicleSkinStars.ToneForLevel(level);
        if (level == GlintLevel)
        {
            if (starGlint == null)
            {
                starGlint = Child("高光", star.transform).AddComponent<SpriteRenderer>();
                starGlint.sortingLayerID = star.sortingLayerID;
                starGlint.sortingOrder = star.sortingOrder + 1;
            }
            // The glint sprite depends on unscaled time; a null sprite hides the glint renderer
            // instead of drawing nothing.
            var glint = VehicleSkinStars.GlintAt(Time.unscaledTime);
            starGlint.sprite = glint;
            starGlint.enabled = glint != null;
        }
        else if (starGlint != null)
        {
            starGlint.enabled = false;
        }

        // The star grows 0.03 per level above 1: level 1 gives 0.24 and level 7 gives 0.42.
        var starSize = 0.24f + (level - 1) * 0.03f;
        var textBounds = number.textBounds;
        // Scales the text so its height becomes 0.18; the 0.01 floor avoids dividing by zero when
        // the text is empty.
        var textScale = 0.18f / Mathf.Max(0.01f, textBounds.size.y);
        var textWidth = textBounds.size.x * textScale;
        // Half the combined width of text, a 0.012 gap and the star; for example a text width of
        // 0.1 and a star of 0.24 give 0.176.
        var center = (textWidth + 0.012f + starSize) * 0.5f;
        // Keeps the badge inside the body, never more than 90% of its half-width from the chosen
        // edge.
        var inset = Mathf.Min(center + 0.045f, body.extents.x * 0.9f);
        var x = rearOnLeft ? body.min.x + inset : body.max.x - inset;
        Place(root, parent, new Vector3(x, body.min.y + 0.145f, body.min.z - 0.19f), Vector3.one);
        number.transform.localScale = Vector3.one * textScale;
        // Puts the text's left edge at `-center` and cancels its own bounds offset, so text and
        // star sit side by side around the root.
        number.transform.localPosition = new Vector3(-center + textWidth * 0.5f, 0f, 0f) - textBounds.center * textScale;
        star.transform.localPosition = new Vector3(center - starSize * 0.5f, 0f, 0f);
        // Divides by the sprite's own height so the star's world height equals `starSize`,
        // whatever sprite the level picked.
        star.transform.localScale = Vector3.one * (starSize / star.sprite.bounds.size.y);
        if (!desert)
        {
            return;
        }

        if (ring == null)
        {
            if (desertRingFrames == null)
            {
                desertRingFrames = new Sprite[RingFrameCount];
                for (var frame = 0; frame < RingFrameCount; frame++)
                {
                    desertRingFrames[frame] = MakeRing(frame * Mathf.PI * 2f / RingFrameCount);
                }
            }
            // The ring is parented to `parent`, not `root`, so `Hide` deactivating the root does
            // not hide it; that is why the ring is also disabled separately.
            ring = Child(AuraName, parent).AddComponent<SpriteRenderer>();
            ring.sortingOrder = -1;
        }
        var ringPosition = new Vector3(body.center.x, body.min.y + 0.018f, body.max.z + 0.04f);
        var ringSize = new Vector3(body.size.x * 1.18f, Mathf.Clamp(body.size.y * 0.41f, 0.26f, 0.44f), 1f);
        Place(ring.transform, parent, ringPosition, ringSize);
        // Maps time within each 1.5-second cycle to one of 20 frames; at 0.75 s that is 0.5 × 20 =
        // frame 10, and the clamp guards the upper edge against rounding.
        var frameIndex = (int)(Mathf.Repeat(Time.unscaledTime, RingCycleSeconds) / RingCycleSeconds * RingFrameCount);
        ring.sprite = desertRingFrames[Mathf.Clamp(frameIndex, 0, RingFrameCount - 1)];
        ring.enabled = true;
    }

    internal void Hide()
    {
        root.gameObject.SetActive(false);
        if (ring != null)
        {
            ring.enabled = false;
        }
    }

    /// <summary>
    /// Draws a 128×128 ring: one narrow Gaussian band and one wide Gaussian glow at radius 0.72,
    /// plus a thin inner line at 0.49. A cosine raised to the ninth power adds a bright arc at
    /// `phase`, and that arc moves around the ring from frame to frame. At 128 pixels per unit the
    /// sprite is exactly 1×1 unit, so `Place` sizes map directly to world units. `Apply(false,
    /// true)` drops the CPU-side copy of the pixels.
    /// </summary>
    private static Sprite MakeRing(float phase)
    {
        var texture = new Texture2D(128, 128, TextureFormat.RGBA32, false) { name = "沙漠之舟金色光环", filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
        var pixels = new Color[128 * 128];
        for (var row = 0; row < 128; row++)
        {
            for (var column = 0; column < 128; column++)
            {
                // Pixel-centre coordinates relative to the texture centre, so `radius` is 1.0 at
                // the edge midpoints.
                var point = new Vector2(column + 0.5f, row + 0.5f) - Vector2.one * 64f;
                var radius = point.magnitude / 64f;
                var angle = Mathf.Atan2(point.y, point.x);
                var burst = Mathf.Pow(0.5f + 0.5f * Mathf.Cos(angle - phase), 9f);
                var ringBand = Mathf.Exp(-Mathf.Pow((radius - 0.72f) / 0.048f, 2f));
                var ringGlow = Mathf.Exp(-Mathf.Pow((radius - 0.72f) / 0.13f, 2f));
                var innerGlow = Mathf.Exp(-Mathf.Pow((radius - 0.49f) / 0.033f, 2f));
                var alpha = Mathf.Clamp01((0.55f + 0.32f * burst) * ringBand + (0.21f + 0.25f * burst) * ringGlow + 0.27f * innerGlow);
                pixels[row * 128 + column] = new Color(1f, 0.54f + 0.29f * ringBand + 0.14f * burst, 0.05f + 0.29f * ringBand + 0.20f * burst, alpha);
            }
        }
        texture.SetPixels(pixels);
        texture.Apply(false, true);
        return Sprite.Create(texture, new Rect(0, 0, 128, 128), Vector2.one * 0.5f, 128f);
    }
}
