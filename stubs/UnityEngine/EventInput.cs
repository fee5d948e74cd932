// Stand-in for the Unity engine (not Unity's code): Input, the polled mouse state that the player's
// scripted clicks, drags and moves set. Only the members a non-native window layer reads.
namespace UnityEngine
{
    public static class Input
    {
        internal static Vector2 guiMouse = new Vector2(-10000f, -10000f);
        internal static readonly bool[] buttons = new bool[3];

        /// The mouse in screen pixels with the origin at the bottom-left, as in the engine (the engine
        /// returns a Vector3 whose z is 0; this stand-in has no Vector3).
        public static Vector2 mousePosition => new Vector2(guiMouse.x, Screen.height - guiMouse.y);

        /// True while the button is held (0 left, 1 right, 2 middle).
        public static bool GetMouseButton(int button) => button >= 0 && button < buttons.Length && buttons[button];
    }
}
