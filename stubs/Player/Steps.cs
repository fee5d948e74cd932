// Stand-in for the Unity player (not Unity's code): the scripted input. Standard input is read on a
// background thread, one step a line; the frame loop applies at most one step at the start of a
// frame, and the next step waits until that frame's OnGUI passes are done (a click or key also takes
// the following frame for its release, a drag the following seven). EOF changes nothing: the player
// keeps running.
//   click TEXT       left click at the centre of the first button, toggle, label or field of the last
//                    frame whose text contains TEXT, else `error: no control «TEXT»`
//   click X Y        left click at a screen point (MouseDown this frame, MouseUp the next)
//   rclick X Y       the same with the right button
//   drag X1 Y1 X2 Y2 left press at the first point (MouseDown), the mouse moved to the second over the
//                    next 6 frames (a MouseDrag each), released there on the frame after
//   scroll X Y N     the mouse moves to the point and the wheel turns N notches (a ScrollWheel, delta
//                    y 3 a notch; N > 0 scrolls down)
//   hscroll X Y N    the same sideways (delta x 3 a notch; N > 0 scrolls to the right)
//   move X Y         the mouse moves to the point with no button (hover), no event
//   key NAME         KeyDown with KeyCode NAME (character set for printable keys), KeyUp the next frame
//   type TEXT        one KeyDown per character, for the focused text field (`error: no focused field`)
//   wait N           let N seconds of frames pass
//   print            the last frame: `frame N`, a line per control drawn, `end`
//   quit             Application.Quit()
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Player
{
    class Steps
    {
        readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
        readonly Queue<(Action before, List<Event> events)> _followUps = new Queue<(Action, List<Event>)>();
        int _waitFrames;

        public void StartReading(TextReader input)
        {
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) _lines.Enqueue(line);
            }) { IsBackground = true, Name = "stdin" }.Start();
        }

        /// The input events of this frame: a pending release, else the next step's.
        public List<Event> TakeFrame()
        {
            if (_followUps.Count > 0)
            {
                var f = _followUps.Dequeue();
                f.before?.Invoke();
                return f.events;
            }
            var events = new List<Event>();
            if (_waitFrames > 0) { _waitFrames--; return events; }
            while (_lines.TryDequeue(out string line))
            {
                line = line.TrimEnd('\r');
                if (line.Trim().Length == 0) continue;
                Apply(line, events);
                break;
            }
            return events;
        }

        public void FrameDone() => Console.Out.Flush();

        static void Error(string text)
        {
            Console.Out.Write("error: " + text + "\n");
            Console.Out.Flush();
        }

        void Apply(string line, List<Event> events)
        {
            line = line.TrimStart();
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp);
            string rest = sp < 0 ? "" : line.Substring(sp + 1);
            switch (cmd)
            {
                case "click":
                case "rclick":
                    int button = cmd == "click" ? 0 : 1;
                    if (Point(rest, out Vector2 p)) Click(p, button, events);
                    else if (button == 0 && rest.Length > 0 && GuiState.Find(rest, out p)) Click(p, 0, events);
                    else Error(button == 0 ? "no control «" + rest + "»" : "bad point «" + rest + "»");
                    break;
                case "drag":
                    if (Numbers(rest, 4, out float[] d)) Click(new Vector2(d[0], d[1]), 0, events, new Vector2(d[2], d[3]));
                    else Error("bad drag «" + rest + "»");
                    break;
                case "scroll":
                case "hscroll":
                    if (!Numbers(rest, 3, out float[] w)) { Error("bad " + cmd + " «" + rest + "»"); break; }
                    Input.guiMouse = new Vector2(w[0], w[1]);
                    events.Add(new Event(EventType.ScrollWheel, Input.guiMouse) { delta = cmd == "scroll" ? new Vector2(0, 3 * w[2]) : new Vector2(3 * w[2], 0) });
                    break;
                case "move":
                    if (Point(rest, out Vector2 m)) Input.guiMouse = m;
                    else Error("bad point «" + rest + "»");
                    break;
                case "key":
                    if (!Key(rest.Trim(), out KeyCode k)) { Error("no key «" + rest.Trim() + "»"); break; }
                    events.Add(new Event(EventType.KeyDown, Input.guiMouse) { keyCode = k, character = Character(k) });
                    _followUps.Enqueue((null, new List<Event> { new Event(EventType.KeyUp, Input.guiMouse) { keyCode = k } }));
                    break;
                case "type":
                    if (GUIUtility.keyboardControl == 0) { Error("no focused field"); break; }
                    foreach (char c in rest) events.Add(new Event(EventType.KeyDown, Input.guiMouse) { character = c });
                    break;
                case "wait":
                    if (!float.TryParse(rest.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float secs)) { Error("bad wait «" + rest + "»"); break; }
                    int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                    _waitFrames = Math.Max(0, (int)Math.Ceiling(secs * fps) - 1);
                    break;
                case "print":
                    Console.Out.Write(GuiState.Dump());
                    Console.Out.Flush();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Error("unknown step «" + line + "»");
                    break;
            }
        }

        static bool Point(string s, out Vector2 p)
        {
            bool ok = Numbers(s, 2, out float[] v);
            p = ok ? new Vector2(v[0], v[1]) : default;
            return ok;
        }

        static bool Numbers(string s, int n, out float[] v)
        {
            string[] parts = s.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            v = new float[n];
            if (parts.Length != n) return false;
            for (int i = 0; i < n; i++)
                if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            return true;
        }

        /// The mouse moves to the point and is pressed now, released on the next frame; with `to`, it is
        /// first dragged there over 6 frames and released there.
        void Click(Vector2 p, int button, List<Event> events, Vector2? to = null)
        {
            Input.guiMouse = p;
            Input.buttons[button] = true;
            events.Add(new Event(EventType.MouseDown, p) { button = button });
            Vector2 end = to ?? p;
            for (int i = 1; to != null && i <= 6; i++)
            {
                Vector2 at = Vector2.Lerp(p, end, i / 6f);
                _followUps.Enqueue((() => Input.guiMouse = at, new List<Event> { new Event(EventType.MouseDrag, at) { button = button } }));
            }
            _followUps.Enqueue((() => Input.buttons[button] = false, new List<Event> { new Event(EventType.MouseUp, end) { button = button } }));
        }

        static bool Key(string name, out KeyCode k) =>
            Enum.TryParse(name, true, out k) && !char.IsDigit(name[0]) && name[0] != '-' && Enum.IsDefined(typeof(KeyCode), k);

        static char Character(KeyCode k)
        {
            if (k >= KeyCode.Space && k <= KeyCode.Z) return (char)(int)k;
            if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return (char)('0' + (k - KeyCode.Keypad0));
            return '\0';
        }
    }
}
