/*
 * Shows one item of mItems at a time by shifting the holder so the chosen item lines up with its
 * origin, and hides the left or right arrow at either end. The arrow handlers, or horizontal input
 * while hovered and active, ask TryChangeSelectIndex for a new index. That method refuses
 * out-of-range or unchanged indices, then plays the select sound, tweens the holder along x in
 * 0.1, updates the arrows and raises mOnValueChanged. ResetIdx and hover changes snap the view
 * instead, with no sound or event.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class KuiArrowSelector : OnPressCaller
{
    public int Index => mSelectIdx;

    [SerializeField, Child("ItemHolder/Locater", true)]
    private RectTransform mLocater;
    [SerializeField, Child("ArrowLeft", true)]
    private KuiComponent mArrowLeft;
    [SerializeField, Child("ArrowRight", true)]
    private KuiComponent mArrowRight;
    [SerializeField, IdxChilds("ItemHolder/Locater/Item{0}", -1, true, 0)]
    private RectTransform[] mItems;

    public UnityEvent mOnValueChanged;
    [EnumString(typeof(SeList))]
    public string mSelectSe;

    private bool mIsHover;
    private int mSelectIdx;

    private Vector3 mCachedLeftArrowScale;
    private Vector3 mCachedRightArrowScale;

    public override void Awake()
    {
        base.Awake();

        mArrowLeft.Init();
        mArrowRight.Init();

        mCachedLeftArrowScale = mArrowLeft.transform.localScale;
        mCachedRightArrowScale = mArrowRight.transform.localScale;
    }

    /// <summary>
    /// Expects an index from 0 to mItems.Length - 1; unlike TryChangeSelectIndex it does no range
    /// check.
    /// </summary>
    public void ResetIdx(int select_idx)
    {
        mSelectIdx = select_idx;
        ResetView();
    }

    private void ResetView()
    {
        mLocater.localPosition = -mItems[mSelectIdx].localPosition;

        // With a single item both tests fail, so both arrows hide.
        bool show_left_arrow = mSelectIdx != 0;
        bool show_right_arrow = mSelectIdx != mItems.Length - 1;

        mArrowLeft.ShowOrHide(show_left_arrow);
        mArrowRight.ShowOrHide(show_right_arrow);
    }

    public override void OnHover(bool hover)
    {
        base.OnHover(hover);
        mIsHover = hover;

        ResetView();
    }

    public void OnLeftButtonClicked()
    {
        TryChangeSelectIndex(mSelectIdx - 1);
    }

    public void OnRightButtonClicked()
    {
        TryChangeSelectIndex(mSelectIdx + 1);
    }

    void Update()
    {
        if(mIsHover == false || gameObject.activeInHierarchy == false)
        {
            return;
        }

        Veci2 mv = MyInput.gi().GetIntMove();
        if(mv.x != 0)
        {
            // For example, at index 2 a left input (mv.x = -1) asks for index 1, while a step past
            // either end is refused.
            TryChangeSelectIndex(mSelectIdx + mv.x);
        }
    }

    bool TryChangeSelectIndex(int nextIndex)
    {
        if(nextIndex < 0 || nextIndex >= mItems.Length)
        {
            return false;
        }

        if(nextIndex == mSelectIdx)
        {
            return false;
        }

        mSelectIdx = nextIndex;
        AudioManager.gi().TryPlay2dSe(mSelectSe);
        
        mLocater.DOLocalMoveX(-mItems[mSelectIdx].localPosition.x, 0.1f);
        mArrowLeft.ShowOrHide(mSelectIdx != 0);
        mArrowRight.ShowOrHide(mSelectIdx != mItems.Length - 1);

        mOnValueChanged.Invoke();

        return true;
    }
}
