// Stand-in for UnityEngine.Input: the keys the host presses and the shakes it gives, seen by the scripts over the next frames, and the fingers it holds down (finger 0 is the mouse).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Mouse0 = 323
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static readonly Queue<KeyCode> s_Pressed = new Queue<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        static readonly SortedDictionary<int, Vector2> s_Fingers = new SortedDictionary<int, Vector2>();
        public static int touchCount => s_Fingers.Count;
        public static bool GetMouseButton(int button) => s_Fingers.ContainsKey(button);
        public static Vector3 mousePosition => s_Fingers.TryGetValue(0, out var p) ? (Vector3)p : Vector3.zero;
        /// <summary>The fingers down, by id, with their screen positions.</summary>
        public static IEnumerable<KeyValuePair<int, Vector2>> fingers => s_Fingers;

        internal static void SetFinger(int finger, Vector2? position)
        {
            if (position.HasValue) s_Fingers[finger] = position.Value;
            else s_Fingers.Remove(finger);
        }

        /// <summary>The device's acceleration: at rest (zero) but in the frame after the host shakes it.</summary>
        public static Vector3 acceleration { get; private set; }
        static Vector3 s_Jolt;

        internal static void Shake(Vector3 jolt) => s_Jolt = jolt;

        /// <summary>A press: down in the next frame, up in the one after.</summary>
        internal static void Press(KeyCode key) => s_Pressed.Enqueue(key);

        internal static void NextFrame()
        {
            s_Up.Clear();
            s_Up.UnionWith(s_Down);
            s_Down.Clear();
            while (s_Pressed.Count > 0) s_Down.Add(s_Pressed.Dequeue());
            acceleration = s_Jolt;
            s_Jolt = Vector3.zero;
        }
    }
}
