/*
 * Shows a red dot, plus a count capped at 99, for one RedDotManager key, and builds the dot and
 * its text at runtime when none is assigned. When enabled it reads the current total, then updates
 * from OnChanged events for its own key and from a poll every 0.3 seconds of unscaled time.
 * Refresh ignores values equal to the last one shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 挂在"带红点的 UI 对象"上（如频道按钮），订阅 RedDotManager 对应 key，
/// 控制内部红点（可自动生成）的显示和数量文本。零红点模块完全不存在此类型，
/// 因此没有任何事件订阅和每帧开销。
/// </summary>
public class RedDotView : MonoBehaviour
{
    public string key = "chat";
    [Tooltip("红点本体（可不拖，自动生成）")]
    public GameObject dot;
    [Tooltip("数量文本（可不拖，数量>1 时显示）")]
    public TMP_Text _autoNum;

    private RectTransform _dotRt;
    /// <summary>
    /// Starts at -1 so the first Refresh always applies, because totals are clamped at 0 and cannot
    /// be negative.
    /// </summary>
    private int _shown = -1;
    /// <summary>
    /// Uses unscaled time so the poll keeps running when the time scale is 0.
    /// </summary>
    private float _nextCheck;

    private void OnEnable()
    {
        EnsureDot();
        Refresh(RedDotManager.Get(key));
        // Subscribes after the first refresh, and OnDisable unsubscribes, so a disabled view
        // receives no events.
        RedDotManager.OnChanged += OnChanged;
    }

    private void OnDisable()
    {
        RedDotManager.OnChanged -= OnChanged;
    }

    // 事件漏掉时每 0.3s 轮询兜底。
    // 只比较缓存的 int，零分配；面板关闭时组件随按钮关闭
    private void Update()
    {
        if (Time.unscaledTime < _nextCheck) return;
        _nextCheck = Time.unscaledTime + 0.3f;
        int now = RedDotManager.Get(key);
        if (now != _shown) Refresh(now);
    }

    private void OnChanged(string changedKey, int value)
    {
        // Events for other keys are ignored; a parent key's view updates from the event Notify
        // raises for the parent itself.
        if (changedKey == key)
            Refresh(value);
    }

    private void Refresh(int value)
    {
        // With no dot nothing changes, and _shown is left as it was.
        if (dot == null) return;
        if (value == _shown) return;
        _shown = value;
        bool show = value > 0;
        dot.SetActive(show);
        if (show && _autoNum != null)
        {
            // Shown for any positive total, and capped for display, so 150 shows "99".
            _autoNum.text = Mathf.Min(value, 99).ToString();
            _autoNum.gameObject.SetActive(true);
        }
        else if (_autoNum != null)
        {
            _autoNum.gameObject.SetActive(false);
        }
    }

    private void EnsureDot()
    {
        if (dot != null) { return; }
        var go = new GameObject("RedDot", typeof(RectTransform));
        go.transform.SetParent(transform, false);
        var rt = (RectTransform)go.transform;
        // Anchored and pivoted at the top-right corner, 22 by 22 units, shifted 2 right and 2
        // down.
        rt.anchorMin = rt.anchorMax = new Vector2(1f, 1f);  // 右上角
        rt.pivot = new Vector2(1f, 1f);
        rt.sizeDelta = new Vector2(22f, 22f);
        rt.anchoredPosition = new Vector2(2f, -2f);

        var img = go.AddComponent<Image>();
        img.color = new Color(0.9f, 0.15f, 0.12f);
        // 用 Unity 内置圆形 Sprite，没有就保持方形（至少能看见）
        var circle = Resources.GetBuiltinResource<Sprite>("UI/Skin/Knob.psd");
        // If the built-in sprite is not found, the image stays a plain square.
        if (circle != null) { img.sprite = circle; }

        dot = go;
        _dotRt = rt;

        // 数量文本
        var numGo = new GameObject("Num", typeof(RectTransform));
        numGo.transform.SetParent(go.transform, false);
        var numRt = (RectTransform)numGo.transform;
        // Zero offsets on full anchors stretch the text over the whole dot.
        numRt.anchorMin = Vector2.zero;
        numRt.anchorMax = Vector2.one;
        numRt.offsetMin = Vector2.zero;
        numRt.offsetMax = Vector2.zero;
        _autoNum = numGo.AddComponent<TextMeshProUGUI>();
        _autoNum.fontSize = 12f;
        _autoNum.color = Color.white;
        _autoNum.alignment = TextAlignmentOptions.Center;
        // The text does not block clicks meant for the button underneath.
        _autoNum.raycastTarget = false;
        var font = Resources.Load<TMP_FontAsset>("Fonts/FMM1_凤凰点阵体 TMP");
        if (font != null) _autoNum.font = font;
        // Starts hidden until Refresh shows a positive count.
        numGo.SetActive(false);
    }
}
