// Stand-in for Unity's Input System controls (UnityEngine.InputSystem.InputControl, InputDevice and the
// UnityEngine.InputSystem.Controls button/key/vector/touch controls): plain value holders fed by InputSimulator.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        private string m_Name;
        private string m_DisplayName;
        private string m_Layout;
        internal string m_ShortDisplayName;
        internal InputDevice m_Device;
        internal InputControl m_Parent;

        internal void Setup(string controlName, string controlLayout, string controlDisplayName)
        {
            m_Name = controlName;
            m_Layout = controlLayout;
            m_DisplayName = controlDisplayName ?? controlName;
        }

        public string name => m_Name;
        public string shortDisplayName => m_ShortDisplayName ?? m_DisplayName;
        public string layout => m_Layout;
        public InputDevice device => m_Device;

        /// <summary>Full path, e.g. "/Keyboard/w".</summary>
        public string path => m_Parent == null ? "/" + m_Name : m_Parent.path + "/" + m_Name;

        /// <summary>Path below the device, e.g. "touch0/position".</summary>
        internal string relativePath = string.Empty;

        public abstract object ReadValueAsObject();

        /// <summary>
        /// The base class returns 0 in this stub. Unity's InputControl returns -1 by default,
        /// meaning the control has no magnitude.
        /// </summary>
        public virtual float EvaluateMagnitude() => 0f;

        public override string ToString() => m_Layout + ":" + path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue m_Value;

        /// <summary>
        /// This returns the stored value as it is. Unity's ReadValue runs the control's processors
        /// on the value first.
        /// </summary>
        public TValue ReadValue() => m_Value;

        public override object ReadValueAsObject() => m_Value;

        internal virtual void SetValue(TValue newValue)
        {
            m_Value = newValue;
        }
    }

    public class InputDevice : InputControl
    {
        private readonly List<InputControl> m_AllControls = new List<InputControl>();
        internal string[] m_LayoutChain = new string[0];

        /// <summary>Every (path below the device, control) pair, aliases included, for binding path matching.</summary>
        internal readonly List<KeyValuePair<string, InputControl>> m_Paths = new List<KeyValuePair<string, InputControl>>();

        internal void AddAlias(string aliasPath, InputControl control)
        {
            m_Paths.Add(new KeyValuePair<string, InputControl>(aliasPath, control));
        }

        internal void SetupDevice(string deviceName, params string[] layoutChain)
        {
            Setup(deviceName, layoutChain.Length > 0 ? layoutChain[0] : deviceName, deviceName);
            m_Device = this;
            m_LayoutChain = layoutChain;
        }

        internal TControl AddControl<TControl>(TControl control, InputControl parentControl, string controlName,
            string controlLayout, string controlDisplayName = null) where TControl : InputControl
        {
            control.Setup(controlName, controlLayout, controlDisplayName);
            control.m_Device = this;
            control.m_Parent = parentControl ?? this;
            control.relativePath = parentControl == null || parentControl == this
                ? controlName
                : parentControl.relativePath + "/" + controlName;
            m_AllControls.Add(control);
            m_Paths.Add(new KeyValuePair<string, InputControl>(control.relativePath, control));
            return control;
        }

        public override object ReadValueAsObject() => null;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        public float pressPoint = 0.5f;

        public bool isPressed => m_Value >= pressPoint;

        public override float EvaluateMagnitude() => Math.Abs(m_Value);
    }

    public class KeyControl : ButtonControl
    {
        internal Key m_KeyCode;

        public Key keyCode => m_KeyCode;
    }

    public class AnyKeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public override float EvaluateMagnitude() => (float)Math.Sqrt(m_Value.x * m_Value.x + m_Value.y * m_Value.y);
    }

    public class TouchControl : InputControl
    {
        internal Vector2Control m_Position;
        internal Vector2Control m_Delta;
        internal ButtonControl m_Press;

        public Vector2Control position => m_Position;
        public Vector2Control delta => m_Delta;
        public ButtonControl press => m_Press;

        public override object ReadValueAsObject() => m_Position.ReadValue();

        public override float EvaluateMagnitude() => m_Press.ReadValue();
    }
}
