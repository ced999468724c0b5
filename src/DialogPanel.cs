/*
 * Shows a message dialog that callers can await until its close button is pressed. Each
 * StartDialog variant may first set the message and close-button texts, then StartDialogCore
 * raises mIsYield, eases the panel in, polls until OnPress clears the flag, and eases the panel
 * out again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class DialogPanel : KuiPanelControl
{
  /// <summary>
  /// True only while a StartDialogCore call is waiting; OnPress clears it to let that await
  /// continue to HideTs.
  /// </summary>
  bool mIsYield;
  [SerializeField]
  Text mMessageLabel;
  [SerializeField] Text mCloseLabel;

  public override bool InitCache()
  {
    base.InitCache();
    mMessageLabel = SoldanexComp.TryGetChild<Text>(this, "MessageLabel");
    mCloseLabel = SoldanexComp.TryGetChild<Text>(this, "CloseButton/Label");
    return true;
  }

  public async UniTask StartDialog()
  {
    await StartDialogCore();
  }

  public async UniTask StartDialogMsg(string message)
  {
    this.mMessageLabel.text = message;
    await StartDialogCore();
  }

  public async UniTask StartDialogMsgButton(string message, string close_str)
  {
    this.mMessageLabel.text = message;
    this.mCloseLabel.text = close_str;
    await StartDialogCore();
  }

  private async UniTask StartDialogCore()
  {
    mIsYield = true;
    await this.ShowTs();
    // Checked once per frame, so the dialog stays up until a CloseButton press sets mIsYield to
    // false.
    await UniTask.WaitWhile(() =>
    {
      return this.mIsYield;
    });
    await this.HideTs();
  }

  public override void OnPress(GameObject button, bool isPress)
  {
    if (isPress)
    {
      if (button.name == "CloseButton")
      {
        AudioManager.gi().PlaySubmitSe();
        // With an awaiting caller, the caller's own HideTs closes the panel; without one, the
        // press calls Hide directly.
        if (this.mIsYield)
        {
          this.mIsYield = false;
        }
        else
        {
          Hide();
        }
      }
      else
      {
        Debug.LogWarning("Unexpected");
      }
    }
  }
}
