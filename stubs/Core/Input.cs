// Stand-in for the Unity engine: the Input System devices the scripts read (Keyboard, Gamepad,
// Mouse and their controls) and the legacy Input class, both fed by the host.
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal bool held;
        internal int pressedFrame = -1;

        public bool isPressed => held;
        public bool wasPressedThisFrame => pressedFrame == Engine.FrameCount;

        internal void Set(bool down)
        {
            // A press shows on the next frame the engine runs.
            if (down && !held) pressedFrame = Engine.FrameCount + 1;
            held = down;
        }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class StickControl : Vector2Control { }
}

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        internal readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>();

        public static Keyboard current { get; internal set; } = new Keyboard();

        internal KeyControl Key(string name)
        {
            if (!keys.TryGetValue(name.ToLowerInvariant(), out var k)) keys[name.ToLowerInvariant()] = k = new KeyControl();
            return k;
        }

        public KeyControl wKey => Key("w");
        public KeyControl aKey => Key("a");
        public KeyControl sKey => Key("s");
        public KeyControl dKey => Key("d");
        public KeyControl eKey => Key("e");
        public KeyControl cKey => Key("c");
        public KeyControl spaceKey => Key("space");
        public KeyControl escapeKey => Key("escape");
        public KeyControl upArrowKey => Key("uparrow");
        public KeyControl downArrowKey => Key("downarrow");
    }

    public class Gamepad
    {
        public static Gamepad current { get; internal set; }

        public ButtonControl buttonEast { get; } = new ButtonControl();
        public ButtonControl buttonNorth { get; } = new ButtonControl();
        public ButtonControl startButton { get; } = new ButtonControl();
        public StickControl leftStick { get; } = new StickControl();
    }

    public class Mouse
    {
        internal int scrollFrame = -1;
        internal Vector2 scrollDelta;

        public static Mouse current { get; internal set; } = new Mouse();

        // The scroll delta lasts for the one frame after the host scrolls.
        public Vector2Control scroll => new Vector2Control { value = scrollFrame == Engine.FrameCount ? scrollDelta : new Vector2(0f, 0f) };
    }
}

namespace UnityEngine
{
    public enum KeyCode { R, Escape }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => GetKeyDown(key.ToString());
        public static bool GetKeyDown(string name) => Keyboard.current != null && Keyboard.current.Key(name).wasPressedThisFrame;
        /// <summary>
        /// Only "Mouse ScrollWheel" gives a value here, and any other axis name gives 0. Unity
        /// reads the axes set up in its Input Manager and throws an ArgumentException for a name
        /// that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) =>
            axisName == "Mouse ScrollWheel" ? Mouse.current.scroll.ReadValue().y : 0f;
    }
}
