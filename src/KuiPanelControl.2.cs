using System;
using UnityEngine;
using UniRx.Async;

/// <summary>
/// Panel/PageControlの間に要素を仕込みやすくしたクラス
/// </summary>
public abstract class KuiPanelControl : IOnGUIReceiver
{
  private KuiPanelManager mSelfKuiPanelManager;
  public KuiPanelManager kuiPanelManager
  {
    get
    {
      if (mSelfKuiPanelManager == null)
      {
        mSelfKuiPanelManager = GetComponent<KuiPanelManager>();
      }
      return mSelfKuiPanelManager;
    }
  }

  /// <summary>
  /// The manager defers its Init to this call when a control is present, so the control exists
  /// before OnShow or OnHide can reach it.
  /// </summary>
  protected virtual void Awake()
  {
    var kpm = GetComponent<KuiPanelManager>();
    if (kpm)
    {
      kpm.LateAwake();
    }
  }

  public virtual void OnShow()
  {
  }

  public virtual void OnHide()
  {
  }

  public override bool OnCursorTryMove(OnPressCaller button_from, Veci2 move)
  {
    return this.kuiPanelManager.mPanelCursor.TryMoveDefault(move);
  }

  public override Vector3 GetButtonAnchorPos(OnPressCaller button_selected)
  {
    return button_selected.transform.position;
  }

  public Coroutine ShowCr()
  {
    return this.kuiPanelManager.ShowCr();
  }

  public async UniTask ShowTs()
  {
    await this.kuiPanelManager.ShowTs();
  }

  public Coroutine HideCr()
  {
    return this.kuiPanelManager.HideCr();
  }

  public async UniTask HideTs()
  {
    await this.kuiPanelManager.HideTs();
  }

  public void Show()
  {
    this.kuiPanelManager.Show();
  }

  public void Hide()
  {
    this.kuiPanelManager.Hide();
  }

  public Coroutine WaitForEased()
  {
    return this.kuiPanelManager.WaitForEased();
  }

  public bool IsVisible()
  {
    return this.kuiPanelManager.IsVisible();
  }

  /// <summary>
  /// Stable means no show or hide ease is still running.
  /// </summary>
  public bool IsVisibleAndStable()
  {
    return this.kuiPanelManager.IsVisible() && !this.kuiPanelManager.IsEasing();
  }

  public bool IsHideAndStable()
  {
    return !this.kuiPanelManager.IsVisible() && !this.kuiPanelManager.IsEasing();
  }
}
