/*
 * Wraps one background scene load for GlobalBase. The first MyUpdate starts LoadSceneAsync with
 * activation held. Each later call reports progress to the attached transition, and once
 * AllowActivation has been called it lets the scene activate. Unity keeps progress at 0.9 while
 * activation is held.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadLevelRequest
{
    
    public LoadLevelRequest(string level_name)
    {
        mLevelName = level_name;
        mAsyncOperation = null;
    }

    public void SetTransition(ISceneTransition transition)
    {
        mSceneTransition = transition;
    }

    public bool IsAllowActivation()
    {
        return mIsAllowActivation;
    }
    public void AllowActivation()
    {
        mIsAllowActivation = true;
    }

    public void MyUpdate()
    {
        // Started lazily here, not in the constructor, so IsDone stays false until the first
        // update.
        if (mAsyncOperation == null)
        {
            var async_op = SceneManager.LoadSceneAsync(mLevelName);

            async_op.allowSceneActivation = false;

            mAsyncOperation = async_op;
        }

        if (mSceneTransition != null)
        {
            mSceneTransition.OnLoadProgress(mAsyncOperation.progress);
        }

        // Rechecked every update, so activation is released on the first update after
        // AllowActivation.
        if (IsAllowActivation())
        {
            mAsyncOperation.allowSceneActivation = true;
        }
    }

    public bool IsDone()
    {
        return mAsyncOperation != null && mAsyncOperation.isDone;
    }

    private string mLevelName;
    private AsyncOperation mAsyncOperation;
    private bool mIsAllowActivation;
    private ISceneTransition mSceneTransition;
}
