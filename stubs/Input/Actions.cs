// Stand-in for InputBinding, InputAction, InputActionMap and IInputActionCollection (Unity Input System package): bindings resolve to the stand-in devices' controls each input frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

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
        // Controls that were held when the bindings changed or the action was enabled: a Button or PassThrough
        // action ignores them until they are released, as the package reacts to new input only.
        readonly HashSet<InputControl> mIgnored = new HashSet<InputControl>();
        float mFloat;
        Vector2 mVector;
        float mMagnitude;
        bool mPressed;
        int mReleasedFrame = -1, mPerformedFrame = -1;

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap => mMap;
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public InputControl activeControl { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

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

        public TValue ReadValue<TValue>() where TValue : struct
        {
            object v = ReadValueAsObject();
            if (v is TValue t) return t;
            if (typeof(TValue) == typeof(float)) return (TValue)(object)mMagnitude;
            return default;
        }

        public object ReadValueAsObject()
        {
            if (!enabled) return null;
            return mIsVector ? mVector : (object)mFloat;
        }
        bool mIsVector;

        public void Enable()
        {
            if (enabled) return;
            InputState.EnsureHooked();
            enabled = true;
            phase = InputActionPhase.Waiting;
            CaptureHeld();
            InputState.sEnabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed) Fire(canceled, InputActionPhase.Canceled);
            ResetForHost();
        }

        internal void ResetForHost()
        {
            InputState.sEnabledActions.Remove(this);
            enabled = false;
            phase = InputActionPhase.Disabled;
            mFloat = 0; mVector = default; mMagnitude = 0; mPressed = false;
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

        void Fire(Action<CallbackContext> callback, InputActionPhase p)
        {
            phase = p;
            callback?.Invoke(new CallbackContext(this, activeControl, p));
        }

        const float cPressPoint = 0.5f;

        // One input frame: the strongest bound control (or composite) drives the action.
        internal void Update()
        {
            var list = bindings.ToArray();
            mIgnored.RemoveWhere(c => c.EvaluateMagnitude() == 0 || !c.device.added);

            float bestMag = 0, bestFloat = 0;
            Vector2 bestVec = default;
            bool bestIsVector = false;
            InputControl bestControl = null;
            for (var i = 0; i < list.Length; ++i)
            {
                var b = list[i];
                if (b.isPartOfComposite) continue;
                if (b.isComposite)
                {
                    var parts = new Dictionary<string, (float value, InputControl control)>(StringComparer.OrdinalIgnoreCase);
                    for (var k = i + 1; k < list.Length && list[k].isPartOfComposite; ++k)
                        foreach (var c in InputState.Resolve(list[k].effectivePath))
                        {
                            if (mIgnored.Contains(c)) continue;
                            var m = c.EvaluateMagnitude();
                            if (!parts.TryGetValue(list[k].name ?? "", out var cur) || m > cur.value) parts[list[k].name ?? ""] = (m, c);
                        }
                    float Part(string n) => parts.TryGetValue(n, out var p) ? p.value : 0f;
                    var strongest = parts.Values.OrderByDescending(p => p.value).FirstOrDefault();
                    var composite = (b.effectivePath ?? "").ToLowerInvariant();
                    if (composite == "2dvector" || composite == "dpad")
                    {
                        var v = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                        if (v.magnitude > 1) v = v.normalized;
                        if (v.magnitude > bestMag) { bestMag = v.magnitude; bestVec = v; bestIsVector = true; bestControl = strongest.control; }
                    }
                    else
                    {
                        var f = Part("positive") - Part("negative");
                        if (Math.Abs(f) > bestMag) { bestMag = Math.Abs(f); bestFloat = f; bestIsVector = false; bestControl = strongest.control; }
                    }
                    continue;
                }
                foreach (var c in InputState.Resolve(b.effectivePath))
                {
                    if (mIgnored.Contains(c)) continue;
                    var m = c.EvaluateMagnitude();
                    if (m <= bestMag) continue;
                    bestMag = m;
                    bestControl = c;
                    bestIsVector = c is Vector2Control;
                    if (c is Vector2Control v2) bestVec = v2.ReadValue();
                    else if (c is AxisControl a) bestFloat = a.ReadValue();
                }
            }

            var oldFloat = mFloat; var oldVec = mVector; var wasPressed = mPressed;
            mFloat = bestIsVector ? 0 : bestFloat;
            mVector = bestIsVector ? bestVec : default;
            mIsVector = bestIsVector;
            mMagnitude = bestMag;
            mPressed = bestMag >= cPressPoint;
            if (bestControl != null) activeControl = bestControl;
            if (wasPressed && !mPressed) mReleasedFrame = InputState.frame;
            var changed = oldFloat != mFloat || oldVec != mVector;

            switch (type)
            {
                case InputActionType.Button:
                    if (phase == InputActionPhase.Waiting && bestMag > 0) Fire(started, InputActionPhase.Started);
                    if (!wasPressed && mPressed) Perform();
                    if (bestMag == 0 && phase != InputActionPhase.Waiting) { Fire(canceled, InputActionPhase.Canceled); phase = InputActionPhase.Waiting; }
                    break;
                case InputActionType.Value:
                    if (bestMag > 0)
                    {
                        var first = phase == InputActionPhase.Waiting;
                        if (first) Fire(started, InputActionPhase.Started);
                        if (first || changed) Perform();
                    }
                    else if (phase != InputActionPhase.Waiting) { Fire(canceled, InputActionPhase.Canceled); phase = InputActionPhase.Waiting; }
                    break;
                case InputActionType.PassThrough:
                    if (changed) Perform();
                    break;
            }
        }

        void Perform()
        {
            mPerformedFrame = InputState.frame;
            Fire(performed, InputActionPhase.Performed);
        }

        public partial struct CallbackContext
        {
            public InputAction action { get; }
            public InputControl control { get; }
            public InputActionPhase phase { get; }

            internal CallbackContext(InputAction action, InputControl control, InputActionPhase phase)
            {
                this.action = action;
                this.control = control;
                this.phase = phase;
            }

            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
            public object ReadValueAsObject() => action.ReadValueAsObject();
        }
    }
}
