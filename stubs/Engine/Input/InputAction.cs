// Stand-in for Unity's Input System UnityEngine.InputSystem.InputAction (with InputAction.CallbackContext),
// InputActionType, InputActionPhase and InputBinding: an action with bindings that, while enabled, receives the
// control changes made by InputSimulator and raises started/performed/canceled as the engine's default interaction does.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough,
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    public struct InputBinding
    {
        public InputBinding(string path, string action = null, string groups = null, string processors = null,
            string interactions = null, string name = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.processors = processors;
            this.interactions = interactions;
            this.name = name;
            overridePath = null;
            isComposite = false;
            isPartOfComposite = false;
            id = Guid.NewGuid();
        }

        public string name { get; set; }
        public Guid id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;

        public override string ToString()
        {
            return (string.IsNullOrEmpty(action) ? string.Empty : action + ":") + effectivePath;
        }
    }

    public sealed class InputAction : IDisposable
    {
        /// <summary>
        /// The press point is fixed at 0.5 here. Unity instead reads it from
        /// InputSettings.defaultButtonPressPoint, which defaults to 0.5, or from a press
        /// interaction on the binding.
        /// </summary>
        private const float PressPoint = 0.5f;

        private string m_Name;
        private InputActionType m_Type;
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        internal InputActionMap m_ActionMap;
        private bool m_Enabled;
        private InputActionPhase m_Phase = InputActionPhase.Disabled;
        private InputControl m_ActiveControl;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            m_Name = name;
            m_Type = type;
            this.interactions = interactions;
            this.processors = processors;
            this.expectedControlType = expectedControlType ?? (type == InputActionType.Button ? "Button" : null);
            id = Guid.NewGuid();
            if (!string.IsNullOrEmpty(binding))
                m_Bindings.Add(new InputBinding(binding, name, interactions: interactions, processors: processors));
        }

        public string name => m_Name;
        public Guid id { get; internal set; }
        public string expectedControlType { get; set; }
        /// <summary>
        /// The interactions and processors strings are stored here but never applied, because
        /// ReadValue and ProcessControlChange ignore them. Unity runs the named processors on
        /// values and uses the named interactions, such as Hold or Tap, instead of the default one.
        /// </summary>
        public string interactions { get; internal set; }
        public string processors { get; internal set; }
        public InputActionMap actionMap => m_ActionMap;
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());
        public bool enabled => m_Enabled;
        public bool inProgress => m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed;

        public void Enable()
        {
            if (m_Enabled)
                return;
            m_Enabled = true;
            m_Phase = InputActionPhase.Waiting;
            m_ActiveControl = null;
            if (!InputRuntime.enabledActions.Contains(this))
                InputRuntime.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!m_Enabled)
                return;
            var wasInProgress = inProgress;
            var control = m_ActiveControl;
            InputRuntime.enabledActions.Remove(this);
            m_Enabled = false;
            if (wasInProgress)
            {
                m_Phase = InputActionPhase.Canceled;
                Raise(canceled, InputActionPhase.Canceled, control, null);
            }
            m_Phase = InputActionPhase.Disabled;
            m_ActiveControl = null;
        }

        public void Dispose()
        {
            Disable();
        }

        internal void ResetSilently()
        {
            m_Enabled = false;
            m_Phase = InputActionPhase.Disabled;
            m_ActiveControl = null;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!m_Enabled)
                return default;
            var magnitude = Evaluate(out var value, out _);
            if (magnitude <= 0f || value == null)
                return default;
            return Convert<TValue>(value, m_Name);
        }

        internal static TValue Convert<TValue>(object value, string actionName) where TValue : struct
        {
            if (value is TValue typed)
                return typed;
            // Unity throws when the requested type does not match the control's value type. This
            // stub instead converts between primitive types, so a float value can also be read as
            // int or double.
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue)) && typeof(TValue).IsPrimitive)
                return (TValue)System.Convert.ChangeType(value, typeof(TValue));
            throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from action '" +
                                                actionName + "' (value is of type '" + value.GetType().Name + "')");
        }

        internal bool IsBoundTo(InputControl control)
        {
            foreach (var binding in m_Bindings)
            {
                if (binding.isComposite)
                    continue;
                if (InputRuntime.PathMatches(binding.effectivePath, control))
                    return true;
            }
            return false;
        }

        /// <summary>The action's current value and magnitude from its bindings (highest actuation wins).</summary>
        private float Evaluate(out object value, out InputControl control)
        {
            value = null;
            control = null;
            var best = -1f;
            for (var i = 0; i < m_Bindings.Count; i++)
            {
                var binding = m_Bindings[i];
                if (binding.isPartOfComposite)
                    continue;
                object candidateValue;
                InputControl candidateControl;
                float magnitude;
                if (binding.isComposite)
                {
                    magnitude = EvaluateComposite(i, out candidateValue, out candidateControl);
                }
                else
                {
                    candidateValue = null;
                    candidateControl = null;
                    magnitude = -1f;
                    foreach (var c in InputRuntime.Resolve(binding.effectivePath))
                    {
                        var m = c.EvaluateMagnitude();
                        if (m > magnitude || (m == magnitude && c == m_ActiveControl))
                        {
                            magnitude = m;
                            candidateValue = c.ReadValueAsObject();
                            candidateControl = c;
                        }
                    }
                    if (candidateControl == null)
                        continue;
                }
                if (magnitude > best || (magnitude == best && candidateControl == m_ActiveControl && candidateControl != null))
                {
                    best = magnitude;
                    value = candidateValue;
                    control = candidateControl;
                }
            }
            return best < 0f ? 0f : best;
        }

        private float EvaluateComposite(int headIndex, out object value, out InputControl control)
        {
            var compositePath = m_Bindings[headIndex].effectivePath ?? string.Empty;
            var paren = compositePath.IndexOf('(');
            var compositeName = (paren >= 0 ? compositePath.Substring(0, paren) : compositePath).Trim().ToLowerInvariant();
            var parameters = paren >= 0 ? compositePath.Substring(paren).ToLowerInvariant() : string.Empty;
            var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            control = null;
            var bestPart = 0f;
            for (var i = headIndex + 1; i < m_Bindings.Count && m_Bindings[i].isPartOfComposite; i++)
            {
                var part = m_Bindings[i];
                var partName = part.name ?? string.Empty;
                foreach (var c in InputRuntime.Resolve(part.effectivePath))
                {
                    var m = c.EvaluateMagnitude();
                    parts.TryGetValue(partName, out var current);
                    if (m > current)
                        parts[partName] = m;
                    if (m > bestPart || (m > 0f && m == bestPart && c == m_ActiveControl))
                    {
                        bestPart = m;
                        control = c;
                    }
                }
            }
            float Part(string partName) => parts.TryGetValue(partName, out var v) ? v : 0f;

            switch (compositeName)
            {
                case "2dvector":
                case "dpad":
                {
                    var x = Part("right") - Part("left");
                    var y = Part("up") - Part("down");
                    var length = (float)Math.Sqrt(x * x + y * y);
                    var normalize = !parameters.Contains("mode=1") && !parameters.Contains("mode=2");
                    if (normalize && length > 0f)
                    {
                        x /= length;
                        y /= length;
                        length = 1f;
                    }
                    value = new Vector2(x, y);
                    return length;
                }
                // Composite parameters other than the 2D vector mode are ignored, so Unity's
                // minValue, maxValue and whichSideWins on a 1D axis have no effect here. Both
                // sides fully pressed give 1 - 1 = 0.
                case "1daxis":
                case "axis":
                {
                    var axis = Part("positive") - Part("negative");
                    value = axis;
                    return Math.Abs(axis);
                }
                // Only parts named modifier and button are read. Unity's OneModifier composite
                // names its second part binding, so such a composite gives 0 here.
                case "buttonwithonemodifier":
                case "onemodifier":
                {
                    var pressed = Part("modifier") >= PressPoint ? Part("button") : 0f;
                    value = pressed;
                    return pressed;
                }
                // Unity reports an error for composite names it does not know. Here any other name
                // gives the strongest part's actuation.
                default:
                    value = bestPart;
                    return bestPart;
            }
        }

        /// <summary>Runs the engine's default interaction for this action after a bound control changed.</summary>
        internal void ProcessControlChange(InputControl changed)
        {
            var magnitude = Evaluate(out var value, out var bestControl);
            var changedMagnitude = changed.EvaluateMagnitude();
            // Release uses the same 0.5 threshold as press, with no hysteresis. By default Unity
            // only cancels a button action once actuation falls below
            // InputSettings.buttonReleaseThreshold (0.75) times the press point, which is 0.375.
            // Here a value of 0.4 already cancels it.
            var pressed = magnitude >= PressPoint;

            switch (m_Type)
            {
                case InputActionType.Button:
                    if (pressed)
                    {
                        if (m_Phase == InputActionPhase.Waiting)
                        {
                            m_ActiveControl = changedMagnitude >= PressPoint ? changed : bestControl;
                            m_Phase = InputActionPhase.Started;
                            Raise(started, InputActionPhase.Started, m_ActiveControl, value);
                            if (!m_Enabled || m_Phase != InputActionPhase.Started)
                                return;
                            m_Phase = InputActionPhase.Performed;
                            Raise(performed, InputActionPhase.Performed, m_ActiveControl, value);
                        }
                        else if (changedMagnitude >= PressPoint && changed != m_ActiveControl)
                        {
                            // Another bound control pressed while the action is held: it is performed again for it.
                            m_ActiveControl = changed;
                            m_Phase = InputActionPhase.Performed;
                            Raise(performed, InputActionPhase.Performed, changed, changed.ReadValueAsObject());
                        }
                        else if (changedMagnitude < PressPoint && changed == m_ActiveControl)
                        {
                            m_ActiveControl = bestControl;
                        }
                    }
                    else if (inProgress)
                    {
                        var control = m_ActiveControl ?? changed;
                        m_Phase = InputActionPhase.Waiting;
                        m_ActiveControl = null;
                        Raise(canceled, InputActionPhase.Canceled, control, null);
                    }
                    break;

                case InputActionType.Value:
                    if (magnitude > 0f)
                    {
                        m_ActiveControl = changedMagnitude > 0f ? changed : bestControl;
                        if (m_Phase == InputActionPhase.Waiting)
                        {
                            m_Phase = InputActionPhase.Started;
                            Raise(started, InputActionPhase.Started, m_ActiveControl, value);
                            if (!m_Enabled || m_Phase != InputActionPhase.Started)
                                return;
                        }
                        Raise(performed, InputActionPhase.Performed, m_ActiveControl, value);
                    }
                    else if (inProgress)
                    {
                        var control = m_ActiveControl ?? changed;
                        m_Phase = InputActionPhase.Waiting;
                        m_ActiveControl = null;
                        Raise(canceled, InputActionPhase.Canceled, control, null);
                    }
                    break;

                default:
                    m_ActiveControl = changed;
                    m_Phase = InputActionPhase.Performed;
                    Raise(performed, InputActionPhase.Performed, changed, changed.ReadValueAsObject());
                    break;
            }
        }

        private void Raise(Action<CallbackContext> handlers, InputActionPhase eventPhase, InputControl control, object value)
        {
            if (handlers == null)
                return;
            var context = new CallbackContext(this, control, eventPhase, value);
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(context);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        public override string ToString()
        {
            var text = m_ActionMap != null ? m_ActionMap.name + "/" + m_Name : m_Name ?? "<Unnamed>";
            if (m_Bindings.Count == 0)
                return text;
            var paths = new List<string>();
            foreach (var binding in m_Bindings)
                if (!binding.isComposite)
                    paths.Add(binding.effectivePath);
            return text + "[" + string.Join(",", paths) + "]";
        }

        /// <summary>
        /// This context offers only control, performed and ReadValue. Unity's context also exposes
        /// action, phase, started, canceled, time and more.
        /// </summary>
        public struct CallbackContext
        {
            private readonly InputAction m_Action;
            private readonly InputControl m_Control;
            private readonly InputActionPhase m_Phase;
            private readonly object m_Value;

            internal CallbackContext(InputAction action, InputControl control, InputActionPhase phase, object value)
            {
                m_Action = action;
                m_Control = control;
                m_Phase = phase;
                m_Value = value;
            }

            public InputControl control => m_Control;
            public bool performed => m_Phase == InputActionPhase.Performed;

            public TValue ReadValue<TValue>() where TValue : struct
            {
                if (m_Value == null)
                    return default;
                return Convert<TValue>(m_Value, m_Action?.name);
            }

            public override string ToString()
            {
                return "{ action=" + m_Action + " phase=" + m_Phase + " control=" + m_Control + " value=" + m_Value + " }";
            }
        }
    }
}
