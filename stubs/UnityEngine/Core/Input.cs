// Stand-in for UnityEngine.Input: buttons, keys and axes whose state the start or a test sets through Driver.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Buttons and keys share one set of names: a button's name, or a KeyCode's name ("LeftShift").</summary>
    public static class Input
    {
        internal static readonly HashSet<string> held = new HashSet<string>();
        internal static readonly HashSet<string> pressed = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static HashSet<string> current = new HashSet<string>();
        static HashSet<string> down = new HashSet<string>();
        static HashSet<string> up = new HashSet<string>();

        public static bool GetButton(string buttonName) => current.Contains(buttonName);

        public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);

        public static bool GetButtonUp(string buttonName) => up.Contains(buttonName);

        public static bool GetKey(KeyCode key) => current.Contains(key.ToString());

        public static bool GetKeyDown(KeyCode key) => down.Contains(key.ToString());

        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;

        /// <summary>The wheel, from the "Mouse ScrollWheel" axis.</summary>
        public static Vector2 mouseScrollDelta => new Vector2(0f, GetAxisRaw("Mouse ScrollWheel"));

        internal static void Reset()
        {
            held.Clear();
            pressed.Clear();
            axes.Clear();
            current.Clear();
            down.Clear();
            up.Clear();
        }

        /// <summary>What is down this frame: held names and the presses queued for it; down/up are the changes.</summary>
        internal static void BeginFrame()
        {
            var now = new HashSet<string>(held);
            now.UnionWith(pressed);
            down = new HashSet<string>(now);
            down.ExceptWith(current);
            up = new HashSet<string>(current);
            up.ExceptWith(now);
            current = now;
        }

        internal static void EndFrame() => pressed.Clear();
    }
}
