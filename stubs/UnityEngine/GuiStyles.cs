// Stand-in for the Unity engine (not Unity's code): the IMGUI style types — GUIContent, GUIStyle,
// GUIStyleState, GUISkin, GUILayoutOption and their enums. Nothing is drawn: a style only sizes text
// (CalcSize: 0.55 × fontSize per character, a fifth of that for a hair space, 1.3 × fontSize per line;
// fontSize 0 means 13).
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Only the upper and middle anchors exist here; Unity's TextAnchor also has LowerLeft,
    /// LowerCenter and LowerRight after these six, with the same numbers for the six shown.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }

    /// <summary>
    /// Unity's FontStyle also has Italic and BoldAndItalic; this stub has only Normal and Bold.
    /// </summary>
    public enum FontStyle { Normal, Bold }

    /// <summary>
    /// Unity's TextClipping also names Overflow as 0. Here only Clip is named, so a new GUIStyle's
    /// clipping field holds the unnamed value 0.
    /// </summary>
    public enum TextClipping { Clip = 1 }

    /// <summary>
    /// Unity's ScaleMode also has ScaleAndCrop as 1; this stub skips it and keeps the other two at
    /// Unity's numbers.
    /// </summary>
    public enum ScaleMode { StretchToFill = 0, ScaleToFit = 2 }

    public class GUIContent
    {
        public string text;
        public string tooltip;

        public GUIContent(string text) : this(text, "") { }
        public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip ?? ""; }

        public static readonly GUIContent none = new GUIContent("");
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;

        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public class GUIStyle
    {
        public Font font;
        public FontStyle fontStyle;
        public int fontSize;
        public TextAnchor alignment;
        public TextClipping clipping;
        public bool richText;
        public bool wordWrap;
        public float fixedWidth;
        public float fixedHeight;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(),
            focused = new GUIStyleState(), onNormal = new GUIStyleState(), onHover = new GUIStyleState(),
            onActive = new GUIStyleState();
        public RectOffset border = new RectOffset(), margin = new RectOffset(), padding = new RectOffset(),
            overflow = new RectOffset();
        /// <summary>
        /// These are internal fields here, so scripts cannot set them; in Unity, stretchWidth and
        /// stretchHeight are public members of GUIStyle.
        /// </summary>
        internal bool stretchWidth = true, stretchHeight;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            font = other.font; fontStyle = other.fontStyle; fontSize = other.fontSize; alignment = other.alignment;
            clipping = other.clipping; richText = other.richText; wordWrap = other.wordWrap;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy();
            focused = other.focused.Copy(); onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy();
            onActive = other.onActive.Copy();
            border = Copy(other.border); margin = Copy(other.margin); padding = Copy(other.padding);
            overflow = Copy(other.overflow);
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
        }

        static RectOffset Copy(RectOffset o) => o == null ? new RectOffset() : new RectOffset(o.left, o.right, o.top, o.bottom);

        static GUIStyle s_none;
        public static GUIStyle none => s_none ?? (s_none = new GUIStyle());

        internal float Size => fontSize > 0 ? fontSize : 13;
        internal float CharWidth => 0.55f * Size;

        public float lineHeight => Mathf.Round(1.3f * Size);

        static readonly Regex s_tags = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.Compiled);

        /// The text as shown: rich-text tags removed when the style reads them.
        internal string Shown(GUIContent content)
        {
            string t = content?.text ?? "";
            return richText ? s_tags.Replace(t, "") : t;
        }

        /// The width of a text in characters: a hair space counts as a fifth of one, as a font draws it.
        static float Chars(string s)
        {
            float n = s.Length;
            foreach (char c in s) if (c == '\u200A') n -= 0.8f;
            return n;
        }

        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = Shown(content).Split('\n');
            float longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, Chars(l));
            float w = fixedWidth > 0 ? fixedWidth : longest * CharWidth + padding.left + padding.right;
            float h = fixedHeight > 0 ? fixedHeight : lines.Length * 1.3f * Size + padding.top + padding.bottom;
            return new Vector2(w, h);
        }

        /// The height of the content laid out in the given width (wrapped when wordWrap is on).
        internal float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            if (!wordWrap) return CalcSize(content).y;
            float inner = Math.Max(CharWidth, width - padding.left - padding.right);
            int perLine = Math.Max(1, (int)(inner / CharWidth));
            int lines = 0;
            foreach (string para in Shown(content).Split('\n'))
            {
                int n = 1, used = 0;
                foreach (string word in para.Split(' '))
                {
                    int len = word.Length;
                    if (used > 0 && used + 1 + len > perLine) { n++; used = 0; }
                    used += used > 0 ? 1 + len : len;
                    while (used > perLine) { n++; used -= perLine; }
                }
                lines += n;
            }
            return lines * 1.3f * Size + padding.top + padding.bottom;
        }

        /// The width of the longest word (the least a wrapped text can take) and of the whole text.
        internal void CalcMinMaxWidth(GUIContent content, out float min, out float max)
        {
            max = CalcSize(content).x;
            if (!wordWrap || fixedWidth > 0) { min = max; return; }
            float longest = 0;
            foreach (string word in Shown(content).Split(' ', '\n')) longest = Math.Max(longest, Chars(word));
            min = Math.Min(max, longest * CharWidth + padding.left + padding.right);
        }
    }

    public class GUISkin
    {
        public Font font;
        /// <summary>
        /// Only these nine styles exist. Unity's GUISkin also carries toggle, textArea, window,
        /// slider and other styles, plus an array of custom styles that this stub has no way to
        /// hold.
        /// </summary>
        public GUIStyle box, button, label, textField, scrollView,
            horizontalScrollbar, horizontalScrollbarThumb, verticalScrollbar, verticalScrollbarThumb;

        /// The engine's default skin, roughly: its paddings and margins, text sizes from fontSize 0.
        internal static GUISkin MakeDefault()
        {
            var text = new Color(0.9f, 0.9f, 0.9f, 1f);
            return new GUISkin
            {
                label = new GUIStyle { padding = new RectOffset(2, 2, 1, 2), margin = new RectOffset(4, 4, 2, 2), wordWrap = true, richText = true, normal = { textColor = text } },
                button = new GUIStyle { padding = new RectOffset(6, 6, 3, 3), margin = new RectOffset(4, 4, 3, 3), alignment = TextAnchor.MiddleCenter, richText = true, normal = { textColor = text } },
                box = new GUIStyle { padding = new RectOffset(4, 4, 4, 4), margin = new RectOffset(4, 4, 4, 4), alignment = TextAnchor.UpperCenter, wordWrap = true, richText = true, normal = { textColor = text } },
                textField = new GUIStyle { padding = new RectOffset(3, 3, 3, 3), margin = new RectOffset(4, 4, 2, 2), clipping = TextClipping.Clip, normal = { textColor = text } },
                scrollView = new GUIStyle { stretchHeight = true },
                horizontalScrollbar = new GUIStyle { fixedHeight = 15, margin = new RectOffset(4, 4, 1, 4) },
                horizontalScrollbarThumb = new GUIStyle { fixedHeight = 13 },
                verticalScrollbar = new GUIStyle { fixedWidth = 15, margin = new RectOffset(1, 4, 4, 4), stretchWidth = false, stretchHeight = true },
                verticalScrollbarThumb = new GUIStyle { fixedWidth = 13, stretchWidth = false, stretchHeight = true },
            };
        }
    }

    public sealed class GUILayoutOption
    {
        internal enum Kind { Width, Height, MinWidth, MinHeight, ExpandWidth, ExpandHeight }

        internal readonly Kind kind;
        internal readonly float value;

        internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
    }
}
