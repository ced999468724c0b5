// Stand-in for the Input System EnhancedTouch API (EnhancedTouchSupport, Touch.activeTouches) and TouchPhase: the current Touchscreen stand-in's touches.
using System;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static partial class EnhancedTouchSupport
    {
        public static bool enabled { get; internal set; }
        public static void Enable() { enabled = true; }
    }

    public partial struct Touch
    {
        public int touchId { get; internal set; }
        public TouchPhase phase { get; internal set; }
        public Vector2 screenPosition { get; internal set; }
        public Vector2 startScreenPosition { get; internal set; }
        public Vector2 delta { get; internal set; }

        /// <summary>Touches of this frame, ones that ended this frame included.</summary>
        public static ReadOnlyArray<Touch> activeTouches
        {
            get
            {
                if (!EnhancedTouchSupport.enabled) throw new InvalidOperationException("EnhancedTouch API is not enabled; call EnhancedTouchSupport.Enable()");
                return new ReadOnlyArray<Touch>(Touchscreen.current?.mTouches.ToArray() ?? new Touch[0]);
            }
        }
    }
}
