// Stand-in for Unity's API (input), written from this game's calls: state and real results, no rendering.
using UnityEngine.InputSystem;

namespace UnityEngine.StandIn
{
    // The "hardware" keyboard and mouse the player feeds; changes are committed at the next frame's EarlyUpdate.
    internal static partial class Devices
    {
        static Keyboard keyboard;
        static Mouse mouse;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            Runtime.Reset += OnReset;
            Runtime.EarlyUpdate += InputSystem.InputSystem.Update;
        }

        static void OnReset()
        {
            InputSystem.InputSystem.Reset();
            keyboard = (Keyboard)InputSystem.InputSystem.AddDevice("Keyboard");
            mouse = (Mouse)InputSystem.InputSystem.AddDevice("Mouse");
        }

        static Keyboard HardwareKeyboard => keyboard != null && keyboard.added ? keyboard : Keyboard.current;
        static Mouse HardwareMouse => mouse != null && mouse.added ? mouse : Mouse.current;

        internal static void PressKey(Key key)
        {
            var k = HardwareKeyboard; if (k == null) return;
            var control = k[key];
            InputSystem.InputSystem.Queue(k, 1, () => control.Set(true));
            InputSystem.InputSystem.Queue(k, 2, () => control.Set(false));
        }

        internal static void Point(Vector2 screen)
        {
            var m = HardwareMouse; if (m == null) return;
            InputSystem.InputSystem.Queue(m, 1, () => m.position.value = screen);
        }

        internal static void PressButton(int button)
        {
            var m = HardwareMouse; var control = m?.Button(button); if (control == null) return;
            InputSystem.InputSystem.Queue(m, 1, () => control.Set(true));
            InputSystem.InputSystem.Queue(m, 2, () => control.Set(false));
        }

        internal static void Scroll(float y)
        {
            var m = HardwareMouse; if (m == null) return;
            InputSystem.InputSystem.Queue(m, 1, () => m.scroll.value = new Vector2(0, y));
        }
    }
}
