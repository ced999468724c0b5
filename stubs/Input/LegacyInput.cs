// Stand-in for the legacy UnityEngine.Input class with Touch, TouchPhase and KeyCode (Unity engine): reads the Input System stand-in's Mouse and Touchscreen.
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    /// <summary>
    /// Only None and Mouse0 are defined here (Mouse0 keeps Unity's value 323), while Unity's
    /// KeyCode has a member for every key and mouse button.
    /// </summary>
    public enum KeyCode { None = 0, Mouse0 = 323 }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static partial class Input
    {
        public static bool mousePresent => Mouse.current != null;
        public static bool touchSupported => Touchscreen.current != null;

        public static Vector3 mousePosition
        {
            get
            {
                var p = Mouse.current?.position.ReadValue() ?? Vector2.zero;
                return new Vector3(p.x, p.y, 0f);
            }
        }

        public static int touchCount => Touchscreen.current?.mTouches.Count ?? 0;

        public static Touch[] touches => Touchscreen.current?.mTouches.Select(ToLegacy).ToArray() ?? new Touch[0];

        public static Touch GetTouch(int index) => ToLegacy(Touchscreen.current.mTouches[index]);

        static Touch ToLegacy(InputSystem.EnhancedTouch.Touch t) => new Touch
        {
            fingerId = t.touchId,
            position = t.screenPosition,
            rawPosition = t.screenPosition,
            deltaPosition = t.delta,
            phase = t.phase switch
            {
                InputSystem.TouchPhase.Began => TouchPhase.Began,
                InputSystem.TouchPhase.Moved => TouchPhase.Moved,
                InputSystem.TouchPhase.Ended => TouchPhase.Ended,
                InputSystem.TouchPhase.Canceled => TouchPhase.Canceled,
                _ => TouchPhase.Stationary,
            },
        };

        static InputSystem.Controls.ButtonControl MouseButton(int button) =>
            button == 0 ? Mouse.current?.leftButton : button == 1 ? Mouse.current?.rightButton : Mouse.current?.middleButton;

        public static bool GetMouseButtonDown(int button) => MouseButton(button)?.wasPressedThisFrame ?? false;
    }
}
