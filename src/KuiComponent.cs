/*
 * Shows and hides a UI element by easing it between a saved shown pose (local position, scale and
 * alpha) and a hidden pose derived from relative offsets, or by playing Animator states named Show
 * and Hide when the anim flags are set. Init captures the shown pose and the ease times, and Start
 * either shows the element or snaps it to hidden. Show and Hide act only when visibility changes
 * and run ShowCore or HideCore without awaiting them. The Ts, Cr and Ie variants then wait until
 * IsEasing turns false, and subclasses react through OnShow and OnHide.
 */
using System;
using UnityEngine;
using UniRx.Async;
using System.Collections;
using System.Threading;
using System.Collections.Generic;

public class KuiComponent : CacheBehaviour
{
  /// <summary>
  /// These hold the shown pose, which SaveShowPose captures from the transform and alpha widget.
  /// </summary>
  private Vector3 mTruePosition = Vector3.zero;
  private Vector3 mTrueScale = Vector3.one;
  private float mTrueAlpha = 1;

  // show/hide時の位置に対してのhiddenの位置。
  public Vector3 mRelativeHiddenPosition = new Vector3(0, 0, 0);
  // show/hide時のスケールに対してのhiddenのスケール。
  public Vector3 mRelativeHiddenScale = new Vector3(1, 1, 1);
  /// <summary>
  /// Alpha in the hidden state; ResetHideNow writes it only when it is below 0.99, and then needs
  /// an alpha widget.
  /// </summary>
  public float mHiddenAlpha = 1;

  // easeの時間
  public float mEaseTime = 0.08f;
  // hide時のみeaseを別で設定したくなるときの値
  public float mEaseTimeOutOverride = -1;
  // Start時にShowする
  public bool mFirstVisible = true;

  // Awakeで初期化
  public bool mIsAutoInit = true;

  /// <summary>
  /// Hidden pose derived in SaveShowPose. For example, a true position of (0,100,0) plus a relative
  /// offset of (0,-50,0) gives (0,50,0), and a true scale of (2,2,1) scaled by (0.5,0.5,1) gives
  /// (1,1,1).
  /// </summary>
  private Vector3 mHiddenPosition = Vector3.zero;
  private Vector3 mHiddenScale = Vector3.one;
  /// <summary>
  /// These are the durations actually used by ShowCore and HideCore; the Reset and Set methods fill
  /// them in.
  /// </summary>
  private float mEaseTimeIn = 0.08f;
  private float mEaseTimeOut = 0.08f;
  [HideInInspector]
  public AnimationClip mEaseAnimIn;
  [HideInInspector]
  public AnimationClip mEaseAnimOut;
  [SerializeField]
  protected Animator mAnim;
  [SerializeField]
  private bool mIsShowByAnim;
  [SerializeField]
  private bool mIsHideByAnim;
  [SerializeField]
  private string mShowClipName;
  [SerializeField]
  private string mHideClipName;
  /// <summary>
  /// Animator speed for the Show and Hide states; a value of 1 plays the clip at its own length.
  /// </summary>
  private float mShowAnimSpeed = 1;
  private float mHideAnimSpeed = 1;

  /// <summary>
  /// Set in SaveShowPose; TweenAlpha leaves alone any channel whose hidden value equals its shown
  /// value.
  /// </summary>
  private bool mIsEaseAlpha = false;
  private bool mIsEasePosition = false;
  private bool mIsEaseScale = false;

  /// <summary>
  /// TimeManager time at which the current ease ends; IsEasing compares against it when no animator
  /// state applies.
  /// </summary>
  private float mEaseEndTime;
  protected bool mIsVisible = false;

  private KuiAlphaWidget mAlphaWidget = null;

  /// <summary>
  /// Replaced on every TweenAlpha call; cancelling it stops the running ForNrm tween.
  /// </summary>
  private CancellationTokenSource mTweenAlphaToken = new CancellationTokenSource();
  private bool mIsInit;
  /// <summary>
  /// Set once Show or Hide has run, so Start does not snap back to hidden an element that was
  /// already shown or hidden earlier.
  /// </summary>
  private bool mIsShowOrHide;

  public virtual void Awake()
  {
    TryAutoInit();
  }

  private void TryAutoInit()
  {
    if (mIsInit == false &&
        mIsAutoInit == true)
    {
      Init();
    }
  }

  public void Init()
  {
    // Repeat calls return at once, so the shown pose is captured only at the first Init.
    if (mIsInit)
    {
      return;
    }

    if (mIsShowByAnim || mIsHideByAnim)
    {
      // Keeping the controller state on disable preserves the Show or Hide pose when the object is
      // deactivated and reactivated.
      mAnim = SoldanexComp.TryGet<Animator>(this, this);
      mAnim.keepAnimatorControllerStateOnDisable = true;
    }
    mAlphaWidget = Kui.GetAlphaWidget(gameObject);

    ResetEaseTimeIn();
    ResetEaseTimeOut();
    // Captures whatever pose and alpha the element holds at Init time as its shown pose.
    SaveShowPose();

    mIsInit = true;
  }


  protected virtual void Start()
  {
    if (mFirstVisible)
    {
      Show();
    }
    else
    {
      // A hidden-at-start element is snapped straight to the hidden pose instead of easing there.
      if (this.mIsShowOrHide == false)
      {
        ResetHideNow();
      }
    }

  }

  public void SetEaseTimeIn(float ease_time_in)
  {
    mEaseTimeIn = ease_time_in;
    if (mIsShowByAnim)
    {
      // Fits the clip to the requested time; for example, a clip of length 0.5 with ease_time_in
      // 0.25 gives speed 2.
      mShowAnimSpeed = SoldanexAnim.FindClip(mAnim, mShowClipName).length / mEaseTimeIn;
    }
  }

  public void SetEaseTimeOut(float ease_time_out)
  {
    mEaseTimeOut = ease_time_out;
    if (mIsHideByAnim)
    {
      mHideAnimSpeed = SoldanexAnim.FindClip(mAnim, mHideClipName).length / mEaseTimeOut;
    }
  }

  public void ResetEaseTimeIn()
  {
    if (mIsShowByAnim)
    {
      this.mShowAnimSpeed = 1;
      // If no clip has that name, mEaseTimeIn keeps its previous value, though the speed is still
      // reset to 1.
      var clip = SoldanexAnim.FindClip(this.mAnim, this.mShowClipName);
      if (clip)
      {
        mEaseTimeIn = clip.length;
      }
    }
    else
    {
      mEaseTimeIn = mEaseTime;
    }

  }

  public void ResetEaseTimeOut()
  {
    if (mIsHideByAnim)
    {
      this.mHideAnimSpeed = 1;
      var clip = SoldanexAnim.FindClip(this.mAnim, this.mHideClipName);
      if (clip)
      {
        mEaseTimeOut = clip.length;
      }
    }
    else
    {
      // A negative override, such as the default -1, makes hide use the same mEaseTime as show.
      if (mEaseTimeOutOverride >= 0)
      {
        mEaseTimeOut = mEaseTimeOutOverride;

      }
      else
      {
        mEaseTimeOut = mEaseTime;
      }
    }
  }

  public bool IsVisible()
  {
    return mIsVisible;
  }

  public void SetAnimEnabled(bool isEnabled)
  {
    if (mAnim)
    {
      mAnim.enabled = isEnabled;
    }
  }

  private async UniTask ShowCore()
  {
    mIsVisible = true;
    mIsShowOrHide = true;
    // When Init has not run, the object is activated and snapped to hidden first. ResetHideNow
    // clears mIsVisible, so it is set again afterwards.
    if (!mIsInit)
    {
      gameObject.SetActive(true);

      if (mIsShowByAnim)
      {
        // 子パネルの1stFrame、EaseInが再生されてしまう問題を回避するための措置。
        await UniTask.Yield(PlayerLoopTiming.Update);
      }
      ResetHideNow();
      mIsVisible = true;
    }

    VerifyInit();
    GlobalBase.gi().NotifyUIEaseTime(mEaseTimeIn);
    if (mIsShowByAnim)
    {
      mAnim.enabled = true;
      mAnim.Play("Show");
      mAnim.speed = mShowAnimSpeed;
    }
    else
    {
      // Eases shorter than one frame snap directly. For example, at targetFrameRate 60 the
      // threshold is about 0.0167, so 0.01 snaps. With Unity's default targetFrameRate of -1 the
      // threshold is negative, so every ease tweens. Cancelling the token stops an earlier tween
      // from overwriting the snapped pose.
      if (mEaseTimeIn < 1f / Application.targetFrameRate)
      {
        mTweenAlphaToken.Cancel();
        transform.localPosition = mTruePosition;
        transform.localScale = mTrueScale;
        mAlphaWidget.SetAlpha(mTrueAlpha);
      }
      else
      {
        TweenAlpha(gameObject, mEaseTimeIn, mTrueAlpha, mTruePosition, mTrueScale);
      }
    }

    // Set on the animator path as well, but IsEasing then checks the animator instead of this
    // time.
    mEaseEndTime = TimeManager.gi().GetTime() + mEaseTimeIn;
    OnShow();
  }

  private async UniTask HideCore()
  {
    mIsVisible = false;
    mIsShowOrHide = true;
    if (!mIsInit)
    {
      gameObject.SetActive(true);

      if (mIsShowByAnim)
      {
        // 子パネルの1stFrame、EaseInが再生されてしまう問題を回避するための措置。
        await UniTask.Yield(PlayerLoopTiming.Update);
      }
      ResetHideNow();
    }

    VerifyInit();
    GlobalBase.gi().NotifyUIEaseTime(mEaseTimeOut);
    if (mIsHideByAnim)
    {
      // Unlike Show, Hide activates the animator's object before playing.
      mAnim.gameObject.SetActive(true);
      mAnim.enabled = true;
      mAnim.Play("Hide");
      mAnim.speed = mHideAnimSpeed;
    }
    else
    {
      if (mEaseTimeOut < 1f / Application.targetFrameRate)
      {
        mTweenAlphaToken.Cancel();
        transform.localPosition = mHiddenPosition;
        transform.localScale = mHiddenScale;
        mAlphaWidget.SetAlpha(mHiddenAlpha);
      }
      else
      {
        TweenAlpha(gameObject, mEaseTimeOut, mHiddenAlpha, mHiddenPosition, mHiddenScale);
      }
    }

    mEaseEndTime = TimeManager.gi().GetTime() + mEaseTimeOut;
    OnHide();
  }

  public void ShowOrHide(bool is_show)
  {
    if (is_show)
    {
      Show();
    }
    else
    {
      Hide();
    }
  }

  public void Show()
  {
    // A Show while already visible is ignored, so repeated calls do not restart the ease. The core
    // task is not awaited; ShowTs and ShowCr do the waiting.
    if (mIsVisible == false)
    {
      ShowCore().Forget();
    }
  }

  public void Hide()
  {
    if (mIsVisible == true)
    {
      HideCore().Forget();
    }
  }

  protected virtual void OnShow()
  {
  }

  protected virtual void OnHide()
  {
  }

  protected virtual void OnShowEnd()
  {
  }

  protected virtual void OnHideEnd()
  {
  }

  public void SaveTruePosition()
  {
    // Updates only the position half of the pose, leaving scale and alpha as they were.
    mTruePosition = base.transform.localPosition;
    mHiddenPosition = mTruePosition + mRelativeHiddenPosition;
    mIsEasePosition = !SoldanexVec.IsNearZero(mRelativeHiddenPosition, 0.0001f);
  }

  public virtual void SaveShowPose()
  {
    mTrueAlpha = mAlphaWidget.GetAlpha();
    mTruePosition = base.transform.localPosition;
    mTrueScale = base.transform.localScale;
    mHiddenPosition = mTruePosition + mRelativeHiddenPosition;
    mHiddenScale = Vector3.Scale(mTrueScale, mRelativeHiddenScale);
    // Channels within 0.0001 of their hidden value are treated as unchanged and are skipped by the
    // tween.
    mIsEaseAlpha = !SoldanexMath.IsNear(mTrueAlpha, mHiddenAlpha, 0.0001f);
    mIsEasePosition = !SoldanexVec.IsNearZero(mRelativeHiddenPosition, 0.0001f);
    mIsEaseScale = !SoldanexVec.IsNearOne(mRelativeHiddenScale, 0.0001f);
  }

  public virtual void ResetHideNow()
  {
    if (mIsShowByAnim)
    {
      mAnim.enabled = true;
      // Jumps to time 0 of Show and evaluates it at once, so the animator's first Show frame
      // serves as the hidden pose.
      mAnim.Play("Show", 0, 0);
      mAnim.Update(0f);
      // ease in終えた状態と思わせていても、speedが1から始まるとおかしくなる
      mAnim.speed = 0;
    }
    else
    {
      transform.localPosition = this.mHiddenPosition;
      transform.localScale = this.mHiddenScale;
      // Alpha at or above 0.99 is not written, so the widget keeps its current alpha.
      if (this.mHiddenAlpha < 0.99f)
      {
        if (mAlphaWidget == null)
        {
          Debug.LogErrorFormat(this, "mHiddenAlpha が1未満なのにAlphaWidgetがない");
        }
        else
        {
          mAlphaWidget.SetAlpha(this.mHiddenAlpha);
        }
      }
    }
    mIsVisible = false;
  }

  private void TweenAlpha(GameObject go, float duration, float to_alpha, Vector3 to_position, Vector3 to_scale)
  {
    // Starting from the current pose lets an interrupted ease continue from where it stopped, not
    // from the opposite end.
    float from_alpha = this.mAlphaWidget.GetAlpha();
    Vector3 from_position = transform.localPosition;
    Vector3 from_scale = transform.localScale;
    // Nothing to tween, so any tween already running stops where it is.
    if (to_alpha == from_alpha &&
        to_position == from_position &&
        to_scale == from_scale)
    {
      // Even when nothing needs to move, any tween already running is stopped.
      mTweenAlphaToken.Cancel();
      return;
    }
    if (mTweenAlphaToken != null)
    {
      mTweenAlphaToken.Cancel();
    }
    // A fresh source for each tween, since a cancelled source cannot be reused.
    mTweenAlphaToken = new CancellationTokenSource();
    Task.ForNrm(duration, (time_nrm) =>
    {
      // The normalized time is passed through RateSmooth before every lerp, so all three channels
      // share one curve.
      var rate = SoldanexMath.RateSmooth(time_nrm);
      if (mIsEaseAlpha)
      {
        this.mAlphaWidget.SetAlpha(Mathf.Lerp(from_alpha, to_alpha, rate));
      }
      if (mIsEasePosition)
      {
        transform.localPosition = Vector3.Lerp(from_position, to_position, rate);
      }
      if (mIsEaseScale)
      {
        transform.localScale = Vector3.Lerp(from_scale, to_scale, rate);
      }
    }, mTweenAlphaToken.Token).Forget();
  }

  public void SetTrueScale(Vector3 scale)
  {
    mTrueScale = scale;
  }

  public bool IsStable()
  {
    return !IsEasing();
  }

  public bool IsEasing()
  {
    // While an animator state drives the current direction, easing means that state is still
    // playing.
    if (IsVisible() && mIsShowByAnim)
    {
      return SoldanexAnim.IsPlayAndNotEndAnim(mAnim, "Show");
    }
    else if (!IsVisible() && mIsHideByAnim)
    {
      return SoldanexAnim.IsPlayAndNotEndAnim(mAnim, "Hide");
    }
    else
    {
      // Otherwise easing is time-based, for example still true at time 10.05 when mEaseEndTime is
      // 10.08.
      return TimeManager.gi().GetTime() < mEaseEndTime;
    }
  }

  public Coroutine ShowCr()
  {
    Show();
    return WaitForEased();
  }

  public async UniTask ShowTs()
  {
    Show();
    await WaitForEasedTs();
  }

  public Coroutine HideCr()
  {
    Hide();
    return WaitForEased();
  }

  public IEnumerator HideIe()
  {
    Hide();
    return WaitForEased_Ie();
  }

  public async UniTask HideTs()
  {
    Hide();
    await WaitForEasedTs();
  }

  public Coroutine WaitForEased()
  {
    return StartCoroutine(WaitForEased_Ie());
  }

  private IEnumerator WaitForEased_Ie()
  {
    // The first check comes one frame later, because Animator.Play only takes effect on the
    // animator's next update.
    yield return null;
    while (IsEasing())
    {
      yield return new WaitForEndOfFrame();
    }
  }

  public async UniTask WaitForEasedTs()
  {
    // Yields one frame for the same reason as WaitForEased_Ie before polling IsEasing.
    await UniTask.Yield(PlayerLoopTiming.Update);
    await UniTask.WaitWhile(() =>
    {
      return IsEasing();
    });
  }

  private void VerifyInit()
  {
  }

  public bool IsHideAndStable()
  {
    // Both must hold: the element is marked hidden and its hide ease has finished.
    return !IsVisible() && IsStable();
  }

  public bool IsShowAndStable()
  {
    return IsVisible() && IsStable();
  }

  public Animator GetAnimator()
  {
    return mAnim;
  }

  public void PlayAnim(string state_name)
  {
    // Resets speed to 1 because ResetHideNow can leave the animator frozen at speed 0.
    mAnim.enabled = true;
    mAnim.speed = 1;
    mAnim.Play(state_name);
  }

  public async UniTask PlayAnimAndWait(string state_name)
  {
    mAnim.enabled = true;
    mAnim.speed = 1;
    mAnim.Play(state_name);
    await SoldanexAnim.WaitAnim(mAnim, state_name);
  }
}
