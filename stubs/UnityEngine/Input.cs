// Stand-in for Unity's input system: the keyboard keys and the mouse that the game reads, fed by
// FrameRunner instead of a device.
namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        private readonly string _key;
        internal ButtonControl(string key) { _key = key; }
        public bool isPressed => FrameRunner.Held.Contains(_key) || FrameRunner.Pressed.Contains(_key);
        public bool wasPressedThisFrame => FrameRunner.Pressed.Contains(_key);
    }

    public sealed class KeyControl : ButtonControl
    {
        internal KeyControl(string key) : base(key) { }
    }

    public sealed class Vector2Control
    {
        public Vector2 ReadValue() => FrameRunner.MouseDelta;
    }

    public sealed class Keyboard
    {
        /// <summary>
        /// This stub always returns an instance, unlike Unity, where Keyboard.current is null while
        /// no keyboard is connected.
        /// </summary>
        public static Keyboard current { get; } = new();
        public KeyControl wKey { get; } = new("w");
        public KeyControl aKey { get; } = new("a");
        public KeyControl sKey { get; } = new("s");
        public KeyControl dKey { get; } = new("d");
        public KeyControl eKey { get; } = new("e");
        public KeyControl pKey { get; } = new("p");
        public KeyControl escapeKey { get; } = new("esc");
        public KeyControl leftShiftKey { get; } = new("shift");
    }

    public sealed class Mouse
    {
        public static Mouse current { get; } = new();
        public Vector2Control delta { get; } = new();
        public ButtonControl leftButton { get; } = new("lmb");
    }
}
