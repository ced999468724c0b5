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
            string binding = null, string groups = null)
        {
            // There is no check here for an empty or duplicate action name, which the Input
            // System's AddAction rejects with an exception.
            var action = new InputAction(map, name, type);
            map.mActions.Add(action);
            if (!string.IsNullOrEmpty(binding)) map.InsertBinding(action, new InputBinding { path = binding, groups = groups });
            return action;
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            action.mMap.InsertBinding(action, new InputBinding { path = composite, name = composite, isComposite = true });
            return new CompositeSyntax(action);
        }

        /// <summary>The first composite binding whose name (its composite type) is the given one.</summary>
        public static BindingSyntax ChangeCompositeBinding(this InputAction action, string compositeName)
        {
            var list = action.bindings;
            for (var i = 0; i < list.Count; ++i)
                if (list[i].isComposite && string.Equals(list[i].name, compositeName, StringComparison.OrdinalIgnoreCase))
                    return new BindingSyntax(action, i);
            return new BindingSyntax(action, -1);
        }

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
            public InputBinding binding => mAction.bindings[bindingIndex];

            /// <summary>The next part binding of the same composite named partName.</summary>
            public BindingSyntax NextPartBinding(string partName)
            {
                if (!valid) return this;
                var list = mAction.bindings;
                for (var i = bindingIndex + 1; i < list.Count && list[i].isPartOfComposite; ++i)
                    if (string.Equals(list[i].name, partName, StringComparison.OrdinalIgnoreCase)) return new BindingSyntax(mAction, i);
                return new BindingSyntax(mAction, -1);
            }
        }

        public partial struct CompositeSyntax
        {
            readonly InputAction mAction;

            internal CompositeSyntax(InputAction action) { mAction = action; }

            public CompositeSyntax With(string name, string binding, string groups = null)
            {
                mAction.mMap.InsertBinding(mAction, new InputBinding { name = name, path = binding, groups = groups, isPartOfComposite = true });
                return this;
            }
        }
    }

    public static partial class InputActionRebindingExtensions
    {
        /// <summary>bindingIndex counts the map's bindings.</summary>
        public static void ApplyBindingOverride(this InputActionMap actionMap, int bindingIndex, InputBinding bindingOverride) =>
            actionMap.SetOverride(bindingIndex, bindingOverride.overridePath);

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) =>
            action.mMap.SetOverride(action.mMap.IndicesOf(action)[bindingIndex], null);

        /// <summary>Index of the action's first binding in the group (and with the path); -1 if none.</summary>
        public static int GetBindingIndex(this InputAction action, string group = null, string path = null)
        {
            var mask = new InputBinding { groups = group, path = path };
            var list = action.bindings;
            for (var i = 0; i < list.Count; ++i)
                if (mask.Matches(list[i])) return i;
            return -1;
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action) => new RebindingOperation { mAction = action };

        /// <summary>
        /// Waits, once started, for a button pressed on any device; the path of the first one that passes the path
        /// filters is handed to OnApplyBinding (the project always applies the binding there, so the mask only
        /// names it). The canceling control cancels. As in Unity, an enabled action cannot be rebound.
        /// </summary>
        public sealed partial class RebindingOperation : IDisposable
        {
            readonly List<InputControl> mCancelControls = new List<InputControl>();
            readonly List<string> mIncluding = new List<string>();
            Action<RebindingOperation, string> mOnApply;
            internal InputAction mAction;

            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithBindingMask(InputBinding? bindingMask) => this;
            public RebindingOperation WithCancelingThrough(InputControl control) { mCancelControls.Add(control); return this; }
            public RebindingOperation WithControlsHavingToMatchPath(string path) { mIncluding.Add(path); return this; }
            public RebindingOperation OnApplyBinding(Action<RebindingOperation, string> callback) { mOnApply = callback; return this; }

            public RebindingOperation Start()
            {
                if (started) return this;
                if (mAction.enabled) throw new InvalidOperationException($"Cannot rebind action '{mAction.name}' while it is enabled");
                InputState.EnsureHooked();
                started = true;
                completed = canceled = false;
                InputState.sRebinds.Add(this);
                return this;
            }

            public void Dispose() => Stop();

            void Cancel()
            {
                Stop();
                canceled = true;
            }

            void Stop()
            {
                started = false;
                InputState.sRebinds.Remove(this);
            }

            // Runs each input frame after the host's input is applied and before the actions update.
            internal void Update()
            {
                var pressed = InputSystem.devices.SelectMany(d => d.AllControls()).OfType<ButtonControl>().Where(b => b.wasPressedThisFrame).ToList();
                if (pressed.Any(c => mCancelControls.Contains(c)))
                {
                    Cancel();
                    return;
                }
                var candidate = pressed.FirstOrDefault(c => !c.mSynthetic
                    && (mIncluding.Count == 0 || mIncluding.Any(p => InputControlPath.MatchesPrefix(p, c))));
                if (candidate != null) Complete(candidate);
            }

            void Complete(InputControl control)
            {
                // Without an OnApplyBinding callback the found path is dropped, whereas the Input
                // System would apply it to the action as a binding override.
                mOnApply?.Invoke(this, InputState.GeneralisedPath(control));
                Stop();
                completed = true;
            }
        }
    }
}
