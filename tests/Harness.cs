using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace GarriTec.Tests
{
    /// A program of the build run under Mono, its output lines collected as they come.
    public class MonoProcess : IDisposable
    {
        public static readonly string Build = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        protected readonly Process Proc;
        readonly List<string> _lines = new List<string>();
        /// What the program wrote to standard error (the engine reports script exceptions there).
        public readonly List<string> Errors = new List<string>();
        int _seen;

        public MonoProcess(string exe, string args, string home = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                RedirectStandardError = true, StandardOutputEncoding = System.Text.Encoding.UTF8,
            };
            if (home != null) psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["LANG"] = "ru_RU.UTF-8";   // a Russian desktop: the game's first language
            Proc = Process.Start(psi);
            Proc.StandardInput.AutoFlush = true;
            Proc.OutputDataReceived += (_, e) => { if (e.Data != null) lock (_lines) { _lines.Add(e.Data); Monitor.PulseAll(_lines); } };
            Proc.ErrorDataReceived += (_, e) =>
            {
                if (e.Data == null) return;
                lock (Errors) Errors.Add(e.Data);
                Console.Error.WriteLine("  [" + Path.GetFileName(exe) + "] " + e.Data);
            };
            Proc.BeginOutputReadLine();
            Proc.BeginErrorReadLine();
        }

        public void Send(string line) => Proc.StandardInput.WriteLine(line);

        /// Waits for the next output line (after those already taken) that matches.
        public string WaitLine(Func<string, bool> match, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            lock (_lines)
                while (true)
                {
                    for (; _seen < _lines.Count; _seen++)
                        if (match(_lines[_seen])) return _lines[_seen++];
                    var left = until - DateTime.Now;
                    if (left <= TimeSpan.Zero) throw new TimeoutException("no matching line; last: " + string.Join(" | ", _lines.Skip(Math.Max(0, _lines.Count - 8))));
                    Monitor.Wait(_lines, left);
                }
        }

        public virtual void Dispose()
        {
            try { if (!Proc.HasExited) { Proc.Kill(); Proc.WaitForExit(5000); } } catch (InvalidOperationException) { }
        }
    }

    /// The game-server stand-in on a free port.
    public class ServerProcess : MonoProcess
    {
        public readonly int Port;

        public ServerProcess() : base(Path.Combine(Build, "GameServer", "GameServer.exe"), "0")
        {
            Port = int.Parse(WaitLine(l => l.StartsWith("listening ")).Substring(10));
        }
    }

    /// The game (the player running the scripts) against a server stand-in, with its own home folder.
    public class GameProcess : MonoProcess
    {
        public readonly string Home;

        public GameProcess(ServerProcess server, string home = null, string args = "")
            : this(server, home ?? NewHome(), args, true) { }

        GameProcess(ServerProcess server, string home, string args, bool _)
            : base(Path.Combine(Build, "GarriTec", "GarriTec.exe"), "-server ws://127.0.0.1:" + server.Port + " -profile t " + args, home)
        {
            Home = home;
        }

        public static string NewHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "garritec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        /// The controls of the last frame, a line each (`button "text" x,y,w,h`).
        public List<string> Dump()
        {
            Send("print");
            WaitLine(l => l.StartsWith("frame "));
            var lines = new List<string>();
            for (string l; (l = WaitLine(_ => true)) != "end";) lines.Add(l);
            return lines;
        }

        /// Waits until a control of the frame holds the text; returns that frame.
        public List<string> WaitFor(string text, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                var d = Dump();
                if (d.Any(l => l.Contains(text))) return d;
                if (DateTime.Now > until) throw new TimeoutException("no «" + text + "» in:\n" + string.Join("\n", d.Where(l => !l.StartsWith("texture"))));
                Thread.Sleep(200);
            }
        }

        /// Waits until the first control that holds the text is drawn and stays in place (a card that opens
        /// slides in first; what keeps moving is taken after 2 s); returns that frame.
        List<string> Settled(string text)
        {
            var until = DateTime.Now.AddSeconds(2);
            for (string was = null; ; Thread.Sleep(100))
            {
                var d = WaitFor(text);
                string now = d.First(l => l.Contains(text));
                if (now == was || DateTime.Now > until) return d;
                was = now;
            }
        }

        /// Clicks the first control that holds the text, once it is drawn and in place.
        public void Click(string text)
        {
            Settled(text);
            Send("click " + text);
            Send("wait 0.2");
        }

        /// Clicks (`click` or `rclick`) the centre of the first control of the frame whose dump line starts so
        /// (`texture WxH x,y,w,h`, `button "text" `): a plain click takes the first control that holds the text.
        public void ClickAt(string step, string control)
        {
            string line = Settled(control).Find(l => l.StartsWith(control));
            var r = Box(line);
            Send(step + " " + (r[0] + r[2] / 2) + " " + (r[1] + r[3] / 2));
            Send("wait 0.2");
        }

        /// x, y, w, h of a dumped control or texture.
        public static int[] Box(string line) =>
            Array.ConvertAll(line.Split(' ').Last(t => t.Count(c => c == ',') == 3).Split(','), int.Parse);

        /// Quits through the game (so settings are saved) and waits for the exit.
        public void Quit()
        {
            Send("quit");
            Proc.WaitForExit(20000);
        }
    }
}
