// Stand-in for Unity's API (input), written from this game's calls: state and real results, no rendering.
namespace UnityEngine.InputSystem.Controls
{
    public partial class ButtonControl : InputControl<float>
    {
        bool down;
        int downAt = -1, upAt = -1;
        public bool isPressed => down;
        public bool wasPressedThisFrame => downAt == InputSystem.updateCount;
        public bool wasReleasedThisFrame => upAt == InputSystem.updateCount;
        /// <summary>
        /// Gives only 0 or 1, unlike the Input System, where analog buttons such as triggers read
        /// values in between.
        /// </summary>
        public override float ReadValue() => down ? 1f : 0f;
        internal void Set(bool pressed)
        {
            if (pressed == down) return;
            down = pressed;
            if (pressed) downAt = InputSystem.updateCount; else upAt = InputSystem.updateCount;
        }
    }

    public partial class KeyControl : ButtonControl
    {
        public Key keyCode { get; }
        public KeyControl() { }
        internal KeyControl(Key key) { keyCode = key; }
    }

    public partial class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;
        public override Vector2 ReadValue() => value;
    }
}
