// Stand-in for UnityEngine.Input, KeyCode, Touch and TouchPhase. The keyboard, mouse buttons and touch screen are
// devices fed by the Player through InputDevice; what the game reads follows Unity's frame rule: a key pressed
// between two frames is down (GetKeyDown) in the next frame that EngineLoop.RunFrame runs, and released (GetKeyUp)
// in the frame after. No joystick is connected. The axes are the project's: Horizontal/Vertical from the arrow
// keys and WASD, "Joy X"/"Joy Y" from the (absent) joystick.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Unity's key codes (the values are Unity's: the game stores them as ints in PlayerPrefs).
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        A = 97, B = 98, C = 99, D = 100, E = 101, Q = 113, S = 115, V = 118, W = 119, X = 120, Z = 122,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F3 = 284,
        JoystickButton0 = 330,
    }

    public enum TouchPhase { Began = 0, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        internal int m_FingerId;
        internal TouchPhase m_Phase;
        public int fingerId { get { return m_FingerId; } }
        public TouchPhase phase { get { return m_Phase; } }
    }

    /// <summary>The Player's side of the input devices. Each call takes effect at the next frame run by EngineLoop.RunFrame.</summary>
    public static class InputDevice
    {
        internal struct Span
        {
            internal int down, up;     // down during frames [down, up); GetKeyDown in frame "down"
        }

        internal static readonly object s_Lock = new object();
        internal static readonly Dictionary<KeyCode, Span> s_Keys = new Dictionary<KeyCode, Span>();
        internal static readonly Dictionary<int, Span> s_Mouse = new Dictionary<int, Span>();
        internal static readonly Dictionary<int, Span> s_Touches = new Dictionary<int, Span>();

        static int Next { get { return Time.frameCount + 1; } }

        static void Press<T>(Dictionary<T, Span> table, T key)
        {
            int next = Next;
            if (table.TryGetValue(key, out var s) && s.down <= next && next < s.up) return;
            table[key] = new Span { down = next, up = next + 1 };
        }

        static void Hold<T>(Dictionary<T, Span> table, T key, bool down)
        {
            int next = Next;
            bool has = table.TryGetValue(key, out var s);
            if (down)
            {
                if (has && s.down <= next && next < s.up) s.up = int.MaxValue;
                else s = new Span { down = next, up = int.MaxValue };
                table[key] = s;
            }
            else if (has && s.up > next)
            {
                // a key pressed and released before any frame saw it is still seen down for one frame
                s.up = s.down >= next ? s.down + 1 : next;
                table[key] = s;
            }
        }

        /// <summary>Presses and releases a key: it is down for exactly the next frame.</summary>
        public static void PressKey(KeyCode key) { lock (s_Lock) Press(s_Keys, key); }

        /// <summary>Holds a key down (true) or releases it (false), from the next frame on.</summary>
        public static void HoldKey(KeyCode key, bool down) { lock (s_Lock) Hold(s_Keys, key, down); }

        /// <summary>Holds a mouse button (0 = left) down or releases it, from the next frame on.</summary>
        public static void HoldMouseButton(int button, bool down) { lock (s_Lock) Hold(s_Mouse, button, down); }

        /// <summary>Puts a finger on the touch screen (true: Began in the next frame, then Stationary) or lifts it
        /// (false: Ended in the next frame, then gone).</summary>
        public static void Touch(int fingerId, bool down)
        {
            lock (s_Lock)
            {
                int next = Next;
                bool has = s_Touches.TryGetValue(fingerId, out var s);
                if (down)
                {
                    if (!has || s.up < next) s_Touches[fingerId] = new Span { down = next, up = int.MaxValue };
                }
                else if (has && s.up == int.MaxValue)
                {
                    s.up = Math.Max(next, s.down + 1);
                    s_Touches[fingerId] = s;
                }
            }
        }
    }

    public static class Input
    {
        static bool IsDown(InputDevice.Span s, int f) { return s.down <= f && f < s.up; }

        static bool Key(KeyCode key, bool justPressed)
        {
            lock (InputDevice.s_Lock)
            {
                if (!InputDevice.s_Keys.TryGetValue(key, out var s)) return false;
                int f = Time.frameCount;
                return justPressed ? f == s.down : IsDown(s, f);
            }
        }

        public static bool GetKey(KeyCode key) { return Key(key, false); }
        public static bool GetKeyDown(KeyCode key) { return Key(key, true); }

        public static bool GetMouseButton(int button)
        {
            lock (InputDevice.s_Lock) return InputDevice.s_Mouse.TryGetValue(button, out var s) && IsDown(s, Time.frameCount);
        }

        /// <summary>True in the frame a key or mouse button went down.</summary>
        public static bool anyKeyDown
        {
            get
            {
                lock (InputDevice.s_Lock)
                {
                    int f = Time.frameCount;
                    return InputDevice.s_Keys.Values.Any(s => s.down == f) || InputDevice.s_Mouse.Values.Any(s => s.down == f);
                }
            }
        }

        /// <summary>The raw axis value: -1, 0 or 1 from the keys (Horizontal, Vertical); the joystick axes read 0.</summary>
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal":
                    return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical":
                    return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
                case "Joy X":
                case "Joy Y":
                    return 0f;
            }
            throw new ArgumentException("Input Axis " + axisName + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
        }

        /// <summary>No joystick is connected.</summary>
        public static string[] GetJoystickNames() { return new string[0]; }

        static List<Touch> Touches()
        {
            lock (InputDevice.s_Lock)
            {
                int f = Time.frameCount;
                var list = new List<Touch>();
                foreach (var kv in InputDevice.s_Touches.OrderBy(kv => kv.Value.down).ThenBy(kv => kv.Key))
                {
                    var s = kv.Value;
                    if (f < s.down || f > s.up) continue;
                    var phase = f == s.up ? TouchPhase.Ended : f == s.down ? TouchPhase.Began : TouchPhase.Stationary;
                    list.Add(new Touch { m_FingerId = kv.Key, m_Phase = phase });
                }
                return list;
            }
        }

        public static int touchCount { get { return Touches().Count; } }

        public static Touch GetTouch(int index)
        {
            var list = Touches();
            if (index < 0 || index >= list.Count) throw new ArgumentException("Index out of bounds.");
            return list[index];
        }
    }
}
