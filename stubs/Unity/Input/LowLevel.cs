// Stand-in for Unity's API (input), written from this game's calls: state and real results, no rendering.
namespace UnityEngine.InputSystem.LowLevel
{
    public enum MouseButton { Left, Right, Middle, Forward, Back }

    public partial struct MouseState
    {
        public Vector2 position;
        public ushort buttons;
    }
}
