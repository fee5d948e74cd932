/*
 * Two background services that keep working while the main thread is busy. In Stall, the main
 * thread stamps a stage name and a tick count. A polling thread compares those stamps with the
 * current time, logs when they stop changing and logs again when a stuck mark moves on. In
 * StripHost, a hidden Win32 window on its own thread owns a notification-area icon, a global
 * hotkey and a popup menu, and its window procedure turns input into command strings in a
 * concurrent queue. Start must run before the other members have any effect; SetHotkey and Stop
 * reach the window by posting messages to it.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

namespace GarriTec
{
    // Watchdog for the main thread stopping to respond. Whatever the main thread is doing,
    // a background thread can still record: each marked step writes its name, and a watcher
    // prints a warning when the marks or the frames go silent — so the log ends at the step
    // that hung instead of just ending. Call `At(stage)` at every coroutine `yield` and every
    // risky native boundary, and `Frame()` once per frame.
    public static class Stall
    {
        static volatile string s_stage = "start";
        /// <summary>
        /// Both stamps start at class initialisation, so the watcher stays quiet until ReportMs has
        /// passed. Environment.TickCount wraps around, but the int subtraction used below still
        /// gives the right elapsed time for gaps under about 24 days.
        /// </summary>
        static int s_at = Environment.TickCount, s_frameAt = Environment.TickCount;
        /// <summary>
        /// With the 250 ms poll, a report appears between 2.0 and 2.25 s after the last stamp.
        /// </summary>
        const int ReportMs = 2000;

        /// <summary>
        /// The name is written first and then the time. Interlocked.Exchange makes the int store
        /// atomic and visible to the watcher thread.
        /// </summary>
        public static void At(string stage) { s_stage = stage; Interlocked.Exchange(ref s_at, Environment.TickCount); }
        public static void Frame() { Interlocked.Exchange(ref s_frameAt, Environment.TickCount); }

        static System.Threading.Thread s_thread;

        public static void Start()
        {
            // A second call returns early. The thread is a background thread, so it never keeps
            // the process alive on exit.
            if (s_thread != null) return;
            s_thread = new System.Threading.Thread(Watch) { IsBackground = true, Name = "stall-watch" };
            s_thread.Start();
        }

        static void Watch()
        {
            // Zero means no open mark stall, which is what the recovery branch checks for.
            int reported = 0;         // the mark the last report was made for
            int reportedFrame = 0;    // the frame the last frame report was made for
            string seen = null;
            while (true)
            {
                Thread.Sleep(250);
                int f = Volatile.Read(ref s_frameAt);
                // Example: last frame stamped at 10000 and now 12300 gives fsilent 2300, so one
                // report of 2.3 s is logged. Later polls see the same f equal to reportedFrame and
                // stay silent until a new frame arrives. Frame stalls get no recovery message.
                int fsilent = Environment.TickCount - f;
                // One report per stalled frame, once no new frame has come for ReportMs.
                if (fsilent >= ReportMs && reportedFrame != f)
                {
                    reportedFrame = f;
                    UnityEngine.Debug.LogWarning(string.Format(CultureInfo.InvariantCulture,
                        "[stall] {0:HH:mm:ss} no new frame for {1:0.0} s, last mark «{2}»",
                        DateTime.Now, fsilent / 1000f, s_stage));
                }
                int at = Volatile.Read(ref s_at);
                int silent = Environment.TickCount - at;
                // The check against reported makes each stuck mark log only once, however long it
                // stays stuck.
                if (silent >= ReportMs && reported != at)
                {
                    reported = at;
                    seen = s_stage;
                    UnityEngine.Debug.LogWarning(string.Format(CultureInfo.InvariantCulture,
                        "[stall] {0:HH:mm:ss} main thread stuck {1:0.0} s at «{2}»",
                        DateTime.Now, silent / 1000f, seen));
                }
                else if (reported != 0 && reported != at)
                {
                    // This runs after a reported mark has been replaced by a newer one. The
                    // duration is the gap between the two marks: a stuck mark at 5000 followed by
                    // a new one at 9500 logs about 4.5 s. Resetting reported to 0 then closes the
                    // stall.
                    UnityEngine.Debug.LogWarning(string.Format(CultureInfo.InvariantCulture,
                        "[stall] {0:HH:mm:ss} main thread free after ~{1:0.0} s at «{2}»",
                        DateTime.Now, (at - reported) / 1000f, seen));
                    reported = 0;
                }
            }
        }
    }

    // The background that keeps running while the player is elsewhere: a tray icon, an
    // optional global hotkey, and a popup menu on the icon. Their actions are queued as
    // strings in Commands for the game to drain.
    //
    // The window is created and pumped on its own thread, so the popup menu opens on time
    // even when the game itself is busy. The window proc, DestroyWindow and the quit message
    // run on that thread; the queue and the volatile fields are safe from any thread.
    public static class StripHost
    {
        /// <summary>
        /// The window thread fills this queue and the game drains it. The entries are "toggle" or
        /// one of MenuCommands.
        /// </summary>
        public static readonly ConcurrentQueue<string> Commands = new ConcurrentQueue<string>();
        public static volatile bool HotkeyOk;

        /// <summary>
        /// Callers replace the whole array, and ShowMenu reads it once. Labels pair with
        /// MenuCommands by index, and any command past the end of a shorter label array is left out
        /// of the menu.
        /// </summary>
        public static volatile string[] MenuLabels =
            { "Hide", "Hide for 30 minutes", "Hide for an hour", "Hide until tomorrow", "Quit" };
        static readonly string[] MenuCommands = { "toggle", "hide30", "hide60", "tomorrow", "quit" };

        // Win32 constants
        public const uint MOD_ALT = 0x1, MOD_CONTROL = 0x2, MOD_SHIFT = 0x4, MOD_NOREPEAT = 0x4000;
        const uint WM_DESTROY = 0x0002, WM_CLOSE = 0x0010, WM_NULL = 0x0000, WM_HOTKEY = 0x0312,
                   WM_LBUTTONUP = 0x0202, WM_RBUTTONUP = 0x0205, WM_CONTEXTMENU = 0x007B;
        /// <summary>
        /// These are private messages: the tray icon's callback and the request to re-register the
        /// hotkey on the window thread.
        /// </summary>
        const uint WM_APP = 0x8000, WM_TRAY = WM_APP + 1, WM_SETKEY = WM_APP + 2;
        const uint WS_POPUP = 0x80000000, WS_EX_TOOLWINDOW = 0x00000080;
        const uint MF_STRING = 0x0, MF_SEPARATOR = 0x00000800;
        const uint TPM_RIGHTBUTTON = 0x0002, TPM_NONOTIFY = 0x0080, TPM_RETURNCMD = 0x0100;
        const int NIM_ADD = 0, NIM_MODIFY = 1, NIM_DELETE = 2;
        const int NIF_MESSAGE = 0x1, NIF_ICON = 0x2, NIF_TIP = 0x4, NIF_INFO = 0x10;
        const int HOTKEY_ID = 1;
        /// <summary>
        /// The shell broadcasts this registered message when it recreates the taskbar. It stays 0
        /// if registration fails.
        /// </summary>
        static uint _taskbarCreated;
        static IntPtr _icon;
        /// <summary>
        /// This handle is non-zero only while the message loop is alive, and Run's finally block
        /// clears it.
        /// </summary>
        static volatile IntPtr _hwnd;
        static System.Threading.Thread _thread;
        static uint _mods, _vk;
        static string _tip = "GarriTec";

        /// <summary>
        /// The delegate is kept in a static field so it is not collected while native code holds
        /// its function pointer.
        /// </summary>
        static readonly WndProc s_proc = Proc;

        public static bool Running => _hwnd != IntPtr.Zero;

        /// <summary>
        /// Start returns before the window exists, so Running can still be false, and Balloon does
        /// nothing, right after the call.
        /// </summary>
        public static void Start(uint mods, uint vk, string tip)
        {
            if (_thread != null) return;
            _mods = mods; _vk = vk; _tip = tip;
            // When MainModule is null, an empty path is passed.
            _icon = ExtractIcon(IntPtr.Zero, System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName ?? "", 0);
            _thread = new System.Threading.Thread(Run) { IsBackground = true, Name = "GarriTec.Host" };
            _thread.Start();
        }

        /// <summary>
        /// Registration is done by ApplyHotkey on the window thread, since the hotkey is bound to
        /// that window. Values set before the window exists are picked up when Run first calls
        /// ApplyHotkey.
        /// </summary>
        public static void SetHotkey(uint mods, uint vk)
        {
            _mods = mods; _vk = vk;
            if (_hwnd != IntPtr.Zero) PostMessage(_hwnd, WM_SETKEY, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// The text is cut one character short of each fixed buffer (64 and 256) to leave room for
        /// the terminator.
        /// </summary>
        public static void Balloon(string title, string text)
        {
            IntPtr h = _hwnd;
            if (h == IntPtr.Zero) return;
            var d = Data();
            d.uFlags = NIF_INFO;
            d.szInfoTitle = title.Length > 63 ? title.Substring(0, 63) : title;
            d.szInfo = text.Length > 255 ? text.Substring(0, 255) : text;
            d.dwInfoFlags = 0x10 | 0x1; // NIIF_NOSOUND | NIIF_INFO
            Shell_NotifyIcon(NIM_MODIFY, ref d);
        }

        /// <summary>
        /// The close path runs in this order: Proc removes the hotkey and icon and destroys the
        /// window. WM_DESTROY then posts quit, GetMessage returns 0, and Run's finally block clears
        /// _hwnd. _thread is never cleared, so Start cannot launch the host again.
        /// </summary>
        public static void Stop()
        {
            IntPtr h = _hwnd; if (h == IntPtr.Zero) return;
            PostMessage(h, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            _thread?.Join(500);
        }

        /// <summary>
        /// uID 1 together with the window handle identifies the one icon for every add, modify and
        /// delete call.
        /// </summary>
        static NOTIFYICONDATA Data() => new NOTIFYICONDATA
            { cbSize = Marshal.SizeOf<NOTIFYICONDATA>(), hWnd = _hwnd, uID = 1, szTip = _tip };

        static void AddIcon()
        {
            var d = Data();
            d.uFlags = NIF_MESSAGE | NIF_ICON | NIF_TIP;
            d.uCallbackMessage = (int)WM_TRAY;
            d.hIcon = _icon;
            Shell_NotifyIcon(NIM_ADD, ref d);
        }

        static void ApplyHotkey(IntPtr h)
        {
            UnregisterHotKey(h, HOTKEY_ID);
            // Unregistering first frees the id so a changed key can be registered. A _vk of 0
            // means no hotkey and leaves HotkeyOk false, and MOD_NOREPEAT stops a held key from
            // firing repeatedly.
            bool ok = _vk != 0 && RegisterHotKey(h, HOTKEY_ID, _mods | MOD_NOREPEAT, _vk);
            HotkeyOk = ok;
        }

        static void Run()
        {
            try
            {
                IntPtr hInst = GetModuleHandle(null);
                var cls = new WNDCLASSEX
                {
                    cbSize = (uint)Marshal.SizeOf<WNDCLASSEX>(),
                    lpfnWndProc = Marshal.GetFunctionPointerForDelegate(s_proc),
                    hInstance = hInst, lpszClassName = "GarriTec.Host"
                };
                RegisterClassEx(ref cls);
                _taskbarCreated = RegisterWindowMessage("TaskbarCreated");
                // The tool-window style keeps this zero-size popup off the taskbar. If creation
                // fails, Run returns and _hwnd stays zero.
                IntPtr h = CreateWindowEx(WS_EX_TOOLWINDOW, "GarriTec.Host", "GarriTec",
                    WS_POPUP, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, hInst, IntPtr.Zero);
                if (h == IntPtr.Zero) return;
                _hwnd = h;
                AddIcon();
                ApplyHotkey(h);
                // GetMessage returns 0 on WM_QUIT and -1 on error, and the > 0 test ends the loop
                // on both.
                while (GetMessage(out MSG m, IntPtr.Zero, 0, 0) > 0)
                {
                    TranslateMessage(ref m);
                    DispatchMessage(ref m);
                }
            }
            catch (Exception e) { Debug.LogWarning("StripHost: " + e.Message); }
            finally { _hwnd = IntPtr.Zero; }
        }

        /// <summary>
        /// This attribute lets AOT builds call a static managed method through a native function
        /// pointer.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(WndProc))]
        static IntPtr Proc(IntPtr h, uint msg, IntPtr wParam, IntPtr lParam)
        {
            switch (msg)
            {
                case WM_HOTKEY: Commands.Enqueue("toggle"); return IntPtr.Zero;
                case WM_TRAY:
                    // With no icon version set, the low word of lParam carries the mouse message.
                    uint ev = (uint)(lParam.ToInt64() & 0xFFFF);
                    if (ev == WM_LBUTTONUP) Commands.Enqueue("toggle");
                    else if (ev == WM_RBUTTONUP || ev == WM_CONTEXTMENU) ShowMenu(h);
                    return IntPtr.Zero;
                case WM_SETKEY: ApplyHotkey(h); return IntPtr.Zero;
                case WM_CLOSE:
                    UnregisterHotKey(h, HOTKEY_ID);
                    // Data() reads _hwnd, so the handle is set explicitly here.
                    var d = Data(); d.hWnd = h;
                    Shell_NotifyIcon(NIM_DELETE, ref d);
                    DestroyWindow(h);
                    return IntPtr.Zero;
                case WM_DESTROY: PostQuitMessage(0); return IntPtr.Zero;
            }
            // The non-zero check matters because a failed registration leaves 0, and that would
            // match the WM_NULL posted by ShowMenu.
            if (msg == _taskbarCreated && _taskbarCreated != 0) AddIcon(); // explorer restarted
            return DefWindowProc(h, msg, wParam, lParam);
        }

        /// <summary>
        /// Ids start at 1 because TrackPopupMenu returns 0 when the menu is dismissed. Example:
        /// picking the third label gives id 3, which queues MenuCommands[2], "hide60".
        /// </summary>
        static void ShowMenu(IntPtr h)
        {
            string[] labels = MenuLabels;
            IntPtr menu = CreatePopupMenu();
            for (int i = 0; i < MenuCommands.Length && i < labels.Length; i++)
            {
                if (i == MenuCommands.Length - 1) AppendMenu(menu, MF_SEPARATOR, UIntPtr.Zero, null);
                AppendMenu(menu, MF_STRING, (UIntPtr)(uint)(i + 1), labels[i]);
            }
            GetCursorPos(out POINT p);
            // Bringing the window to the foreground first lets the menu close when the user clicks
            // elsewhere.
            SetForegroundWindow(h);
            // TPM_RETURNCMD returns the chosen id instead of posting WM_COMMAND. The call blocks
            // in a modal loop on this thread until the menu closes.
            int id = TrackPopupMenu(menu, TPM_RIGHTBUTTON | TPM_NONOTIFY | TPM_RETURNCMD, p.X, p.Y, 0, h, IntPtr.Zero);
            PostMessage(h, WM_NULL, IntPtr.Zero, IntPtr.Zero); // let the menu close properly
            DestroyMenu(menu);
            if (id >= 1 && id <= MenuCommands.Length) Commands.Enqueue(MenuCommands[id - 1]);
        }

        // P/Invoke
        delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WNDCLASSEX
        {
            public uint cbSize, style; public IntPtr lpfnWndProc;
            public int cbClsExtra, cbWndExtra; public IntPtr hInstance, hIcon, hCursor, hbrBackground;
            public string lpszMenuName, lpszClassName; public IntPtr hIconSm;
        }
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern ushort RegisterClassEx(ref WNDCLASSEX wc);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr CreateWindowEx(uint ex, string cls, string name, uint style, int x, int y, int w, int h, IntPtr parent, IntPtr menu, IntPtr inst, IntPtr param);
        [DllImport("user32.dll")] static extern IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        struct MSG { public IntPtr hwnd; public uint message; public IntPtr wParam, lParam; public uint time; public POINT pt; }
        [DllImport("user32.dll")] static extern int GetMessage(out MSG msg, IntPtr hWnd, uint min, uint max);
        [DllImport("user32.dll")] static extern bool TranslateMessage(ref MSG msg);
        [DllImport("user32.dll")] static extern IntPtr DispatchMessage(ref MSG msg);
        [DllImport("user32.dll")] static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")] static extern void PostQuitMessage(int code);
        [DllImport("user32.dll")] static extern bool DestroyWindow(IntPtr hWnd);
        [DllImport("user32.dll")] static extern bool RegisterHotKey(IntPtr hWnd, int id, uint mods, uint vk);
        [DllImport("user32.dll")] static extern bool UnregisterHotKey(IntPtr hWnd, int id);
        /// <summary>
        /// The fixed-size string buffers give Marshal.SizeOf the full Unicode layout, including
        /// guidItem and hBalloonIcon, and cbSize reports that size to the shell.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct NOTIFYICONDATA
        {
            public int cbSize; public IntPtr hWnd; public int uID, uFlags, uCallbackMessage;
            public IntPtr hIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szTip;
            public int dwState, dwStateMask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szInfo;
            public int uTimeoutOrVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szInfoTitle;
            public int dwInfoFlags; public Guid guidItem; public IntPtr hBalloonIcon;
        }
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)] static extern bool Shell_NotifyIcon(int message, ref NOTIFYICONDATA data);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] static extern IntPtr GetModuleHandle(string name);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)] static extern IntPtr ExtractIcon(IntPtr hInst, string exe, int index);
        [DllImport("user32.dll")] static extern IntPtr CreatePopupMenu();
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern bool AppendMenu(IntPtr menu, uint flags, UIntPtr id, string text);
        [DllImport("user32.dll")] static extern int TrackPopupMenu(IntPtr menu, uint flags, int x, int y, int reserved, IntPtr hWnd, IntPtr rect);
        [DllImport("user32.dll")] static extern bool DestroyMenu(IntPtr menu);
        [DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr hWnd);
        [StructLayout(LayoutKind.Sequential)] struct POINT { public int X, Y; }
        [DllImport("user32.dll")] static extern bool GetCursorPos(out POINT p);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern uint RegisterWindowMessage(string name);
    }
}
