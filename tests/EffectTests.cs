/*
 * Tests EffectManager and Effect lifetimes, pooling and tracing under simulated time.
 * MakeEffectTable registers a fresh effect prefab as "Effect/Spark" and an EffectTable listing it,
 * so EffectList.Generic resolves to it. Pooled effects deactivate when their life time passes and
 * a later Create or Shot of the same prefab hands back that same object. Unpooled ones are
 * destroyed instead. TimeManager's pause state decides whether effects age.
 */
using System;
using UnityEngine;

public class EffectTests : WorldTest
{
    /// <summary>An effect prefab registered as the EffectTable's Generic entry.</summary>
    static Effect MakeEffectTable(float life_time = 1f, bool use_pool = true)
    {
        var prefab = Host.NewPrefab("Spark", typeof(Effect));
        var effect = prefab.GetComponent<Effect>();
        effect.mLifeTime = life_time;
        effect.mIsUsePool = use_pool;
        // Filled by hand because the prefab is never baked like a scene object.
        effect.InitCache();
        Host.RegisterAsset("Effect/Spark", prefab);
        var table = Host.RegisterAsset("Table/EffectTable", ScriptableObject.CreateInstance<EffectTable>());
        // The table's only entry, so Generic shots use this prefab.
        Host.SetField(table, "mEffectTable", new[] { "Effect/Spark" });
        return effect;
    }

    [Fact]
    public void Shot_AppearsAtPosition_ExpiresIntoPoolAfterLifeTime_IsReused()
    {
        MakeGlobal();
        MakeEffectTable(1f);
        var fx = EffectManager.gi().Shot(EffectList.Generic, new Vector3(1, 2, 3));
        Assert.True(fx.gameObject.activeInHierarchy);
        Assert.Equal(new Vector3(1, 2, 3), fx.transform.position);

        Host.Run(0.9f);
        Assert.True(fx.gameObject.activeSelf);
        // Aged 1.1 s, past its 1 s life, the effect has gone back to the pool.
        Host.Run(0.2f);
        Assert.False(fx.gameObject.activeSelf);

        var rot = Quaternion.Euler(0, 90, 0);
        var again = EffectManager.gi().Shot(EffectList.Generic, new Vector3(4, 5, 6), rot, new Vector3(2, 2, 2));
        Assert.Same(fx, again);
        Assert.True(again.gameObject.activeSelf);
        Assert.Equal(new Vector3(4, 5, 6), again.transform.position);
        Assert.Equal(new Vector3(2, 2, 2), again.transform.localScale);
        // The pooled one is in use again, so a third shot needs a new instance.
        Assert.NotSame(fx, EffectManager.gi().Shot(EffectList.Generic, Vector3.zero));
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Exception || l.type == LogType.Error);
    }

    [Fact]
    public void ShotByName_UnknownGivesNull_ShotTreatsGenericAsFallback_TryShotPlaysIt()
    {
        MakeGlobal();
        MakeEffectTable();
        var em = EffectManager.gi();
        Assert.Null(em.TryShot("NoSuchEffect", Vector3.zero, Quaternion.identity));
        Assert.Null(em.Shot("NoSuchEffect", Vector3.zero, Quaternion.identity));
        // Shot by name gives null for Generic, while TryShot below plays it.
        Assert.Null(em.Shot("Generic", Vector3.zero, Quaternion.identity));
        Assert.Null(ScriptableObject.CreateInstance<EffectTable>().FindEffect("NoSuchEffect"));

        var rot = Quaternion.Euler(0, 0, 45);
        var fx = em.TryShot("Generic", Vector3.one, rot);
        Assert.Equal(Vector3.one, fx.transform.position);
        Assert.Equal(rot.eulerAngles, fx.transform.rotation.eulerAngles);
    }

    [Fact]
    public void Effect_UnpooledIsDestroyed_ZeroLifeStays_PausedDoesNotAge_EarlyDestroyPools()
    {
        MakeGlobal();
        var unpooled = Effect.Create(MakeEffectTable(0.5f, false).gameObject, Vector3.zero);
        var endless_prefab = MakeEffectTable(0f).gameObject;
        var endless = Effect.Create(endless_prefab, Vector3.zero);
        Host.Run(1f);
        // Unpooled with a 0.5 s life, it is destroyed rather than pooled after 1 s.
        Assert.True(unpooled == null);
        // A zero life time means it never expires on its own.
        Assert.True(endless.gameObject.activeSelf);

        var paused = Effect.Create(MakeEffectTable(0.5f).gameObject, Vector3.zero);
        TimeManager.gi().SetPauseState(ePauseState.eAllStop);
        Host.Run(1f);
        // Aged 0 while paused, so after 1 s it is still alive.
        Assert.True(paused.gameObject.activeSelf);

        TimeManager.gi().SetPauseState(ePauseState.eAllActive);
        Host.Run(0.6f);
        // Resumed for 0.6 s, it passes its 0.5 s life and is pooled.
        Assert.False(paused.gameObject.activeSelf);

        var dead = endless.WaitDead();
        // An early Destroy pools the effect, completes WaitDead, and lets the same prefab's next
        // Create reuse it.
        endless.Destroy();
        Frames(1);
        Assert.True(dead.IsCompleted);
        Assert.Same(endless, Effect.Create(endless_prefab, Vector3.zero));
    }

    [Fact]
    public void Effect_TracesTargetAndReparentsOnReuse_DisabledParentPoolsIt()
    {
        MakeGlobal();
        var prefab = MakeEffectTable(5f).gameObject;
        var holder = new GameObject("Holder").transform;
        var target = new GameObject("Target").transform;
        var fx = Effect.Create(prefab, Vector3.zero, holder);
        Assert.Same(holder, fx.transform.parent);
        // Traces the target's position and rotation each frame.
        fx.SetTraceTransform(target, true);
        target.position = new Vector3(3, 0, 0);
        target.rotation = Quaternion.Euler(0, 30, 0);
        Frames(1);
        Assert.Equal(target.position, fx.transform.position);
        Assert.Equal(target.rotation.eulerAngles, fx.transform.rotation.eulerAngles);

        holder.gameObject.SetActive(false); // OnDisable with a life time sleeps it into the pool
        Assert.False(fx.gameObject.activeSelf);
        var again = Effect.Create(prefab, Vector3.one);
        Assert.Same(fx, again);
        // Reuse clears the old parent, so the effect is active at the root again.
        Assert.Null(again.transform.parent);
        Assert.True(again.gameObject.activeInHierarchy);
        Frames(1); // the reused effect no longer traces the old target
        Assert.Equal(Vector3.one, again.transform.position);
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Error);
    }
}
