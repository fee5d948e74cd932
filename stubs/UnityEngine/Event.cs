// Stand-in for the Unity engine (not Unity's code): the IMGUI event (Event.current), its types and
// the key codes. The player makes one Event per input step; GUI passes read it through Event.current.
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        Used = 12,
    }

    /// Key codes with the engine's numbers (printable keys equal their ASCII code).
    public enum KeyCode
    {
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260,
        Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public class Event
    {
        EventType _type;

        /// The event the current GUI pass handles; null outside OnGUI.
        public static Event current { get; internal set; }

        public EventType type { get => _type; set => _type = value; }

        /// The type the event was made with; Use does not change it.
        public EventType rawType { get; internal set; }

        /// The mouse in screen pixels, top-left origin.
        internal Vector2 screenMouse;

        /// The mouse in the coordinates of the current GUI group (clips, areas, scroll views, GUI.matrix).
        public Vector2 mousePosition => GuiState.ToLocal(screenMouse);

        /// The wheel's turn of a ScrollWheel (y > 0 scrolls down, 3 a notch).
        internal Vector2 delta;

        public int button { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        public char character { get; internal set; }

        internal Event(EventType type, Vector2 screenMouse)
        {
            _type = rawType = type;
            this.screenMouse = screenMouse;
        }

        public void Use()
        {
            if (_type == EventType.Repaint || _type == EventType.Layout) return;
            _type = EventType.Used;
        }
    }
}
