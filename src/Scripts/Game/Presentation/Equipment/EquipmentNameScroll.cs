using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls a refined item's name inside its NameClip (RectMask2D) when the name is wider than the clip:
/// only while the row is selected (its cursor, the row's first child, is shown), with a pause at each end.
/// Otherwise the name rests at the left edge.
/// </summary>
internal class EquipmentNameScroll : MonoBehaviour
{
    private const float Speed = 60f;
    private const float Hold = 1f;

    private Text label;
    private Transform row;
    private float offset;
    private float wait;
    private bool atEnd;

    internal void Bind(Text name, Transform row)
    {
        label = name;
        this.row = row;
        Rest();
    }

    private bool Selected
    {
        get
        {
            if (row == null || row.childCount == 0) return true;
            var cursor = row.GetChild(0);
            return transform.IsChildOf(cursor) || cursor.gameObject.activeSelf;
        }
    }

    private void Rest()
    {
        offset = 0;
        wait = Hold;
        atEnd = false;
        if (label != null) label.rectTransform.anchoredPosition = Vector2.zero;
    }

    private void Update()
    {
        if (label == null) return;
        var clip = (RectTransform)transform;
        var overflow = label.preferredWidth - clip.rect.width;
        if (overflow <= 0 || !Selected)
        {
            if (offset != 0) Rest();
            return;
        }
        if (wait > 0)
        {
            wait -= Time.unscaledDeltaTime;
            // 到头停一下再回到开头
            if (wait <= 0 && atEnd) Rest();
            return;
        }
        offset = Mathf.Min(overflow, offset + Speed * Time.unscaledDeltaTime);
        label.rectTransform.anchoredPosition = new Vector2(-offset, 0);
        if (offset >= overflow)
        {
            atEnd = true;
            wait = Hold;
        }
    }
}
