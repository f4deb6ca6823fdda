// Stand-in for the Unity engine (UnityEngine): Input (set by the host), Touch, KeyCode and Screen. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        Mouse0 = 323,
    }

    public struct Touch
    {
        /// <summary>Screen position in pixels, origin at the bottom left.</summary>
        public Vector2 position;
    }

    /// <summary>Screen size in pixels, set by the host.</summary>
    public static class Screen
    {
        public static int width = 720;
        public static int height = 1280;
    }

    /// <summary>The player's input as the host reports it; the game reads it like Unity's Input.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressedSinceFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressedThisFrame = new HashSet<KeyCode>();
        static Vector2? touch;

        /// <summary>Pointer position in screen pixels; the host sets it.</summary>
        public static Vector3 mousePosition { get; set; }

        public static int touchCount => touch.HasValue ? 1 : 0;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount)
                throw new ArgumentException("Index out of bounds.");
            return new Touch { position = touch.Value };
        }

        /// <summary>True while the key (or mouse button) is held.</summary>
        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        /// <summary>True during the frame after the key went down, even if it was let go before that frame ran.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return pressedThisFrame.Contains(key);
        }

        /// <summary>Host: one finger on the screen at the position, or none (null).</summary>
        public static void SetTouch(Vector2? position)
        {
            touch = position;
        }

        /// <summary>Host: presses (held true) or releases a key or mouse button.</summary>
        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (!isHeld)
                held.Remove(key);
            else if (held.Add(key))
                pressedSinceFrame.Add(key);
        }

        /// <summary>Called first in each frame: keys pressed since the last frame count as down in this one.</summary>
        internal static void NewFrame()
        {
            pressedThisFrame.Clear();
            pressedThisFrame.UnionWith(pressedSinceFrame);
            pressedSinceFrame.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            pressedSinceFrame.Clear();
            pressedThisFrame.Clear();
            touch = null;
            mousePosition = Vector3.zero;
        }
    }
}
