// Stand-in for the Unity engine (not Unity's code): the state behind GUI/GUILayout — the clip and
// matrix stack that maps GUI coordinates to the screen, the focus, and the record of every control
// and texture drawn in the frame's Repaint pass (what the player prints and clicks on).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    internal static class GuiState
    {
        // ---- coordinates: screen = matrix * (local + offset); clip rects are pre-matrix, absolute ----
        struct Clip { public Vector2 offset; public Rect rect; }

        static readonly List<Clip> s_clips = new List<Clip> { new Clip { rect = new Rect(0, 0, 1920, 1080) } };
        internal static Matrix4x4 matrix = Matrix4x4.identity;

        static Clip Top => s_clips[s_clips.Count - 1];

        static Vector2 Apply(Matrix4x4 m, Vector2 p) =>
            new Vector2(m.m00 * p.x + m.m01 * p.y + m.m03, m.m10 * p.x + m.m11 * p.y + m.m13);

        static Vector2 Unapply(Matrix4x4 m, Vector2 p)
        {
            float det = m.m00 * m.m11 - m.m01 * m.m10;
            if (Math.Abs(det) < 1e-9f) return p;
            float x = p.x - m.m03, y = p.y - m.m13;
            return new Vector2((m.m11 * x - m.m01 * y) / det, (-m.m10 * x + m.m00 * y) / det);
        }

        internal static Vector2 ToLocal(Vector2 screen) => Unapply(matrix, screen) - Top.offset;
        internal static Vector2 Unclip(Vector2 local) => local + Top.offset;

        static Rect Bounds(Rect abs)
        {
            Vector2 a = Apply(matrix, new Vector2(abs.xMin, abs.yMin)), b = Apply(matrix, new Vector2(abs.xMax, abs.yMin)),
                c = Apply(matrix, new Vector2(abs.xMin, abs.yMax)), d = Apply(matrix, new Vector2(abs.xMax, abs.yMax));
            return Rect.MinMaxRect(Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y)),
                Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x)), Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y)));
        }

        internal static Rect ScreenRect(Rect local)
        {
            Vector2 o = Top.offset;
            return Bounds(new Rect(local.x + o.x, local.y + o.y, local.width, local.height));
        }

        internal static Rect ScreenClip => Bounds(Top.rect);

        static Rect Intersect(Rect a, Rect b) =>
            Rect.MinMaxRect(Math.Max(a.xMin, b.xMin), Math.Max(a.yMin, b.yMin),
                Math.Max(Math.Max(a.xMin, b.xMin), Math.Min(a.xMax, b.xMax)), Math.Max(Math.Max(a.yMin, b.yMin), Math.Min(a.yMax, b.yMax)));

        /// Enters a group at a local rect: coordinates start at its corner (moved by -scroll) and
        /// drawing is clipped to it.
        internal static void PushClip(Rect local, Vector2 scroll)
        {
            Clip t = Top;
            var abs = new Rect(local.x + t.offset.x, local.y + t.offset.y, local.width, local.height);
            s_clips.Add(new Clip { offset = new Vector2(abs.x - scroll.x, abs.y - scroll.y), rect = Intersect(t.rect, abs) });
        }

        internal static void PopClip()
        {
            if (s_clips.Count > 1) s_clips.RemoveAt(s_clips.Count - 1);
        }

        /// Whether the event's mouse lies in a local rect and in the visible part of the group.
        internal static bool Hit(Rect local)
        {
            Event e = Event.current;
            if (e == null) return false;
            Vector2 pre = Unapply(matrix, e.screenMouse);
            return Top.rect.Contains(pre) && local.Contains(pre - Top.offset);
        }

        // ---- focus: text fields get ids 1, 2, … in call order within a pass ----
        internal static int fieldCount;
        internal static string nextName;
        internal static string pendingFocus;
        internal static Dictionary<int, string> names = new Dictionary<int, string>(), lastNames = new Dictionary<int, string>();

        internal static string TakeName() { string n = nextName; nextName = null; return n; }

        // ---- the record of a frame ----
        internal class Drawn
        {
            public string kind, text, flags, state;
            public Rect rect, visible;
            public int texW, texH;
        }

        internal static List<Drawn> frame = new List<Drawn>(), lastFrame = new List<Drawn>();
        internal static int lastFrameNumber;

        // As in the engine, drawing happens only while the current event's type is Repaint.
        static bool Repainting => Event.current != null && Event.current.type == EventType.Repaint;

        internal static void Record(string kind, Rect local, string text, string flags = null, string state = null)
        {
            if (!Repainting) return;
            Rect r = ScreenRect(local), v = Intersect(ScreenClip, r);
            if (v.width <= 0 || v.height <= 0) return;   // clipped away: not drawn
            if (!GUI.enabled) flags = flags == null ? "disabled" : flags + " disabled";
            frame.Add(new Drawn { kind = kind, text = text ?? "", rect = r, visible = v, flags = flags, state = state });
        }

        internal static void RecordTexture(Rect local, Texture tex)
        {
            if (!Repainting || tex == null) return;
            Rect r = ScreenRect(local), v = Intersect(ScreenClip, r);
            if (v.width <= 0 || v.height <= 0) return;
            frame.Add(new Drawn { kind = "texture", rect = r, visible = v, texW = tex.width, texH = tex.height });
        }

        internal static LayoutCache layout = new LayoutCache();

        /// Resets the per-pass state and makes the event current (called before each OnGUI call).
        internal static void BeginPass(Event e, LayoutCache cache)
        {
            Event.current = e;
            layout = cache;
            matrix = Matrix4x4.identity;
            s_clips.RemoveRange(1, s_clips.Count - 1);
            s_clips[0] = new Clip { rect = new Rect(0, 0, Screen.width, Screen.height) };
            GUI.enabled = true;
            GUI.color = Color.white;
            GUI.tooltip = "";
            fieldCount = 0;
            nextName = null;
            var t = lastNames; lastNames = names; names = t; names.Clear();
            cache.BeginPass(e.rawType == EventType.Layout);
        }

        internal static void EndPass()
        {
            layout.EndPass();
            if (Event.current != null && Event.current.rawType == EventType.Repaint) pendingFocus = null;
            Event.current = null;
        }

        internal static void BeginFrame() { frame = new List<Drawn>(); }

        internal static void EndFrame()
        {
            lastFrame = frame;
            lastFrameNumber = Time.frameCount;
        }

        // ---- the dump ----
        static string Num(float f) => ((int)Math.Round(f)).ToString(CultureInfo.InvariantCulture);

        static string R(Rect r) => Num(r.x) + "," + Num(r.y) + "," + Num(r.width) + "," + Num(r.height);

        static string Quote(string s)
        {
            var b = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') b.Append('\\').Append(c);
                else if (c == '\n') b.Append("\\n");
                else if (c == '\r') b.Append("\\r");
                else if (c == '\t') b.Append("\\t");
                else b.Append(c);
            }
            return b.Append('"').ToString();
        }

        /// The last frame, one line per control: `frame N`, then e.g. `button "text" x,y,w,h`, then `end`.
        internal static string Dump()
        {
            var b = new StringBuilder();
            b.Append("frame ").Append(lastFrameNumber).Append('\n');
            foreach (Drawn d in lastFrame)
            {
                if (d.kind == "texture") b.Append("texture ").Append(d.texW).Append('x').Append(d.texH);
                else if (d.kind == "toggle") b.Append("toggle ").Append(d.state).Append(' ').Append(Quote(d.text));
                else b.Append(d.kind).Append(' ').Append(Quote(d.text));
                b.Append(' ').Append(R(d.rect));
                if (!string.IsNullOrEmpty(d.flags)) b.Append(' ').Append(d.flags);
                b.Append('\n');
            }
            return b.Append("end\n").ToString();
        }

        /// The centre (screen) of the visible part of the first button, toggle, label or field of the
        /// last frame whose text contains the given text.
        internal static bool Find(string text, out Vector2 at)
        {
            foreach (Drawn d in lastFrame)
            {
                if (d.kind == "texture" || d.kind == "box" || d.text.IndexOf(text, StringComparison.Ordinal) < 0) continue;
                at = d.visible.center;
                return true;
            }
            at = default;
            return false;
        }
    }
}
