using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wide layout of the equipment panels while refinement is shown: every name label that
/// EquipmentDevourPresentation.Row splits into name / star / level columns gets the star and
/// level columns added to its width, so the name keeps its original width.
/// Original sizes are remembered and restored when refinement is off.
/// </summary>
internal static class EquipmentWideLayout
{
    private static readonly Dictionary<RectTransform, Vector2> homes = new Dictionary<RectTransform, Vector2>();

    internal static void Apply(MonoBehaviour panel)
    {
        if (panel == null) return;
        var wide = EquipmentDevourPresentation.Active;
        foreach (var text in panel.GetComponentsInChildren<Text>(true))
        {
            if (IsNameLabel(text)) Resize(text.rectTransform, wide ? ColumnsWidth(text) : 0);
        }
    }

    // Row() is called on "Name" labels, and on the "Title" labels of the tank equipment rows;
    // the parts Row() builds itself (under EquipmentProgress / NameClip) are sized by Row().
    private static bool IsNameLabel(Text text)
    {
        var parent = text.transform.parent;
        if (parent == null || parent.name == "EquipmentProgress" || parent.name == "NameClip") return false;
        return text.name == "Name" || text.name == "Title" && parent.Find("Value1") != null;
    }

    // Same column widths as EquipmentDevourPresentation.Row: star 1.65 em, level 1.75 em, 8 px gaps.
    private static float ColumnsWidth(Text label)
    {
        var rect = label.rectTransform;
        var home = homes.TryGetValue(rect, out var size) ? size : rect.sizeDelta;
        var fontSize = label.resizeTextForBestFit ? label.resizeTextMaxSize : label.fontSize;
        var height = home.y > 0 ? home.y : rect.rect.height;
        if (height > 0) fontSize = Mathf.Min(fontSize, Mathf.FloorToInt(height * .83f));
        return fontSize * (1.65f + 1.75f) + 8;
    }

    private static void Resize(RectTransform rect, float extra)
    {
        if (!homes.TryGetValue(rect, out var home))
        {
            home = rect.sizeDelta;
            homes[rect] = home;
        }
        rect.sizeDelta = new Vector2(home.x + extra, home.y);
    }
}
