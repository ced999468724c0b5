/*
 * Provides coroutine helpers: loops that call a delegate once per frame over a time span and then
 * once more with the end value, condition waits, and a lazily created host that survives scene
 * loads for coroutines with no owner. MyCoroutine and MyCoroutineHost step IEnumerators by hand
 * outside Unity's scheduler, running a nested MyCoroutine to completion before resuming its
 * parent.
 */
using System.Collections;
using UnityEngine;

public static class SoldanexCr {

    static CoroutineExecutor mCoroutineExecutor = null;

    public static Coroutine ForNrm(MonoBehaviour user, float time_max, EachFuncTimeNrm func) {
        return user.StartCoroutine(ForNrm_Ie(time_max, func));
    }

    public static Coroutine For(MonoBehaviour user, float time_max, EachFuncTimeMax func) {
        return user.StartCoroutine(For_Ie(time_max, func));
    }

    public static Coroutine For(MonoBehaviour user, float time_max, EachFuncTime func) {
        return user.StartCoroutine(For_Ie(time_max, func));
    }

    public static Coroutine WaitTrue(MonoBehaviour user, EachFuncCondition func) {
        return user.StartCoroutine(For_Ie(func));
    }

    /// <summary>
    /// Time advances by TimeManager.gi().GetDeltaTime(), unlike the For overloads, which use
    /// SoldanexTime.Dt. With time_max 0 the loop never runs, so func gets only 1.0 and no division
    /// by zero happens.
    /// </summary>
    static IEnumerator ForNrm_Ie(float time_max, EachFuncTimeNrm func) {
        for (float time = 0; time < time_max; time += TimeManager.gi().GetDeltaTime()) {
            func(time / time_max);
            yield return new WaitForEndOfFrame();
        }
        func(1.0f);
        yield break;
    }

    static IEnumerator For_Ie(float time_max, EachFuncTimeMax func) {
        for (float time = 0; time < time_max; time += SoldanexTime.Dt) {
            func(time, time_max);
            yield return new WaitForEndOfFrame();
        }
        // The closing call delivers the exact end value even when the last frame overshot
        // time_max.
        func(time_max, time_max);
        yield break;
    }

    static IEnumerator For_Ie(float time_max, EachFuncTime func) {
        for (float time = 0; time < time_max; time += SoldanexTime.Dt) {
            func(time);
            yield return new WaitForEndOfFrame();
        }
        func(time_max);
        yield break;
    }

    static IEnumerator For_Ie(EachFuncCondition func) {
        // Polls once per frame and stops without notice after 100000 seconds of accumulated time,
        // even if the condition never holds.
        for (float time = 0; time < 100000f; time += SoldanexTime.Dt) {
            if (func()) {
                yield break;
            } else {
                yield return new WaitForEndOfFrame();
            }
        }
        yield break;
    }


    public static IEnumerator WaitAll(params Coroutine[] coroutines) {
        foreach (var coroutine in coroutines) {
            yield return coroutine;
        }
    }

    public static IEnumerator WaitTrue(BoolCondition cond ) {
        while (true) {
            // The condition is checked before the first yield, so one that is already true ends
            // without waiting a frame.
            if(cond.Invoke()) {
                break;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    static public Coroutine Start(IEnumerator ie) {
        return GetExecutor().StartCoroutine(ie);
    }

    static public MonoBehaviour GetExecutor() {
        // Unity's null comparison also treats a destroyed executor as null, so a new one is made;
        // Awake runs inside AddComponent and keeps it alive across scene loads.
        if(mCoroutineExecutor == null) {
            var executor_go = new GameObject("CoroutineExecutor");
            mCoroutineExecutor = executor_go.AddComponent<CoroutineExecutor>();
        }
        return mCoroutineExecutor;
    }
}

public class CoroutineExecutor : MonoBehaviour {

    void Awake() {
        DontDestroyOnLoad(gameObject);
    }
}

public class MyCoroutine {
    System.Collections.IEnumerator mIe;
    MyCoroutine mChild;
    MyCoroutineHost mHost;

    public MyCoroutine(System.Collections.IEnumerator ie, MyCoroutineHost host) {
        mIe = ie;
        mHost = host;
    }

    public bool MoveNext() {
        // A pending child is stepped first; when it finishes, the parent continues in the same
        // call instead of waiting an extra step.
        if(mChild != null) {
            if (! mChild.MoveNext()) {
                mChild = null;
            } else {
                return true;
            }
        }

        if(mIe == null) {
            return false;
        }

        var success = mIe.MoveNext();
        if(!success) {
            return false;
        }

        var current =  mIe.Current;

        if (current == null) {
            return true;
        }

        if(current is WaitForEndOfFrame) {
            return true;
        }

        // A yielded MyCoroutine becomes the child and is first stepped on the next call. Any other
        // yield type is logged and treated as one plain step.
        if(current is MyCoroutine) {
            mChild = current as MyCoroutine;
            return true;
        }

        Debug.LogErrorFormat("unsupported. type:{0}", current.GetType());
        return true;
    }

}

public class MyCoroutineHost {
    MyCoroutine mChild = null;

    /// <summary>
    /// Creates the coroutine but does not step it, so the caller must call MoveNext each frame.
    /// Only the latest one is kept.
    /// </summary>
    public MyCoroutine StartCoroutine(System.Collections.IEnumerator ie) {
        mChild = new MyCoroutine(ie, this);
        return mChild;
    }
}
