using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace GarriTec
{
    // The player's own window as the strip: docked at the bottom of the work area, an optional
    // app-bar reservation, click-through where nothing is interactive, focus, hiding and
    // autostart. Only the Windows player has a native window; everywhere else (the Editor, Mac,
    // Mono) IsNative is false, nothing native is called and the cursor comes from the engine.
    public static class StripWindow
    {
        static IntPtr s_hwnd, s_prev;
        static bool s_looked, s_revealed, s_userHidden, s_fullHidden, s_through, s_bar;
        static RECT s_barRect;

        /// <summary>
        /// Chooses the colour-key transparency (black is see-through) instead of per-pixel alpha;
        /// set from -transparency colorkey before the window is attached.
        /// </summary>
        public static bool UseColorKey { get; set; }

        /// <summary>
        /// The handle is looked up once: the top-level UnityWndClass window of this process. The
        /// Editor has none, so it counts as not native.
        /// </summary>
        static IntPtr Hwnd
        {
            get
            {
                if (s_looked) return s_hwnd;
                s_looked = true;
                if (Environment.OSVersion.Platform != PlatformID.Win32NT) return s_hwnd;
                uint pid = (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
                for (IntPtr w = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "UnityWndClass", null); w != IntPtr.Zero;
                     w = FindWindowEx(IntPtr.Zero, w, "UnityWndClass", null))
                    if (GetWindowThreadProcessId(w, out uint p) != 0 && p == pid) return s_hwnd = w;
                return s_hwnd;
            }
        }

        public static bool IsNative => Hwnd != IntPtr.Zero;
        public static bool Hidden => s_userHidden || s_fullHidden;
        public static bool UserHidden => s_userHidden;

        public static void SetUserHidden(bool on) { s_userHidden = on; Show(); }
        public static void SetFullscreenHidden(bool on) { if (on == s_fullHidden) return; s_fullHidden = on; Show(); }

        /// <summary>The window shows only once revealed and while nothing hides it.</summary>
        public static void Reveal() { s_revealed = true; Show(); }

        static void Show()
        {
            if (IsNative) ShowWindow(Hwnd, s_revealed && !Hidden ? SW_SHOWNOACTIVATE : SW_HIDE);
        }

        /// <summary>Cursor in window (GUI) pixels, y down; it may lie outside the window.</summary>
        public static Vector2 CursorInWindow()
        {
            if (!IsNative) return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            GetCursorPos(out POINT p);
            ScreenToClient(Hwnd, ref p);
            return new Vector2(p.X, p.Y);
        }

        /// <summary>The physical left button, polled, so a release outside the window counts.</summary>
        public static bool LeftButtonDown() => IsNative ? (GetAsyncKeyState(VK_LBUTTON) & 0x8000) != 0 : Input.GetMouseButton(0);

        public static void Flash()
        {
            if (!IsNative) return;
            var f = new FLASHWINFO { cbSize = (uint)Marshal.SizeOf<FLASHWINFO>(), hwnd = Hwnd, dwFlags = FLASHW_TRAY | FLASHW_TIMERNOFG };
            FlashWindowEx(ref f);
        }

        /// <summary>Remembers the last window in front that is not ours, for GiveBackFocus.</summary>
        public static void TrackForeground()
        {
            if (!IsNative) return;
            IntPtr fg = GetForegroundWindow();
            if (fg != IntPtr.Zero && fg != Hwnd) s_prev = fg;
        }

        public static void Focus()
        {
            if (!IsNative) return;
            TrackForeground();
            SetForegroundWindow(Hwnd);
        }

        public static void GiveBackFocus()
        {
            if (IsNative && GetForegroundWindow() == Hwnd && IsWindow(s_prev)) SetForegroundWindow(s_prev);
        }

        /// <summary>Puts the strip back on top, where other topmost windows may have covered it.</summary>
        public static void KeepOnTop()
        {
            if (IsNative) SetWindowPos(Hwnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
        }

        /// <summary>
        /// True when another window in front covers its whole monitor (a game or a video). The
        /// desktop itself covers the screen too, so it is left out.
        /// </summary>
        public static bool OtherIsFullscreen()
        {
            if (!IsNative) return false;
            IntPtr fg = GetForegroundWindow();
            if (fg == IntPtr.Zero || fg == Hwnd) return false;
            var cls = new StringBuilder(64);
            GetClassName(fg, cls, cls.Capacity);
            if (cls.ToString() == "Progman" || cls.ToString() == "WorkerW") return false;
            var mi = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
            if (!GetWindowRect(fg, out RECT r) || !GetMonitorInfo(MonitorFromWindow(fg, MONITOR_DEFAULTTONEAREST), ref mi)) return false;
            return r.left <= mi.rcMonitor.left && r.top <= mi.rcMonitor.top && r.right >= mi.rcMonitor.right && r.bottom >= mi.rcMonitor.bottom;
        }

        /// <summary>
        /// Makes the player window the strip: a borderless layered topmost popup, transparent
        /// where the camera clears, docked at the bottom. Until Reveal it stays hidden.
        /// </summary>
        public static void Attach(int windowHeight, int offset)
        {
            if (!IsNative) return;
            IntPtr h = Hwnd;
            SetWindowLong(h, GWL_STYLE, WS_POPUP | (GetWindowLong(h, GWL_STYLE) & WS_VISIBLE));
            SetWindowLong(h, GWL_EXSTYLE, GetWindowLong(h, GWL_EXSTYLE) | WS_EX_LAYERED);
            if (UseColorKey) SetLayeredWindowAttributes(h, 0, 0, LWA_COLORKEY);
            else
            {
                SetLayeredWindowAttributes(h, 0, 255, LWA_ALPHA);
                var m = new MARGINS { left = -1, right = -1, top = -1, bottom = -1 };
                DwmExtendFrameIntoClientArea(h, ref m);
            }
            Resize(windowHeight, offset);
            Show();
        }

        /// <summary>
        /// Full work-area width, the bottom edge on the work area's bottom (or on our own app bar)
        /// and raised by offset, so -row stacks strips.
        /// </summary>
        static RECT Target(int height, int offset)
        {
            RectInt wa = WorkArea();
            int bottom = (s_bar ? s_barRect.bottom : wa.y + wa.height) - offset;
            return new RECT { left = wa.x, right = wa.x + wa.width, top = bottom - height, bottom = bottom };
        }

        public static void Resize(int height, int offset)
        {
            if (!IsNative) return;
            RECT t = Target(height, offset);
            SetWindowPos(Hwnd, HWND_TOPMOST, t.left, t.top, t.right - t.left, t.bottom - t.top, SWP_NOACTIVATE | SWP_FRAMECHANGED);
        }

        public static void EnsurePosition(int windowHeight, int offset)
        {
            if (!IsNative) return;
            RECT t = Target(windowHeight, offset);
            if (!GetWindowRect(Hwnd, out RECT r) || !r.Equals(t)) Resize(windowHeight, offset);
        }

        public static void SetClickThrough(bool on)
        {
            if (!IsNative || on == s_through) return;
            s_through = on;
            int ex = GetWindowLong(Hwnd, GWL_EXSTYLE);
            SetWindowLong(Hwnd, GWL_EXSTYLE, on ? ex | WS_EX_TRANSPARENT : ex & ~WS_EX_TRANSPARENT);
        }

        /// <summary>
        /// Reserves the bottom height pixels of the screen as an app bar, so other windows stay
        /// off the strip, or gives the reservation back.
        /// </summary>
        public static void SetAppBar(bool on, int height)
        {
            if (!IsNative) return;
            var d = new APPBARDATA { cbSize = Marshal.SizeOf<APPBARDATA>(), hWnd = Hwnd, uCallbackMessage = WM_APPBAR };
            if (!on)
            {
                if (s_bar) SHAppBarMessage(ABM_REMOVE, ref d);
                s_bar = false;
                return;
            }
            if (!s_bar) SHAppBarMessage(ABM_NEW, ref d);
            s_bar = true;
            int sh = GetSystemMetrics(SM_CYSCREEN);
            d.uEdge = ABE_BOTTOM;
            d.rc = new RECT { left = 0, right = GetSystemMetrics(SM_CXSCREEN), top = sh - height, bottom = sh };
            // The shell moves the rectangle above anything already docked there, such as the taskbar.
            SHAppBarMessage(ABM_QUERYPOS, ref d);
            d.rc.top = d.rc.bottom - height;
            SHAppBarMessage(ABM_SETPOS, ref d);
            s_barRect = d.rc;
        }

        /// <summary>Physical height of the primary screen, 0 when not native.</summary>
        public static int ScreenHeight() => IsNative ? GetSystemMetrics(SM_CYSCREEN) : 0;

        public static RectInt WorkArea()
        {
            if (!IsNative) return new RectInt(0, 0, Screen.width, Screen.currentResolution.height);
            SystemParametersInfo(SPI_GETWORKAREA, 0, out RECT r, 0);
            return new RectInt(r.left, r.top, r.right - r.left, r.bottom - r.top);
        }

        // Autostart is a value under HKCU\...\Run, written through advapi32 as Migration does.
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static bool IsAutostart(string name)
        {
            if (!IsNative) return false;
            if (RegOpenKeyEx(HKCU, RunKey, 0, KEY_READ, out nuint k) != 0) return false;
            bool there = RegQueryValueEx(k, name, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) == 0;
            RegCloseKey(k);
            return there;
        }

        public static void SetAutostart(string name, string command, bool on)
        {
            if (!IsNative || RegCreateKey(HKCU, RunKey, out nuint k) != 0) return;
            if (on) RegSetValueEx(k, name, 0, REG_SZ, command, (command.Length + 1) * 2);
            else RegDeleteValue(k, name);
            RegCloseKey(k);
        }

        // The tray icon belongs to StripHost.
        public static void Notify(string title, string text) => StripHost.Balloon(title, text);
        public static void RemoveTrayIcon() => StripHost.Stop();

        // Win32 constants
        const int GWL_STYLE = -16, GWL_EXSTYLE = -20;
        const int WS_POPUP = unchecked((int)0x80000000), WS_VISIBLE = 0x10000000;
        const int WS_EX_TRANSPARENT = 0x20, WS_EX_LAYERED = 0x80000;
        const uint LWA_COLORKEY = 0x1, LWA_ALPHA = 0x2;
        const int SW_HIDE = 0, SW_SHOWNOACTIVATE = 4;
        static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        const uint SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2, SWP_NOACTIVATE = 0x10, SWP_FRAMECHANGED = 0x20;
        const int SM_CXSCREEN = 0, SM_CYSCREEN = 1, SPI_GETWORKAREA = 0x30, VK_LBUTTON = 0x01;
        const uint FLASHW_TRAY = 0x2, FLASHW_TIMERNOFG = 0xC, MONITOR_DEFAULTTONEAREST = 2;
        const int ABM_NEW = 0, ABM_REMOVE = 1, ABM_QUERYPOS = 2, ABM_SETPOS = 3, ABE_BOTTOM = 3;
        const int WM_APPBAR = 0x8000 + 3; // WM_APP + 3, clear of StripHost's messages
        static readonly nuint HKCU = new UIntPtr(0x80000001);
        const int KEY_READ = 0x20019, REG_SZ = 1;

        // P/Invoke
        [StructLayout(LayoutKind.Sequential)] struct POINT { public int X, Y; }
        [StructLayout(LayoutKind.Sequential)] struct RECT { public int left, top, right, bottom; }
        [StructLayout(LayoutKind.Sequential)] struct MARGINS { public int left, right, top, bottom; }
        [StructLayout(LayoutKind.Sequential)]
        struct FLASHWINFO { public uint cbSize; public IntPtr hwnd; public uint dwFlags, uCount, dwTimeout; }
        [StructLayout(LayoutKind.Sequential)]
        struct MONITORINFO { public int cbSize; public RECT rcMonitor, rcWork; public uint dwFlags; }
        [StructLayout(LayoutKind.Sequential)]
        struct APPBARDATA { public int cbSize; public IntPtr hWnd; public int uCallbackMessage, uEdge; public RECT rc; public IntPtr lParam; }
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern IntPtr FindWindowEx(IntPtr parent, IntPtr after, string cls, string name);
        [DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint pid);
        [DllImport("user32.dll")] static extern bool ShowWindow(IntPtr hWnd, int cmd);
        [DllImport("user32.dll")] static extern bool GetCursorPos(out POINT p);
        [DllImport("user32.dll")] static extern bool ScreenToClient(IntPtr hWnd, ref POINT p);
        [DllImport("user32.dll")] static extern short GetAsyncKeyState(int vk);
        [DllImport("user32.dll")] static extern bool FlashWindowEx(ref FLASHWINFO info);
        [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")] static extern bool IsWindow(IntPtr hWnd);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern int GetClassName(IntPtr hWnd, StringBuilder name, int max);
        [DllImport("user32.dll")] static extern bool GetWindowRect(IntPtr hWnd, out RECT r);
        [DllImport("user32.dll")] static extern IntPtr MonitorFromWindow(IntPtr hWnd, uint flags);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);
        [DllImport("user32.dll")] static extern int GetWindowLong(IntPtr hWnd, int index);
        [DllImport("user32.dll")] static extern int SetWindowLong(IntPtr hWnd, int index, int value);
        [DllImport("user32.dll")] static extern bool SetLayeredWindowAttributes(IntPtr hWnd, uint key, byte alpha, uint flags);
        [DllImport("dwmapi.dll")] static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS m);
        [DllImport("user32.dll")] static extern bool SetWindowPos(IntPtr hWnd, IntPtr after, int x, int y, int w, int h, uint flags);
        [DllImport("shell32.dll")] static extern UIntPtr SHAppBarMessage(int msg, ref APPBARDATA data);
        [DllImport("user32.dll")] static extern int GetSystemMetrics(int index);
        [DllImport("user32.dll")] static extern bool SystemParametersInfo(int action, int param, out RECT r, int winIni);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegOpenKeyEx(nuint hKey, string subKey, int dwOptions, int samDesired, out nuint phkResult);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegCreateKey(nuint hKey, string subKey, out nuint phkResult);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegQueryValueEx(nuint hKey, string name, IntPtr reserved, IntPtr type, IntPtr data, IntPtr cbData);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegSetValueEx(nuint hKey, string name, int reserved, int type, string data, int cbData);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegDeleteValue(nuint hKey, string name);
        [DllImport("advapi32.dll")]
        static extern int RegCloseKey(nuint hKey);
    }
}
