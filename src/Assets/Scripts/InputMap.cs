/*
 * Maps ten named actions to a keyboard KeyCode and a joystick button number. Rebinds are stored in
 * PlayerPrefs under "key_" and "pad_" keys, and built-in defaults are returned whenever nothing is
 * stored or the read throws. IsPressed and IsDown test the bound key, then the bound pad button,
 * and for the four direction actions the analog stick. StickDown adds first-press and auto-repeat
 * timing on unscaled time, using static fields shared by every caller. DescribeAll exports the
 * bindings as text, and AnyPadButtonDown reports which of 20 pad buttons went down this frame.
 */
using UnityEngine;

/// <summary>
/// 按键映射表：10 个动作 → 键盘按键 + 手柄按钮号。
/// 改键存进 PlayerPrefs。键盘键用整数存。
/// </summary>
public static class InputMap
{
    /// <summary>
    /// The order used by ResetAll and DescribeAll; each name also forms part of its PlayerPrefs
    /// keys.
    /// </summary>
    public static readonly string[] Actions = { "Up", "Down", "Left", "Right", "A", "B", "X", "Y", "L", "R" };

    private const string K_KEY = "key_";
    private const string K_PAD = "pad_";
    /// <summary>
    /// Field separator in DescribeAll's output.
    /// </summary>
    private const char F = '\u0001';
    /// <summary>
    /// Both axes must stay below this magnitude for the stick to count as centred.
    /// </summary>
    private const float StickDeadZone = 0.5f;

    // 每个动作的默认键盘键
    private static KeyCode DefaultKey(string action)
    {
        switch (action)
        {
            case "Up":    return KeyCode.UpArrow;
            case "Down":  return KeyCode.DownArrow;
            case "Left":  return KeyCode.LeftArrow;
            case "Right": return KeyCode.RightArrow;
            case "A":     return KeyCode.Z;
            case "B":     return KeyCode.X;
            case "X":     return KeyCode.C;
            case "Y":     return KeyCode.V;
            case "L":     return KeyCode.Q;
            case "R":     return KeyCode.E;
        }
        return KeyCode.None;
    }

    // 每个动作的默认手柄按钮号（-1 = 无默认，方向靠摇杆）
    private static int DefaultPad(string action)
    {
        switch (action)
        {
            case "A": return 0;
            case "B": return 1;
            case "X": return 2;
            case "Y": return 3;
            case "L": return 4;
            case "R": return 5;
        }
        return -1;
    }

    // ---- 读/写 ----
    public static KeyCode GetKey(string action)
    {
        if (string.IsNullOrEmpty(action)) return KeyCode.None;
        
        int v;
        try
        {
            // KeyCodes are stored as ints, for example under "key_A", with the default as the
            // fallback value.
            v = PlayerPrefs.GetInt(K_KEY + action, (int)DefaultKey(action));
        }
        catch
        {
            v = (int)DefaultKey(action);
        }
        return (KeyCode)v;
    }

    public static int GetPad(string action)
    {
        if (string.IsNullOrEmpty(action)) return -1;
        try
        {
            // A stored -1 means no pad button for that action.
            return PlayerPrefs.GetInt(K_PAD + action, DefaultPad(action));
        }
        catch
        {
            return DefaultPad(action);
        }
    }

    public static void SetKey(string action, KeyCode code)
    {
        if (string.IsNullOrEmpty(action)) return;
        try
        {
            PlayerPrefs.SetInt(K_KEY + action, (int)code);
            PlayerPrefs.Save();
        }
        catch { /* 环境不支持 PlayerPrefs 写入时不崩 */ }
    }

    public static void SetPad(string action, int n)
    {
        if (string.IsNullOrEmpty(action)) return;
        // Accepts -1 (unbound) through 19, the same range AnyPadButtonDown can report.
        if (n < -1 || n > 19) return;
        try
        {
            PlayerPrefs.SetInt(K_PAD + action, n);
            PlayerPrefs.Save();
        }
        catch { }
    }

    // 恢复全部按键表为默认值，**包含**重置手柄绑定。
    public static void ResetAll()
    {
        // Writes both defaults for every action. A failing action is skipped, and one Save at the
        // end persists them all.
        for (int i = 0; i < Actions.Length; i++)
        {
            try
            {
                PlayerPrefs.SetInt(K_KEY + Actions[i], (int)DefaultKey(Actions[i]));
                PlayerPrefs.SetInt(K_PAD + Actions[i], DefaultPad(Actions[i]));
            }
            catch { }
        }
        try
        {
            PlayerPrefs.Save();
        }
        catch { /* 环境不支持 PlayerPrefs 写入时不崩 */ }
    }

    // ---- 运行期查询 ----

    // 持续按住判定。
    public static bool IsPressed(string action)
    {
        KeyCode key = GetKey(action);
        if (key != KeyCode.None && Input.GetKey(key)) return true;
        int pad = GetPad(action);
        // Pad number n is tested as JoystickButton0 + n.
        if (pad >= 0 && Input.GetKey(KeyCode.JoystickButton0 + pad)) return true;
        // A direction held on the stick also counts as pressed, with no repeat timing.
        return IsDir(action) && StickDirection() == action;
    }

    // 单帧触发按设置绑定（KeyDown / 手柄按钮 / 摇杆方向，带 0.35s 长按重复）。
    public static bool IsDown(string action)
    {
        KeyCode key = GetKey(action);
        if (key != KeyCode.None && Input.GetKeyDown(key)) return true;
        int pad = GetPad(action);
        if (pad >= 0 && Input.GetKeyDown(KeyCode.JoystickButton0 + pad)) return true;
        // Because StickDown's state is shared, several directions can be tested in one frame: the
        // change is recorded once, and only the matching direction fires.
        return IsDir(action) && StickDown(action);
    }

    private static bool IsDir(string a)
    {
        return a == "Up" || a == "Down" || a == "Left" || a == "Right";
    }

    // 手柄连接检测：任一手柄名非空即视为已连接。
    public static bool PadConnected()
    {
        // Returns true as soon as any reported joystick name is non-empty; a null list or an
        // exception counts as disconnected.
        try
        {
            string[] names = Input.GetJoystickNames();
            if (names == null) return false;
            for (int i = 0; i < names.Length; i++)
            {
                if (!string.IsNullOrEmpty(names[i])) return true;
            }
        }
        catch { }
        return false;
    }

    // 导出格式：每动作一行 "Action\x01KeyName\x01Pad"（\x01 作分隔符）
    public static string DescribeAll()
    {
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < Actions.Length; i++)
        {
            // Produces one line per action, for example "A", F, "Z", F, "0" under the defaults.
            if (i > 0) sb.Append('\n');
            sb.Append(Actions[i]).Append(F);
            sb.Append(GetKey(Actions[i]).ToString()).Append(F);
            sb.Append(GetPad(Actions[i]));
        }
        return sb.ToString();
    }

    // 拿当前帧任意手柄按钮按下的 pad 号（-1 表示无）。
    public static bool AnyPadButtonDown(out int index)
    {
        // Checks 20 consecutive key codes starting at 330 and returns the offset of the first one
        // down this frame.
        for (int i = 0; i < 20; i++)
        {
            try
            {
                if (Input.GetKeyDown((KeyCode)(330 + i))) { index = i; return true; }
            }
            catch { }
        }
        index = -1;
        return false;
    }

    // ---- 摇杆方向：按 0.5 阈值给 up/down/left/right ----
    // StickDown：方向首下立即触发，按住 0.35s 后按 0.15s 重复。
    private static string _stickHeld = "";     // 当前在按住的方向
    private static float _stickAt = -9999f;    // 摇杆当前方向生效的时间（方向翻转时刷新）
    private static float _stickRepeatAt = -9999f;
    /// <summary>
    /// Frame on which the held direction last changed, so StickDown fires exactly on that frame.
    /// </summary>
    private static int _stickFrame = -1;

    /// <summary>
    /// Reads Horizontal/Vertical and falls back to Joy X/Joy Y when both are under 0.01. The
    /// dominant axis wins, and a tie goes horizontal. For example, x 0.6 and y -0.7 gives "Down",
    /// while both below 0.5 gives "".
    /// </summary>
    public static string StickDirection()
    {
        float x = 0f;
        float y = 0f;
        try
        {
            x = Input.GetAxisRaw("Horizontal");
            y = Input.GetAxisRaw("Vertical");
        }
        catch { }
        if (Mathf.Abs(x) < 0.01f && Mathf.Abs(y) < 0.01f)
        {
            try { x = Input.GetAxisRaw("Joy X"); } catch { }
            try { y = Input.GetAxisRaw("Joy Y"); } catch { }
        }
        if (Mathf.Abs(x) < StickDeadZone && Mathf.Abs(y) < StickDeadZone) return "";
        if (Mathf.Abs(x) >= Mathf.Abs(y)) return x > 0 ? "Right" : "Left";
        return y > 0 ? "Up" : "Down";
    }

    /// <summary>
    /// Fires on the frame a direction starts, stays silent until it has been held for 0.35 s, then
    /// repeats every 0.15 s. For example, holding Right from t=0 fires at 0, then at 0.36 (repeat
    /// stamp still 0), then again from 0.51.
    /// </summary>
    public static bool StickDown(string action)
    {
        string cur = StickDirection();
        // Releasing the stick counts as a change to "", so pressing the same direction again
        // restarts the timing.
        if (cur != _stickHeld)
        {
            _stickHeld = cur;
            _stickAt = Time.unscaledTime;
            _stickFrame = Time.frameCount;
            _stickRepeatAt = Time.unscaledTime;
        }
        if (string.IsNullOrEmpty(cur) || cur != action) return false;
        if (Time.frameCount == _stickFrame) return true;          // 方向变化的那一帧立即触发
        if (Time.unscaledTime - _stickAt < 0.35f) return false;    // 按住未满 0.35s 不重复
        if (Time.unscaledTime - _stickRepeatAt < 0.15f) return false;
        _stickRepeatAt = Time.unscaledTime;
        return true;
    }
}
