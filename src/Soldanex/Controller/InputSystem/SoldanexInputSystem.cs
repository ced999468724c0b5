/*
 * Wraps one generated input action collection and adds map-by-name lookup, binding overrides keyed
 * by binding id, and events for rebinding and device activity. Instances come only from Create,
 * and then Initialize must run before Enable or any map lookup, because Initialize fills the
 * name-to-map dictionary that those methods read. Enable subscribes to every action's performed
 * callback to track the last device used, and to global device changes; Disable undoes both.
 * Rebind, ApplyRebindingList and RebindWithExchange all end in RebindInternal, which writes an
 * override path. The static helpers parse "<Device>/control" and "Action/Composite/Part" strings
 * and turn bindings into controls or display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using Soldanex.Controller.InputSystem;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Events;

namespace Soldanex.Controller.InputSystem
{
	public class SoldanexInputSystem : IDisposable
	{
		public IInputActionCollection Controls { get; protected set; }
		public bool IsEnabled { get; protected set; }
		/// <summary>
		/// Changes only in OnAnyControlPerformed, and stays null until some action performs after
		/// Enable.
		/// </summary>
		public InputDevice LastPerformedDevice => mLastPerformedDevice;
		public readonly SoldanexInputSystemDeviceChangedEvent OnDeviceChanged = new();
		public readonly SoldanexInputSystemLastDeviceChangedEvent OnLastDeviceChanged = new();
		public readonly SoldanexInputSystemRebindedEvent OnRebinded = new();
		public readonly SoldanexInputSystemRebindResetEvent OnRebindReset = new();

		private IDisposable mControlsDisposer;
		private InputDevice mLastPerformedDevice;
		/// <summary>
		/// Empty until Initialize runs. Until then Enable subscribes nothing, and GetAction or
		/// GetActions throw KeyNotFoundException.
		/// </summary>
		private Dictionary<string, InputActionMap> mActionMaps;
		/// <summary>
		/// Four reused slots for keyboard, gamepad, pointer and joystick, allocated on the first
		/// TryGetAnyButtonDown call.
		/// </summary>
		InputDevice[] mDevicesBuffer;

		/// <summary>
		/// The constructor is private, so this is the only way to build an instance. The same
		/// object is kept twice because the IInputActionCollection view has no Dispose; the second
		/// reference lets Dispose release it.
		/// </summary>
		public static SoldanexInputSystem Create<TControl>() where TControl : IInputActionCollection, IDisposable, new()
		{
			var controls = new TControl();
			return new SoldanexInputSystem
			{
				Controls = controls,
				mControlsDisposer = controls
			};
		}

		private SoldanexInputSystem()
		{
			mActionMaps = new Dictionary<string, InputActionMap>();
		}

		/// <summary>
		/// Records each action map once under its name, reached through the actions it contains. A
		/// map with no actions is therefore never registered.
		/// </summary>
		public virtual void Initialize()
		{
			var actionMapNames = new HashSet<string>();
			foreach (var action in Controls)
			{
				if (actionMapNames.Contains(action.actionMap.name)) continue;
				actionMapNames.Add(action.actionMap.name);
				mActionMaps[action.actionMap.name] = action.actionMap;
			}
		}

		public virtual void Enable()
		{
			// The guard keeps repeated calls from adding OnAnyControlPerformed to each action a
			// second time.
			if (IsEnabled) return;

			Controls.Enable();
			foreach (var map in mActionMaps.Values)
			{
				foreach (var action in map.actions)
				{
					action.performed += OnAnyControlPerformed;
				}
			}
			UnityEngine.InputSystem.InputSystem.onDeviceChange += HandleOnDeviceChange;

			IsEnabled = true;
		}

		/// <summary>
		/// Toggles the actions of one map individually, leaving other maps untouched. An unknown
		/// map name throws through GetActions.
		/// </summary>
		public void EnableAllActions(string map)
		{
			foreach (var action in GetActions(map))
			{
				action.Enable();
			}
		}
		public void DisableAllActions(string map)
		{
			foreach (var action in GetActions(map))
			{
				action.Disable();
			}
		}

		/// <summary>
		/// Unsubscribes in the reverse order of Enable. The null-conditional call tolerates
		/// Controls having been cleared by Dispose.
		/// </summary>
		public virtual void Disable()
		{
			if (!IsEnabled) return;

			UnityEngine.InputSystem.InputSystem.onDeviceChange -= HandleOnDeviceChange;
			foreach (var map in mActionMaps.Values)
			{
				foreach (var action in map.actions)
				{
					action.performed -= OnAnyControlPerformed;
				}
			}
			Controls?.Disable();

			IsEnabled = false;
		}

		/// <summary>
		/// Disable runs first so that the handlers are detached before the collection is disposed.
		/// Clearing the four events drops every external listener.
		/// </summary>
		public virtual void Dispose()
		{
			Disable();
			mControlsDisposer.Dispose();
			Controls = null;

			OnDeviceChanged.RemoveAllListeners();
			OnLastDeviceChanged.RemoveAllListeners();
			OnRebinded.RemoveAllListeners();
			OnRebindReset.RemoveAllListeners();
		}

		/// <summary>
		/// Splits "Action/Composite/Part" into the action name and the composite path after it. With
		/// "Move/Up" this gives ("Move", ["Up"]); with no slash the composite path is empty.
		/// </summary>
		public static (string Action, string[] CompositePath) ParseActionPath(string actionPath)
		{
			var split = actionPath.Split('/');
			var actionName = split[0];
			if (split.Length == 1) return (actionName, new string[0]);
			return (actionName, split.Skip(1).ToArray());
		}

		/// <summary>
		/// ("Keyboard", "space") gives "&lt;Keyboard&gt;/space", the form that ParseBindingPath
		/// splits back apart.
		/// </summary>
		public static string NewBindingPath(string device, string control)
		{
			return $"<{device}>/{control}";
		}

		/// <summary>
		/// Trims the path, drops one leading slash and splits at the first remaining slash.
		/// "&lt;Gamepad&gt;/leftStick/x" gives ("Gamepad", "leftStick/x"). An empty string throws
		/// IndexOutOfRangeException, and a path with no slash throws from Substring.
		/// </summary>
		public static (string Device, string Control) ParseBindingPath(string bindingPath)
		{
			bindingPath = bindingPath.Trim();
			if (bindingPath[0] == '/') bindingPath = bindingPath.Substring(1);

			var firstSlashIndex = bindingPath.IndexOf('/');
			var device = bindingPath.Substring(0, firstSlashIndex);
			// Angle brackets are removed only when both are present.
			if (device[0] == '<' && device[^1] == '>') device = device.Substring(1, device.Length - 2);
			var control = bindingPath.Substring(firstSlashIndex + 1);

			return (device, control);
		}

		/// <summary>
		/// リバインディングリストを更新する
		/// </summary>
		public static void UpdateRebindingList<T>(IList<T> rebindings, T newRebinding) where T : IInputSystemConfig<T>
		{
			// Scans from the end and acts on the last entry with the same Id. A blank BindingPath
			// removes that entry, and any other path replaces it with newRebinding.DeepCopy().
			// When no entry matches, DeepCopy() is appended only if the path is not blank.
			for (var i = rebindings.Count - 1; i >= 0; i--)
			{
				if (rebindings[i].Id != newRebinding.Id) continue;
				if (string.IsNullOrWhiteSpace(newRebinding.BindingPath))
				{
					// パスがnullもしくは空なら要素を削除する
					rebindings.RemoveAt(i);
					return;
				}
				rebindings[i] = newRebinding.DeepCopy();
				return;
			}

			if (!string.IsNullOrWhiteSpace(newRebinding.BindingPath))
			{
				rebindings.Add(newRebinding.DeepCopy());
			}
		}

		/// <summary>
		/// Resolves a binding's effective path to a control on a live device by comparing each
		/// control's name with the control part of the path. Keyboard and Gamepad paths look only
		/// at the current device of that kind; any other device string goes through
		/// InputSystem.GetDevice. A missing device or control returns null and logs an error,
		/// except an unmatched keyboard key, which returns null silently.
		/// </summary>
		public static InputControl GetEmbodiedControl(InputBinding binding)
		{
			var (device, control) = ParseBindingPath(binding.effectivePath);

			switch (device)
			{
				case "Keyboard":
					if (Keyboard.current == null)
					{
						UnityEngine.Debug.LogError("Keyboard not found");
						return null;
					}
					foreach (var c in Keyboard.current.allControls)
					{
						if (c.name != control) continue;
						return c;
					}
					return null;

				case "Gamepad":
					if (Gamepad.current == null)
					{
						UnityEngine.Debug.LogError("Gamepad not found");
						return null;
					}
					// Only DualShock, Switch Pro and XInput pads are searched, and both branches
					// search the same way. Any other gamepad is reported as unsupported.
					switch (Gamepad.current)
					{
						case var g when g is UnityEngine.InputSystem.DualShock.DualShockGamepad:
							foreach (var c in Gamepad.current.allControls)
							{
								if (c.name != control) continue;
								return c;
							}
							UnityEngine.Debug.LogError($"Control not found for {Gamepad.current.name}: {control}");
							return null;

						case var g when g is UnityEngine.InputSystem.Switch.SwitchProControllerHID:
						case var g2 when g2 is UnityEngine.InputSystem.XInput.XInputController:
							foreach (var c in Gamepad.current.allControls)
							{
								if (c.name != control) continue;
								return c;
							}
							UnityEngine.Debug.LogError($"Control not found for {Gamepad.current.name}: {control}");
							return null;

						default:
							UnityEngine.Debug.LogError($"Unsupported gamepad: {Gamepad.current.name}");
							return null;
					}

				default:
					var inputDevice = UnityEngine.InputSystem.InputSystem.GetDevice(device);
					if (inputDevice == null)
					{
						UnityEngine.Debug.LogError($"Device not found: {device}");
						return null;
					}
					foreach (var c in inputDevice.allControls)
					{
						if (c.name != control) continue;
						return c;
					}
					UnityEngine.Debug.LogError($"Control not found for {device}: {control}");
					return null;
			}
		}

		/// <summary>
		/// Produces short button text. Keyboard arrow keys become arrow glyphs and DualShock face
		/// buttons become shape symbols. Switch Pro and XInput pads use shortDisplayName.
		/// Everything else, including a null Gamepad.current or an unmatched control, falls back to
		/// ToDisplayString.
		/// </summary>
		public static string EmbodyBindingName(InputBinding binding)
		{
			var (device, control) = ParseBindingPath(binding.effectivePath);

			switch (device)
			{
				case "Keyboard":
					switch (control)
					{
						case "leftArrow": return "←";
						case "rightArrow": return "→";
						case "upArrow": return "↑";
						case "downArrow": return "↓";
						default: return binding.ToDisplayString();
					}

				case "Gamepad":
					switch (Gamepad.current)
					{
						case var g when g is UnityEngine.InputSystem.DualShock.DualShockGamepad:
							foreach (var c in Gamepad.current.allControls)
							{
								if (c.name != control) continue;
								switch (c.shortDisplayName)
								{
									case "Circle": return "○";
									case "Cross": return "✕";
									case "Triangle": return "△";
									case "Square": return "□";
									default: return c.shortDisplayName;
								}
							}
							break;

						case var g when g is UnityEngine.InputSystem.Switch.SwitchProControllerHID:
						case var g2 when g2 is UnityEngine.InputSystem.XInput.XInputController:
							foreach (var c in Gamepad.current.allControls)
							{
								if (c.name != control) continue;
								return c.shortDisplayName;
							}
							break;

						default:
							break;
					}
					return binding.ToDisplayString();

				default:
					return binding.ToDisplayString();
			}
		}

		/// <summary>
		/// With no composite path, returns the binding chosen by group and defaultPath; a blank
		/// defaultPath becomes null so it is not used as a filter. Otherwise the first element
		/// names the composite and each later element names a part. ["WASD", "Up"] walks to the Up
		/// part of the WASD composite. A single element, or any part that doesn't resolve, throws
		/// ArgumentException.
		/// </summary>
		public static InputBinding GetBinding(InputAction action, string[] compositePath = null, string group = null, string defaultPath = null)
		{
			if (string.IsNullOrWhiteSpace(defaultPath)) defaultPath = null;
			if (compositePath == null || compositePath.Length == 0)
			{
				return action.bindings[action.GetBindingIndex(group, defaultPath)];
			}

			if (compositePath.Length == 1)
			{
				throw new ArgumentException("Composite Binding のパスが不適切です: " + string.Join("/", compositePath), nameof(compositePath));
			}

			var syntax = action.ChangeCompositeBinding(compositePath[0]);
			var partBinding = syntax.NextPartBinding(compositePath[1]);
			if (!partBinding.valid) throw new ArgumentException("Composite Binding のパスに対応するバインド設定がありません: " + string.Join("/", compositePath), nameof(compositePath));

			if (compositePath.Length > 2)
			{
				foreach (var c in compositePath.Skip(2))
				{
					partBinding = partBinding.NextPartBinding(c);

					if (!partBinding.valid) throw new ArgumentException("Composite Binding のパスに対応するバインド設定がありません: " + string.Join("/", compositePath), nameof(compositePath));
				}
			}

			return partBinding.binding;
		}

		/// <summary>
		/// "Move/WASD/Up" resolves to action Move with composite path ["WASD", "Up"]. "Move/Up"
		/// yields a one-element composite path, so the static overload throws.
		/// </summary>
		public InputBinding GetBinding(string map, string actionPath, string group, string defaultPath = null)
		{
			var (targetActionName, compositeActionSubPath) = ParseActionPath(actionPath);
			var action = GetAction(map, targetActionName);

			return GetBinding(action, compositeActionSubPath, group, defaultPath);
		}

		/// <summary>
		/// Searches every binding of every map in turn. When the id is not found, it returns a
		/// default InputBinding rather than throwing.
		/// </summary>
		public InputBinding GetBinding(Guid id)
		{
			foreach (var map in mActionMaps.Values)
			{
				foreach (var binding in map.bindings)
				{
					if (binding.id == id) return binding;
				}
			}
			return default;
		}

		/// <summary>
		/// Overrides every binding with this id in every map. RebindInternal raises OnRebinded for
		/// each match, and this method raises it once more, so listeners get it once per match plus
		/// once.
		/// </summary>
		public void Rebind(IInputSystemConfig config)
		{
			if (config == null) throw new ArgumentNullException(nameof(config));

			foreach (var map in mActionMaps.Values)
			{
				for (int i = 0; i < map.bindings.Count; i++)
				{
					if (map.bindings[i].id == config.Id)
					{
						RebindInternal(map, i, config);
					}
				}
			}

			OnRebinded.Invoke(config);
		}

		/// <summary>
		/// ToDictionary throws ArgumentException if two configs share an Id. Unlike Rebind, only
		/// the per-binding events are raised here.
		/// </summary>
		public void ApplyRebindingList<T>(IEnumerable<T> configs) where T : IInputSystemConfig
		{
			var dict = configs.ToDictionary(c => c.Id, c => c);
			foreach (var map in mActionMaps.Values)
			{
				for (int i = 0; i < map.bindings.Count; i++)
				{
					if (dict.TryGetValue(map.bindings[i].id, out var config))
					{
						RebindInternal(map, i, config);
					}
				}
			}
		}

		/// <summary>
		/// The removed overrides are reported as configs whose path is null, so that listeners can
		/// clear stored rebindings.
		/// </summary>
		public void ResetBinding(string map, string action, string group)
		{
			var results = new List<IInputSystemConfig>();
			var mask = InputBinding.MaskByGroup(group);
			var inputAction = GetAction(map, action);
			// ResetBindingsCore is lazy; the overrides are removed only because AddRange
			// enumerates it here.
			results.AddRange(ResetBindingsCore(inputAction, mask));

			OnRebindReset?.Invoke(results);
		}

		public void ResetBindings(string map, IEnumerable<string> actions, string group)
		{
			var results = new List<IInputSystemConfig>();
			foreach (var actionName in actions)
			{
				var mask = InputBinding.MaskByGroup(group);
				var inputAction = GetAction(map, actionName);
				results.AddRange(ResetBindingsCore(inputAction, mask));
			}

			OnRebindReset?.Invoke(results);
		}

		public void ResetBindings(string map, string group)
		{
			var results = new List<IInputSystemConfig>();
			var mask = InputBinding.MaskByGroup(group);
			// Covers every action in the map; an unknown map name throws KeyNotFoundException.
			foreach (var action in mActionMaps[map])
			{
				results.AddRange(ResetBindingsCore(action, mask));
			}

			OnRebindReset?.Invoke(results);
		}

		/// <summary>
		/// Swaps instead of duplicating. Suppose the target is bound to z and the new path is x:
		/// each other non-composite binding in the map that matches the group mask and is at x gets
		/// z, and then the target gets x. Order matters, because GetBinding(targetId) must be read
		/// before the target itself is rebound. exchangablePaths filters by action name.
		/// </summary>
		public void RebindWithExchange(string map, Guid targetId, string path, string? group = null, ISet<string> exchangablePaths = null)
		{
			// target を a に変更するとき、
			// a と設定されているアクションをすべてターゲットと交換する

			var mask = InputBinding.MaskByGroup(group);
			foreach (var action in GetActions(map))
			{
				if (exchangablePaths != null && !exchangablePaths.Contains(action.name)) continue;

				var bindings = action.bindings.Where(b => !b.isComposite && b.id != targetId && mask.Matches(b));
				foreach (var binding in bindings)
				{
					if (binding.effectivePath != path) continue;
					Rebind(new InputSystemConfig(binding.id, GetBinding(targetId).effectivePath));
				}
			}

			Rebind(new InputSystemConfig(targetId, path));
		}

		/// <summary>
		/// The mask by id limits the operation to the target binding, and OnApplyBinding sends the
		/// result through RebindWithExchange rather than applying it directly. Each usable path
		/// adds another match requirement. The method checks once per frame until the operation
		/// completes or is canceled, and returns true only on completion. Escape is used as the
		/// cancel key when none is given.
		/// </summary>
		public async UniTask<bool> InteractiveRebindAsync(string map, InputAction action, Guid targetId, InputControl cancelControl = null, IEnumerable<string> usablePaths = null, string replacableGroup = null, ISet<string> replacableActionpaths = null)
		{
			if (cancelControl == null) cancelControl = Keyboard.current.escapeKey;
			if (usablePaths == null) usablePaths = new string[0];

			var op = action.PerformInteractiveRebinding()
				.WithBindingMask(new InputBinding { id = targetId })
				.WithCancelingThrough(cancelControl)
				.OnApplyBinding((_, path) => RebindWithExchange(map, targetId, path, replacableGroup, replacableActionpaths));

			foreach (var path in usablePaths)
			{
				op = op.WithControlsHavingToMatchPath(path);
			}

			op.Start();

			await UniTask.WaitUntil(() => op.completed || op.canceled);
			op.Dispose();
			return op.completed;
		}

		/// <summary>
		/// Writes only an override path on the binding at this index, so the original path stays
		/// available for ResetBindingsCore to restore.
		/// </summary>
		private void RebindInternal<T>(InputActionMap map, int index, T config) where T : IInputSystemConfig
		{
			map.ApplyBindingOverride(index, new InputBinding
			{
				overridePath = config.BindingPath
			});

			OnRebinded?.Invoke(config);
		}

		/// <summary>
		/// This is an iterator, so no override is removed until a caller enumerates the result.
		/// </summary>
		private static IEnumerable<IInputSystemConfig> ResetBindingsCore(InputAction action, InputBinding mask)
		{
			for (int i = 0; i < action.bindings.Count; i++)
			{
				if (mask.Matches(action.bindings[i]))
				{
					action.RemoveBindingOverride(i);
					yield return new InputSystemConfig(action.bindings[i].id, null);
				}
			}
		}

		public InputAction GetAction(string map, string action)
		{
			// Throws KeyNotFoundException for an unknown map. FindAction returns null for an
			// unknown action name, and that null then fails in the Get* helpers below.
			return mActionMaps[map].FindAction(action);
		}
		public IEnumerable<InputAction> GetActions(string map)
		{
			return mActionMaps[map];
		}
		public TValue GetInput<TValue>(string map, string action) where TValue : struct
		{
			return GetAction(map, action).ReadValue<TValue>();
		}
		/// <summary>
		/// Uses WasPerformedThisFrame, so the result depends on the action's interactions rather
		/// than on a raw press.
		/// </summary>
		public bool GetButtonDown(string map, string action)
		{
			return GetAction(map, action).WasPerformedThisFrame();
		}
		public bool GetButtonHold(string map, string action)
		{
			return GetAction(map, action).IsPressed();
		}
		public bool GetButtonUp(string map, string action)
		{
			return GetAction(map, action).WasReleasedThisFrame();
		}

		public UnityEngine.InputSystem.Controls.ButtonControl GetAnyButtonDown()
		{
			if (TryGetAnyButtonDown(out var result)) return result;
			return null;
		}
		public UnityEngine.InputSystem.Controls.ButtonControl GetAnyButtonDown(UnityEngine.InputSystem.InputDevice device)
		{
			if (TryGetAnyButtonDown(device, out var result)) return result;
			return null;
		}

		/// <summary>
		/// Checks the current keyboard, gamepad, pointer and joystick in that order and returns the
		/// first button pressed this frame. Device kinds that have no current device are null and
		/// are skipped by the overload.
		/// </summary>
		public bool TryGetAnyButtonDown(out UnityEngine.InputSystem.Controls.ButtonControl result)
		{
			if (mDevicesBuffer == null) mDevicesBuffer = new InputDevice[4];
			mDevicesBuffer[0] = Keyboard.current;
			mDevicesBuffer[1] = Gamepad.current;
			mDevicesBuffer[2] = Pointer.current;
			mDevicesBuffer[3] = UnityEngine.InputSystem.Joystick.current;
			foreach (var device in mDevicesBuffer)
			{
				if (TryGetAnyButtonDown(device, out result)) return true;
			}

			result = null;
			return false;
		}

		public bool TryGetAnyButtonDown(InputDevice device, out UnityEngine.InputSystem.Controls.ButtonControl result)
		{
			if (device == null)
			{
				result = null;
				return false;
			}

			foreach (var control in device.allControls)
			{
				// Keyboard と Pointer の特殊文字を除外する
				if (control == Keyboard.current?.anyKey) continue;
				if (control == Pointer.current?.press) continue;
				// The first button in allControls order that went down this frame wins.
				if (control is UnityEngine.InputSystem.Controls.ButtonControl b && b.wasPressedThisFrame)
				{
					result = b;
					return true;
				}
			}
			result = null;
			return false;
		}

		/// <summary>
		/// Compares by reference, so OnLastDeviceChanged fires only when input switches to a
		/// different device, not on every performed action.
		/// </summary>
		private void OnAnyControlPerformed(InputAction.CallbackContext context)
		{
			var controlDevice = context.control.device;
			if (!ReferenceEquals(mLastPerformedDevice, controlDevice))
			{
				mLastPerformedDevice = controlDevice;
				OnLastDeviceChanged?.Invoke(controlDevice);
			}
		}
		private void HandleOnDeviceChange(InputDevice device, InputDeviceChange change)
		{
			OnDeviceChanged?.Invoke(device, change);
		}
	}
}
