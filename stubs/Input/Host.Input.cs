// Stand-in host API for input: press keys/buttons, move the pointer, touch; queued and applied at the start of the next Host.Step.
using System;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static partial class Host
    {
        public static void PressKey(Key key) => SetKey(key, 1f);
        public static void ReleaseKey(Key key) => SetKey(key, 0f);

        static void SetKey(Key key, float value)
        {
            var k = Keyboard.current ?? InputSystem.InputSystem.AddDevice<Keyboard>();
            InputState.Enqueue(() => k.Set(k[key], value));
        }

        /// <summary>Presses the button a path names on the present devices, e.g. "&lt;Gamepad&gt;/buttonSouth".</summary>
        public static void PressControl(string path)
        {
            var list = InputState.Resolve(path);
            if (list.Count == 0 || !(list[0] is ButtonControl button)) throw new ArgumentException($"No button control at '{path}'", nameof(path));
            InputState.Enqueue(() => button.device.Set(button, 1f));
        }

        /// <summary>0 left, 1 right, 2 middle.</summary>
        public static void PressMouseButton(int button = 0) => SetMouseButton(button, 1f);
        public static void ReleaseMouseButton(int button = 0) => SetMouseButton(button, 0f);

        static void SetMouseButton(int button, float value)
        {
            var m = Mouse.current ?? InputSystem.InputSystem.AddDevice<Mouse>();
            var b = button == 0 ? m.leftButton : button == 1 ? m.rightButton : m.middleButton;
            InputState.Enqueue(() => m.Set(b, value));
        }

        /// <summary>Moves the mouse to a screen position (pixels).</summary>
        public static void MoveMouse(Vector2 position)
        {
            var m = Mouse.current ?? InputSystem.InputSystem.AddDevice<Mouse>();
            InputState.Enqueue(() =>
            {
                m.position.SetValue(position);
                m.MakeCurrent();
            });
        }

        /// <summary>Scrolls the mouse wheel for the next frame (scroll reads zero again the frame after).</summary>
        public static void ScrollMouse(Vector2 delta)
        {
            var m = Mouse.current ?? InputSystem.InputSystem.AddDevice<Mouse>();
            InputState.Enqueue(() =>
            {
                m.scroll.SetValue(m.scroll.ReadValue() + delta);
                m.MakeCurrent();
            });
        }

        /// <summary>Connects a device (InputSystem.onDeviceChange hears Added); it becomes current.</summary>
        public static T AddInputDevice<T>() where T : InputDevice, new()
        {
            InputState.EnsureDevices();
            return InputSystem.InputSystem.AddDevice<T>();
        }

        /// <summary>Disconnects a device (onDeviceChange hears Removed).</summary>
        public static void RemoveInputDevice(InputDevice device) => InputSystem.InputSystem.RemoveDevice(device);

        /// <summary>Begins touch <paramref name="id"/> at a screen position (adds a Touchscreen if none is present).</summary>
        public static void TouchBegin(int id, Vector2 position) => ApplyTouchEvent(id, position, InputSystem.TouchPhase.Began);
        public static void TouchMove(int id, Vector2 position) => ApplyTouchEvent(id, position, InputSystem.TouchPhase.Moved);
        public static void TouchEnd(int id) => ApplyTouchEvent(id, default, InputSystem.TouchPhase.Ended);

        static void ApplyTouchEvent(int id, Vector2 position, InputSystem.TouchPhase phase)
        {
            var t = Touchscreen.current ?? AddInputDevice<Touchscreen>();
            InputState.Enqueue(() => t.ApplyTouch(id, position, phase));
        }
    }
}
