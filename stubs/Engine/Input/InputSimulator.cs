// Stand-in device feeder (not engine API): plays the part of a person at the keyboard and mouse. PressKey holds a key
// for about a quarter second (15 engine frames), SetPointer moves the mouse, Click presses the left mouse button for
// two frames; every enabled InputAction bound to the control gets its started/performed/canceled events.

namespace UnityEngine.InputSystem
{
    public static class InputSimulator
    {
        /// <summary>Engine frames a console key press stays down (~0.25 s at 60 frames a second).</summary>
        public static int KeyHoldFrames = 15;

        /// <summary>Engine frames a simulated click keeps the left mouse button down.</summary>
        public static int ClickHoldFrames = 2;

        /// <summary>Presses a key by name ("W", "enter", "Return", "Esc", "Space", "Tab", "1"...); false for an unknown name.</summary>
        public static bool PressKey(string keyName)
        {
            if (!Keyboard.TryParseKey(keyName, out var key))
                return false;
            InputRuntime.PressFor(Keyboard.current[key], KeyHoldFrames);
            return true;
        }

        public static void SetPointer(Vector2 screenPos)
        {
            InputRuntime.EnsureFrameHook();
            InputRuntime.SetVector2(Mouse.current.position, screenPos);
        }

        public static void Click(Vector2 screenPos)
        {
            SetPointer(screenPos);
            InputRuntime.PressFor(Mouse.current.leftButton, ClickHoldFrames);
        }
    }
}
