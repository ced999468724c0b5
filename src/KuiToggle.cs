/*
 * Keeps an on/off state shown by a check mark, flipped on press with a sound and a change event,
 * or set silently through ResetIsOn.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class KuiToggle : OnPressCaller
{
    public bool IsOn => mIsOn;

    [SerializeField, Child("CheckMark", true)]
    private Image mCheckMark;

    public UnityEvent mOnValueChanged;

    [EnumString(typeof(SeList))]
    public string mToggleSe = "Non";

    private bool mIsOn;

    public override void OnPress(bool isPressed)
    {
        base.OnPress(isPressed);
        // Only the press-down edge flips the state; the release call does nothing here.
        if (isPressed)
        {
            Toggle();
        }
    }

    public void ResetIsOn(bool is_on)
    {
        mIsOn = is_on;
        ResetView();
    }

    private void ResetView()
    {
        mCheckMark.gameObject.SetActive(mIsOn);
    }

    private void Toggle()
    {
        mIsOn = !mIsOn;
        AudioManager.gi().Play2dSe(mToggleSe);

        // Listeners run after mIsOn flips but before the check mark updates, so IsOn already
        // reports the new state.
        mOnValueChanged.Invoke();

        ResetView();
    }
}
