/*
 * Shows the DummyInterstitial child and lets callers await its dismissal, which comes from the
 * close button or any keyboard key. The await ends only once the child is hidden and its hide ease
 * has finished.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UniRx.Async;
public class DummyAdPanel : KuiPanelControl
{
  [SerializeField, Child("DummyInterstitial")]
  private KuiComponent mDummyInterstitial;

  public override void OnPress(GameObject button, bool isPress)
  {
    if (isPress)
    {
      if (button.name == "CloseButton")
      {
        mDummyInterstitial.Hide();
      }
    }
  }

  private void Update()
  {
    if (mDummyInterstitial.IsVisible())
    {
      // Keyboard.current is null when no keyboard exists; the null-conditional with == true counts
      // that as no press.
      if (Keyboard.current?.anyKey.wasPressedThisFrame == true)
      {
        mDummyInterstitial.Hide();
      }
    }
  }

  public async UniTask ShowDummyInterstitial()
  {
    mDummyInterstitial.Show();
    await UniTask.WaitUntil(() =>
    {
      return mDummyInterstitial.IsHideAndStable();
    });
  }
}
