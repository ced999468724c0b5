// Stand-in for InputBinding, InputAction, InputActionMap and IInputActionCollection (Unity Input System package): bindings resolve to the stand-in devices' controls each input frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only Value and Button exist here; the package's enum also has PassThrough.
    /// </summary>
    public enum InputActionType { Value, Button }

    [Serializable]
    public partial struct InputBinding
    {
        public const char Separator = ';';

        public string name { get; set; }
        public Guid id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public string effectivePath => overridePath ?? path;

        public InputBinding(string path) : this() { this.path = path; }

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        /// <summary>True if the binding has every field this mask sets (groups: any shared group).</summary>
        public bool Matches(InputBinding binding)
        {
            // Only id, path and groups are compared: unlike the package's Matches, this stub
            // ignores the mask's name and action. So a mask that sets only action matches every
            // binding.
            if (id != Guid.Empty && binding.id != id) return false;
            if (path != null && !Same(path, binding.path) && !Same(path, binding.effectivePath)) return false;
            if (groups != null)
            {
                var mine = Split(groups);
                if (!Split(binding.groups).Any(g => mine.Contains(g, StringComparer.OrdinalIgnoreCase))) return false;
            }
            return true;
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        static string[] Split(string s) => (s ?? "").Split(Separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        /// <summary>The effective path for a person to read, e.g. "Space" or "Button South".</summary>
        public string ToDisplayString() => InputControlPath.ToHumanReadableString(effectivePath);
    }

    public partial interface IInputActionCollection : IEnumerable<InputAction>
    {
        void Enable();
        void Disable();
    }

    public sealed partial class InputActionMap : IInputActionCollection, IDisposable
    {
        internal readonly List<InputAction> mActions = new List<InputAction>();
        internal readonly List<InputBinding> mBindings = new List<InputBinding>();

        public string name { get; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(mActions.ToArray());
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(mBindings.ToArray());

        public InputActionMap(string name = null) { this.name = name; }

        public InputAction FindAction(string actionName) =>
            mActions.FirstOrDefault(x => string.Equals(x.name, actionName, StringComparison.OrdinalIgnoreCase));

        public void Enable() { foreach (var a in mActions) a.Enable(); }
        public void Disable() { foreach (var a in mActions) a.Disable(); }
        public void Dispose() { Disable(); }

        public IEnumerator<InputAction> GetEnumerator() => mActions.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        // Map indices of the action's bindings, in order.
        internal List<int> IndicesOf(InputAction action)
        {
            var list = new List<int>();
            for (var i = 0; i < mBindings.Count; ++i)
                if (string.Equals(mBindings[i].action, action.name, StringComparison.OrdinalIgnoreCase)) list.Add(i);
            return list;
        }

        // A new binding goes after the action's last one, so an action's bindings stay together.
        internal int InsertBinding(InputAction action, InputBinding binding)
        {
            binding.action = action.name;
            if (binding.id == Guid.Empty) binding.id = Guid.NewGuid();
            var indices = IndicesOf(action);
            var at = indices.Count > 0 ? indices[^1] + 1 : mBindings.Count;
            mBindings.Insert(at, binding);
            action.CaptureHeld();
            return indices.Count;
        }

        internal void SetOverride(int mapIndex, string overridePath)
        {
            var b = mBindings[mapIndex];
            b.overridePath = overridePath;
            mBindings[mapIndex] = b;
            var a = FindAction(b.action);
            a?.CaptureHeld();
        }
    }

    public sealed partial class InputAction
    {
        internal InputActionMap mMap;
        // Controls that were held when the bindings changed or the action was enabled: a Button action ignores
        // them until they are released, as the package reacts to new input only.
        readonly HashSet<InputControl> mIgnored = new HashSet<InputControl>();
        float mFloat;
        float mMagnitude;
        bool mPressed;
        InputControl mControl; // the last control that drove the action
        int mReleasedFrame = -1, mPerformedFrame = -1;

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap => mMap;
        public bool enabled { get; private set; }

        public event Action<CallbackContext> performed;

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(mMap.IndicesOf(this).Select(i => mMap.mBindings[i]).ToArray());

        internal InputAction(InputActionMap map, string name, InputActionType type)
        {
            mMap = map;
            this.name = name;
            this.type = type;
        }

        public bool IsPressed() => enabled && mPressed;
        public bool WasReleasedThisFrame() => enabled && mReleasedFrame == InputState.frame;
        public bool WasPerformedThisFrame() => enabled && mPerformedFrame == InputState.frame;

        /// <summary>The value as a float (0 while disabled); the project reads no other type.</summary>
        public TValue ReadValue<TValue>() where TValue : struct => (TValue)(object)mFloat;

        public void Enable()
        {
            if (enabled) return;
            InputState.EnsureHooked();
            enabled = true;
            CaptureHeld();
            InputState.sEnabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            ResetForHost();
        }

        internal void ResetForHost()
        {
            InputState.sEnabledActions.Remove(this);
            enabled = false;
            mFloat = 0; mMagnitude = 0; mPressed = false;
            mReleasedFrame = mPerformedFrame = -1;
            mIgnored.Clear();
        }

        // Called when enabled or when the bindings change: controls held now do not press the action.
        internal void CaptureHeld()
        {
            mIgnored.Clear();
            if (!enabled || type == InputActionType.Value) return;
            foreach (var b in bindings.Where(b => !b.isComposite))
                foreach (var c in InputState.Resolve(b.effectivePath))
                    if (c.EvaluateMagnitude() > 0) mIgnored.Add(c);
        }

        const float cPressPoint = 0.5f;

        // One input frame: the strongest bound control (or 1D axis composite) drives the action.
        internal void Update()
        {
            var list = bindings.ToArray();
            mIgnored.RemoveWhere(c => c.EvaluateMagnitude() == 0 || !c.device.added);

            float bestMag = 0, bestFloat = 0;
            InputControl bestControl = null;
            for (var i = 0; i < list.Length; ++i)
            {
                var b = list[i];
                if (b.isPartOfComposite) continue;
                if (b.isComposite)
                {
                    // Only parts named positive and negative are read, so any other composite
                    // (such as a 2D vector's up, down, left and right) gives 0 here. The package
                    // evaluates each composite type it has registered, and its 1D axis also
                    // applies minValue, maxValue and whichSideWins, which this stub ignores.
                    var parts = new Dictionary<string, (float value, InputControl control)>(StringComparer.OrdinalIgnoreCase);
                    for (var k = i + 1; k < list.Length && list[k].isPartOfComposite; ++k)
                        foreach (var c in InputState.Resolve(list[k].effectivePath))
                        {
                            if (mIgnored.Contains(c)) continue;
                            var m = c.EvaluateMagnitude();
                            if (!parts.TryGetValue(list[k].name ?? "", out var cur) || m > cur.value) parts[list[k].name ?? ""] = (m, c);
                        }
                    float Part(string n) => parts.TryGetValue(n, out var p) ? p.value : 0f;
                    var f = Part("positive") - Part("negative");
                    if (Math.Abs(f) > bestMag) { bestMag = Math.Abs(f); bestFloat = f; bestControl = parts.Values.OrderByDescending(p => p.value).First().control; }
                    continue;
                }
                foreach (var c in InputState.Resolve(b.effectivePath))
                {
                    if (mIgnored.Contains(c) || !(c is AxisControl a)) continue;
                    var m = a.EvaluateMagnitude();
                    if (m <= bestMag) continue;
                    bestMag = m;
                    bestControl = c;
                    bestFloat = a.ReadValue();
                }
            }

            var oldFloat = mFloat; var oldMagnitude = mMagnitude; var wasPressed = mPressed;
            mFloat = bestFloat;
            mMagnitude = bestMag;
            mPressed = bestMag >= cPressPoint;
            if (bestControl != null) mControl = bestControl;
            if (wasPressed && !mPressed) mReleasedFrame = InputState.frame;

            // A button performs when pressed; a value when it starts to be actuated and each time it changes.
            if (type == InputActionType.Button ? !wasPressed && mPressed : bestMag > 0 && (oldMagnitude == 0 || oldFloat != mFloat))
            {
                mPerformedFrame = InputState.frame;
                performed?.Invoke(new CallbackContext(mControl));
            }
        }

        public partial struct CallbackContext
        {
            /// <summary>
            /// Only the control is carried; the package's context also offers ReadValue, phase,
            /// action and time.
            /// </summary>
            public InputControl control { get; }

            internal CallbackContext(InputControl control) { this.control = control; }
        }
    }
}
