// Stand-in for the Unity player (not Unity's code): GarriTec.exe. It loads Assembly-CSharp.dll from
// its own folder, calls the [RuntimeInitializeOnLoadMethod] methods, then runs frames at
// Application.targetFrameRate (60 when ≤ 0) until Application.Quit: Update, Invoke timers,
// coroutines, the OnGUI passes (Layout before each event, Repaint last) and end-of-frame coroutines.
// At the end: OnApplicationQuit, OnDestroy, PlayerPrefs.Save(), exit 0.
// The screen size comes from -screen-width / -screen-height (default 1920x1080); the scripts read the
// rest of the command line themselves. Input is scripted on standard input (see Steps.cs).
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Player
{
    static class Program
    {
        static int Main(string[] args)
        {
            var utf8 = new UTF8Encoding(false);
            Console.OutputEncoding = utf8;
            Screen.SetSize(IntArg(args, "-screen-width", 1920), IntArg(args, "-screen-height", 1080));
            Application.isFocused = true;

            var steps = new Steps();
            steps.StartReading(new StreamReader(Console.OpenStandardInput(), utf8));

            Boot(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assembly-CSharp.dll"));

            var clock = Stopwatch.StartNew();
            double next = 0;
            bool first = true;
            while (!Application.quitRequested)
            {
                Time.NextFrame();
                var events = steps.TakeFrame();
                if (first) { Engine.Broadcast("OnApplicationFocus", true); first = false; }
                Engine.Update();
                Engine.RunTimers();
                Engine.RunCoroutines(false);
                Engine.RunGui(events);
                Engine.RunCoroutines(true);
                steps.FrameDone();
                if (Application.quitRequested) break;

                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                next += 1000.0 / fps;
                double now = clock.Elapsed.TotalMilliseconds;
                if (next > now) Thread.Sleep((int)(next - now));
                else if (now - next > 250) next = now;   // far behind: don't rush to catch up
            }

            Engine.Shutdown();
            try { PlayerPrefs.Save(); }
            catch (Exception e) { Engine.Report(e); }
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }

        static int IntArg(string[] args, string name, int fallback)
        {
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == name && int.TryParse(args[i + 1], out int v) && v > 0) return v;
            return fallback;
        }

        /// Loads the scripts and calls their [RuntimeInitializeOnLoadMethod] static methods.
        static void Boot(string path)
        {
            Assembly scripts = Assembly.LoadFrom(path);
            Type[] types;
            try { types = scripts.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; }
            foreach (Type t in types)
            {
                if (t == null) continue;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() == null || m.GetParameters().Length != 0) continue;
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Engine.Report(e.InnerException ?? e); }
                }
            }
        }
    }
}
