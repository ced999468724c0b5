using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// On-screen stick read by MyInput (ApplyVirtualStick). A pointer pressed and dragged on it moves
/// the handle inside the background circle; Horizontal and Vertical give the handle's offset from
/// the background's center as -1..1 (radius 1), filtered by the axis option and the dead zone.
/// Fixed keeps the background in place; Floating shows it where the press starts; Dynamic also
/// drags it along when the pointer goes past its edge.
/// </summary>
public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public float Horizontal => mInput.x;
    public float Vertical => mInput.y;

    [SerializeField] float mHandleRange = 1.0f;
    [SerializeField] float mDeadZone = 0.0f;
    [SerializeField] AxisOptions mAxisOptions = AxisOptions.Both;
    [SerializeField] JoystickType mJoystickType = JoystickType.Fixed;
    [SerializeField] RectTransform mBackground;
    [SerializeField] RectTransform mHandle;

    Vector2 mInput = Vector2.zero;

    void Start()
    {
        if (mJoystickType != JoystickType.Fixed)
        {
            mBackground.gameObject.SetActive(false);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (mJoystickType != JoystickType.Fixed)
        {
            // Centers the background on the press point.
            Vector2 local;
            var parent = (RectTransform)mBackground.parent;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, eventData.position, eventData.pressEventCamera, out local))
            {
                mBackground.localPosition = new Vector3(local.x, local.y, 0) - (Vector3)CalcCenterOffset();
            }
            mBackground.gameObject.SetActive(true);
        }
        OnDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 local;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(mBackground, eventData.position, eventData.pressEventCamera, out local))
        {
            return;
        }
        var radius = mBackground.rect.size * 0.5f;
        if (radius.x <= 0 || radius.y <= 0)
        {
            return;
        }
        local -= CalcCenterOffset();
        var input = new Vector2(local.x / radius.x, local.y / radius.y);
        if (mAxisOptions == AxisOptions.Horizontal)
        {
            input.y = 0;
        }
        else if (mAxisOptions == AxisOptions.Vertical)
        {
            input.x = 0;
        }

        float magnitude = input.magnitude;
        if (magnitude > 1.0f)
        {
            var dir = input / magnitude;
            if (mJoystickType == JoystickType.Dynamic)
            {
                // The background follows so the pointer stays on its edge.
                var shift = new Vector3(dir.x * radius.x, dir.y * radius.y, 0) * (magnitude - 1.0f);
                mBackground.localPosition += mBackground.localRotation * Vector3.Scale(shift, mBackground.localScale);
            }
            input = dir;
        }
        else if (magnitude < mDeadZone)
        {
            input = Vector2.zero;
        }

        mInput = input;
        mHandle.localPosition = new Vector3(CalcCenterOffset().x + input.x * radius.x * mHandleRange, CalcCenterOffset().y + input.y * radius.y * mHandleRange, 0);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        mInput = Vector2.zero;
        mHandle.localPosition = (Vector3)CalcCenterOffset();
        if (mJoystickType != JoystickType.Fixed)
        {
            mBackground.gameObject.SetActive(false);
        }
    }

    /// <summary>The background's center relative to its pivot, in its local space.</summary>
    Vector2 CalcCenterOffset()
    {
        var size = mBackground.rect.size;
        return new Vector2((0.5f - mBackground.pivot.x) * size.x, (0.5f - mBackground.pivot.y) * size.y);
    }
}
