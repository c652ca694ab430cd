// Stand-in for the Unity Input System's internal state manager (no engine API): holds the devices, resolves
// binding paths such as "<Keyboard>/w" or "<keyboard>/<key>" to controls, sends control changes to the enabled
// actions and to running rebinding operations, and counts input frames on EngineLoop.OnFrame.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    internal static class InputRuntime
    {
        private static Keyboard s_Keyboard;
        private static Mouse s_Mouse;
        private static Touchscreen s_Touchscreen;
        private static InputDevice[] s_Devices;
        private static readonly Dictionary<string, InputControl[]> s_PathCache = new Dictionary<string, InputControl[]>();
        private static readonly object s_Lock = new object();

        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebindings =
            new List<InputActionRebindingExtensions.RebindingOperation>();

        private static readonly List<KeyValuePair<ButtonControl, int>> s_PendingReleases = new List<KeyValuePair<ButtonControl, int>>();
        private static bool s_FrameHooked;

        /// <summary>Input frame number; advanced after each engine frame.</summary>
        internal static int frame;

        internal static Keyboard keyboard { get { EnsureDevices(); return s_Keyboard; } }
        internal static Mouse mouse { get { EnsureDevices(); return s_Mouse; } }
        internal static Touchscreen touchscreen { get { EnsureDevices(); return s_Touchscreen; } }

        private static void EnsureDevices()
        {
            if (s_Devices != null)
                return;
            lock (s_Lock)
            {
                if (s_Devices != null)
                    return;
                s_Keyboard = new Keyboard();
                s_Mouse = new Mouse();
                s_Touchscreen = new Touchscreen();
                s_Devices = new InputDevice[] { s_Keyboard, s_Mouse, s_Touchscreen };
                EngineLoop.OnReset += ResetState;
            }
        }

        // ---- binding paths ----

        /// <summary>Controls matched by a binding path; empty for composite heads, unknown devices or bad paths.</summary>
        internal static InputControl[] Resolve(string path)
        {
            if (string.IsNullOrEmpty(path))
                return Array.Empty<InputControl>();
            EnsureDevices();
            lock (s_PathCache)
            {
                if (s_PathCache.TryGetValue(path, out var cached))
                    return cached;
                var result = ResolveUncached(path);
                s_PathCache[path] = result;
                return result;
            }
        }

        private static InputControl[] ResolveUncached(string path)
        {
            var trimmed = path.Trim();
            if (trimmed.StartsWith("/", StringComparison.Ordinal))
                trimmed = trimmed.Substring(1);
            var slash = trimmed.IndexOf('/');
            if (slash <= 0)
                return Array.Empty<InputControl>();
            var devicePart = trimmed.Substring(0, slash);
            var controlPart = trimmed.Substring(slash + 1).Split('/');
            var result = new List<InputControl>();
            foreach (var device in s_Devices)
            {
                if (!DeviceMatches(devicePart, device))
                    continue;
                foreach (var entry in device.m_Paths)
                {
                    if (ControlMatches(controlPart, entry.Key, entry.Value) && !result.Contains(entry.Value))
                        result.Add(entry.Value);
                }
            }
            return result.ToArray();
        }

        private static bool DeviceMatches(string pattern, InputDevice device)
        {
            if (pattern == "*")
                return true;
            if (pattern.StartsWith("<", StringComparison.Ordinal) && pattern.EndsWith(">", StringComparison.Ordinal))
            {
                var layoutName = pattern.Substring(1, pattern.Length - 2);
                // A usage in braces, as in "<Gamepad>{LeftHand}", is cut off here, so any device
                // with that layout matches. Unity also requires the device to carry the usage.
                var brace = layoutName.IndexOf('{');
                if (brace >= 0)
                    layoutName = layoutName.Substring(0, brace);
                foreach (var layoutInChain in device.m_LayoutChain)
                    if (string.Equals(layoutInChain, layoutName, StringComparison.OrdinalIgnoreCase))
                        return true;
                return false;
            }
            return NameMatches(pattern, device.name);
        }

        private static bool ControlMatches(string[] pattern, string relative, InputControl control)
        {
            var segments = relative.Split('/');
            if (segments.Length != pattern.Length)
                return false;
            for (var i = 0; i < pattern.Length; i++)
            {
                var part = pattern[i];
                if (part.StartsWith("<", StringComparison.Ordinal) && part.EndsWith(">", StringComparison.Ordinal))
                {
                    // A layout pattern: on the last segment it must be the control's layout.
                    if (i == pattern.Length - 1 &&
                        !string.Equals(part.Substring(1, part.Length - 2), control.layout, StringComparison.OrdinalIgnoreCase))
                        return false;
                    // A layout pattern on an earlier segment accepts any name at that step. Unity
                    // checks the layout on every segment of the path.
                    continue;
                }
                if (part.StartsWith("{", StringComparison.Ordinal))
                    return false; // usages are not modelled
                if (!NameMatches(part, segments[i]))
                    return false;
            }
            return true;
        }

        private static bool NameMatches(string pattern, string name)
        {
            if (pattern == "*")
                return true;
            if (pattern.IndexOf('*') >= 0)
            {
                var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$";
                return Regex.IsMatch(name, regex, RegexOptions.IgnoreCase);
            }
            return string.Equals(pattern, name, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool PathMatches(string path, InputControl control)
        {
            return Array.IndexOf(Resolve(path), control) >= 0;
        }

        /// <summary>The path the engine writes for a control picked by a rebinding, e.g. "&lt;Keyboard&gt;/a".</summary>
        internal static string PathFor(InputControl control)
        {
            return "<" + control.device.layout + ">/" + control.relativePath;
        }

        // ---- dispatch ----

        /// <summary>Tells the running rebinding operations and then the enabled actions that a control's value changed.</summary>
        internal static void NotifyChanged(InputControl control)
        {
            var actions = enabledActions.ToArray();
            if (rebindings.Count > 0)
            {
                foreach (var operation in rebindings.ToArray())
                    operation.OnControlChanged(control);
            }
            foreach (var action in actions)
            {
                if (action.enabled && action.IsBoundTo(control))
                    action.ProcessControlChange(control);
            }
        }

        internal static void SetButton(ButtonControl button, float value)
        {
            if (button.m_Value == value)
                return;
            button.SetValue(value);
            NotifyChanged(button);
            if (button is KeyControl)
                UpdateAnyKey();
        }

        private static void UpdateAnyKey()
        {
            var any = false;
            foreach (var key in keyboard.allKeys)
                if (key.isPressed) { any = true; break; }
            var anyKey = keyboard.anyKey;
            var value = any ? 1f : 0f;
            if (anyKey.m_Value != value)
            {
                anyKey.SetValue(value);
                NotifyChanged(anyKey);
            }
        }

        internal static void SetVector2(Vector2Control control, Vector2 value)
        {
            if (control.m_Value.x == value.x && control.m_Value.y == value.y)
                return;
            control.SetValue(value);
            NotifyChanged(control);
        }

        /// <summary>Between tests (EngineLoop.Reset): actions off without events, no rebinding, all controls at rest.</summary>
        private static void ResetState()
        {
            foreach (var action in enabledActions.ToArray())
                action.ResetSilently();
            enabledActions.Clear();
            rebindings.Clear();
            s_PendingReleases.Clear();
            foreach (var device in s_Devices)
            {
                foreach (var entry in device.m_Paths)
                {
                    if (entry.Value is ButtonControl button)
                        button.m_Value = 0f;
                    else if (entry.Value is Vector2Control vector)
                        vector.m_Value = new Vector2(0f, 0f);
                }
            }
        }

        // ---- frames and timed releases ----

        internal static void EnsureFrameHook()
        {
            if (s_FrameHooked)
                return;
            s_FrameHooked = true;
            EngineLoop.OnFrame += OnFrame;
        }

        /// <summary>Press a button now and release it after the given number of engine frames.</summary>
        internal static void PressFor(ButtonControl button, int frames)
        {
            EnsureFrameHook();
            for (var i = s_PendingReleases.Count - 1; i >= 0; i--)
                if (s_PendingReleases[i].Key == button)
                    s_PendingReleases.RemoveAt(i);
            if (button.isPressed)
                SetButton(button, 0f);
            s_PendingReleases.Add(new KeyValuePair<ButtonControl, int>(button, frame + Math.Max(1, frames)));
            SetButton(button, 1f);
        }

        private static void OnFrame()
        {
            frame++;
            if (s_PendingReleases.Count == 0)
                return;
            var due = new List<ButtonControl>();
            for (var i = s_PendingReleases.Count - 1; i >= 0; i--)
            {
                if (s_PendingReleases[i].Value <= frame)
                {
                    due.Insert(0, s_PendingReleases[i].Key);
                    s_PendingReleases.RemoveAt(i);
                }
            }
            foreach (var button in due)
                SetButton(button, 0f);
        }
    }
}
