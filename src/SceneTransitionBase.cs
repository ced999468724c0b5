/*
 * Abstract scene transition: subclasses implement the timed ease-in and ease-out, and the default
 * -1 leaves the duration to them. The load hooks do nothing, and ease-out reports ready by
 * default.
 */
using UniRx.Async;

public abstract class SceneTransitionBase : CacheBehaviour, ISceneTransition
{
    public abstract UniTask StartEaseIn(float ease_time_in=-1.0f);

    public abstract UniTask StartEaseOut(float ease_time_out = -1.0f);
    public virtual void OnLoadProgress(float progress) { }
    public virtual void OnLoadEnd() { }
    public virtual bool IsEaseOutReady() { return true; }
}
