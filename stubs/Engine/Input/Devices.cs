// Stand-in for Unity's Input System devices (UnityEngine.InputSystem.Key, Keyboard, Pointer, Mouse, Touchscreen):
// one of each, always present, whose control values are set by InputSimulator.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta,
        ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        OEM1, OEM2, OEM3, OEM4, OEM5,
    }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();
        private readonly List<KeyControl> m_KeyList = new List<KeyControl>();
        private readonly AnyKeyControl m_AnyKey;

        public static Keyboard current => InputRuntime.keyboard;

        public Keyboard()
        {
            SetupDevice("Keyboard", "Keyboard");
            m_AnyKey = AddControl(new AnyKeyControl(), null, "anyKey", "AnyKey", "Any Key");
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None)
                    continue;
                var control = AddControl(new KeyControl(), null, ControlName(key), "Key", DisplayName(key));
                control.m_KeyCode = key;
                if (key == Key.Escape)
                    control.m_ShortDisplayName = "Esc";
                m_Keys[key] = control;
                m_KeyList.Add(control);
            }
        }

        public KeyControl this[Key key]
        {
            get
            {
                if (m_Keys.TryGetValue(key, out var control))
                    return control;
                throw new ArgumentOutOfRangeException(nameof(key));
            }
        }

        public AnyKeyControl anyKey => m_AnyKey;
        public ReadOnlyArray<KeyControl> allKeys => new ReadOnlyArray<KeyControl>(m_KeyList.ToArray());

        /// <summary>The control name the engine uses in binding paths, e.g. Key.W -> "w", Key.Digit1 -> "1".</summary>
        internal static string ControlName(Key key)
        {
            var text = key.ToString();
            if (text.StartsWith("Digit", StringComparison.Ordinal))
                return text.Substring(5);
            if (text.StartsWith("OEM", StringComparison.Ordinal))
                return text.ToLowerInvariant();
            return char.ToLowerInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// Display names here come only from the enum name: LeftShift gives "Left Shift", Numpad0
        /// gives "Numpad 0", and F1 and OEM1 stay as they are. Unity asks the platform for key
        /// names under the current keyboard layout, so its names can differ.
        /// </summary>
        private static string DisplayName(Key key)
        {
            var text = key.ToString();
            if (text.StartsWith("Digit", StringComparison.Ordinal))
                return text.Substring(5);
            var builder = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                if (i > 0 && char.IsUpper(text[i]) && char.IsLower(text[i - 1]))
                    builder.Append(' ');
                if (i > 0 && char.IsDigit(text[i]) && char.IsLetter(text[i - 1]) && !text.StartsWith("F", StringComparison.Ordinal)
                    && !text.StartsWith("OEM", StringComparison.Ordinal))
                    builder.Append(' ');
                builder.Append(text[i]);
            }
            return builder.ToString();
        }

        /// <summary>Key from a typed name: enum name (any case), control name, or a few common aliases.</summary>
        internal static bool TryParseKey(string keyName, out Key key)
        {
            key = Key.None;
            if (string.IsNullOrWhiteSpace(keyName))
                return false;
            var text = keyName.Trim();
            switch (text.ToLowerInvariant())
            {
                case "return": key = Key.Enter; return true;
                case "esc": key = Key.Escape; return true;
                case "spacebar": key = Key.Space; return true;
                case "up": key = Key.UpArrow; return true;
                case "down": key = Key.DownArrow; return true;
                case "left": key = Key.LeftArrow; return true;
                case "right": key = Key.RightArrow; return true;
                case "shift": key = Key.LeftShift; return true;
                case "ctrl": case "control": key = Key.LeftCtrl; return true;
                case "alt": key = Key.LeftAlt; return true;
                case "del": key = Key.Delete; return true;
                case "back": key = Key.Backspace; return true;
            }
            if (text.Length == 1 && char.IsDigit(text[0]))
                return Enum.TryParse("Digit" + text, out key);
            foreach (Key candidate in Enum.GetValues(typeof(Key)))
            {
                if (candidate == Key.None)
                    continue;
                if (string.Equals(candidate.ToString(), text, StringComparison.OrdinalIgnoreCase))
                {
                    key = candidate;
                    return true;
                }
            }
            return false;
        }
    }

    public class Pointer : InputDevice
    {
        internal Vector2Control m_Position;
        internal Vector2Control m_Delta;
        internal ButtonControl m_Press;

        /// <summary>
        /// Only position is public on this Pointer. Unity's Pointer also exposes delta, press,
        /// pressure, radius and more.
        /// </summary>
        public Vector2Control position => m_Position;
    }

    public class Mouse : Pointer
    {
        private readonly ButtonControl m_LeftButton;
        private readonly ButtonControl m_RightButton;
        private readonly ButtonControl m_MiddleButton;

        public static new Mouse current => InputRuntime.mouse;

        public Mouse()
        {
            SetupDevice("Mouse", "Mouse", "Pointer");
            m_Position = AddControl(new Vector2Control(), null, "position", "Vector2", "Position");
            m_Delta = AddControl(new Vector2Control(), null, "delta", "Vector2", "Delta");
            AddControl(new Vector2Control(), null, "scroll", "Vector2", "Scroll");
            m_LeftButton = AddControl(new ButtonControl(), null, "leftButton", "Button", "Left Button");
            m_LeftButton.m_ShortDisplayName = "LMB";
            m_RightButton = AddControl(new ButtonControl(), null, "rightButton", "Button", "Right Button");
            m_RightButton.m_ShortDisplayName = "RMB";
            m_MiddleButton = AddControl(new ButtonControl(), null, "middleButton", "Button", "Middle Button");
            m_MiddleButton.m_ShortDisplayName = "MMB";
            m_Press = m_LeftButton;
            AddAlias("press", m_LeftButton);
        }

        /// <summary>
        /// Only leftButton is public here. Unity's Mouse also offers scroll, rightButton,
        /// middleButton, back and forward buttons and clickCount, and the scroll control added
        /// above has no accessor.
        /// </summary>
        public ButtonControl leftButton => m_LeftButton;
    }

    public class Touchscreen : Pointer
    {
        private readonly TouchControl m_PrimaryTouch;
        private readonly TouchControl[] m_Touches = new TouchControl[10];

        public static new Touchscreen current => InputRuntime.touchscreen;

        public Touchscreen()
        {
            SetupDevice("Touchscreen", "Touchscreen", "Pointer");
            m_PrimaryTouch = AddTouch("primaryTouch", "Primary Touch");
            for (var i = 0; i < m_Touches.Length; i++)
                m_Touches[i] = AddTouch("touch" + i, "Touch #" + i);
            m_Position = m_PrimaryTouch.position;
            m_Delta = m_PrimaryTouch.delta;
            m_Press = m_PrimaryTouch.press;
            AddAlias("position", m_Position);
            AddAlias("delta", m_Delta);
            AddAlias("press", m_Press);
        }

        /// <summary>
        /// Each touch here gets only position, delta and press, and the device has no primaryTouch
        /// or touches accessors. Unity's touches also carry touchId, phase, pressure, radius and
        /// more.
        /// </summary>
        private TouchControl AddTouch(string touchName, string touchDisplayName)
        {
            var touch = AddControl(new TouchControl(), null, touchName, "Touch", touchDisplayName);
            touch.m_Position = AddControl(new Vector2Control(), touch, "position", "Vector2", "Position");
            touch.m_Delta = AddControl(new Vector2Control(), touch, "delta", "Vector2", "Delta");
            touch.m_Press = AddControl(new ButtonControl(), touch, "press", "Button", "Press");
            return touch;
        }
    }
}
