/*
 * Each frame, picks the input style from the latest input: pointing when the mouse moves with a
 * mouse present or any touch exists, otherwise keypad on Submit or Cancel or a raw axis beyond
 * 0.5. Pointing wins when both happen in one frame, and the style is left unchanged when neither
 * does.
 */
using UnityEngine;

public class InputStyleAutoSwitcher : MonoBehaviour
{
    public void Update()
    {
        var x = SingletonBehaviourCreateDontDestroy<MyInput>.gi().GetHorizontalRaw();
        var y = SingletonBehaviourCreateDontDestroy<MyInput>.gi().GetVerticalRaw();

        if ((SingletonBehaviourCreateDontDestroy<MyInput>.gi().IsMouseMove() &&
            Input.mousePresent) ||
            Input.touchCount > 0)
        {
            SingletonBehaviourCreateDontDestroy<MyInput>.gi().SetInputStylePointing();
        }
        else if (
            SingletonBehaviourCreateDontDestroy<MyInput>.gi().GetButtonDown("Submit") ||
            SingletonBehaviourCreateDontDestroy<MyInput>.gi().GetButtonDown("Cancel") ||
            Mathf.Abs(x) > 0.5f ||
            Mathf.Abs(y) > 0.5f)
        {
            SingletonBehaviourCreateDontDestroy<MyInput>.gi().SetInputStyleKeyPad();
        }
    }
}
