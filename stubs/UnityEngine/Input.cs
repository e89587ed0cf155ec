// Stand-in for Unity's Input: the host presses and releases keys and mouse buttons between frames.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly List<KeyValuePair<KeyCode, bool>> pending = new List<KeyValuePair<KeyCode, bool>>();
        internal static Vector2 pendingScroll;
        private static Vector2 scroll;
        internal static Vector3 mousePositionValue;

        public static Vector3 mousePosition => mousePositionValue;
        public static Vector2 mouseScrollDelta => scroll;
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        /// <summary>
        /// This is always 0 here, so touch paths in scripts never run. Unity reports the touches on
        /// the device.
        /// </summary>
        public static int touchCount => 0;

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return up.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return down.Contains(KeyCode.Mouse0 + button);
        }

        internal static void Queue(KeyCode key, bool press)
        {
            pending.Add(new KeyValuePair<KeyCode, bool>(key, press));
        }

        internal static void BeginFrame()
        {
            foreach (KeyValuePair<KeyCode, bool> change in pending)
            {
                if (change.Value)
                {
                    if (held.Add(change.Key)) down.Add(change.Key);
                }
                else if (held.Remove(change.Key))
                {
                    up.Add(change.Key);
                }
            }
            pending.Clear();
            scroll = pendingScroll;
            pendingScroll = Vector2.zero;
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            scroll = Vector2.zero;
        }

        internal static void ResetState()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            pending.Clear();
            pendingScroll = scroll = Vector2.zero;
            mousePositionValue = Vector3.zero;
        }
    }
}
