/*
 * Static helpers for building transform animation curves in code and for polling or awaiting
 * Animator playback. A curve array holds one AnimationCurve per component: three for vectors and
 * four for quaternions. AddKeyFrame shapes the segment that ends at each new key, and the
 * Set*Curve methods bind an array to a clip's root transform. The state helpers read layer 0,
 * except that IsPlayAnim can take another layer. The awaiting methods poll once per frame through
 * UniTask.
 */
using System;
using UnityEngine;
using UniRx.Async;

public static class SoldanexAnim
{
    public const string cLoopAnimName = "AnimIdx";

    //Curveを3つ(xyz)作成
    public static AnimationCurve[] GetVectorCurve()
    {
        var ret = new AnimationCurve[3];
        ret[0] = new AnimationCurve();
        ret[1] = new AnimationCurve();
        ret[2] = new AnimationCurve();
        return ret;
    }

    //Curveを4つ(x,y,z,w)作成
    public static AnimationCurve[] GetQuaternionCurve()
    {
        var ret = new AnimationCurve[4];
        ret[0] = new AnimationCurve();
        ret[1] = new AnimationCurve();
        ret[2] = new AnimationCurve();
        ret[3] = new AnimationCurve();
        return ret;
    }
    //vectorCurveをtimeで評価してVectorで返す
    public static Vector3 EvaluateVectorCurve(AnimationCurve[] vectorCurve, float time)
    {
        // Arrays must hold at least three curves indexed x, y, z, as GetVectorCurve produces.
        return new Vector3(vectorCurve[0].Evaluate(time), vectorCurve[1].Evaluate(time), vectorCurve[2].Evaluate(time));
    }

    //quatCurveにQuatanionの回転値を追加
    public static void AddQuatPoint(AnimationCurve[] quatCurve, float time, Quaternion q, eIpType ipType = eIpType.Auto, float ipParameter = 0)
    {
        AddKeyFrame(quatCurve[0], time, q.x, ipType, ipParameter);
        AddKeyFrame(quatCurve[1], time, q.y, ipType, ipParameter);
        AddKeyFrame(quatCurve[2], time, q.z, ipType, ipParameter);
        AddKeyFrame(quatCurve[3], time, q.w, ipType, ipParameter);
    }


    //vectorCurveにVectorを追加
    public static void AddVectorPoint(AnimationCurve[] vectorCurve, float time, Vector3 v, eIpType ipType = eIpType.Auto, float ipParameter = 0) 
    {
        AddKeyFrame(vectorCurve[0], time, v.x, ipType, ipParameter);
        AddKeyFrame(vectorCurve[1], time, v.y, ipType, ipParameter);
        AddKeyFrame(vectorCurve[2], time, v.z, ipType, ipParameter);
    }

    //Curveにパラメータ追加
    public static void AddKeyFrame(AnimationCurve curve, float time, float val, eIpType ipType = eIpType.Auto, float ipParameter = 0) 
    {
        var key = new Keyframe(time, val);
        var index = curve.AddKey(key);
        //0以下なら追加に失敗か先頭（Timeが同じだと追加されない）
        if (index <= 0)
            return;

        //前のkeyframe
        var preKey = curve.keys[index - 1];

        //今回追加したkeyframe
        var keyframe = curve.keys[index];

        // Linear sets both tangents of the new segment to its slope. A previous key at (0,0) and a
        // new key at (2,4) give tan 2, so the curve runs straight between them. MoveKey writes the
        // edited Keyframe copies back, since keys returns copies.
        if (ipType == eIpType.Linear)
        {
            var tan = (keyframe.value - preKey.value) / (keyframe.time - preKey.time);
            keyframe.inTangent = tan;
            preKey.outTangent = tan;
            curve.MoveKey(index - 1, preKey);
            curve.MoveKey(index, keyframe);
            return;
        }

        //Valueの差
        var val_dif = keyframe.value - preKey.value;

        //Timeの差
        var time_dif = keyframe.time - preKey.time;

        // Manual gives out = dv(1-p)/dt and in = dv(1+p)/dt. With dv 4, dt 2 and p 0.5 that is out
        // 1 and in 3, easing out of the previous key. With p 0 both are 2, the same as Linear.
        if (ipType == eIpType.Manual)
        {
            preKey.outTangent = val_dif * (1 - ipParameter) / time_dif;
            keyframe.inTangent = val_dif * (2 * ipParameter / time_dif + (1 - ipParameter) / time_dif);
            curve.MoveKey(index - 1, preKey);
            curve.MoveKey(index, keyframe);
            return;
        }

        // Auto smooths only the new key's tangents, with ipParameter as the weight (default 0).
        // Any other ipType keeps the default tangents. A key inserted between existing keys leaves
        // the segment after it unshaped.
        if (ipType == eIpType.Auto)
        {
            curve.SmoothTangents(index, ipParameter);
            return;

        }



    }

    //vectorCurveの外挿処理を同時にmodeに変更
    public static void SetPreWrapMode(AnimationCurve[] vectorCurve, WrapMode wrapMode)
    {
        foreach (var c in vectorCurve)
        {
            c.preWrapMode = wrapMode;
        }
    }
    //vectorCurveの外挿処理を同時にmodeに変更
    public static void SetPostWrapMode(AnimationCurve[] vectorCurve, WrapMode wrapMode)
    {
        foreach (var c in vectorCurve)
        {
            c.postWrapMode = wrapMode;
        }
    }

    //LocalPositionControllerをつけているMeshを想定、生成したCurveをClipに組み込む
    public static void SetLocalPositionCurve(AnimationClip clip, AnimationCurve[] vectorCurve)
    {
        // The empty path binds the curves to the Transform of the object the clip plays on.
        clip.SetCurve("", typeof(Transform), "localPosition.x", vectorCurve[0]);
        clip.SetCurve("", typeof(Transform), "localPosition.y", vectorCurve[1]);
        clip.SetCurve("", typeof(Transform), "localPosition.z", vectorCurve[2]);
    }
    //LocalRotationControllerをつけているMeshを想定、生成したCurveをClipに組み込む
    public static void SetLocalRotationCurve(AnimationClip clip, AnimationCurve[] quaternionCurve)
    {
        clip.SetCurve("", typeof(Transform), "localRotation.x", quaternionCurve[0]);
        clip.SetCurve("", typeof(Transform), "localRotation.y", quaternionCurve[1]);
        clip.SetCurve("", typeof(Transform), "localRotation.z", quaternionCurve[2]);
        clip.SetCurve("", typeof(Transform), "localRotation.w", quaternionCurve[3]);
    }
    //LocalScaleControllerをつけているMeshを想定、生成したCurveをClipに組み込む
    public static void SetLocalScaleCurve(AnimationClip clip, AnimationCurve[] vectorCurve)
    {
        clip.SetCurve("", typeof(Transform), "localScale.x", vectorCurve[0]);
        clip.SetCurve("", typeof(Transform), "localScale.y", vectorCurve[1]);
        clip.SetCurve("", typeof(Transform), "localScale.z", vectorCurve[2]);
    }

    //Animationからindex番目のAnimationclipを取得
    public static AnimationClip GetClip(Animation anim, int index)
    {
        // Counts states in the Animation's enumeration order. An index below zero or past the last
        // state returns null.
        var idx = 0;
        foreach (AnimationState state in anim)
        {
            if (idx == index)
            {
                return state.clip;
            }
            idx++;
        }
        return null;
    }

    //animatorからclipを名前から検索
    public static AnimationClip FindClip(Animator animator, string name)
    {
        // Returns the first clip whose name matches exactly among the controller's clips. With no
        // match it logs an error and returns null.
        foreach (var clip in animator.runtimeAnimatorController.animationClips)
        {
            if (clip.name == name)
                return clip;
        }
        Debug.LogError("Animator [" + animator.gameObject.name + "] にAnimationClip[" + name + "] がありません");
        return null;
    }

    //指定したanimatorのlayerのanimが再生中か？
    public static bool IsPlayAnim(Animator animator, string state_name, int layer_idx = 0)
    {
        return animator.GetCurrentAnimatorStateInfo(layer_idx).IsName(state_name);
    }

    //指定したanimatorのlayerのanimが再生中かつ終了しているか？どの時か使いたいのはif文ではなく任意タイミングで変わるタイプのやつ
    //戻り値をbool使わないと即時に終了判定になる
    public static bool IsPlayAndEndAnim(Animator animator, string state_name)
    {
        return IsPlayAnim(animator, state_name) && IsEndAnim(animator, state_name);
    }

    //指定したanimatorのlayerのanimが再生中だが終了していないか？どの時か使いたいのはif文ではなく任意タイミングで変わるタイプのやつ
    //戻り値をbool使わないと即時に終了判定になる
    public static bool IsPlayAndNotEndAnim(Animator animator, string state_name)
    {
        return IsPlayAnim(animator, state_name) && !IsEndAnim(animator, state_name);
    }


    //指定したanimatorのlayerのanimが終了したか？
    public static bool IsEndAnim(Animator animator, string state_name)
    {
        // Update(0f) evaluates the animator without moving time forward, so the state info below
        // is current.
        animator.Update(0f);
        var n = animator.GetNextAnimatorStateInfo(0);
        var c = animator.GetCurrentAnimatorStateInfo(0);
        // While the animator is still moving into state_name, that state is the next one, so this
        // returns false without a warning. A warning is logged only when neither the current nor
        // the next state matches.
        if (c.IsName(state_name) == false)
        {
            if (n.IsName(state_name) == false)
            {
                Debug.LogWarning(string.Format("{0} is not playing state: {1}.", animator, state_name), animator);
            }
            return false;
        }
        // The integer part of normalizedTime counts loops, so a looping state reports finished
        // from its first full cycle on.
        return c.normalizedTime >= 1.0f;
    }

    //指定したanimatorのlayerのanimが終了したか変化した=違うanim開始したら
    public static bool IsEndOrChangedAnim(Animator animator, string state_name)
    {
        animator.Update(0f);
        var n = animator.GetNextAnimatorStateInfo(0);
        var c = animator.GetCurrentAnimatorStateInfo(0);
        if (c.IsName(state_name) == false)
        {
            // Any other current state counts as done, so waits also end when another animation
            // replaces this one.
            return true;
        }
        return c.normalizedTime >= 1.0f;
    }

    //指定したanimatorのlayerのanimを再生し、終わるまでawait
    public static async UniTask PlayAndWaitAnim(Animator anim, string state_name)
    {
        anim.Play(state_name);
        // The frame yielded after Play lets the new state become current before polling starts.
        // IsEndOrChangedAnim returns true for any other state.
        await UniTask.Yield();
        await WaitAnim(anim, state_name);
    }

    //指定したanimatorのlayerのanimが再生されていて、終わるまでAwait（ループしてたらAnimの最初から待つ）
    public static async UniTask WaitAnim(Animator anim, string state_name)
    {
        await UniTask.WaitUntil(() => IsEndOrChangedAnim(anim, state_name));
    }

    //animatorのlayer0が再生中かどうかを見てAnimが一回分再生させる、ループしていたら警告出す
    public static async UniTask WaitOneTime(Animator anim)
    {
        // Checks at most a million frames. It stops when the current state reaches normalizedTime
        // 1, or at once with an error logged if the state loops, so a looping state is not waited
        // on.
        for (int i = 0; i < 1000000; i++)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
            {
                break;
            }
            if (anim.GetCurrentAnimatorStateInfo(0).loop)
            {
                Debug.LogErrorFormat(anim, "{0} play loop anim.", anim.gameObject);
                break;
            }
            await UniTask.Yield();
        }
    }

    //animatorのlayer0が再生中かどうかを見てAnimが一回分再生させる、ループしていたら警告出す
    public static Coroutine WaitOneTimeCr(Animator anim)
    {
        // Runs WaitOneTime through SoldanexCr.Start so that code able to wait only on a Coroutine
        // can wait on it.
        return SoldanexCr.Start(WaitOneTime(anim).ToCoroutine());
    }

    //animatorのlayer0の再生中のものがループ（一回のみか？）
    public static bool IsPlayOneTime(Animator anim)
    {
        return anim.GetCurrentAnimatorStateInfo(0).loop == false;
    }

}
