// Stand-in for the Unity engine (not Unity's code): GUI and GUIUtility, the immediate-mode controls.
// Nothing is drawn. Each control works out its screen rect (GUI.matrix, clips, areas, scroll views),
// answers the current Event (a button is true on a left MouseUp inside it) and, in the Repaint pass,
// is recorded for the player's `print` and `click TEXT`.
namespace UnityEngine
{
    public static class GUI
    {
        static GUISkin s_skin;

        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;

        /// The tooltip of the control under the mouse, from the controls drawn so far in this pass.
        public static string tooltip { get; internal set; } = "";

        public static GUISkin skin => s_skin ?? (s_skin = GUISkin.MakeDefault());

        public static Matrix4x4 matrix
        {
            get => GuiState.matrix;
            set => GuiState.matrix = value;
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style) => DoButton(position, content, style, "button");
        public static bool Button(Rect position, string text, GUIStyle style) => DoButton(position, new GUIContent(text), style, "button");

        public static void Label(Rect position, GUIContent content, GUIStyle style) => DoLabel(position, content, style, "label");
        public static void Label(Rect position, string text, GUIStyle style) => DoLabel(position, new GUIContent(text), style, "label");

        public static void Box(Rect position, GUIContent content, GUIStyle style) => DoLabel(position, content, style, "box");

        public static void DrawTexture(Rect position, Texture image) => GuiState.RecordTexture(position, image);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) => GuiState.RecordTexture(position, image);

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect,
            Color color, Vector4 borderWidths, Vector4 borderRadiuses) => GuiState.RecordTexture(position, image);

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect,
            Color color, float borderWidth, float borderRadius) => GuiState.RecordTexture(position, image);

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => GuiState.RecordTexture(position, image);

        public static void BeginClip(Rect position) => GuiState.PushClip(position, Vector2.zero);
        public static void EndClip() => GuiState.PopClip();

        public static void SetNextControlName(string name) { GuiState.nextName = name; }

        /// Focuses the text field with that name: at once if it was drawn in this pass or the last one,
        /// else when it is drawn. Null or "" drops the focus.
        public static void FocusControl(string name)
        {
            GuiState.pendingFocus = null;
            if (string.IsNullOrEmpty(name)) { GUIUtility.keyboardControl = 0; return; }
            foreach (var names in new[] { GuiState.names, GuiState.lastNames })
                foreach (var kv in names)
                    if (kv.Value == name) { GUIUtility.keyboardControl = kv.Key; return; }
            GuiState.pendingFocus = name;
        }

        public static string GetNameOfFocusedControl()
        {
            int id = GUIUtility.keyboardControl;
            if (id == 0) return "";
            if (GuiState.names.TryGetValue(id, out string n) || GuiState.lastNames.TryGetValue(id, out n)) return n ?? "";
            return "";
        }

        // ---- the controls behind GUI and GUILayout ----
        static void Tooltip(Rect r, GUIContent c)
        {
            if (c != null && !string.IsNullOrEmpty(c.tooltip) && GuiState.Hit(r)) tooltip = c.tooltip;
        }

        /// Uses a left mouse press or release inside the rect; true for the release.
        static bool Click(Rect r)
        {
            Event e = Event.current;
            if (e == null || !enabled || e.button != 0 || e.type != EventType.MouseDown && e.type != EventType.MouseUp || !GuiState.Hit(r))
                return false;
            bool up = e.type == EventType.MouseUp;
            e.Use();
            return up;
        }

        internal static bool DoButton(Rect r, GUIContent content, GUIStyle style, string kind)
        {
            GuiState.TakeName();
            Tooltip(r, content);
            GuiState.Record(kind, r, (style ?? GUIStyle.none).Shown(content));
            return Click(r);
        }

        internal static void DoLabel(Rect r, GUIContent content, GUIStyle style, string kind)
        {
            Tooltip(r, content);
            GuiState.Record(kind, r, (style ?? GUIStyle.none).Shown(content));
        }

        internal static bool DoToggle(Rect r, bool value, GUIContent content, GUIStyle style)
        {
            GuiState.TakeName();
            Tooltip(r, content);
            if (Click(r)) value = !value;
            GuiState.Record("toggle", r, (style ?? GUIStyle.none).Shown(content), null, value ? "on" : "off");
            return value;
        }

        /// A one-line text field: a left press inside focuses it; while focused, typed characters are
        /// added (up to maxLength when it is above 0) and Backspace removes the last one.
        internal static string DoTextField(Rect r, string text, int maxLength, GUIStyle style)
        {
            int id = ++GuiState.fieldCount;
            string name = GuiState.TakeName();
            if (name != null)
            {
                GuiState.names[id] = name;
                if (name == GuiState.pendingFocus) { GUIUtility.keyboardControl = id; GuiState.pendingFocus = null; }
            }
            text = text ?? "";
            Event e = Event.current;
            if (e != null && enabled)
            {
                if (e.type == EventType.MouseDown && e.button == 0 && GuiState.Hit(r)) { GUIUtility.keyboardControl = id; e.Use(); }
                else if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == id)
                {
                    if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); e.Use(); }
                    else if (e.character >= ' ' && e.character != (char)127)
                    {
                        if (maxLength <= 0 || text.Length < maxLength) text += e.character;
                        e.Use();
                    }
                }
            }
            if (maxLength > 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
            GuiState.Record("field", r, text, GUIUtility.keyboardControl == id ? "focused" : null);
            return text;
        }
    }

    public static class GUIUtility
    {
        /// The id of the focused text field; 0 when none has the focus.
        public static int keyboardControl { get; set; }

        public static string systemCopyBuffer { get; set; } = "";

        static Matrix4x4 Affine(float a, float b, float c, float d, Vector2 pivot)
        {
            Matrix4x4 m = Matrix4x4.identity;
            m.m00 = a; m.m01 = b; m.m10 = c; m.m11 = d;
            m.m03 = pivot.x - (a * pivot.x + b * pivot.y);
            m.m13 = pivot.y - (c * pivot.x + d * pivot.y);
            return m;
        }

        /// Turns GUI.matrix by angle degrees (clockwise on screen) around a point of the current group
        /// (the point taken without the matrix, as the engine does).
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            float rad = angle * Mathf.Deg2Rad, cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
            GUI.matrix = Affine(cos, -sin, sin, cos, GuiState.Unclip(pivotPoint)) * GUI.matrix;
        }

        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            GUI.matrix = Affine(scale.x, 0, 0, scale.y, GuiState.Unclip(pivotPoint)) * GUI.matrix;
        }
    }
}
