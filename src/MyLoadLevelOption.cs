/*
 * Option bag for a scene change through a loading step: init info, transition, wipe timings, and
 * an activation-wait task that starts completed.
 */
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

//ローディング挟んでまたシーン遷移
public class MyLoadLevelOption {
    public ISceneInitInfo mSceneInitInfo;
    public ISceneTransition mTransition;
    public float mWipeKeepTime;
    public float mWipeInTime = -1f;
    public float mWipeOutTime = -1f;
    public UniTask mSceneActivateWaitTask = UniTask.CompletedTask;
}
