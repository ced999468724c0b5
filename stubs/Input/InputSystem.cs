// Stand-in for UnityEngine.InputSystem.InputSystem and InputControlPath (Unity Input System package): devices, device changes, path matching, the per-frame input update.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public static partial class InputSystem
    {
        internal static readonly List<InputDevice> sDevices = new List<InputDevice>();

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        /// <summary>
        /// Reading devices first adds a keyboard and a mouse if none were added since the last
        /// reset, which the package does not do.
        /// </summary>
        public static ReadOnlyArray<InputDevice> devices { get { InputState.EnsureDevices(); return new ReadOnlyArray<InputDevice>(sDevices.ToArray()); } }

        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            InputState.EnsureHooked();
            var device = new TDevice();
            device.AllControls();
            var deviceName = device.layout;
            for (var n = 1; sDevices.Any(d => d.name == deviceName); ++n) deviceName = device.layout + n;
            device.name = deviceName;
            device.added = true;
            sDevices.Add(device);
            device.MakeCurrent();
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (!sDevices.Remove(device)) return;
            device.added = false;
            device.OnRemoved();
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        /// <summary>The first device whose name or layout (or a base layout) is the given one.</summary>
        public static InputDevice GetDevice(string nameOrLayout)
        {
            InputState.EnsureDevices();
            return sDevices.FirstOrDefault(d => string.Equals(d.name, nameOrLayout, StringComparison.OrdinalIgnoreCase))
                ?? sDevices.FirstOrDefault(d => d.layouts.Any(l => string.Equals(l, nameOrLayout, StringComparison.OrdinalIgnoreCase)));
        }

        internal static void ClearForReset()
        {
            sDevices.Clear();
            onDeviceChange = null;
        }
    }

    /// <summary>The input frame: queued host input is applied at the start of each Host.Step.</summary>
    internal static partial class InputState
    {
        internal static int frame;
        static bool sHooked;
        static bool sDefaultsAdded;
        static readonly List<Action> sQueue = new List<Action>();
        internal static readonly List<InputAction> sEnabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> sRebinds = new List<InputActionRebindingExtensions.RebindingOperation>();

        internal static void EnsureHooked()
        {
            if (sHooked) return;
            sHooked = true;
            Host.AddHook(HostStage.EarlyUpdate, Update);
            Host.onReset += Reset;
        }

        // A keyboard and a mouse are present, as on a desktop.
        internal static void EnsureDevices()
        {
            EnsureHooked();
            if (sDefaultsAdded) return;
            sDefaultsAdded = true;
            InputSystem.AddDevice<Keyboard>();
            InputSystem.AddDevice<Mouse>();
        }

        internal static void Enqueue(Action change)
        {
            EnsureDevices();
            sQueue.Add(change);
        }

        static void Update()
        {
            frame++;
            foreach (var d in InputSystem.sDevices.ToArray()) d.OnBeginFrame();
            var queued = sQueue.ToArray();
            sQueue.Clear();
            foreach (var change in queued) change();
            foreach (var op in sRebinds.ToArray()) op.Update();
            foreach (var action in sEnabledActions.ToArray()) action.Update();
        }

        static void Reset()
        {
            foreach (var a in sEnabledActions.ToArray()) a.ResetForHost();
            sEnabledActions.Clear();
            sRebinds.Clear();
            sQueue.Clear();
            InputSystem.ClearForReset();
            Keyboard.current = null;
            Pointer.current = null;
            Mouse.current = null;
            Touchscreen.current = null;
            Gamepad.current = null;
            Joystick.current = null;
            EnhancedTouch.EnhancedTouchSupport.enabled = false;
            sDefaultsAdded = false;
        }

        // Every control of the present devices that the path names.
        internal static List<InputControl> Resolve(string path)
        {
            var result = new List<InputControl>();
            if (string.IsNullOrEmpty(path)) return result;
            foreach (var d in InputSystem.devices)
            {
                var c = InputControlPath.FindOnDevice(d, path);
                if (c != null) result.Add(c);
            }
            return result;
        }

        // Device classes by layout name, and one unlisted sample device each for display names and path generalising.
        static Dictionary<string, Type> sLayouts;
        static readonly Dictionary<Type, InputDevice> sSamples = new Dictionary<Type, InputDevice>();

        internal static Type FindLayout(string layout)
        {
            if (sLayouts == null)
                sLayouts = typeof(InputDevice).Assembly.GetTypes().Where(t => typeof(InputDevice).IsAssignableFrom(t) && !t.IsAbstract)
                    .ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);
            return sLayouts.TryGetValue(layout, out var t) ? t : null;
        }

        internal static InputDevice Sample(Type t)
        {
            if (!sSamples.TryGetValue(t, out var d))
            {
                d = (InputDevice)Activator.CreateInstance(t);
                d.name = t.Name;
                d.AllControls();
                sSamples[t] = d;
            }
            return d;
        }

        // "<Gamepad>/buttonSouth" for a DualShock's buttonSouth: the most basic layout that has the control.
        internal static string GeneralisedPath(InputControl control)
        {
            var rel = control.relativePath;
            var layout = control.device.layouts.Reverse().FirstOrDefault(l =>
            {
                var t = FindLayout(l);
                return t != null && InputControlPath.FindBelow(Sample(t), rel.Split('/'), 0) != null;
            }) ?? control.device.layout;
            return $"<{layout}>/{rel}";
        }
    }

    public static partial class InputControlPath
    {
        static string[] Split(string path) => path.Trim().TrimStart('/').Split('/');

        static bool DeviceMatches(InputDevice device, string part)
        {
            if (part == "*") return true;
            if (part.StartsWith("<") && part.EndsWith(">"))
            {
                var layout = part.Substring(1, part.Length - 2);
                return device.layouts.Any(l => string.Equals(l, layout, StringComparison.OrdinalIgnoreCase));
            }
            return string.Equals(device.name, part, StringComparison.OrdinalIgnoreCase);
        }

        internal static InputControl FindBelow(InputControl parent, string[] parts, int start)
        {
            var c = parent;
            for (var i = start; i < parts.Length && c != null; ++i) c = c.FindChild(parts[i]);
            return c;
        }

        internal static InputControl FindOnDevice(InputDevice device, string path)
        {
            var parts = Split(path);
            // Each control part must equal a child's name, ignoring case. Wildcards, usages in
            // braces and display names after '#' are accepted by the package's paths but find
            // nothing here.
            if (parts.Length < 2 || !DeviceMatches(device, parts[0])) return null;
            return FindBelow(device, parts, 1);
        }

        public static bool Matches(string path, InputControl control)
        {
            var parts = Split(path);
            if (control is InputDevice d) return parts.Length == 1 && DeviceMatches(d, parts[0]);
            return control.device != null && FindOnDevice(control.device, path) == control;
        }

        /// <summary>True if the path names the control or one of its parents (its device included).</summary>
        public static bool MatchesPrefix(string path, InputControl control)
        {
            for (var c = control; c != null; c = c.parent)
                if (Matches(path, c)) return true;
            return false;
        }

        /// <summary>"&lt;Keyboard&gt;/space" becomes "Space" (the device omitted, as with OmitDevice).</summary>
        internal static string ToHumanReadableString(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            var parts = Split(path);
            var devicePart = parts[0].Trim('<', '>');
            if (parts.Length < 2) return devicePart;
            var t = InputState.FindLayout(devicePart) ?? InputSystem.GetDevice(devicePart)?.GetType();
            var names = new List<string>();
            InputControl c = t != null ? InputState.Sample(t) : null;
            foreach (var part in parts.Skip(1))
            {
                c = c?.FindChild(part);
                names.Add(c?.displayName ?? part);
            }
            return string.Join("/", names);
        }
    }
}
