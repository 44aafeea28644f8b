// Stand-in for the Unity engine: Input (keys and mouse, set by the player host) and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        BackQuote = 96,
        B = 98, C, E = 101, F, H = 104, K = 107, R = 114, T = 116, X = 120,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F4 = 285, F5, F6,
        LeftShift = 304, LeftControl = 306, LeftAlt = 308,
        Mouse0 = 323
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static HashSet<KeyCode> nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition; // stand-in: settable by the host
        public static Vector2 mouseScrollDelta; // stand-in: settable by the host

        public static bool GetKey(KeyCode key) { return held.Contains(key) || down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }

        // stand-in: press or release a key (or Mouse0..2); Down/Up show during the next frame
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) { if (held.Add(key)) nextDown.Add(key); }
            else if (held.Remove(key)) nextUp.Add(key);
        }

        internal static void BeginFrame()
        {
            down = nextDown; up = nextUp;
            nextDown = new HashSet<KeyCode>(); nextUp = new HashSet<KeyCode>();
        }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); nextDown.Clear(); nextUp.Clear();
            mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero;
        }
    }
}
