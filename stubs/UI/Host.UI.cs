// Stand-in for the Unity EventSystem's pointer routing: host helpers (example/tests) that send pointer events to the
// handlers on one GameObject, as the EventSystem would for a pointer over it. No raycasting is done.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class Host
    {
        static PointerEventData MakePointer(Vector2 position, Camera camera)
            => new PointerEventData { position = position, pressEventCamera = camera };

        /// <summary>Press over target: IPointerDownHandler.OnPointerDown. True if any handler got it.</summary>
        public static bool PointerDown(GameObject target, Vector2 position = default, Camera camera = null)
            => ExecuteEvents.Execute(target, MakePointer(position, camera), ExecuteEvents.pointerDownHandler);

        /// <summary>Release: IPointerUpHandler.OnPointerUp.</summary>
        public static bool PointerUp(GameObject target, Vector2 position = default, Camera camera = null)
            => ExecuteEvents.Execute(target, MakePointer(position, camera), ExecuteEvents.pointerUpHandler);

        /// <summary>Pointer moved while pressed: IDragHandler.OnDrag.</summary>
        public static bool PointerDrag(GameObject target, Vector2 position, Camera camera = null)
            => ExecuteEvents.Execute(target, MakePointer(position, camera), ExecuteEvents.dragHandler);
    }
}
