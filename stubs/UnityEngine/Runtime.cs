// Stand-in for the Unity engine (not Unity's code): game objects, components and MonoBehaviour, and
// the registry the player (stubs/Player) ticks each frame — Update, Invoke timers, coroutines and
// the OnGUI passes. Messages (Awake, Update, OnGUI, OnDestroy, …) are found by name, any visibility;
// an exception thrown by one is printed to stderr with its stack and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("GarriTec")]

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            Engine.objects.Add(this);
        }

        /// Creates the component on this object; a MonoBehaviour gets Awake at once.
        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        internal override void OnDestroyed()
        {
            foreach (Component c in components.ToArray()) Destroy(c);
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        internal override void OnDestroyed()
        {
            gameObject?.components.Remove(this);
            Engine.Removed(this);
        }
    }

    public class Behaviour : Component
    {
        /// Disabled behaviours get no Update or OnGUI.
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly LayoutCache layout = new LayoutCache();
        internal readonly Dictionary<string, Delegate> messages = new Dictionary<string, Delegate>();

        /// Runs the routine to its first yield now, then on from frame to frame.
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        /// Calls the named method (no arguments) after the given seconds of game time.
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);

        internal override void OnDestroyed()
        {
            Engine.Send(this, "OnDestroy");
            base.OnDestroyed();
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, atEndOfFrame;
        internal int frame;                  // the frame it last yielded in
        internal Coroutine waitFor;
    }

    /// Yielded by a coroutine: it goes on after this frame's OnGUI passes.
    public sealed class WaitForEndOfFrame { }

    public partial class Object
    {
        /// A live object of the type (components only), or null.
        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (Component c in Engine.components)
                if (c is T t && c) return t;
            return null;
        }
    }

    /// The registry of live objects and the steps of a frame, called by the player.
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string method, float at)> s_timers = new List<(MonoBehaviour, string, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static void Added(Component c)
        {
            components.Add(c);
            if (c is MonoBehaviour mb) Send(mb, "Awake");
        }

        internal static void Removed(Component c)
        {
            components.Remove(c);
            s_coroutines.RemoveAll(co => co.owner == c);
            s_timers.RemoveAll(t => t.mb == c);
        }

        static MethodInfo Method(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (s_methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == args) { found = m; break; }
                if (found != null) break;
            }
            return s_methods[key] = found;
        }

        internal static bool Has(MonoBehaviour mb, string name, int args = 0) => Method(mb.GetType(), name, args) != null;

        /// Calls a message if the behaviour has it (a bound delegate, so the stack shows the script's
        /// frames); an exception is printed and swallowed.
        internal static void Send(MonoBehaviour mb, string name, params object[] args)
        {
            if (!mb.messages.TryGetValue(name, out Delegate d))
            {
                MethodInfo m = Method(mb.GetType(), name, args.Length);
                Type type = args.Length == 0 ? typeof(Action) : args.Length == 1 && args[0] is bool ? typeof(Action<bool>) : null;
                d = m == null ? null : type != null ? Delegate.CreateDelegate(type, mb, m, false) : null;
                if (m != null && d == null) d = (Action<object[]>)(a => m.Invoke(mb, a));
                mb.messages[name] = d;
            }
            try
            {
                if (d is Action call) call();
                else if (d is Action<bool> flag) flag((bool)args[0]);
                else if (d is Action<object[]> any) any(args);
            }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            catch (Exception e) { Report(e); }
        }

        internal static void Report(Exception e)
        {
            Console.Error.WriteLine(e.ToString());
        }

        static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (Component c in components)
                if (c is MonoBehaviour mb && mb) list.Add(mb);
            return list;
        }

        /// Sends a message to every live behaviour, enabled or not.
        internal static void Broadcast(string name, params object[] args)
        {
            foreach (MonoBehaviour mb in Live()) if (mb) Send(mb, name, args);
        }

        internal static void Update()
        {
            foreach (MonoBehaviour mb in Live()) if (mb && mb.enabled) Send(mb, "Update");
        }

        internal static void Invoke(MonoBehaviour mb, string method, float delay)
        {
            s_timers.Add((mb, method, Time.time + Math.Max(0f, delay)));
        }

        /// Calls the Invoke timers that are due, oldest first.
        internal static void RunTimers()
        {
            var due = new List<(MonoBehaviour mb, string method, float at)>();
            foreach (var t in s_timers) if (t.at <= Time.time) due.Add(t);
            if (due.Count == 0) return;
            foreach (var t in due) s_timers.Remove(t);
            due.Sort((a, b) => a.at.CompareTo(b.at));
            foreach (var t in due)
            {
                if (!t.mb) continue;
                if (Method(t.mb.GetType(), t.method, 0) == null)
                    Console.Error.WriteLine("Trying to Invoke method: " + t.mb.GetType().Name + "." + t.method + " couldn't be called.");
                else Send(t.mb, t.method);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            var co = new Coroutine { owner = mb };
            if (routine == null) { co.done = true; return co; }
            co.stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        /// Runs the coroutines that wait for the next frame (endOfFrame false) or for the end of this
        /// frame (true).
        internal static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.done || !co.owner || co.atEndOfFrame != endOfFrame) continue;
                if (!endOfFrame && co.frame == Time.frameCount) continue;   // yielded this frame: next one
                if (co.waitFor != null && !co.waitFor.done) continue;
                Step(co);
            }
            s_coroutines.RemoveAll(co => co.done || !co.owner);
        }

        // yield null (or any other value) = next frame; WaitForEndOfFrame = after OnGUI; a Coroutine =
        // when it has finished; an IEnumerator (a nested routine, a web request) = when its MoveNext
        // returns false.
        static void Step(Coroutine co)
        {
            co.atEndOfFrame = false;
            co.waitFor = null;
            co.frame = Time.frameCount;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is WaitForEndOfFrame) { co.atEndOfFrame = true; return; }
                if (y is Coroutine c) { co.waitFor = c; return; }
                if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
                return;
            }
            co.done = true;
        }

        /// The OnGUI passes of a frame: for each input event and then Repaint, every enabled behaviour
        /// with OnGUI gets a Layout pass followed by the event's pass.
        internal static void RunGui(List<Event> events)
        {
            GuiState.BeginFrame();
            var all = new List<Event>(events) { new Event(EventType.Repaint, Input.guiMouse) };
            foreach (Event e in all)
            {
                foreach (MonoBehaviour mb in Live())
                {
                    if (!mb || !mb.enabled || !Has(mb, "OnGUI")) continue;
                    GuiState.BeginPass(new Event(EventType.Layout, Input.guiMouse), mb.layout);
                    Send(mb, "OnGUI");
                    GuiState.EndPass();
                    if (!mb || !mb.enabled) continue;
                    GuiState.BeginPass(e, mb.layout);
                    Send(mb, "OnGUI");
                    GuiState.EndPass();
                }
            }
            GuiState.EndFrame();
        }

        /// The end of the run: OnApplicationQuit to every behaviour, then every object is destroyed
        /// (OnDestroy).
        internal static void Shutdown()
        {
            Broadcast("OnApplicationQuit");
            foreach (GameObject go in objects.ToArray()) Object.Destroy(go);
            foreach (Component c in components.ToArray()) Object.Destroy(c);
        }
    }
}
