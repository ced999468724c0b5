/*
 * Scene transition with no visual effect: ease-in and ease-out only wait for the given time, and
 * the default -1 or any other negative time becomes 1.0.
 */
using UniRx.Async;
using UnityEngine;

public class NothingTransition : SceneTransitionBase
{
    public override async UniTask StartEaseIn(float ease_time_in=-1.0f)
    {
        if (ease_time_in < 0)
        {
            ease_time_in = 1.0f;
        }

        await SoldanexTime.Wait(ease_time_in);
    }

    public override async UniTask StartEaseOut(float ease_time_out = -1.0f)
    {
        if (ease_time_out < 0)
        {
            ease_time_out = 1.0f;
        }

        await SoldanexTime.Wait(ease_time_out);
    }
}
