// Stand-in for the Unity engine (UnityEngine): Input as set by the host (mouse in world units, mouse
// buttons and keys with one-frame down/up edges, no touches), and Camera.main.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly bool[] held = new bool[3];
        static readonly bool[] pressed = new bool[3];
        static readonly bool[] released = new bool[3];
        static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static bool multiTouchEnabled { get; set; } = true;

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch[] touches
        {
            get { return Array.Empty<Touch>(); }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static bool GetMouseButton(int button)
        {
            return held[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return pressed[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return released[button];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysPressed.Contains(key);
        }

        // Host: the pointer position in world units (screen units are world units here).
        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        // Host: a button going down or up; the edge is seen during the next frame only.
        public static void SetMouseButton(int button, bool down)
        {
            if (held[button] == down) return;
            held[button] = down;
            if (down) pressed[button] = true;
            else released[button] = true;
        }

        // Host: a key press, seen by GetKeyDown during the next frame only.
        public static void PressKey(KeyCode key)
        {
            keysPressed.Add(key);
        }

        internal static void EndFrame()
        {
            Array.Clear(pressed);
            Array.Clear(released);
            keysPressed.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            Array.Clear(held);
            mousePosition = Vector3.zero;
            multiTouchEnabled = true;
        }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Ended
    }

    public enum KeyCode
    {
        Escape
    }

    public class Camera : Behaviour
    {
        // A camera that belongs to no scene object and always exists: it looks at the world so that
        // one screen unit is one world unit.
        public static Camera main { get; } = new Camera();

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }
}
