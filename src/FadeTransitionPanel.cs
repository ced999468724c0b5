/*
 * Fades a full-screen Back image for scene transitions. StartEaseIn activates the object and
 * raises alpha from 0 to 1, while StartEaseOut lowers it from 1 to 0 and then deactivates the
 * object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class FadeTransitionPanel : SceneTransitionBase
{
  [SerializeField, Child("Back")]
  private Image mBack;
  public const float cEaseDefault = 1;

  public override async UniTask StartEaseIn(float ease_time_in = -1)
  {
    gameObject.SetActive(true);
    // A time of zero or less falls back to the default. For example, StartEaseIn() passes -1, so
    // the fade lasts cEaseDefault = 1, while StartEaseIn(0.5f) lasts 0.5.
    await Task.ForNrm(ease_time_in > 0 ? ease_time_in : cEaseDefault, (nrm) =>
    {
      var color = mBack.color;
      color.a = Mathf.Lerp(0f, 1f, nrm);
      mBack.color = color;
    });
  }

  public override async UniTask StartEaseOut(float ease_time_out = -1)
  {
    await Task.ForNrm(ease_time_out > 0 ? ease_time_out : cEaseDefault, (nrm) =>
    {
      var color = mBack.color;

      color.a = Mathf.Lerp(1f, 0f, nrm);

      mBack.color = color;
    });
    // Deactivation comes after the fade, so the image stays visible until alpha reaches 0.
    gameObject.SetActive(false);
  }
}
