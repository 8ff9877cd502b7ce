// Stand-in for the Unity engine API (UnityEngine.Input, Touch, TouchType); not Unity's code.
// No input device: the state is whatever the host or a test sets with the Simulate*/Set* methods below.
// "Down"/"Up" states last until the end of the next frame the loop runs (Engine.Tick clears them).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static Touch[] s_Touches = new Touch[0];
        static string s_InputString = string.Empty;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static Vector3 acceleration => Vector3.zero;
        public static bool anyKey => s_Held.Count > 0;
        public static bool anyKeyDown => s_Down.Count > 0;
        public static int touchCount => s_Touches.Length;
        public static Touch[] touches => (Touch[])s_Touches.Clone();

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Length) throw new ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKey(string name) => TryKey(name, out var k) && GetKey(k);
        public static bool GetKeyDown(string name) => TryKey(name, out var k) && GetKeyDown(k);
        public static bool GetKeyUp(string name) => TryKey(name, out var k) && GetKeyUp(k);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis name that was never set gives 0 here, where Unity throws an ArgumentException
        /// for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) { lock (s_Axes) return s_Axes.TryGetValue(axisName, out var v) ? v : 0f; }
        /// <summary>
        /// Returns the same value as GetAxis here, while Unity smooths GetAxis by the axis's
        /// sensitivity and gravity and leaves GetAxisRaw unsmoothed.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static void ResetInputAxes() { lock (s_Axes) s_Axes.Clear(); s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); }

        /// <summary>
        /// An unknown name gives false here, where Unity throws an ArgumentException; Unity names
        /// missing from the switch and from KeyCode, such as "up", count as unknown.
        /// </summary>
        static bool TryKey(string name, out KeyCode k)
        {
            k = KeyCode.None;
            if (string.IsNullOrEmpty(name)) return false;
            if (name.Length == 1) name = name.ToUpperInvariant();
            switch (name)
            {
                case "space": k = KeyCode.Space; return true;
                case "return": case "enter": k = KeyCode.Return; return true;
                case "escape": k = KeyCode.Escape; return true;
                case "tab": k = KeyCode.Tab; return true;
                case "left shift": k = KeyCode.LeftShift; return true;
                case "left ctrl": k = KeyCode.LeftControl; return true;
            }
            return Enum.TryParse(name, true, out k);
        }

        // ---- stand-in: state a test or the host sets ----

        public static void SimulateKeyDown(KeyCode key) { if (s_Held.Add(key)) s_Down.Add(key); }
        public static void SimulateKeyUp(KeyCode key) { if (s_Held.Remove(key)) s_Up.Add(key); }
        public static void SimulateMouseButtonDown(int button) => SimulateKeyDown(KeyCode.Mouse0 + button);
        public static void SimulateMouseButtonUp(int button) => SimulateKeyUp(KeyCode.Mouse0 + button);
        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        /// <summary>Called by Engine.Tick at the end of each frame.</summary>
        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_InputString = string.Empty;
            mouseScrollDelta = Vector2.zero;
        }

        internal static void ResetAll()
        {
            ResetInputAxes();
            s_Touches = new Touch[0];
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
            s_InputString = string.Empty;
        }
    }
}
