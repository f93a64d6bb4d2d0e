// Stand-in for Unity's API (input), written from this game's calls: state and real results, no rendering.
using System;
using System.Globalization;
using System.IO;
using UnityEngine.InputSystem;

namespace UnityEngine.StandIn
{
    // Drives the stand-in like a player would: frames, clicks, keys, pointer. Used by tests and by stubs/Player.
    public sealed partial class Player
    {
        Player() { }

        public static Player Start(string scene)
        {
            Runtime.Start(scene);
            return new Player();
        }

        public bool Quit => Runtime.Quit;
        public int ExitCode => Runtime.ExitCode;

        public Player Frames(int n)
        {
            for (int i = 0; i < n && !Runtime.Quit; i++) Runtime.Frame();
            return this;
        }

        public Player Seconds(float s) => Frames((int)Math.Round(s * 60.0));

        public Player Click(string name)
        {
            if (!Ui.Click(name)) throw new InvalidOperationException("no active, interactable control named '" + name + "'");
            return Frames(1);
        }

        public Player Key(string keyName)
        {
            string k = keyName?.Trim() ?? "", name = Array.Find(Enum.GetNames<Key>(), n => string.Equals(n, k, StringComparison.OrdinalIgnoreCase));
            if (name == null || name == "None" || name == "IMESelected") throw new ArgumentException("unknown key '" + keyName + "'");
            Key key = Enum.Parse<Key>(name);
            Devices.PressKey(key);
            return Frames(1);
        }

        public Player Type(string text)
        {
            if (!Ui.Type(text)) throw new InvalidOperationException("no focused input field to type '" + text + "' into");
            return Frames(1);
        }

        public Player Point(float x, float y)
        {
            Devices.Point(new Vector2(x, y));
            return this;
        }

        public Player Aim(Vector3 world)
        {
            var camera = Camera.main;
            if (camera == null) throw new InvalidOperationException("no main camera to aim with");
            Vector3 screen = camera.WorldToScreenPoint(world);
            return Point(screen.x, screen.y);
        }

        public Player Press(string leftOrRight)
        {
            string b = leftOrRight?.Trim().ToLowerInvariant();
            if (b != "left" && b != "right") throw new ArgumentException("press left or right, not '" + leftOrRight + "'");
            Devices.PressButton(b == "left" ? 0 : 1);
            return Frames(1);
        }

        // n wheel notches. The stand-in runs as LinuxPlayer, where Unity reports 1 per notch (120 only on Windows).
        public Player Scroll(float n)
        {
            Devices.Scroll(n);
            return Frames(1);
        }

        public string Show() => Ui.Show();

        // One command a line; a bad command prints "! <message>" and the script goes on.
        public void Run(TextReader script, TextWriter output)
        {
            string line;
            while (!Runtime.Quit && (line = script.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                int space = line.IndexOf(' ');
                string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
                string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                if (command != "click" && command != "type") { int hash = rest.IndexOf('#'); if (hash >= 0) rest = rest.Substring(0, hash).Trim(); }
                try
                {
                    switch (command)
                    {
                        case "frames": Frames(Int(rest)); break;
                        case "seconds": Seconds(Num(rest)); break;
                        case "click": Click(rest); break;
                        case "key": Key(rest); break;
                        case "type": Type(rest); break;
                        case "point": { var a = Nums(rest, 2); Point(a[0], a[1]); break; }
                        case "aim": { var a = Nums(rest, 3); Aim(new Vector3(a[0], a[1], a[2])); break; }
                        case "press": Press(rest); break;
                        case "scroll": Scroll(Num(rest)); break;
                        case "show": output.WriteLine(Show()?.TrimEnd('\n', '\r')); break;
                        case "quit": output.Flush(); return;
                        default: throw new ArgumentException("unknown command '" + command + "'");
                    }
                }
                catch (Exception e) { output.WriteLine("! " + (e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException.Message : e.Message)); }
                output.Flush();
            }
            output.Flush();
        }

        static float Num(string s) =>
            float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : throw new ArgumentException("not a number: '" + s + "'");

        static int Int(string s) =>
            int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) && v >= 0 ? v : throw new ArgumentException("not a frame count: '" + s + "'");

        static float[] Nums(string s, int count)
        {
            var parts = s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != count) throw new ArgumentException("expected " + count + " numbers, got '" + s + "'");
            var a = new float[count];
            for (int i = 0; i < count; i++) a[i] = Num(parts[i]);
            return a;
        }
    }
}
