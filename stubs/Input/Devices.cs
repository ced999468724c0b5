// Stand-in for the Input System devices (InputDevice, Keyboard, Key, Pointer, Mouse, Touchscreen, Gamepad, Joystick, DualShock/Switch/XInput pads): plain controls the host sets.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange { Added, Removed }

    public partial class InputDevice : InputControl
    {
        InputControl[] mAllControls;

        public bool added { get; internal set; }
        // The layout is the class name; a device also matches the layouts of its base classes.
        public string layout => GetType().Name;
        public ReadOnlyArray<InputControl> allControls => new ReadOnlyArray<InputControl>(AllControls());

        internal InputControl[] AllControls()
        {
            if (mAllControls != null) return mAllControls;
            var list = new List<InputControl>();
            void Walk(InputControl c)
            {
                foreach (var child in c.mChildren)
                {
                    child.mDevice = this;
                    list.Add(child);
                    Walk(child);
                }
            }
            mDevice = this;
            Walk(this);
            return mAllControls = list.ToArray();
        }

        internal IEnumerable<string> layouts
        {
            get
            {
                for (var t = GetType(); t != typeof(InputDevice); t = t.BaseType) yield return t.Name;
            }
        }

        // Recomputes the derived controls after a set value.
        internal void Refresh()
        {
            foreach (var c in AllControls())
                if (c is AxisControl a && a.mSource != null) a.SetValue(a.mSource());
        }

        internal void Set(AxisControl control, float value)
        {
            control.SetValue(value);
            Refresh();
            MakeCurrent();
        }

        internal virtual void OnBeginFrame() { }

        internal virtual void MakeCurrent() { }
        internal virtual void OnRemoved() { }
    }

    /// <summary>
    /// Only these keys exist, and from C on their numbers differ from the package's Key enum, where
    /// Tab follows Enter. A key stored or cast as an int therefore does not carry over.
    /// </summary>
    public enum Key { None, Space, Enter, C, U, X, Z, LeftShift, RightShift, LeftCtrl, Escape, LeftArrow, RightArrow, UpArrow, DownArrow }

    public partial class Keyboard : InputDevice
    {
        readonly Dictionary<Key, KeyControl> mKeys = new Dictionary<Key, KeyControl>();

        /// <summary>
        /// Reading current first adds a keyboard and a mouse if none were added since the last
        /// reset; the package never adds devices on read.
        /// </summary>
        public static Keyboard current { get { InputState.EnsureDevices(); return sCurrent; } internal set => sCurrent = value; }
        static Keyboard sCurrent;

        public AnyKeyControl anyKey { get; }
        public ButtonControl shiftKey { get; }
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl rightArrowKey => this[Key.RightArrow];

        public KeyControl this[Key key] => mKeys.TryGetValue(key, out var k) ? k : throw new ArgumentOutOfRangeException(nameof(key));

        public Keyboard()
        {
            anyKey = AddChild(new AnyKeyControl { mSynthetic = true }, "anyKey", "Any Key");
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None) continue;
                var n = key.ToString();
                mKeys[key] = AddChild(new KeyControl(), char.ToLowerInvariant(n[0]) + n.Substring(1), KeyDisplayName(n));
            }
            shiftKey = AddChild(new ButtonControl { mSynthetic = true, mSource = () => Math.Max(this[Key.LeftShift].mValue, this[Key.RightShift].mValue) }, "shift", "Shift");
            anyKey.mSource = () => mKeys.Values.Any(k => k.isPressed) ? 1f : 0f;
        }

        // "LeftArrow" -> "Left Arrow", "Z" -> "Z".
        static string KeyDisplayName(string n)
        {
            var s = new System.Text.StringBuilder();
            for (var i = 0; i < n.Length; ++i)
            {
                if (i > 0 && char.IsUpper(n[i])) s.Append(' ');
                s.Append(n[i]);
            }
            return s.ToString();
        }

        internal override void MakeCurrent() { sCurrent = this; }
        internal override void OnRemoved() { if (sCurrent == this) sCurrent = null; }
    }

    public partial class Pointer : InputDevice
    {
        public static Pointer current { get { InputState.EnsureDevices(); return sCurrent; } internal set => sCurrent = value; }
        static Pointer sCurrent;

        public Vector2Control position { get; }
        public ButtonControl press { get; }

        public Pointer()
        {
            position = AddChild(new Vector2Control(), "position", "Position");
            press = AddChild(new ButtonControl { mSynthetic = true }, "press", "Press");
        }

        internal override void MakeCurrent() { sCurrent = this; }
        internal override void OnRemoved() { if (sCurrent == this) sCurrent = null; }
    }

    public partial class Mouse : Pointer
    {
        public static new Mouse current { get { InputState.EnsureDevices(); return sCurrent; } internal set => sCurrent = value; }
        static Mouse sCurrent;

        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }

        public Mouse()
        {
            // Only these controls and three buttons are made; the package's Mouse also has delta,
            // forward and back buttons and a click count.
            scroll = AddChild(new Vector2Control(), "scroll", "Scroll");
            leftButton = AddChild(new ButtonControl(), "leftButton", "Left Button", "LMB");
            rightButton = AddChild(new ButtonControl(), "rightButton", "Right Button", "RMB");
            middleButton = AddChild(new ButtonControl(), "middleButton", "Middle Button", "MMB");
            press.mSource = () => leftButton.mValue;
        }

        internal override void OnBeginFrame() { scroll.SetValue(Vector2.zero); }
        internal override void MakeCurrent() { base.MakeCurrent(); sCurrent = this; }
        internal override void OnRemoved() { base.OnRemoved(); if (sCurrent == this) sCurrent = null; }
    }

    public partial class Touchscreen : Pointer
    {
        public static new Touchscreen current { get { InputState.EnsureDevices(); return sCurrent; } internal set => sCurrent = value; }
        static Touchscreen sCurrent;

        // Touches of this frame; ones that ended stay listed (phase Ended) until the next frame.
        internal readonly List<EnhancedTouch.Touch> mTouches = new List<EnhancedTouch.Touch>();

        internal override void OnBeginFrame()
        {
            mTouches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (var i = 0; i < mTouches.Count; ++i)
            {
                var t = mTouches[i];
                t.phase = TouchPhase.Stationary;
                t.delta = Vector2.zero;
                mTouches[i] = t;
            }
        }

        internal void ApplyTouch(int id, Vector2 pos, TouchPhase phase)
        {
            var i = mTouches.FindIndex(t => t.touchId == id);
            if (phase == TouchPhase.Began)
            {
                if (i >= 0) mTouches.RemoveAt(i);
                mTouches.Add(new EnhancedTouch.Touch { touchId = id, screenPosition = pos, startScreenPosition = pos, phase = TouchPhase.Began });
            }
            else if (i >= 0)
            {
                var t = mTouches[i];
                if (phase == TouchPhase.Moved)
                {
                    t.delta += pos - t.screenPosition;
                    t.screenPosition = pos;
                    if (t.phase != TouchPhase.Began) t.phase = TouchPhase.Moved;
                }
                else t.phase = phase;
                mTouches[i] = t;
            }
            // The pointer controls follow the first touch that is still down.
            var down = mTouches.FindIndex(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled);
            if (down >= 0) position.SetValue(mTouches[down].screenPosition);
            press.SetValue(down >= 0 ? 1f : 0f);
            MakeCurrent();
        }

        internal override void MakeCurrent() { base.MakeCurrent(); sCurrent = this; }
        internal override void OnRemoved() { base.OnRemoved(); if (sCurrent == this) sCurrent = null; }
    }

    public partial class Gamepad : InputDevice
    {
        public static Gamepad current { get { InputState.EnsureDevices(); return sCurrent; } internal set => sCurrent = value; }
        static Gamepad sCurrent;

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }

        public Gamepad()
        {
            // Only the south and east buttons exist; the package's Gamepad also has sticks,
            // triggers, a d-pad, shoulder buttons and the other face buttons.
            buttonSouth = AddChild(new ButtonControl(), "buttonSouth", "Button South", "A");
            buttonEast = AddChild(new ButtonControl(), "buttonEast", "Button East", "B");
        }

        internal override void MakeCurrent() { sCurrent = this; }
        internal override void OnRemoved() { if (sCurrent == this) sCurrent = null; }
    }

    public partial class Joystick : InputDevice
    {
        public static Joystick current { get { InputState.EnsureDevices(); return sCurrent; } internal set => sCurrent = value; }
        static Joystick sCurrent;

        /// <summary>
        /// This Joystick has no controls, while the package's Joystick has at least a trigger and a
        /// stick.
        /// </summary>
        internal override void MakeCurrent() { sCurrent = this; }
        internal override void OnRemoved() { if (sCurrent == this) sCurrent = null; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public partial class AnyKeyControl : ButtonControl { }
}

namespace UnityEngine.InputSystem.DualShock
{
    /// <summary>Names its face buttons by their symbols.</summary>
    public partial class DualShockGamepad : Gamepad
    {
        public DualShockGamepad()
        {
            buttonSouth.displayName = buttonSouth.shortDisplayName = "Cross";
            buttonEast.displayName = buttonEast.shortDisplayName = "Circle";
        }
    }
}

namespace UnityEngine.InputSystem.Switch
{
    public partial class SwitchProControllerHID : Gamepad { }
}

namespace UnityEngine.InputSystem.XInput
{
    public partial class XInputController : Gamepad { }
}
