/*
 * Moves a Unity UI Slider by directional input while this widget is hovered and active, and plays
 * the select sound only when the value actually changes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 設定画面のスライダーの処理。
/// ボタン操作でのみスライドする。
/// </summary>
public class KuiSlider : OnPressCaller
{
    [EnumString(typeof(SeList))]
    public string mSelectSe;

    [SerializeField, Child("Slider", true)]
    private Slider mSlider;

    private bool mIsHover;

    public override void OnHover(bool hover)
    {
        base.OnHover(hover);
        mIsHover = hover;
    }

    public Slider GetSlider()
    {
        return mSlider;
    }

    void Update()
    {
        if (mIsHover == false || gameObject.activeInHierarchy == false)
        {
            return;
        }

        Veci2 mv = MyInput.gi().GetIntMove();
        if (mv.x != 0)
        {
            var beforeVal = mSlider.value;
            // The Slider clamps to its range, so at the maximum a +1 step leaves the value equal
            // and the sound is skipped.
            mSlider.value += mv.x;
            if(beforeVal != mSlider.value)
            {
                AudioManager.gi().TryPlay2dSe(mSelectSe);
            }
        }
    }
}
