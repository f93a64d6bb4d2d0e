/*
 * Keeps a key for each study command, starting from the default table and replacing it with a JSON
 * list saved in PlayerPrefs when that list passes every check. Bindings load on the first lookup,
 * and Assign and Reset save at once and call ConsumeHeld, so the key that finished a rebind does
 * not also fire its new command. Pressed and Held return false during that suppression, for keys
 * still held from it, and whenever a modifier is down; Tick must run each frame to release
 * consumed keys once they are let go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DralaRo
{
    public static class StudyKeyBindings
    {
        public sealed class Definition
        {
            public readonly StudyCommand command;
            public readonly string label;
            /// <summary>
            /// Index into Groups.
            /// </summary>
            public readonly int group;
            public readonly Key defaultKey;
            public Definition(StudyCommand command, string label, int group, Key key)
            {
                this.command = command; this.label = label; this.group = group; defaultKey = key;
            }
        }

        public static readonly string[] Groups = { "カメラ", "建設・表示", "営業・メニュー" };
        public static readonly Definition[] Definitions =
        {
            new Definition(StudyCommand.PanUp, "奥へ移動", 0, Key.W),
            new Definition(StudyCommand.PanDown, "手前へ移動", 0, Key.S),
            new Definition(StudyCommand.PanLeft, "左へ移動", 0, Key.A),
            new Definition(StudyCommand.PanRight, "右へ移動", 0, Key.D),
            new Definition(StudyCommand.TurnLeft, "左へ視点回転", 0, Key.Q),
            new Definition(StudyCommand.TurnRight, "右へ視点回転", 0, Key.E),
            new Definition(StudyCommand.ZoomIn, "拡大", 0, Key.PageUp),
            new Definition(StudyCommand.ZoomOut, "縮小", 0, Key.PageDown),
            new Definition(StudyCommand.Home, "宿へ戻る", 0, Key.H),
            new Definition(StudyCommand.Overview, "全景を見る", 0, Key.Home),
            new Definition(StudyCommand.RotateBuilding, "建物を回転", 1, Key.R),
            new Definition(StudyCommand.Interior, "外観／室内", 1, Key.F),
            new Definition(StudyCommand.Floor1, "1階を表示", 1, Key.Digit1),
            new Definition(StudyCommand.Floor2, "2階を表示", 1, Key.Digit2),
            new Definition(StudyCommand.Floor3, "3階を表示", 1, Key.Digit3),
            new Definition(StudyCommand.Build, "建設の施設図鑑", 1, Key.B),
            new Definition(StudyCommand.Management, "経営パネル", 1, Key.M),
            new Definition(StudyCommand.Pause, "営業を停止／再開", 2, Key.Space),
            new Definition(StudyCommand.Speed, "営業速度を切替", 2, Key.F2),
            new Definition(StudyCommand.Save, "保存", 2, Key.F5),
            new Definition(StudyCommand.Menu, "解除／戻る／メニュー", 2, Key.Escape),
            new Definition(StudyCommand.Help, "遊び方", 2, Key.F1)
        };

        [Serializable]
        private sealed class Entry { public StudyCommand action; public Key key; }

        [Serializable]
        private sealed class Saved
        {
            public int version = 1;
            public List<Entry> entries = new List<Entry>();
        }

        public const string PreferenceKey = "OnsenInn.Keys.v1";
        private static Dictionary<StudyCommand, Key> bindings;
        private static readonly HashSet<Key> consumed = new HashSet<Key>();
        /// <summary>
        /// Last frame on which all input is ignored; -1 means none.
        /// </summary>
        private static int suppressThrough = -1;

        public static bool Suppressed => Time.frameCount <= suppressThrough;

        /// <summary>
        /// Escape is excluded here, so only the default table or a saved Menu binding can give it
        /// to a command.
        /// </summary>
        public static bool Allowed(Key key) =>
            key != Key.None && Enum.IsDefined(typeof(Key), key) &&
            key != Key.Escape && key != Key.Enter && key != Key.NumpadEnter &&
            key != Key.UpArrow && key != Key.DownArrow &&
            key != Key.LeftArrow && key != Key.RightArrow && key != Key.Tab &&
            key != Key.LeftShift && key != Key.RightShift &&
            key != Key.LeftCtrl && key != Key.RightCtrl &&
            key != Key.LeftAlt && key != Key.RightAlt &&
            key != Key.LeftMeta && key != Key.RightMeta &&
            key != Key.ContextMenu && key != Key.PrintScreen;

        private static Dictionary<StudyCommand, Key> Defaults() =>
            Definitions.ToDictionary(d => d.command, d => d.defaultKey);

        public static void Reload()
        {
            bindings = Defaults();
            // With no saved value the defaults stand.
            if (!PlayerPrefs.HasKey(PreferenceKey)) return;
            try
            {
                var saved = JsonUtility.FromJson<Saved>(PlayerPrefs.GetString(PreferenceKey));
                // Any bad entry keeps the defaults: a wrong version or count, an undefined
                // command, a disallowed key (Escape is accepted only for Menu), or a command or
                // key used twice. Parse errors are swallowed the same way.
                if (saved == null || saved.version != 1 || saved.entries == null ||
                    saved.entries.Count != Definitions.Length) return;
                var next = new Dictionary<StudyCommand, Key>();
                foreach (var entry in saved.entries)
                {
                    if (entry == null ||
                        !Enum.IsDefined(typeof(StudyCommand), entry.action) ||
                        (!Allowed(entry.key) && !(entry.action == StudyCommand.Menu && entry.key == Key.Escape)) ||
                        next.ContainsKey(entry.action) || next.Values.Contains(entry.key)) return;
                    next.Add(entry.action, entry.key);
                }
                // Bindings change only after every entry has passed.
                bindings = next;
            }
            catch (Exception) { }
        }

        private static void Ensure()
        {
            if (bindings == null) Reload();
        }

        public static Key Get(StudyCommand action)
        {
            Ensure();
            return bindings[action];
        }

        /// <summary>
        /// Throws if the command has no Definition.
        /// </summary>
        public static string Label(StudyCommand action) =>
            Definitions.First(d => d.command == action).label;

        /// <summary>
        /// Relies on Digit1..Digit9 being consecutive in Key, so Digit3 gives 2 + 1 = "3".
        /// </summary>
        public static string KeyName(Key key) =>
            key >= Key.Digit1 && key <= Key.Digit9 ? (key - Key.Digit1 + 1).ToString() :
            key == Key.Digit0 ? "0" :
            key == Key.Escape ? "Esc" : key.ToString();

        public static string Name(StudyCommand action) => KeyName(Get(action));

        public static StudyCommand? Conflict(StudyCommand action, Key key)
        {
            // Returns the first other command already on key, or null.
            Ensure();
            foreach (var pair in bindings)
                if (pair.Key != action && pair.Value == key) return pair.Key;
            return null;
        }

        public static bool Assign(StudyCommand action, Key key, bool swap = false)
        {
            Ensure();
            // A disallowed key fails without changing or saving anything.
            if (!Allowed(key)) return false;
            var conflict = Conflict(action, key);
            if (conflict.HasValue && !swap) return false;
            Key previous = bindings[action];
            // A swap would hand Escape to the other command, so it is refused when this command
            // holds Escape.
            if (conflict.HasValue && previous == Key.Escape) return false;
            // Swapping: the conflicting command takes this command's old key.
            if (conflict.HasValue) bindings[conflict.Value] = previous;
            bindings[action] = key;
            Save();
            ConsumeHeld();
            return true;
        }

        public static void Reset()
        {
            bindings = Defaults();
            Save();
            ConsumeHeld();
        }

        private static void Save()
        {
            var saved = new Saved();
            // Entries follow Definitions order with version 1, matching what Reload checks.
            foreach (var definition in Definitions)
                saved.entries.Add(new Entry { action = definition.command, key = bindings[definition.command] });
            PlayerPrefs.SetString(PreferenceKey, JsonUtility.ToJson(saved));
            PlayerPrefs.Save();
        }

        public static void ConsumeHeld()
        {
            // Covers this frame and the next: called on frame 100, Suppressed stays true through
            // frame 101.
            suppressThrough = Time.frameCount + 1;
            if (Keyboard.current != null)
                foreach (var control in Keyboard.current.allKeys)
                    if (control.isPressed) consumed.Add(control.keyCode);
        }

        /// <summary>
        /// Call once per frame; a consumed key becomes usable again on the first Tick after it is
        /// released.
        /// </summary>
        public static void Tick()
        {
            var keyboard = Keyboard.current;
            // Without a keyboard every consumed key is dropped.
            consumed.RemoveWhere(key => keyboard == null || !keyboard[key].isPressed);
        }

        private static bool Modifiers() =>
            Keyboard.current != null &&
            (Keyboard.current.ctrlKey.isPressed || Keyboard.current.altKey.isPressed ||
             Keyboard.current.shiftKey.isPressed || Keyboard.current.leftMetaKey.isPressed ||
             Keyboard.current.rightMetaKey.isPressed);

        public static bool Pressed(StudyCommand action)
        {
            var keyboard = Keyboard.current;
            Key key = Get(action);
            // keyboard.added excludes a device that is no longer added to the input system.
            return !Suppressed && keyboard != null && keyboard.added &&
                   !Modifiers() && !consumed.Contains(key) && keyboard[key].wasPressedThisFrame;
        }

        public static bool Held(StudyCommand action)
        {
            var keyboard = Keyboard.current;
            Key key = Get(action);
            return !Suppressed && keyboard != null && keyboard.added &&
                   !Modifiers() && !consumed.Contains(key) && keyboard[key].isPressed;
        }
    }
}
