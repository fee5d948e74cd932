// Stand-in for the Unity engine (not Unity's code): the GUILayout engine. As in the engine, OnGUI
// runs a Layout pass first, which records the requested sizes of every GUILayout control and group;
// the rects are then computed (widths first, then heights, so wrapped text gets its height from its
// width) and the next pass of the same OnGUI replays them in call order. If that pass calls a
// different sequence, the rest of the group falls back to a plain flow layout.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal class LEntry
    {
        internal static readonly RectOffset Zero = new RectOffset();

        internal float minW, maxW, minH, maxH, stretchW, stretchH;
        internal Rect rect;
        internal GUIStyle style;           // margins and, for controls, the text size
        internal GUIContent content;
        internal bool wrap;
        internal GUILayoutOption[] options;

        internal RectOffset Margin => style?.margin ?? Zero;

        /// A control sized by its style and content.
        internal static LEntry Control(GUIContent content, GUIStyle style, GUILayoutOption[] options)
        {
            var e = new LEntry { style = style, content = content, options = options };
            style.CalcMinMaxWidth(content, out e.minW, out e.maxW);
            e.wrap = style.wordWrap && style.fixedWidth <= 0;
            e.minH = e.maxH = style.CalcSize(content).y;
            e.stretchW = style.fixedWidth <= 0 && style.stretchWidth ? 1 : 0;
            e.stretchH = style.fixedHeight <= 0 && style.stretchHeight ? 1 : 0;
            e.ApplyW(); e.ApplyH();
            return e;
        }

        /// A rect of a fixed size (GetRect(w, h), Space, FlexibleSpace).
        internal static LEntry Fixed(float w, float h, GUIStyle style, GUILayoutOption[] options)
        {
            var e = new LEntry { style = style, options = options, minW = w, maxW = w, minH = h, maxH = h };
            e.stretchW = style != null && style.stretchWidth ? 1 : 0;
            e.stretchH = style != null && style.stretchHeight ? 1 : 0;
            e.ApplyW(); e.ApplyH();
            return e;
        }

        internal void ApplyW()
        {
            if (options == null) return;
            foreach (var o in options)
            {
                if (o == null) continue;
                switch (o.kind)
                {
                    case GUILayoutOption.Kind.Width: minW = maxW = o.value; stretchW = 0; break;
                    case GUILayoutOption.Kind.MinWidth: minW = this is LGroup ? Math.Max(minW, o.value) : o.value; if (maxW < minW) maxW = minW; break;
                    case GUILayoutOption.Kind.ExpandWidth: stretchW = o.value; break;
                }
            }
        }

        internal void ApplyH()
        {
            if (options == null) return;
            foreach (var o in options)
            {
                if (o == null) continue;
                switch (o.kind)
                {
                    case GUILayoutOption.Kind.Height: minH = maxH = o.value; stretchH = 0; break;
                    case GUILayoutOption.Kind.MinHeight: minH = this is LGroup ? Math.Max(minH, o.value) : o.value; if (maxH < minH) maxH = minH; break;
                    case GUILayoutOption.Kind.ExpandHeight: stretchH = o.value; break;
                }
            }
        }

        internal virtual void CalcWidth() { }
        internal virtual void SetHorizontal(float x, float w) { rect.x = x; rect.width = w; }

        internal virtual void CalcHeight()
        {
            if (!wrap) return;
            minH = maxH = style.CalcHeight(content, rect.width);
            ApplyH();
        }

        internal virtual void SetVertical(float y, float h) { rect.y = y; rect.height = h; }
    }

    internal class LGroup : LEntry
    {
        internal bool vertical;
        internal readonly List<LEntry> items = new List<LEntry>();
        internal int cursor;
        internal Rect inner;               // where the items go, in the items' coordinates
        internal bool flow;                // replay failed: items are placed one after another
        internal Vector2 flowNext, flowEnd;   // where the next item goes; the far corner of the items so far

        internal RectOffset Pad => style?.padding ?? Zero;

        internal LGroup(bool vertical, GUIStyle style, GUILayoutOption[] options)
        {
            this.vertical = vertical; this.style = style; this.options = options;
        }

        // ---- sizes of the items along / across the group ----
        static float Lead(LEntry e, bool alongX) => alongX ? e.Margin.left : e.Margin.top;
        static float Trail(LEntry e, bool alongX) => alongX ? e.Margin.right : e.Margin.bottom;
        static float Min(LEntry e, bool x) => x ? e.minW : e.minH;
        static float Max(LEntry e, bool x) => x ? e.maxW : e.maxH;
        static float Stretch(LEntry e, bool x) => x ? e.stretchW : e.stretchH;

        float Gaps(bool x)
        {
            float g = 0;
            for (int i = 0; i < items.Count; i++)
                g += i == 0 ? Lead(items[i], x) : Math.Max(Trail(items[i - 1], x), Lead(items[i], x));
            if (items.Count > 0) g += Trail(items[items.Count - 1], x);
            return g;
        }

        /// The least and most room the items need in one direction (x: widths).
        protected void Measure(bool x, out float min, out float max, out float stretch)
        {
            min = max = stretch = 0;
            bool along = vertical != x;
            foreach (LEntry e in items)
            {
                stretch += Stretch(e, x);
                if (along) { min += Min(e, x); max += Max(e, x); }
                else
                {
                    float m = Lead(e, x) + Trail(e, x);
                    min = Math.Max(min, Min(e, x) + m); max = Math.Max(max, Max(e, x) + m);
                }
            }
            if (along) { float g = Gaps(x); min += g; max += g; }
        }

        /// Gives the items their place in one direction within [start, start + length).
        protected void Place(bool x, float start, float length)
        {
            bool along = vertical != x;
            if (!along)
            {
                foreach (LEntry e in items)
                {
                    float avail = length - Lead(e, x) - Trail(e, x);
                    float size = Stretch(e, x) > 0 ? Math.Max(avail, Min(e, x)) : Mathf.Clamp(avail, Min(e, x), Math.Max(Min(e, x), Max(e, x)));
                    if (x) e.SetHorizontal(start + Lead(e, x), size); else e.SetVertical(start + Lead(e, x), size);
                }
                return;
            }
            float sumMin = 0, sumMax = 0, sumStretch = 0;
            foreach (LEntry e in items) { sumMin += Min(e, x); sumMax += Max(e, x); sumStretch += Stretch(e, x); }
            float room = length - Gaps(x);
            float pos = start;
            for (int i = 0; i < items.Count; i++)
            {
                LEntry e = items[i];
                pos += i == 0 ? Lead(e, x) : Math.Max(Trail(items[i - 1], x), Lead(e, x));
                float size;
                if (room <= sumMin) size = Min(e, x);
                else if (room < sumMax) size = Min(e, x) + (Max(e, x) - Min(e, x)) * (room - sumMin) / (sumMax - sumMin);
                else size = Max(e, x) + (sumStretch > 0 ? (room - sumMax) * Stretch(e, x) / sumStretch : 0);
                if (x) e.SetHorizontal(pos, size); else e.SetVertical(pos, size);
                pos += size;
            }
        }

        internal override void CalcWidth()
        {
            foreach (LEntry e in items) e.CalcWidth();
            Measure(true, out minW, out maxW, out _);
            minW += Pad.horizontal; maxW += Pad.horizontal;
            if (style != null && style.fixedWidth > 0) minW = maxW = style.fixedWidth;
            stretchW = style == null || style.stretchWidth && style.fixedWidth <= 0 ? 1 : 0;
            ApplyW();
        }

        internal override void SetHorizontal(float x, float w)
        {
            base.SetHorizontal(x, w);
            inner.x = x + Pad.left; inner.width = w - Pad.horizontal;
            Place(true, inner.x, inner.width);
        }

        internal override void CalcHeight()
        {
            foreach (LEntry e in items) e.CalcHeight();
            Measure(false, out minH, out maxH, out float s);
            minH += Pad.top + Pad.bottom; maxH += Pad.top + Pad.bottom;
            if (style != null && style.fixedHeight > 0) minH = maxH = style.fixedHeight;
            stretchH = style != null && style.stretchHeight || s > 0 ? 1 : 0;
            ApplyH();
        }

        internal override void SetVertical(float y, float h)
        {
            base.SetVertical(y, h);
            inner.y = y + Pad.top; inner.height = h - Pad.top - Pad.bottom;
            Place(false, inner.y, inner.height);
        }

        // ---- replay ----
        /// The next recorded item if it is of the asked kind; null (and flow from here on) if not.
        internal LEntry Next(Type kind, bool vert)
        {
            if (!flow && cursor < items.Count)
            {
                LEntry e = items[cursor];
                if (e.GetType() == kind && (!(e is LGroup g) || g.vertical == vert)) { cursor++; return e; }
            }
            if (!flow)
            {
                flow = true;
                if (cursor > 0)
                {
                    LEntry p = items[cursor - 1];
                    flowNext = vertical ? new Vector2(inner.x, p.rect.yMax + p.Margin.bottom) : new Vector2(p.rect.xMax + p.Margin.right, inner.y);
                }
                else flowNext = new Vector2(inner.x, inner.y);
            }
            return null;
        }

        /// Places a new item after the last one (flow layout): its natural width within the room left,
        /// or all that room when it stretches in a vertical group.
        internal void Flow(LEntry e)
        {
            RectOffset m = e.Margin;
            e.CalcWidth();
            float room = inner.xMax - flowNext.x - m.horizontal;
            float w = room <= 0 ? e.maxW : vertical && e.stretchW > 0 ? Math.Max(e.minW, room) : Math.Max(e.minW, Math.Min(e.maxW, room));
            e.SetHorizontal(flowNext.x + m.left, w);
            e.CalcHeight();
            e.SetVertical(flowNext.y + m.top, e.minH);
            Advance(e);
        }

        internal void Advance(LEntry e)
        {
            if (vertical) flowNext.y = e.rect.yMax + e.Margin.bottom;
            else flowNext.x = e.rect.xMax + e.Margin.right;
            flowEnd = new Vector2(Math.Max(flowEnd.x, e.rect.xMax + e.Margin.right), Math.Max(flowEnd.y, e.rect.yMax + e.Margin.bottom));
        }

        /// Starts a group met during flow layout: it flows its own items from its corner.
        internal virtual void StartFlow(float x, float y, float w, float h)
        {
            rect = new Rect(x, y, w, 0);
            inner = new Rect(x + Pad.left, y + Pad.top, Math.Max(0, w - Pad.horizontal), 0);
            flow = true;
            flowNext = flowEnd = new Vector2(inner.x, inner.y);
        }

        /// Ends a group that flowed: it takes the size of its items.
        internal virtual void EndFlow()
        {
            if (!vertical) rect.width = flowEnd.x + Pad.right - rect.x;
            rect.height = flowEnd.y + Pad.bottom - rect.y;
        }
    }

    /// A scroll view: a fixed window in its parent over a vertical group of content laid out from 0,0.
    /// One that may scroll sideways asks its parent for at most 32 px of width unless its options say more.
    internal class LScroll : LGroup
    {
        internal float contentMinW, contentMinH;
        internal Vector2 contentSize;
        internal int id;                   // its place among the pass's scroll views
        internal bool sideways;

        internal LScroll(GUIStyle style, GUILayoutOption[] options) : base(true, style, options) { }

        internal override void CalcWidth()
        {
            foreach (LEntry e in items) e.CalcWidth();
            Measure(true, out contentMinW, out maxW, out _);
            minW = sideways ? Math.Min(contentMinW, 32) : contentMinW;
            stretchW = 1;
            ApplyW();
        }

        internal override void SetHorizontal(float x, float w)
        {
            rect.x = x; rect.width = w;
            contentSize.x = Math.Max(w, contentMinW);
            inner.x = 0; inner.width = contentSize.x;
            Place(true, 0, contentSize.x);
        }

        internal override void CalcHeight()
        {
            foreach (LEntry e in items) e.CalcHeight();
            Measure(false, out contentMinH, out maxH, out _);
            minH = 0;
            stretchH = 1;
            ApplyH();
        }

        internal override void StartFlow(float x, float y, float w, float h)
        {
            rect = new Rect(x, y, w, h);
            inner = new Rect(0, 0, w, 0);
            flow = true;
            flowNext = flowEnd = Vector2.zero;
        }

        internal override void EndFlow() { contentSize = flowEnd; }

        internal override void SetVertical(float y, float h)
        {
            rect.y = y; rect.height = h;
            contentSize.y = Math.Max(h, contentMinH);
            inner.y = 0; inner.height = contentSize.y;
            Place(false, 0, contentSize.y);
        }
    }

    /// The layout of one MonoBehaviour's OnGUI: the top-level group and the areas, kept from the Layout
    /// pass for the passes after it.
    internal class LayoutCache
    {
        internal static readonly Rect Dummy = new Rect(0, 0, 1, 1);

        internal LGroup top = new LGroup(true, null, null);
        internal readonly List<LGroup> areas = new List<LGroup>();
        internal readonly List<Rect> areaRects = new List<Rect>();
        internal int areaCursor;
        internal readonly Stack<LGroup> stack = new Stack<LGroup>();
        internal bool layoutPass;
        internal Rect last = Dummy;
        internal int scrolls;              // scroll views begun in this pass
        internal readonly Dictionary<int, Vector2> wheel = new Dictionary<int, Vector2>();   // by id: a wheel's move not yet returned

        internal LGroup Current => stack.Count > 0 ? stack.Peek() : top;

        internal void BeginPass(bool isLayout)
        {
            layoutPass = isLayout;
            stack.Clear();
            last = Dummy;
            areaCursor = 0;
            scrolls = 0;
            if (isLayout)
            {
                top = new LGroup(true, null, null);
                areas.Clear(); areaRects.Clear();
            }
            else ResetReplay(top);
            stack.Push(top);
        }

        static void ResetReplay(LGroup g) { g.cursor = 0; g.flow = false; }

        internal void EndPass()
        {
            if (!layoutPass) return;
            top.CalcWidth();
            top.SetHorizontal(0, Math.Min(Screen.width, top.maxW));
            top.CalcHeight();
            top.SetVertical(0, Math.Min(Screen.height, top.maxH));
            for (int i = 0; i < areas.Count; i++)
            {
                LGroup a = areas[i];
                Rect r = areaRects[i];
                a.CalcWidth();
                a.SetHorizontal(0, r.width);
                a.CalcHeight();
                a.SetVertical(0, r.height);
            }
        }

        /// A control's rect: recorded in the Layout pass (a dummy rect is returned), replayed after.
        internal Rect Entry(Func<LEntry> make)
        {
            LGroup g = Current;
            if (layoutPass)
            {
                g.items.Add(make());
                return last = Dummy;
            }
            LEntry e = g.Next(typeof(LEntry), false);
            if (e == null) { e = make(); g.Flow(e); }
            return last = e.rect;
        }

        internal LGroup BeginGroup(Func<LGroup> make, bool vertical)
        {
            LGroup parent = Current;
            LGroup g;
            if (layoutPass) { g = make(); parent.items.Add(g); }
            else
            {
                LEntry e = parent.Next(make().GetType(), vertical);
                if (e is LGroup found) { g = found; ResetReplay(g); }
                else
                {
                    g = make();
                    RectOffset m = g.Margin;
                    float x = parent.flowNext.x + m.left, y = parent.flowNext.y + m.top;
                    float w = parent.vertical ? Math.Max(0, parent.inner.xMax - x - m.right) : 0;
                    g.StartFlow(x, y, w, Math.Max(0, parent.inner.yMax - y));
                }
            }
            stack.Push(g);
            return g;
        }

        internal LGroup EndGroup()
        {
            if (stack.Count <= 1) return null;   // unbalanced End: ignore
            LGroup g = stack.Pop();
            if (!layoutPass)
            {
                LGroup parent = Current;
                if (parent.flow && !parent.items.Contains(g))
                {
                    g.EndFlow();
                    parent.Advance(g);
                }
                last = g.rect;
            }
            else last = Dummy;
            return g;
        }

        internal LGroup BeginArea(Rect r)
        {
            LGroup g;
            if (layoutPass)
            {
                g = new LGroup(true, null, null);
                areas.Add(g); areaRects.Add(r);
            }
            else if (areaCursor < areas.Count) { g = areas[areaCursor]; ResetReplay(g); }
            else { g = new LGroup(true, null, null); g.StartFlow(0, 0, r.width, r.height); }
            areaCursor++;
            stack.Push(g);
            return g;
        }

        internal void EndArea()
        {
            if (stack.Count > 1) stack.Pop();
        }
    }
}
