// Stand-in for UnityEngine.UI's interactive controls: Selectable, Button, Slider, Scrollbar, InputField and
// ScrollRect. Button.onClick fires through the pointer path (OnPointerClick from the Player's input);
// InputField.text raises onValueChanged; Slider clamps its value; ScrollRect's normalized position moves its content.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] Color m_HighlightedColor;
        [SerializeField] Color m_PressedColor;
        [SerializeField] float m_FadeDuration;

        public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }
        public Color pressedColor { get { return m_PressedColor; } set { m_PressedColor = value; } }
        public float fadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }

        internal static ColorBlock Default
        {
            get
            {
                return new ColorBlock
                {
                    m_HighlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
                    m_PressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f),
                    m_FadeDuration = 0.1f,
                };
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.Default;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        /// <summary>A left click on an active, interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Only the interactable flag is checked here; Unity's Button also refuses the click
            // when an enclosing CanvasGroup has interaction turned off.
            if (!IsActive() || !interactable) return;
            m_OnClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] float m_MinValue = 0f;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;

        /// <summary>The value, clamped to [minValue, maxValue] and rounded when whole numbers are on.</summary>
        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set
            {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_WholeNumbers) v = Mathf.Round(v);
                // The value is only stored: Unity's Slider, when the value changes, also raises
                // onValueChanged and moves its fill and handle, which this stub does not.
                m_Value = v;
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;

        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>Setting a different text raises onValueChanged (the Player types into a field this way).</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                // The text is stored as given, while Unity's InputField first applies its
                // character limit and content validation and, for a single-line field, removes
                // line breaks.
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        // Focus only routes a keyboard's keys to the field; the Player types into a field by its path.
        public void ActivateInputField() { }
        public void DeactivateInputField() { }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public enum ScrollbarVisibility { Permanent = 0, AutoHide = 1, AutoHideAndExpandViewport = 2 }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] Scrollbar m_VerticalScrollbar;
        [SerializeField] ScrollbarVisibility m_VerticalScrollbarVisibility;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }
        public ScrollbarVisibility verticalScrollbarVisibility { get { return m_VerticalScrollbarVisibility; } set { m_VerticalScrollbarVisibility = value; } }

        /// <summary>No drag or inertia is simulated, so the content has no velocity to stop.</summary>
        public void StopMovement() { }

        RectTransform ViewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

        /// <summary>The content's and the view's vertical extent (min, size) in the view's space; the content is
        /// at least as tall as the view, grown about its pivot, as Unity's ScrollRect counts it.</summary>
        void VerticalBounds(out float viewMin, out float viewSize, out float contentMin, out float contentSize)
        {
            var view = ViewRect;
            var vr = view.rect;
            viewMin = vr.yMin;
            viewSize = vr.height;
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            float lo = float.PositiveInfinity, hi = float.NegativeInfinity;
            foreach (var c in corners)
            {
                float y = view.InverseTransformPoint(c).y;
                lo = Math.Min(lo, y);
                hi = Math.Max(hi, y);
            }
            contentMin = lo;
            contentSize = hi - lo;
            float excess = viewSize - contentSize;
            if (excess > 0f)
            {
                contentMin -= excess * m_Content.pivot.y;
                contentSize = viewSize;
            }
        }

        /// <summary>0 shows the bottom of the content, 1 its top.</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                if (m_Content == null) return 0f;
                VerticalBounds(out float viewMin, out float viewSize, out float contentMin, out float contentSize);
                if (contentSize <= viewSize) return viewMin > contentMin ? 1f : 0f;
                return (viewMin - contentMin) / (contentSize - viewSize);
            }
            set
            {
                if (m_Content == null) return;
                VerticalBounds(out float viewMin, out float viewSize, out float contentMin, out float contentSize);
                float hidden = contentSize - viewSize;
                float newMin = viewMin - value * hidden;
                var pos = m_Content.anchoredPosition;
                float y = pos.y + newMin - contentMin;
                if (Math.Abs(pos.y - y) > 0.01f) m_Content.anchoredPosition = new Vector2(pos.x, y);
            }
        }
    }
}
