// Stand-in for the Unity engine (UnityEngine): Input fed by the host, KeyCode and TextAnchor.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static bool _mouseHeld, _mouseDown, _mouseUp;

        /// <summary>Pixels, origin bottom-left.</summary>
        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key) { return Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return Down.Contains(key); }

        /// <summary>
        /// Only button 0 is tracked, so other buttons always read false here. Unity also reports
        /// the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && _mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && _mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && _mouseUp; }

        /// <summary>Host-facing: GetKeyDown is true during the next frame after the key goes down.</summary>
        public static void SimulateKey(KeyCode key, bool held)
        {
            if (held && Held.Add(key)) Down.Add(key);
            if (!held) Held.Remove(key);
        }

        /// <summary>Host-facing: moves the pointer (pixels); button 0 Down/Up flags hold for the next frame.</summary>
        public static void SimulateMouse(Vector3 position, bool held)
        {
            mousePosition = position;
            if (held && !_mouseHeld) _mouseDown = true;
            if (!held && _mouseHeld) _mouseUp = true;
            _mouseHeld = held;
        }

        internal static void EndFrame()
        {
            Down.Clear();
            _mouseDown = _mouseUp = false;
        }

        internal static void Clear()
        {
            Held.Clear();
            EndFrame();
            _mouseHeld = false;
            mousePosition = Vector3.zero;
        }
    }

    public enum KeyCode
    {
        Escape = 27,
        BackQuote = 96,
        LeftControl = 306
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }
}
