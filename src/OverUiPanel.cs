using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class OverUiPanel : KuiPanelControl
{
#pragma warning disable 0649
  [SerializeField, Child("SaveIcon")]
  private Graphic mSaveIcon;
#pragma warning restore 0649
  UniTask mSaveTask;
  public static OverUiPanel instance;

  public static OverUiPanel gi()
  {
    return instance;
  }

  protected override void Awake()
  {
    base.Awake();
    instance = this;
  }

  /// <summary>
  /// Only one indicator runs at a time; calls while it is showing are ignored. A default UniTask
  /// counts as completed, so the first call always starts.
  /// </summary>
  public void StartSaving()
  {
    if (mSaveTask.IsCompleted)
    {
      mSaveTask = TaskStartSaving();
    }
  }

  private async UniTask TaskStartSaving()
  {
    mSaveIcon.gameObject.SetActive(true);
    // The icon stays visible for 1 time unit from SoldanexTime.Wait, whatever the length of the
    // actual save.
    await SoldanexTime.Wait(1);
    mSaveIcon.gameObject.SetActive(false);
  }
}
