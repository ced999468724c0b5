// Stand-in for InputActionSetupExtensions and InputActionRebindingExtensions (Unity Input System package): maps built in code, binding overrides, interactive rebinding.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static partial class InputActionSetupExtensions
    {
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default,
            string binding = null, string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        {
            if (map.FindAction(name) != null) throw new InvalidOperationException($"Map '{map.name}' already has an action '{name}'");
            var action = new InputAction(map, name, type);
            map.mActions.Add(action);
            if (!string.IsNullOrEmpty(binding)) action.AddBinding(binding, groups: groups);
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null, string processors = null, string groups = null)
        {
            var index = action.mMap.InsertBinding(action, new InputBinding { path = path, groups = groups });
            return new BindingSyntax(action, index);
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite, string interactions = null, string processors = null)
        {
            var index = action.mMap.InsertBinding(action, new InputBinding { path = composite, name = composite, isComposite = true });
            return new CompositeSyntax(action, index);
        }

        /// <summary>The first composite binding whose name (or composite type) is the given one.</summary>
        public static BindingSyntax ChangeCompositeBinding(this InputAction action, string compositeName)
        {
            var list = action.bindings;
            for (var i = 0; i < list.Count; ++i)
                if (list[i].isComposite && (string.Equals(list[i].name, compositeName, StringComparison.OrdinalIgnoreCase)
                                            || string.Equals(list[i].path, compositeName, StringComparison.OrdinalIgnoreCase)))
                    return new BindingSyntax(action, i);
            return new BindingSyntax(action, -1);
        }

        public static BindingSyntax ChangeBinding(this InputAction action, int index) => new BindingSyntax(action, index);

        public partial struct BindingSyntax
        {
            readonly InputAction mAction;

            internal BindingSyntax(InputAction action, int index)
            {
                mAction = action;
                bindingIndex = index;
            }

            /// <summary>Index in the action's bindings.</summary>
            public int bindingIndex { get; }
            public bool valid => mAction != null && bindingIndex >= 0 && bindingIndex < mAction.bindings.Count;
            public InputBinding binding => valid ? mAction.bindings[bindingIndex] : throw new InvalidOperationException("Binding accessor is not valid");

            /// <summary>The next part binding of the same composite named partName.</summary>
            public BindingSyntax NextPartBinding(string partName)
            {
                if (!valid) return this;
                var list = mAction.bindings;
                for (var i = bindingIndex + 1; i < list.Count && list[i].isPartOfComposite; ++i)
                    if (string.Equals(list[i].name, partName, StringComparison.OrdinalIgnoreCase)) return new BindingSyntax(mAction, i);
                return new BindingSyntax(mAction, -1);
            }

            public BindingSyntax WithGroups(string groups) => Change(b => { b.groups = groups; return b; });
            public BindingSyntax WithGroup(string group) =>
                Change(b => { b.groups = string.IsNullOrEmpty(b.groups) ? group : b.groups + InputBinding.Separator + group; return b; });
            public BindingSyntax WithName(string name) => Change(b => { b.name = name; return b; });
            public BindingSyntax WithPath(string path) => Change(b => { b.path = path; return b; });

            BindingSyntax Change(Func<InputBinding, InputBinding> change)
            {
                var map = mAction.mMap;
                var mapIndex = map.IndicesOf(mAction)[bindingIndex];
                map.mBindings[mapIndex] = change(map.mBindings[mapIndex]);
                mAction.CaptureHeld();
                return this;
            }
        }

        public partial struct CompositeSyntax
        {
            readonly InputAction mAction;

            internal CompositeSyntax(InputAction action, int index)
            {
                mAction = action;
                bindingIndex = index;
            }

            public int bindingIndex { get; }

            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                mAction.mMap.InsertBinding(mAction, new InputBinding { name = name, path = binding, groups = groups, isPartOfComposite = true });
                return this;
            }
        }
    }

    public static partial class InputActionRebindingExtensions
    {
        static int MapIndex(InputAction action, int bindingIndex) => action.mMap.IndicesOf(action)[bindingIndex];

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path) =>
            action.mMap.SetOverride(MapIndex(action, bindingIndex), path);

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, InputBinding bindingOverride) =>
            action.mMap.SetOverride(MapIndex(action, bindingIndex), bindingOverride.overridePath);

        /// <summary>bindingIndex counts the map's bindings.</summary>
        public static void ApplyBindingOverride(this InputActionMap actionMap, int bindingIndex, InputBinding bindingOverride) =>
            actionMap.SetOverride(bindingIndex, bindingOverride.overridePath);

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) =>
            action.mMap.SetOverride(MapIndex(action, bindingIndex), null);

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            foreach (var i in action.mMap.IndicesOf(action)) action.mMap.SetOverride(i, null);
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection actions)
        {
            foreach (var a in actions) a.RemoveAllBindingOverrides();
        }

        /// <summary>Index of the action's first binding in the group (and with the path); -1 if none.</summary>
        public static int GetBindingIndex(this InputAction action, string group = null, string path = null) =>
            action.GetBindingIndex(new InputBinding { groups = group, path = path });

        public static int GetBindingIndex(this InputAction action, InputBinding bindingMask)
        {
            var list = action.bindings;
            for (var i = 0; i < list.Count; ++i)
                if (bindingMask.Matches(list[i])) return i;
            return -1;
        }

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex) => action.bindings[bindingIndex].ToDisplayString();

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            var op = new RebindingOperation().WithAction(action);
            return bindingIndex >= 0 ? op.WithTargetBinding(bindingIndex) : op;
        }

        /// <summary>
        /// Waits, once started, for a button pressed on any device; the first one that passes the path filters
        /// becomes the binding's override (or is handed to OnApplyBinding). The canceling control cancels.
        /// </summary>
        public sealed partial class RebindingOperation : IDisposable
        {
            InputBinding? mMask;
            int mTargetIndex = -1;
            readonly List<InputControl> mCancelControls = new List<InputControl>();
            readonly List<string> mCancelPaths = new List<string>();
            readonly List<string> mExcluding = new List<string>();
            readonly List<string> mIncluding = new List<string>();
            Action<RebindingOperation, string> mOnApply;
            Action<RebindingOperation> mOnComplete, mOnCancel;

            public InputAction action { get; private set; }
            public InputControl selectedControl { get; private set; }
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithAction(InputAction a) { action = a; return this; }
            public RebindingOperation WithBindingMask(InputBinding? bindingMask) { mMask = bindingMask; return this; }
            public RebindingOperation WithTargetBinding(int bindingIndex) { mTargetIndex = bindingIndex; return this; }
            public RebindingOperation WithCancelingThrough(InputControl control) { mCancelControls.Add(control); return this; }
            public RebindingOperation WithCancelingThrough(string binding) { mCancelPaths.Add(binding); return this; }
            public RebindingOperation WithControlsExcluding(string path) { mExcluding.Add(path); return this; }
            public RebindingOperation WithControlsHavingToMatchPath(string path) { mIncluding.Add(path); return this; }
            public RebindingOperation OnApplyBinding(Action<RebindingOperation, string> callback) { mOnApply = callback; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { mOnComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { mOnCancel = callback; return this; }

            public RebindingOperation Start()
            {
                if (started) return this;
                InputState.EnsureHooked();
                started = true;
                completed = canceled = false;
                selectedControl = null;
                InputState.sRebinds.Add(this);
                return this;
            }

            public void Cancel()
            {
                if (!started) return;
                Stop();
                canceled = true;
                mOnCancel?.Invoke(this);
            }

            public void Dispose() => Stop();

            void Stop()
            {
                started = false;
                InputState.sRebinds.Remove(this);
            }

            // Runs each input frame after the host's input is applied and before the actions update.
            internal void Update()
            {
                var pressed = InputSystem.devices.SelectMany(d => d.AllControls()).OfType<ButtonControl>().Where(b => b.wasPressedThisFrame).ToList();
                if (pressed.Any(c => mCancelControls.Contains(c) || mCancelPaths.Any(p => InputControlPath.MatchesPrefix(p, c))))
                {
                    Cancel();
                    return;
                }
                var candidate = pressed.FirstOrDefault(c => !c.mSynthetic
                    && !mExcluding.Any(p => InputControlPath.MatchesPrefix(p, c))
                    && (mIncluding.Count == 0 || mIncluding.Any(p => InputControlPath.MatchesPrefix(p, c))));
                if (candidate != null) Complete(candidate);
            }

            void Complete(InputControl control)
            {
                selectedControl = control;
                var path = InputState.GeneralisedPath(control);
                if (mOnApply != null) mOnApply(this, path);
                else
                {
                    var index = mTargetIndex >= 0 ? mTargetIndex : action.GetBindingIndex(mMask ?? default);
                    action.ApplyBindingOverride(Math.Max(index, 0), path);
                }
                Stop();
                completed = true;
                mOnComplete?.Invoke(this);
            }
        }
    }
}
