// Stand-in for Unity's API (input), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public abstract partial class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        public override string ToString() => name;
    }

    public abstract partial class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public partial class InputDevice : InputControl
    {
        internal string layout;
        public bool added { get; internal set; }
        public bool enabled { get; internal set; } = true;
        public virtual void MakeCurrent() { }
        internal virtual void BeginUpdate() { }
        internal virtual void EndUpdate() { }
        internal virtual void OnRemoved() { }
        internal T Control<T>(string name) where T : InputControl, new() => new T { name = name, device = this };
    }

    public partial class Pointer : InputDevice
    {
        public Vector2Control position { get; }
        public Pointer() { position = Control<Vector2Control>("position"); }
    }

    public partial class Mouse : Pointer
    {
        public static Mouse current { get; internal set; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public Vector2Control scroll { get; }
        public Mouse()
        {
            leftButton = Control<ButtonControl>("leftButton"); rightButton = Control<ButtonControl>("rightButton");
            scroll = Control<Vector2Control>("scroll");
        }
        public override void MakeCurrent() => current = this;
        internal override void BeginUpdate() => scroll.value = default;   // scroll is a per-frame delta
        internal override void OnRemoved() { if (current == this) current = null; }
        /// <summary>
        /// Only the left and right buttons exist in this stub, so any other index gives null.
        /// Unity's Mouse also has middle, forward and back buttons.
        /// </summary>
        internal ButtonControl Button(int button) => button == (int)MouseButton.Left ? leftButton : button == (int)MouseButton.Right ? rightButton : null;
    }

    public partial class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; }
        readonly KeyControl[] keys;
        public ReadOnlyArray<KeyControl> allKeys { get; }
        public ButtonControl shiftKey { get; }
        public ButtonControl ctrlKey { get; }
        public ButtonControl altKey { get; }
        public Keyboard()
        {
            keys = Enum.GetValues<Key>().Where(k => k != Key.None && k != Key.IMESelected).OrderBy(k => (int)k)
                .Select(k => new KeyControl(k) { name = k.ToString(), device = this }).ToArray();
            allKeys = new ReadOnlyArray<KeyControl>(keys);
            shiftKey = Control<ButtonControl>("shift"); ctrlKey = Control<ButtonControl>("ctrl"); altKey = Control<ButtonControl>("alt");
        }
        public KeyControl this[Key key]
        {
            get
            {
                int i = (int)key - 1;
                if (i < 0 || i >= keys.Length) throw new ArgumentOutOfRangeException(nameof(key));
                return keys[i];
            }
        }
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl eKey => this[Key.E];
        public KeyControl qKey => this[Key.Q];
        public KeyControl leftMetaKey => this[Key.LeftMeta];
        public KeyControl rightMetaKey => this[Key.RightMeta];
        public override void MakeCurrent() => current = this;
        internal override void OnRemoved() { if (current == this) current = null; }
        internal override void EndUpdate()
        {
            shiftKey.Set(this[Key.LeftShift].isPressed || this[Key.RightShift].isPressed);
            ctrlKey.Set(this[Key.LeftCtrl].isPressed || this[Key.RightCtrl].isPressed);
            altKey.Set(this[Key.LeftAlt].isPressed || this[Key.RightAlt].isPressed);
        }
    }

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected
    }

    public readonly partial struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;
        public ReadOnlyArray(TValue[] array) { this.array = array ?? Array.Empty<TValue>(); }
        public int Count => array?.Length ?? 0;
        public TValue this[int index] => array[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class InputSettings
    {
        public enum ScrollDeltaBehavior { UniformAcrossAllPlatforms, KeepPlatformSpecificInputRange }
        public ScrollDeltaBehavior scrollDeltaBehavior { get; set; } = ScrollDeltaBehavior.UniformAcrossAllPlatforms;
    }

    public static partial class InputSystem
    {
        static readonly List<InputDevice> all = new List<InputDevice>();
        static readonly Dictionary<string, string> layouts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static readonly List<(int at, InputDevice device, Action apply)> queue = new List<(int, InputDevice, Action)>();
        internal static int updateCount;

        public static InputSettings settings { get; set; } = new InputSettings();
        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(all.ToArray());

        /// <summary>
        /// This stub keeps only the layout's name and its "extend" base from the JSON and ignores
        /// any controls it declares. Unity builds the full layout.
        /// </summary>
        public static void RegisterLayout(string json, string name = null)
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            name ??= root.TryGetProperty("name", out var n) ? n.GetString() : null;
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Layout has no name", nameof(json));
            layouts[name] = root.TryGetProperty("extend", out var e) ? e.GetString() : null;
        }

        public static void RemoveLayout(string name)
        {
            if (!layouts.Remove(name)) return;
            foreach (var d in all.Where(d => string.Equals(d.layout, name, StringComparison.OrdinalIgnoreCase)).ToArray()) RemoveDevice(d);
        }

        public static InputDevice AddDevice(string layout, string name = null)
        {
            string type = layout;
            // The layout is resolved by following "extend" links, up to 32 steps, until it reaches
            // Mouse or Keyboard. Any other chain ends in an ArgumentException, whereas Unity can
            // also create its other built-in devices, such as Gamepad.
            for (int depth = 0; type != null && !IsBuiltIn(type) && depth < 32; depth++) type = layouts.TryGetValue(type, out var ext) ? ext : null;
            InputDevice device = string.Equals(type, "Mouse", StringComparison.OrdinalIgnoreCase) ? new Mouse()
                : string.Equals(type, "Keyboard", StringComparison.OrdinalIgnoreCase) ? new Keyboard()
                : throw new ArgumentException("Cannot find layout '" + layout + "'", nameof(layout));
            device.layout = layout; device.name = name ?? layout; device.device = device;
            device.added = true; device.enabled = true;
            all.Add(device);
            device.MakeCurrent();
            return device;
        }

        static bool IsBuiltIn(string layout) => string.Equals(layout, "Mouse", StringComparison.OrdinalIgnoreCase) || string.Equals(layout, "Keyboard", StringComparison.OrdinalIgnoreCase);

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null || !all.Remove(device)) return;
            device.added = false;
            queue.RemoveAll(e => e.device == device);
            device.OnRemoved();
        }

        public static void EnableDevice(InputDevice device) { if (device != null) device.enabled = true; }
        public static void DisableDevice(InputDevice device) { if (device != null) device.enabled = false; }

        public static void QueueStateEvent<TState>(InputDevice device, TState state, double time = -1) where TState : struct
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (!device.added) throw new InvalidOperationException("Cannot queue state event for device '" + device.name + "' because it has not been added to the system");
            // Only a MouseState sent to a Mouse is accepted, and the time argument is ignored.
            // Only position and button bits 0 (left) and 1 (right) are applied, one update later,
            // so Unity's delta, scroll and middle-button data in that state has no effect here.
            if (device is Mouse mouse && state is MouseState s)
                Queue(mouse, 1, () => { mouse.position.value = s.position; mouse.leftButton.Set((s.buttons & 1) != 0); mouse.rightButton.Set((s.buttons & 2) != 0); });
            else throw new InvalidOperationException("State " + typeof(TState).Name + " does not fit device '" + device.name + "'");
        }

        // Queues a change for the device, applied by the update `after` frames from now (1 = the next frame).
        internal static void Queue(InputDevice device, int after, Action apply) => queue.Add((updateCount + after, device, apply));

        // Runtime.EarlyUpdate: roll per-frame state, then commit the events due this frame in queue order.
        internal static void Update()
        {
            updateCount++;
            foreach (var d in all.ToArray()) d.BeginUpdate();
            var due = queue.Where(e => e.at <= updateCount).ToList();
            queue.RemoveAll(e => e.at <= updateCount);
            foreach (var e in due)
                if (e.device.added && e.device.enabled) { e.apply(); e.device.MakeCurrent(); }
            foreach (var d in all.ToArray()) d.EndUpdate();
        }

        // Runtime.Reset: no devices, layouts or queued events; then a fresh keyboard and mouse, made current.
        internal static void Reset()
        {
            foreach (var d in all) d.added = false;
            all.Clear(); layouts.Clear(); queue.Clear();
            settings = new InputSettings();
            Keyboard.current = null; Mouse.current = null;
        }
    }
}
