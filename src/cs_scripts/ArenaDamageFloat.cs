/*
 * Shows floating damage numbers over battlers on the battle canvas. The static Show entry point
 * finds or attaches one instance on the canvas, and Add takes a pooled text object from a list of
 * at most 32. LateUpdate then ages each active entry and calls Place to move, scale and fade it
 * every frame. Place projects the battler's world position through the battle camera into canvas
 * coordinates, so a number follows a moving target while it rises. The pool list and its
 * round-robin index are held on the component and change only inside these methods.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs after scripts with the default order, so LateUpdate places numbers after those scripts have
/// moved battlers that frame.
/// </summary>
[DefaultExecutionOrder(200)]
internal sealed class ArenaDamageFloat : MonoBehaviour {
    /// <summary>
    /// Pool cap: once 32 entries exist and all are active, Add overwrites an existing entry instead
    /// of creating one.
    /// </summary>
    private const int Capacity = 32;

    /// <summary>
    /// One pooled entry. Anchor keeps the last known world position, so a number still draws if its
    /// Target is destroyed mid-float.
    /// </summary>
    private sealed class Number {
        internal TextMeshProUGUI Text;
        internal Battler Target;
        internal Vector3 Anchor;
        internal Color Color;
        internal float Size, Age, Duration;
        internal bool Active;
    }

    private readonly List<Number> numbers = new List<Number>(Capacity);
    private GameObject template;
    private Camera camera;
    private RectTransform surface;
    /// <summary>
    /// Round-robin index used only when the pool is full; it wraps modulo Capacity.
    /// </summary>
    private int next;

    internal static void Show(
        Battler target,
        int amount,
        int kind,
        bool critical,
        bool superCritical,
        float size) {
        // Quietly does nothing when the manager, canvas or camera is missing, so callers need no
        // guard of their own.
        var manager = BattleManager.GetInstance();
        if (manager == null ||
            manager.battleCanvas == null ||
            manager.battleCamera == null) {
            return;
        }
        var host = manager.battleCanvas.gameObject;
        // The component is created on first use, and its camera, surface and template are set
        // once; later calls reuse them.
        var view = host.GetComponent<ArenaDamageFloat>();
        if (view == null) {
            view = host.AddComponent<ArenaDamageFloat>();
            view.camera = manager.battleCamera;
            view.surface = manager.battleCanvas.rectTransform;
            view.template = HunterArenaPreview.LoadEditorAsset<GameObject>(
                "Assets/HotfixRes/Panels/number.prefab");
        }
        view.Add(
            target,
            amount,
            kind,
            critical,
            superCritical,
            size);
    }

    private void Add(
        Battler target,
        int amount,
        int kind,
        bool critical,
        bool superCritical,
        float size) {
        // Prefers an inactive entry; a new object is instantiated only while fewer than Capacity
        // exist.
        var item = numbers.Find((Number slot) => !slot.Active);
        if (item == null && numbers.Count < Capacity) {
            var gameObject = Object.Instantiate(
                template,
                surface,
                false);
            gameObject.name = "ArenaDamageNumber";
            var text =
                gameObject.GetComponent<TextMeshProUGUI>();
            text.enableWordWrapping = false;
            text.raycastTarget = false;
            item = new Number { Text = text };
            numbers.Add(item);
        }
        // All 32 entries are busy, so the entry at next is reused. With next at 31, entry 31 is
        // restarted and next wraps to 0.
        if (item == null) {
            item = numbers[next];
            next = (next + 1) % Capacity;
        }
        // Kind 4 shows MISS in place of the amount and uses a fixed 0.85 s duration instead of the
        // tuning value.
        var missing = kind == 4;
        item.Active = true;
        item.Age = 0;
        item.Target = target;
        // Duration never drops below 0.75 s; a FloatDur of 0.5 gives 0.75.
        item.Duration = Mathf.Max(
            0.75f,
            missing ? 0.85f : BattleTuning.FloatDur);
        item.Size = size *
            (critical
                ? Mathf.Max(1f, BattleTuning.FloatCritScale)
                : 1f);
        item.Color = ColorFor(
            kind, critical, superCritical);
        item.Text.text = missing
            ? "MISS"
            : amount.ToString();
        item.Text.gameObject.SetActive(true);
        // Placing at progress 0 now puts the number at its start position this frame, not one
        // frame later.
        Place(item, 0);
        HunterArenaPreview.CheckDamageNumber(
            target,
            amount,
            item.Text);
    }

    private void LateUpdate() {
        foreach (var number in numbers) {
            if (!number.Active) {
                continue;
            }
            // Unscaled time keeps numbers rising and fading even when Time.timeScale is slowed or
            // 0.
            number.Age += Time.unscaledDeltaTime;
            // An expired entry is hidden and becomes free for Add to reuse.
            if (number.Age >= number.Duration) {
                number.Active = false;
                number.Text.gameObject.SetActive(false);
                continue;
            }
            Place(number, number.Age / number.Duration);
        }
    }

    private void Place(Number number, float progress) {
        // Refreshes the anchor from the live target; once the target is gone, the stored anchor is
        // used.
        if (number.Target != null) {
            number.Anchor = number.Target.transform.position +
                Vector3.up * 0.72f +
                DiamondTankPresentation.BattleModelOffset(
                    number.Target);
        }
        // Ease-out curve: progress 0.5 gives 0.75 of the full rise, so the number moves fast at
        // first and then slows.
        var eased =
            1 - (1 - progress) * (1 - progress);
        var world = number.Anchor +
            Vector3.up * (eased * BattleTuning.FloatRise);
        var viewport = camera.WorldToViewportPoint(world);
        var rect = surface.rect;
        var rectTransform = number.Text.rectTransform;
        // Canvas pixels covered by one world unit of height at this depth, so the text shrinks as
        // the target moves farther away.
        var unit = Mathf.Abs(
            camera.WorldToViewportPoint(
                world + Vector3.up).y -
            viewport.y) * rect.height;
        // Scale is Size times 10 times unit over fontSize, at least 0.05; Size 0.1, unit 40 and
        // fontSize 40 give 1.0.
        rectTransform.localScale = Vector3.one *
            Mathf.Max(
                0.05f,
                number.Size * 10f * unit /
                number.Text.fontSize);
        // Caps y at half the surface height less the scaled font size, never below 0, to keep the
        // number from rising past the top.
        var limit = Mathf.Max(
            0,
            rect.height * 0.5f -
            number.Text.fontSize *
                rectTransform.localScale.y);
        // Viewport 0 to 1 becomes an offset from the centre; viewport x 0.75 on an 800-wide
        // surface gives 200.
        rectTransform.anchoredPosition = new Vector2(
            (viewport.x - 0.5f) * rect.width,
            Mathf.Min(
                (viewport.y - 0.5f) * rect.height,
                limit));
        var color = number.Color;
        // Alpha holds at 1 until 58% of the lifetime, then falls linearly to 0; progress 0.79
        // gives about 0.5.
        color.a = 1 - Mathf.InverseLerp(0.58f, 1f, progress);
        number.Text.color = color;
    }

    /// <summary>
    /// Super-critical takes priority over critical, and critical over kind; kinds without a case,
    /// such as 3, are white.
    /// </summary>
    private static Color ColorFor(
        int kind,
        bool critical,
        bool superCritical) {
        if (superCritical) {
            return new Color(0.247f, 0.663f, 1f);
        }
        if (critical) {
            return new Color(1f, 0.88f, 0.28f);
        }
        switch (kind) {
            case 0:
                return new Color(0.72f, 0.94f, 1f);
            case 1:
                return new Color(1f, 0.68f, 0.22f);
            case 2:
                return new Color(1f, 0.42f, 0.42f);
            case 4:
                return new Color(0.78f, 0.93f, 1f);
            default:
                return Color.white;
        }
    }
}
