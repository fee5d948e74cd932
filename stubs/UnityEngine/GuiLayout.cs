// Stand-in for the Unity engine (not Unity's code): GUILayout, GUILayoutUtility and the layout
// options. The rects come from the layout engine (GuiLayoutEngine.cs); the controls are GUI's.
using System;

namespace UnityEngine
{
    public static class GUILayout
    {
        static LayoutCache Cache => GuiState.layout;

        static Rect Control(GUIContent content, GUIStyle style, GUILayoutOption[] options) =>
            Cache.Entry(() => LEntry.Control(content, style ?? GUIStyle.none, options));

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(new GUIContent(text), style, options);

        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) =>
            GUI.DoLabel(Control(content, style, options), content, style, "label");

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(new GUIContent(text), style, options);

        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) =>
            GUI.DoButton(Control(content, style, options), content, style, "button");

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var content = new GUIContent(text);
            return GUI.DoToggle(Control(content, style, options), value, content, style);
        }

        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) =>
            GUI.DoTextField(Control(new GUIContent(text ?? ""), style, options), text, maxLength, style);

        /// A fixed gap along the current group.
        public static void Space(float pixels)
        {
            bool v = Cache.Current.vertical;
            Cache.Entry(() => LEntry.Fixed(v ? 0 : pixels, v ? pixels : 0, null, null));
        }

        /// A gap that takes the free room along the current group (it outweighs other stretching items).
        public static void FlexibleSpace()
        {
            bool v = Cache.Current.vertical;
            Cache.Entry(() =>
            {
                LEntry e = LEntry.Fixed(0, 0, null, null);
                if (v) e.stretchH = 10000; else e.stretchW = 10000;
                return e;
            });
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) => BeginHorizontal(GUIStyle.none, options);
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) =>
            Cache.BeginGroup(() => new LGroup(false, style ?? GUIStyle.none, options), false);
        public static void EndHorizontal() => Cache.EndGroup();

        public static void BeginVertical(params GUILayoutOption[] options) => BeginVertical(GUIStyle.none, options);
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) =>
            Cache.BeginGroup(() => new LGroup(true, style ?? GUIStyle.none, options), true);
        public static void EndVertical() => Cache.EndGroup();

        /// A fixed area: the layout inside starts afresh at its top-left corner, which becomes 0,0.
        public static void BeginArea(Rect screenRect)
        {
            Cache.BeginArea(screenRect);
            GuiState.PushClip(screenRect, Vector2.zero);
        }

        public static void EndArea()
        {
            Cache.EndArea();
            GuiState.PopClip();
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) =>
            BeginScrollView(scrollPosition, false, false, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar, GUI.skin.scrollView, options);

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) =>
            BeginScrollView(scrollPosition, alwaysShowHorizontal, alwaysShowVertical, horizontalScrollbar, verticalScrollbar, GUI.skin.scrollView, options);

        /// A scroll view: its content is laid out from 0,0 and shown moved by -scrollPosition, which is
        /// kept between 0 and the content's overflow. As in the engine, the wheel over it moves it 20 px
        /// per unit of delta at EndScrollView (so an inner view takes the wheel first), and the next
        /// BeginScrollView of the same view returns the new position. The scroll bars are not drawn.
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background, params GUILayoutOption[] options)
        {
            var g = (LScroll)Cache.BeginGroup(() => new LScroll(background ?? GUIStyle.none, options) { sideways = alwaysShowHorizontal || horizontalScrollbar != GUIStyle.none }, true);
            g.id = Cache.scrolls++;
            if (Cache.wheel.TryGetValue(g.id, out Vector2 by)) { scrollPosition += by; Cache.wheel.Remove(g.id); }
            Rect view = LayoutCache.Dummy;
            if (!Cache.layoutPass)
            {
                view = g.rect;
                scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0, Math.Max(0, g.contentSize.x - view.width));
                scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0, Math.Max(0, g.contentSize.y - view.height));
            }
            GuiState.PushClip(view, scrollPosition);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            GuiState.PopClip();
            Event e = Event.current;
            if (Cache.EndGroup() is LScroll g && e.type == EventType.ScrollWheel && GuiState.Hit(g.rect)) { Cache.wheel[g.id] = e.delta * 20f; e.Use(); }
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Kind.Width, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Kind.Height, height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption(GUILayoutOption.Kind.MinWidth, minWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption(GUILayoutOption.Kind.MinHeight, minHeight);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1 : 0);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandHeight, expand ? 1 : 0);
    }

    public static class GUILayoutUtility
    {
        /// A rect of the given size in the current layout group (a dummy 0,0,1,1 in the Layout pass).
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) =>
            GuiState.layout.Entry(() => LEntry.Fixed(width, height, GUIStyle.none, options));

        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) =>
            GuiState.layout.Entry(() => LEntry.Control(content, style ?? GUIStyle.none, options));

        /// The rect of the last control or group of this pass (0,0,1,1 in the Layout pass).
        public static Rect GetLastRect() => GuiState.layout.last;
    }
}
