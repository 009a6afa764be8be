/*
 * Turns a UI element into a pollable button that also answers to keyboard keys chosen from the
 * GameObject's name. Pointer events track a single pointer: a press or a slide-in from another
 * such button starts a press, release on the same pointer records a click, and exit cancels the
 * press. LateUpdate clears the click, so pollers see it only for the rest of the frame in which it
 * occurred. ReleaseMissingPointer drops presses whose mouse button or touch is gone; it runs in
 * Update, or in LateUpdate when BattleRules.LocalArena is set. IsBattleClick lets only the first
 * poll in a frame consume a click. Disabling, losing focus or pausing releases all state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 检查点击与按住
/// 暂时不能多点触屏
/// </summary>
public class ButtonExtension : MonoBehaviour,
    IPointerDownHandler, IPointerUpHandler,
    IPointerExitHandler, IPointerEnterHandler
{
    /// <summary>
    /// isClick is true only from pointer-up until the next LateUpdate.
    /// </summary>
    private bool isPressing, isClick;
    /// <summary>
    /// Frame numbers; -2 means none, since it is below frame - 1 for every frame, so the entry
    /// always counts as stale.
    /// </summary>
    private int arenaClickFrame = -2, arenaConsumedFrame = -2;
    /// <summary>
    /// int.MinValue means no pointer; Unity uses negative IDs for the mouse and finger IDs of 0 or
    /// more for touches.
    /// </summary>
    private int pointerId = int.MinValue;
    private bool hasFocus = true;

    /// <summary>
    /// 鼠标按下或
    /// 滑过时按下
    /// </summary>
    private void PressPointer(PointerEventData eventData)
    {
        if (eventData == null || eventData.button != PointerEventData.InputButton.Left)
            return;
        // While one pointer holds the button, a second pointer is ignored.
        if (isPressing && pointerId != eventData.pointerId)
            return;
        pointerId = eventData.pointerId;
        isPressing = true;
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        PressPointer(eventData);
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if (eventData == null || pointerId != eventData.pointerId)
            return;
        bool wasPressing = isPressing;
        Release();
        // Counts as a click only if the press survived until release; a pointer that exited first
        // has already been released.
        isClick = wasPressing;
        if (wasPressing)
            arenaClickFrame = Time.frameCount;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (eventData != null && pointerId == eventData.pointerId)
            Release();
    }

    /// <summary>
    /// 滑动按下
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Only a drag that began on another ButtonExtension presses this one, allowing a slide
        // between buttons.
        if (eventData != null && eventData.pointerPress != null &&
            eventData.pointerPress.GetComponent<ButtonExtension>() != null)
            PressPointer(eventData);
    }

    private void ReleaseMissingPointer()
    {
        if (!isPressing)
            return;
        // Mouse pointer: released once the left button is no longer held.
        if (pointerId < 0)
        {
            if (!Input.GetMouseButton(0)) Release();
            return;
        }
        // Touch pointer: released if its finger ended or was canceled, or is no longer listed.
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.fingerId == pointerId)
            {
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) Release();
                return;
            }
        }
        Release();
    }
    /// <summary>
    /// 摁住A不放切菜单再回来时
    /// 会检查
    /// </summary>
    private void OnEnable()
    {
        Release();
        hasFocus = Application.isFocused;
    }

    private void OnDisable()
    {
        Release();
        arenaClickFrame = -2;
    }

    private void OnApplicationFocus(bool focused)
    {
        hasFocus = focused;
        if (!focused)
        {
            Release();
            arenaClickFrame = -2;
        }
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Release();
            arenaClickFrame = -2;
        }
    }

    /// <summary>
    /// 如果鼠标超出没有回调
    /// 则每帧判断
    /// 不要缓存mouseUp状态
    /// </summary>
    private void Update()
    {
        if (!BattleRules.LocalArena) ReleaseMissingPointer();
    }

    /// <summary>
    /// 如果鼠标超出没有回调
    /// 则每帧判断
    /// </summary>
    public void LateUpdate()
    {
        if (BattleRules.LocalArena) ReleaseMissingPointer();
        // Clears the pointer click after every script's Update has had a chance to poll it.
        isClick = false;
    }

    /// <summary>
    /// 是否被销毁了
    /// </summary>
    private bool Dead()
    {
        // Unity's overloaded == makes a destroyed object compare equal to null.
        return this == null || gameObject == null;
    }

    private bool HasInputFocus()
    {
        // Rechecked on every poll; without focus the press and any pending arena click are
        // dropped.
        hasFocus = Application.isFocused;
        if (!hasFocus)
        {
            Release();
            arenaClickFrame = -2;
        }
        return hasFocus;
    }
    /// <summary>
    /// 是否按着
    /// </summary>
    public bool IsPressing()
    {
        if (Dead() || !HasInputFocus()) return false;
        return isPressing || IsKeyPressing();
    }
    /// <summary>
    /// 是否点击 UP
    /// </summary>
    public bool IsClick()
    {
        if (Dead() || !HasInputFocus()) return false;
        if (isClick)
            return true;
        return IsKeyClick();
    }

    /// <summary>
    /// Multiple scene components can poll this button in one frame,
    /// so only the first poll may consume a click.
    /// </summary>
    internal bool IsBattleClick()
    {
        if (!BattleRules.LocalArena) return IsClick();
        if (Dead() || !HasInputFocus()) return false;
        int frame = Time.frameCount;
        // A key press is only considered when no pointer click is pending from this frame or the
        // previous one.
        return ConsumeArenaClick(frame, arenaClickFrame < frame - 1 && IsKeyClick());
    }

    private bool ConsumeArenaClick(int frame, bool keyDown)
    {
        // A pointer click at frame 10 can be consumed in frame 10 or 11; after the first success,
        // the rest of that frame returns false and the pending click resets to -2.
        if (arenaConsumedFrame == frame || (arenaClickFrame < frame - 1 && !keyDown))
            return false;
        arenaConsumedFrame = frame;
        arenaClickFrame = -2;
        return true;
    }

    /// <summary>
    /// 是否按下按键
    /// </summary>
    private bool IsKeyPressing()
    {
        if (Dead() || !HasInputFocus()) return false;

        KeyCode[] gameObjectNameList = GetKeyCodesByName();
        foreach (var key in gameObjectNameList)
            if (Input.GetKey(key)) return true;
        return InputMap.IsPressed(gameObject.name);
    }

    /// <summary>
    /// 是否点击按键
    /// </summary>
    private bool IsKeyClick()
    {
        if (Dead() || !HasInputFocus()) return false;

        KeyCode[] gameObjectNameList = GetKeyCodesByName();
        foreach (var key in gameObjectNameList)
            if (Input.GetKeyDown(key)) return true;
        return InputMap.IsDown(gameObject.name);
    }

    /// <summary>
    /// 名字获取按键
    /// </summary>
    private KeyCode[] GetKeyCodesByName()
    {
        if (Dead()) return new KeyCode[] { };

        // An InputMap binding takes priority; the four arrow names also accept W, A, S or D.
        KeyCode mappedKey = InputMap.GetKey(gameObject.name);
        if (mappedKey != KeyCode.None)
        {
            if (gameObject.name.Equals("Up")) return new[] { mappedKey, KeyCode.W };
            if (gameObject.name.Equals("Down")) return new[] { mappedKey, KeyCode.S };
            if (gameObject.name.Equals("Left")) return new[] { mappedKey, KeyCode.A };
            if (gameObject.name.Equals("Right")) return new[] { mappedKey, KeyCode.D };
            return new[] { mappedKey };
        }
        // Falls back to the fixed table below, which returns Z for unrecognized names.
        return new[] { GetKeyCodeByName() };
    }

    /// <summary>
    /// 名字获取按钮
    /// </summary>
    private KeyCode GetKeyCodeByName()
    {
        /// Arrows
        if (gameObject.name.Equals("Up")) return KeyCode.UpArrow;
        if (gameObject.name.Equals("Down")) return KeyCode.DownArrow;
        if (gameObject.name.Equals("Left")) return KeyCode.LeftArrow;
        if (gameObject.name.Equals("Right")) return KeyCode.RightArrow;

        /// XYAB
        if (gameObject.name.Equals("X")) return KeyCode.C;
        if (gameObject.name.Equals("Y")) return KeyCode.V;
        if (gameObject.name.Equals("A")) return KeyCode.Z;
        if (gameObject.name.Equals("B")) return KeyCode.X;

        /// LR
        if (gameObject.name.Equals("L")) return KeyCode.Q;
        if (gameObject.name.Equals("R")) return KeyCode.E;

        /// null
        return KeyCode.Z;
    }

    /// <summary>
    /// 松开
    /// </summary>
    public void Release()
    {
        // Called on every exit path; it also clears a click recorded this frame.
        isPressing = false;
        isClick = false;
        pointerId = int.MinValue;
    }
}
