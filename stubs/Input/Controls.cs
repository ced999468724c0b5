// Stand-in for the Input System controls (InputControl, AxisControl, ButtonControl, KeyControl, Vector2Control): host-set values, press edges by input frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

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

        // Path below the device, e.g. "leftButton".
        internal string relativePath => mParent == null || mParent is InputDevice ? name : mParent.relativePath + "/" + name;

        /// <summary>
        /// Gives 0 for a control without a magnitude, where the package gives -1.
        /// </summary>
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
    }

    public static partial class InputControlExtensions
    {
        public static bool IsActuated(this InputControl control) => control.EvaluateMagnitude() > 0;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public partial class AxisControl : InputControl
    {
        internal float mValue;
        // A derived control reads its value from other controls (e.g. the keyboard's "shift" from both shift keys).
        internal Func<float> mSource;

        public float ReadValue() => mValue;
        public override float EvaluateMagnitude() => Math.Abs(mValue);

        internal virtual void SetValue(float value) { mValue = value; }
    }

    public partial class ButtonControl : AxisControl
    {
        /// <summary>
        /// Fixed at 0.5, while the package uses the control's own press point or the settings
        /// default, which is 0.5 unless it is changed.
        /// </summary>
        const float cPressPoint = 0.5f;

        internal int mPressedFrame = -1;
        internal int mReleasedFrame = -1;

        public bool isPressed => mValue >= cPressPoint;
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

    public partial class KeyControl : ButtonControl { }

    public partial class Vector2Control : InputControl
    {
        Vector2 mValue;

        public Vector2 ReadValue() => mValue;
        public override float EvaluateMagnitude() => mValue.magnitude;

        internal void SetValue(Vector2 v) { mValue = v; }
    }
}
