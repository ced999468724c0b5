// Stand-in for the Input System controls (InputControl, AxisControl, ButtonControl, KeyControl, Vector2Control, StickControl, DpadControl): host-set values, press edges by input frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public abstract partial class InputControl
    {
        internal InputControl mParent;
        internal InputDevice mDevice;
        internal readonly List<InputControl> mChildren = new List<InputControl>();
        // Synthetic controls (anyKey, shift, pointer press) are skipped by interactive rebinding.
        internal bool mSynthetic;

        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public string shortDisplayName { get; internal set; }
        public InputDevice device => mDevice;
        public InputControl parent => mParent;
        public ReadOnlyArray<InputControl> children => new ReadOnlyArray<InputControl>(mChildren.ToArray());

        public string path => mParent == null ? "/" + name : mParent.path + "/" + name;

        // Path below the device, e.g. "leftStick/x".
        internal string relativePath => mParent == null || mParent is InputDevice ? name : mParent.relativePath + "/" + name;

        public abstract object ReadValueAsObject();
        public virtual float EvaluateMagnitude() => 0f;

        internal T AddChild<T>(T control, string controlName, string display, string shortDisplay = null) where T : InputControl
        {
            control.name = controlName;
            control.displayName = display;
            control.shortDisplayName = shortDisplay;
            control.mParent = this;
            mChildren.Add(control);
            return control;
        }

        internal InputControl FindChild(string childName)
        {
            foreach (var c in mChildren)
                if (string.Equals(c.name, childName, StringComparison.OrdinalIgnoreCase)) return c;
            return null;
        }

        public override string ToString() => $"{GetType().Name}:{path}";
    }

    public abstract partial class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }

    public static partial class InputControlExtensions
    {
        public static bool IsActuated(this InputControl control, float threshold = 0)
        {
            var magnitude = control.EvaluateMagnitude();
            return threshold == 0 ? magnitude > 0 : magnitude >= threshold;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public partial class AxisControl : InputControl<float>
    {
        internal float mValue;
        // A derived control reads its value from other controls (e.g. a stick's "left" from its x).
        internal Func<float> mSource;

        public override float ReadValue() => mValue;
        public override float EvaluateMagnitude() => Math.Abs(mValue);

        internal virtual void SetValue(float value) { mValue = value; }
    }

    public partial class ButtonControl : AxisControl
    {
        internal int mPressedFrame = -1;
        internal int mReleasedFrame = -1;

        public float pressPoint = 0.5f;

        public bool isPressed => mValue >= pressPoint;
        public bool wasPressedThisFrame => mPressedFrame == InputState.frame;
        public bool wasReleasedThisFrame => mReleasedFrame == InputState.frame;

        internal override void SetValue(float value)
        {
            var was = isPressed;
            mValue = value;
            if (!was && isPressed) mPressedFrame = InputState.frame;
            if (was && !isPressed) mReleasedFrame = InputState.frame;
        }
    }

    public partial class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public partial class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; }
        public AxisControl y { get; }

        public Vector2Control()
        {
            x = AddChild(new AxisControl(), "x", "X");
            y = AddChild(new AxisControl(), "y", "Y");
        }

        public override Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());
        public override float EvaluateMagnitude() => ReadValue().magnitude;

        internal void SetValue(Vector2 v) { x.SetValue(v.x); y.SetValue(v.y); }
    }

    /// <summary>A stick: x and y are set; up/down/left/right are buttons derived from them.</summary>
    public partial class StickControl : Vector2Control
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        public StickControl()
        {
            up = AddChild(new ButtonControl { mSource = () => Math.Max(y.mValue, 0) }, "up", "Up");
            down = AddChild(new ButtonControl { mSource = () => Math.Max(-y.mValue, 0) }, "down", "Down");
            left = AddChild(new ButtonControl { mSource = () => Math.Max(-x.mValue, 0) }, "left", "Left");
            right = AddChild(new ButtonControl { mSource = () => Math.Max(x.mValue, 0) }, "right", "Right");
        }
    }

    /// <summary>A d-pad: the four buttons are set; x and y are derived from them.</summary>
    public partial class DpadControl : Vector2Control
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        public DpadControl()
        {
            up = AddChild(new ButtonControl(), "up", "Up");
            down = AddChild(new ButtonControl(), "down", "Down");
            left = AddChild(new ButtonControl(), "left", "Left");
            right = AddChild(new ButtonControl(), "right", "Right");
            x.mSource = () => right.mValue - left.mValue;
            y.mSource = () => up.mValue - down.mValue;
        }
    }
}
