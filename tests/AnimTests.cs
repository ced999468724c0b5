/*
 * Checks the Soldanex animation helpers in a hosted Unity world: it builds keyframe and vector
 * curves whose tangents are set by interpolation type, waits on Animator states by name, and
 * drives a MorphController that swaps material textures to follow the Animator's state. Time moves
 * only through Host.Step, so the timed assertions are tied to the exact simulated seconds stepped.
 */
using UniRx.Async;
using UnityEngine;

public class AnimTests : WorldTest
{
    [Fact]
    public void AddKeyFrame_SetsTangentsByIpType()
    {
        var v = SoldanexAnim.GetVectorCurve();
        SoldanexAnim.AddVectorPoint(v, 0f, Vector3.zero, eIpType.Linear);
        SoldanexAnim.AddVectorPoint(v, 0.5f, new Vector3(2, 1, 0), eIpType.Linear);
        // Linear keys from x 0 at 0 s to x 2 at 0.5 s give a slope of 2 / 0.5 = 4. So curve 0
        // carries x, and both facing tangents are 4; at 0.25 s each axis is half way.
        Assert.Equal(4f, v[0].keys[0].outTangent);
        Assert.Equal(4f, v[0].keys[1].inTangent);
        Assert.Equal(new Vector3(1, 0.5f, 0), SoldanexAnim.EvaluateVectorCurve(v, 0.25f));
        var clip = new AnimationClip();
        SoldanexAnim.SetLocalPositionCurve(clip, v);
        // The clip takes its length from the last key's time, 0.5 s.
        Assert.Equal(0.5f, clip.length);

        var manual = new AnimationCurve();
        SoldanexAnim.AddKeyFrame(manual, 0f, 0f);
        SoldanexAnim.AddKeyFrame(manual, 0.5f, 1f, eIpType.Manual, 1f); // parameter 1: ease-in t²
        Assert.Equal(0f, manual.keys[0].outTangent);
        // 0.25 s is t = 0.5 of the 0.5 s span, and t² = 0.25. 0.4 s is t = 0.8, compared against
        // CalcIpLerp with the same type and parameter.
        Assert.Equal(0.25f, manual.Evaluate(0.25f), 4);
        Assert.Equal(SoldanexMath.CalcIpLerp(0f, 1f, 0.8f, eIpType.Manual, 1f), manual.Evaluate(0.4f), 4);

        var auto = new AnimationCurve();
        SoldanexAnim.AddKeyFrame(auto, 0f, 0f);
        SoldanexAnim.AddKeyFrame(auto, 1f, 1f);
        SoldanexAnim.AddKeyFrame(auto, 2f, 0f);
        SoldanexAnim.AddKeyFrame(auto, 2f, 5f, eIpType.Linear); // same time: not added
        Assert.Equal(3, auto.length);
        Assert.Equal(1f, auto.keys[1].outTangent); // earlier keys keep their tangents
        // Key 2's in tangent is the slope from (1, 1) to (2, 0), which is -1.
        Assert.Equal(-1f, auto.keys[2].inTangent);
        Assert.Equal(0f, auto.keys[2].value);
    }

    /// <summary>
    /// The controller's clips are idle (1 s, looping) and then jump (0.5 s); FindClip's expected
    /// result is index 1 of this order.
    /// </summary>
    static Animator MakeAnimator()
    {
        var animator = new GameObject("model").AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController(
            Host.CreateAnimationClip("idle", 1f, true), Host.CreateAnimationClip("jump", 0.5f));
        return animator;
    }

    [Fact]
    public void PlayAndWaitAnim_EndsWhenTheStateEndsOrChanges()
    {
        var animator = MakeAnimator();
        var wait = SoldanexAnim.PlayAndWaitAnim(animator, "jump");
        Host.Step(0.25f);
        Assert.False(wait.IsCompleted);
        Assert.True(SoldanexAnim.IsPlayAndNotEndAnim(animator, "jump"));
        Host.Step(0.25f); // 0.5 s: the clip's length
        Assert.True(wait.IsCompleted);
        Assert.True(SoldanexAnim.IsPlayAndEndAnim(animator, "jump"));
        Assert.Same(animator.runtimeAnimatorController.animationClips[1], SoldanexAnim.FindClip(animator, "jump"));

        // Leaving the state before its clip ends also completes the wait, which is checked after a
        // full clip length of steps.
        var changed = SoldanexAnim.PlayAndWaitAnim(animator, "jump");
        animator.Play("idle");
        Host.Step(0.25f);
        Host.Step(0.25f);
        Assert.True(changed.IsCompleted);
        Assert.False(SoldanexAnim.IsEndAnim(animator, "jump")); // not playing: warns
        Assert.Contains(Host.logs, l => l.type == LogType.Warning && l.message.Contains("is not playing state: jump"));

        var once = SoldanexAnim.WaitOneTime(animator); // a looping state: error, ends at once
        Assert.True(once.IsCompleted);
        Assert.Contains(Host.logs, l => l.type == LogType.Error && l.message.Contains("play loop anim"));
        Assert.Null(SoldanexAnim.FindClip(animator, "run"));
    }

    [Fact]
    public void MorphController_TextureFollowsTheAnimatorState()
    {
        var go = new GameObject("model");
        // The object stays inactive until the controller, renderer, morph arrays and InitCache are
        // all set, so none of its components start with unset fields.
        go.SetActive(false);
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController(Host.CreateAnimationClip("idle", 1f, true))
            .AddState("smile.vmd", Host.CreateAnimationClip("smile", 1f, true));
        var renderer = go.AddComponent<SkinnedMeshRenderer>();
        var face = new Texture2D(4, 4);
        var smile = new Texture2D(4, 4);
        renderer.sharedMaterial = new Material((Shader)null);
        renderer.sharedMaterial.mainTexture = face;
        renderer.sharedMaterial.SetTexture("_EmissionMap", face);
        var morph = go.AddComponent<MorphController>();
        morph.mMorphRenderer = renderer;
        // Entry 0 of the two arrays pairs the smile animation with the smile texture; the test
        // plays it through a state named smile.vmd.
        morph.mMorphAnim = new[] { "smile" };
        morph.mMorphTex = new[] { smile };
        morph.InitCache();
        go.SetActive(true);

        // Two steps are allowed after each change of state for the material to follow.
        Host.Step();
        Host.Step();
        Assert.Same(face, renderer.sharedMaterial.mainTexture);
        animator.Play("smile.vmd");
        Host.Step();
        Host.Step();
        Assert.Same(smile, renderer.sharedMaterial.mainTexture);
        Assert.Same(smile, renderer.sharedMaterial.GetTexture("_EmissionMap"));
        animator.Play("idle");
        Host.Step();
        Host.Step();
        Assert.Same(face, renderer.sharedMaterial.mainTexture);
    }
}
