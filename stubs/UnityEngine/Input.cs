// Stand-in for UnityEngine.Input: key and mouse state set by the host; "Down" holds only in the frame the state went down.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<int> buttons = new HashSet<int>();

        /// <summary>
        /// Unity reports the device's real touch support and touches; here the answer is always
        /// false and no touches.
        /// </summary>
        public static bool touchSupported => false;
        public static Touch[] touches => new Touch[0];
        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return buttons.Contains(button);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (!down)
            {
                keys.Remove(key);
            }
            else if (keys.Add(key))
            {
                keysDown.Add(key);
            }
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (!down)
            {
                buttons.Remove(button);
            }
            else
            {
                buttons.Add(button);
            }
        }

        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
        }

        internal static void Reset()
        {
            keys.Clear();
            buttons.Clear();
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }
}
