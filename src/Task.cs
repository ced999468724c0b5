/*
 * Frame-stepped async helpers on UniTask. They include loops that call a callback each frame over
 * a duration and then once at the end value, polling waits, sequential waits on several tasks,
 * delayed actions and conversion to Coroutines. ForNrm takes time from TimeManager, and the other
 * helpers take it from SoldanexTime.
 */
using System;
using System.Threading;
using UnityEngine;
using UniRx.Async;


//Taskの新型実験場
public static class Task
{
    //終わっているTask
    public static UniTask Done { get { return UniTask.CompletedTask; } }

    //アニメーション時間分処理し、1.0fで最後に呼ぶ。
    public static async UniTask ForNrm(float time_max, EachFuncTimeNrm func, CancellationToken token = default)
    {
        // Progress starts at 0, grows each frame and ends at exactly 1: time_max 1 with 0.4 s
        // frames calls 0, 0.4, 0.8, then 1.0. When time_max is 0 or less, only func(1.0f) runs. A
        // cancelled token ends the wait at the yield, so the final call never happens.
        float time = 0;
        while (time < time_max)
        {
            func(time / time_max);
            await UniTask.Yield(token);
            time += TimeManager.gi().GetDeltaTime();
        }
        func(1.0f);
    }
    //アニメーション時間分処理し、最後にtime_maxで呼ぶ。
    public static async UniTask For(float time_max, EachFuncTimeMax func)
    {
        // Steps by SoldanexTime.Dt, so the last call with time_max happens even when time never
        // lands on it exactly.
        for (float time = 0; time < time_max; time += SoldanexTime.Dt)
        {
            func(time, time_max);
            await UniTask.Yield();
        }
        func(time_max, time_max);
    }
    //アニメーション時間分処理し、最後に呼ぶ。
    public static async UniTask For(float time_max, EachFuncTime func)
    {
        for (float time = 0; time < time_max; time += SoldanexTime.Dt)
        {
            func(time);
            await UniTask.Yield();
        }
        func(time_max);
    }

    //Trueが返ってくるまでWaitする。監視用
    public static async UniTask WaitTrue(MonoBehaviour user, EachFuncCondition func)
    {

        // func is checked before the first yield, so a condition that is already true returns
        // without waiting a frame. The wait stops once the summed Dt reaches 100000 seconds.
        for (float time = 0; time < 100000.0f; time += SoldanexTime.Dt)
        {
            if (func() == true) break;
            await UniTask.Yield();
        }
    }


    //渡されたTaskを全部待つ
    public static async UniTask WaitAll(params UniTask[] tasks)
    {
        // Awaits the tasks in array order. If one throws, the tasks after it are not awaited here.
        foreach (var task in tasks)
        {
            await task;
        }
    }

    /// <summary>
    /// Being async void, this cannot be awaited, and exceptions from action do not reach the
    /// caller.
    /// </summary>
    public static async void DelayDo(float time, Action action)
    {
        await SoldanexTime.Wait(time);
        action();
    }

    //UniTaskを旧型に変換。コルーチン中でしかawaitできない処理とか
    public static Coroutine ToCr(UniTask task)
    {
        return SoldanexCr.Start(task.ToCoroutine());
    }

    //WaitWithTimeout：time秒waitして、taskがまだ終わってないなら終了する
    public static async UniTask WaitWithTimeout(UniTask task, float time)
    {
        // Returns normally after a timeout as well, so only task.IsCompleted tells the caller
        // whether the task finished.
        var start_time = SoldanexTime.Time;
        for (int i = 0; i < 10000000; i++)
        {
            if (task.IsCompleted)
                break;
            else if (SoldanexTime.Time - start_time >= time)
            {
                //無理やり引き剥がす、リークはする
                Debug.LogWarning(string.Format("Timeout {0}sec for task[{1}]", time, task));
                break;
            }
            await UniTask.Yield();
        }
    }
}
