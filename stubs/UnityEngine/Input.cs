// Stand-in for the Unity engine (Input, KeyCode, TouchScreenKeyboard): no device here, so no key, button or touch is down; the host may press the keyboard's Done.
namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32 }

    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
    }

    public class TouchScreenKeyboard
    {
        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }
        public TouchScreenKeyboardType type { get; private set; }

        static TouchScreenKeyboard open;

        TouchScreenKeyboard(string text, TouchScreenKeyboardType type) { this.text = text; this.type = type; active = true; }
        public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) { return open = new TouchScreenKeyboard(text, keyboardType); }

        // Done on the last keyboard opened: the text stays, the keyboard closes (Engine.KeyboardDone).
        internal static void Finish(string text)
        {
            if (open == null || !open.active) return;
            open.text = text;
            open.done = true;
            open.active = false;
        }
    }
}
