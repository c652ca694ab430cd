// Stand-in for Unity's Input System UnityEngine.InputSystem.InputActionSetupExtensions (building maps, actions and
// bindings in code) and InputActionRebindingExtensions (binding overrides, display strings and interactive rebinding,
// which takes the next button press that InputSimulator makes).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            return asset.AddActionMapInternal(new InputActionMap(name));
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default,
            string binding = null, string interactions = null, string processors = null, string groups = null,
            string expectedControlType = null)
        {
            if (map == null) throw new ArgumentNullException(nameof(map));
            var action = new InputAction(name, type, null, interactions, processors, expectedControlType);
            map.AddActionInternal(action);
            if (!string.IsNullOrEmpty(binding))
                action.AddBinding(binding, groups: groups);
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null,
            string processors = null, string groups = null)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            action.m_Bindings.Add(new InputBinding(path, action.name, groups, processors, interactions));
            return new BindingSyntax();
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite,
            string interactions = null, string processors = null)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var head = new InputBinding(composite, action.name, processors: processors, interactions: interactions,
                name: composite);
            head.isComposite = true;
            action.m_Bindings.Add(head);
            return new CompositeSyntax(action, action.m_Bindings.Count - 1);
        }

        /// <summary>
        /// BindingSyntax has no members in this stub, so calls that Unity allows after AddBinding
        /// (WithPath, WithGroup, WithInteractions and the rest) cannot be chained here.
        /// </summary>
        public struct BindingSyntax { }

        public struct CompositeSyntax
        {
            private readonly InputAction m_Action;
            private readonly int m_Index;

            internal CompositeSyntax(InputAction action, int index)
            {
                m_Action = action;
                m_Index = index;
            }

            /// <summary>Adds a part (e.g. "Up", "&lt;Keyboard&gt;/w") right after the composite's existing parts.</summary>
            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                var part = new InputBinding(binding, m_Action.name, groups, processors, name: name);
                part.isPartOfComposite = true;
                var insertAt = m_Index + 1;
                while (insertAt < m_Action.m_Bindings.Count && m_Action.m_Bindings[insertAt].isPartOfComposite)
                    insertAt++;
                m_Action.m_Bindings.Insert(insertAt, part);
                return this;
            }
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            CheckIndex(action, bindingIndex);
            var binding = action.m_Bindings[bindingIndex];
            binding.overridePath = path;
            action.m_Bindings[bindingIndex] = binding;
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            CheckIndex(action, bindingIndex);
            var binding = action.m_Bindings[bindingIndex];
            binding.overridePath = null;
            action.m_Bindings[bindingIndex] = binding;
        }

        /// <summary>"W" for "&lt;Keyboard&gt;/w", "LMB" for the left mouse button, "W/A/S/D" for a composite's parts.</summary>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex)
        {
            CheckIndex(action, bindingIndex);
            var binding = action.m_Bindings[bindingIndex];
            if (binding.isComposite)
            {
                var parts = new List<KeyValuePair<int, string>>();
                var vector = (binding.effectivePath ?? string.Empty).StartsWith("2DVector", StringComparison.OrdinalIgnoreCase) ||
                             (binding.effectivePath ?? string.Empty).StartsWith("Dpad", StringComparison.OrdinalIgnoreCase);
                for (var i = bindingIndex + 1; i < action.m_Bindings.Count && action.m_Bindings[i].isPartOfComposite; i++)
                {
                    // A 2D vector reads as up/left/down/right ("W/A/S/D"), like the engine's format for it.
                    var order = vector ? Array.IndexOf(VectorPartOrder, (action.m_Bindings[i].name ?? string.Empty).ToLowerInvariant()) : -1;
                    parts.Add(new KeyValuePair<int, string>(order < 0 ? 10 + i : order, PathDisplayString(action.m_Bindings[i].effectivePath)));
                }
                parts.Sort((a, b) => a.Key.CompareTo(b.Key));
                var texts = new List<string>();
                foreach (var part in parts)
                    texts.Add(part.Value);
                return string.Join("/", texts);
            }
            return PathDisplayString(binding.effectivePath);
        }

        private static readonly string[] VectorPartOrder = { "up", "left", "down", "right" };

        private static string PathDisplayString(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            var controls = InputRuntime.Resolve(path);
            if (controls.Length == 1)
                return controls[0].shortDisplayName;
            var last = path.Substring(path.LastIndexOf('/') + 1).Trim('<', '>');
            return last.Length > 0 ? char.ToUpperInvariant(last[0]) + last.Substring(1) : last;
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var operation = new RebindingOperation().WithAction(action).OnMatchWaitForAnother(0.05f);
            if (bindingIndex >= 0)
                operation.WithTargetBinding(bindingIndex);
            return operation;
        }

        private static void CheckIndex(InputAction action, int bindingIndex)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (bindingIndex < 0 || bindingIndex >= action.m_Bindings.Count)
                throw new ArgumentOutOfRangeException(nameof(bindingIndex));
        }

        /// <summary>Waits for the next button press (keyboard key or mouse button) and writes it as the binding's override.</summary>
        public sealed class RebindingOperation : IDisposable
        {
            private InputAction m_Action;
            private int m_TargetBinding = -1;
            private readonly List<string> m_CancelPaths = new List<string>();
            private readonly List<string> m_ExcludedPaths = new List<string>();
            private Action<RebindingOperation> m_OnComplete;
            private Action<RebindingOperation> m_OnCancel;
            private bool m_Disposed;

            public bool started { get; private set; }

            public RebindingOperation WithAction(InputAction action)
            {
                m_Action = action;
                return this;
            }

            public RebindingOperation WithTargetBinding(int bindingIndex)
            {
                m_TargetBinding = bindingIndex;
                return this;
            }

            public RebindingOperation WithCancelingThrough(string binding)
            {
                if (!string.IsNullOrEmpty(binding))
                    m_CancelPaths.Add(binding);
                return this;
            }

            public RebindingOperation WithControlsExcluding(string path)
            {
                if (!string.IsNullOrEmpty(path))
                    m_ExcludedPaths.Add(path);
                return this;
            }

            /// <summary>
            /// The seconds argument is ignored in this stub and the binding is applied on the first
            /// matching press. Unity instead waits this long after a match for a better candidate
            /// before completing.
            /// </summary>
            public RebindingOperation OnMatchWaitForAnother(float seconds)
            {
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                m_OnComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                m_OnCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                if (m_Disposed)
                    throw new ObjectDisposedException(nameof(RebindingOperation));
                if (m_Action == null)
                    throw new InvalidOperationException("Must set action to rebind before starting a rebinding operation");
                if (m_Action.enabled)
                    throw new InvalidOperationException("Cannot rebind action '" + m_Action + "' while it is enabled");
                if (started)
                    return this;
                started = true;
                if (!InputRuntime.rebindings.Contains(this))
                    InputRuntime.rebindings.Add(this);
                return this;
            }

            public void Cancel()
            {
                if (!started)
                    return;
                Finish();
                Invoke(m_OnCancel);
            }

            public void Dispose()
            {
                if (started)
                    Finish();
                m_Disposed = true;
            }

            private void Finish()
            {
                started = false;
                InputRuntime.rebindings.Remove(this);
            }

            private void Invoke(Action<RebindingOperation> callback)
            {
                if (callback == null)
                    return;
                try
                {
                    callback(this);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }

            internal void OnControlChanged(InputControl control)
            {
                // Only a pressed button (not the keyboard's any-key) can complete or cancel a
                // rebinding in this stub. Unity's operation also picks up other controls, such as
                // axes, once their actuation passes its magnitude threshold.
                if (!started || !(control is ButtonControl button) || control is AnyKeyControl || !button.isPressed)
                    return;
                foreach (var cancelPath in m_CancelPaths)
                {
                    if (InputRuntime.PathMatches(cancelPath, control))
                    {
                        Cancel();
                        return;
                    }
                }
                foreach (var excluded in m_ExcludedPaths)
                {
                    if (IsExcluded(excluded, control))
                        return;
                }
                var index = m_TargetBinding >= 0 ? m_TargetBinding : 0;
                if (index >= m_Action.m_Bindings.Count)
                    return;
                m_Action.ApplyBindingOverride(index, InputRuntime.PathFor(control));
                Finish();
                Invoke(m_OnComplete);
            }

            private static bool IsExcluded(string excluded, InputControl control)
            {
                if (excluded.IndexOf('/') >= 0)
                    return InputRuntime.PathMatches(excluded, control);
                var deviceName = excluded.Trim('<', '>', '/');
                foreach (var layoutName in control.device.m_LayoutChain)
                    if (string.Equals(layoutName, deviceName, StringComparison.OrdinalIgnoreCase))
                        return true;
                return string.Equals(control.device.name, deviceName, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
