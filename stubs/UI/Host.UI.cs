// Stand-in for the Unity EventSystem's pointer routing: host helpers (example/tests) that send pointer events to the
// handlers on one GameObject, as the EventSystem would for a pointer over it. No raycasting is done.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class Host
    {
        static Vector2 sPressPosition;
        static Vector2 sLastPointerPosition;

        static PointerEventData MakePointer(Vector2 position, Camera camera, int pointerId)
        {
            var d = new PointerEventData
            {
                position = position,
                delta = position - sLastPointerPosition,
                pressPosition = sPressPosition,
                pointerId = pointerId,
                pressEventCamera = camera,
                enterEventCamera = camera,
            };
            sLastPointerPosition = position;
            return d;
        }

        /// <summary>Press over target: IPointerDownHandler.OnPointerDown. True if any handler got it.</summary>
        public static bool PointerDown(GameObject target, Vector2 position = default, Camera camera = null, int pointerId = -1)
        {
            sPressPosition = position;
            sLastPointerPosition = position;
            return ExecuteEvents.Execute(target, MakePointer(position, camera, pointerId), ExecuteEvents.pointerDownHandler);
        }

        /// <summary>Release: IPointerUpHandler.OnPointerUp.</summary>
        public static bool PointerUp(GameObject target, Vector2 position = default, Camera camera = null, int pointerId = -1)
            => ExecuteEvents.Execute(target, MakePointer(position, camera, pointerId), ExecuteEvents.pointerUpHandler);

        /// <summary>Click (press and release over the same object): IPointerClickHandler.OnPointerClick.</summary>
        public static bool PointerClick(GameObject target, Vector2 position = default, Camera camera = null, int pointerId = -1)
            => ExecuteEvents.Execute(target, MakePointer(position, camera, pointerId), ExecuteEvents.pointerClickHandler);

        /// <summary>Pointer enters target: IPointerEnterHandler.OnPointerEnter.</summary>
        public static bool PointerEnter(GameObject target, Vector2 position = default, Camera camera = null, int pointerId = -1)
            => ExecuteEvents.Execute(target, MakePointer(position, camera, pointerId), ExecuteEvents.pointerEnterHandler);

        /// <summary>Pointer leaves target: IPointerExitHandler.OnPointerExit.</summary>
        public static bool PointerExit(GameObject target, Vector2 position = default, Camera camera = null, int pointerId = -1)
            => ExecuteEvents.Execute(target, MakePointer(position, camera, pointerId), ExecuteEvents.pointerExitHandler);

        /// <summary>Pointer moved while pressed: IDragHandler.OnDrag (delta from the previous pointer event).</summary>
        public static bool PointerDrag(GameObject target, Vector2 position, Camera camera = null, int pointerId = -1)
        {
            var d = MakePointer(position, camera, pointerId);
            d.dragging = true;
            return ExecuteEvents.Execute(target, d, ExecuteEvents.dragHandler);
        }
    }
}
