/*
 * Exercises AudioManager end to end. AudioRig builds its prefab with registered effect and BGM
 * clips of known lengths, the effect and BGM tables, and pooled player prefabs; the tests then
 * play effects, loops, BGM sections and game music while stepping simulated time. Expected times
 * come from those lengths: effects last 0.5 s, the town intro 3 s and its loop 4 s. Players are
 * pooled by deactivation, so Active counts only live children and All also counts pooled ones.
 * Each test that builds the rig calls MakeGlobal first.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>The AudioManager prefab as the editor holds it, with its tables, player prefabs and clips registered.</summary>
static class AudioRig
{
    public const float cSeLength = 0.5f, cIntroLength = 3f, cLoopLength = 4f;
    public static BgmInfo sTown;

    public static AudioManager Build()
    {
        // One clip per SeList value is registered under Audio/Se/ plus the enum name. Distinct
        // drops values that Enum.GetValues returns more than once for aliased members, so each
        // path is registered once.
        var paths = Enum.GetValues<SeList>().Distinct().Select(v => "Audio/Se/" + v).ToArray();
        foreach (var p in paths) Host.RegisterAsset(p, Host.CreateAudioClip(p, cSeLength));
        var se_table = Host.RegisterAsset("Table/SeTable", ScriptableObject.CreateInstance<SeTable>());
        Host.SetField(se_table, "mSeTable", paths);

        Host.RegisterAsset("Audio/Bgm/town_intro", Host.CreateAudioClip("town_intro", cIntroLength));
        Host.RegisterAsset("Audio/Bgm/town_loop", Host.CreateAudioClip("town_loop", cLoopLength));
        sTown = ScriptableObject.CreateInstance<BgmInfo>();
        sTown.mClipPathIntro = "Audio/Bgm/town_intro";
        sTown.mClipPathLoop = "Audio/Bgm/town_loop";
        var bgm_table = Host.RegisterAsset("Table/BgmTable", ScriptableObject.CreateInstance<BgmTable>());
        Host.SetField(bgm_table, "mBgmNameTable", new[] { sTown });

        var prefab = Host.NewPrefab("AudioManager", typeof(AudioManager));
        var am = prefab.GetComponent<AudioManager>();
        am.mMixer = new AudioMixer();
        // The fadeout curve is a straight ramp from volume 1 at 0 to 0 at 1, both tangents -1.
        am.mBgmFadeoutCurve = new AnimationCurve(new Keyframe(0f, 1f, -1f, -1f), new Keyframe(1f, 0f, -1f, -1f));
        am.mBgmSectionOrigin = Player<BgmSection>();
        Host.SetField(am, "mSe2dPrefab", Player<Se2d>());
        Host.SetField(am, "mSe3dPrefab", Player<Se3d>());
        // The cache is bound on the prefab before it is registered, and Build returns the instance
        // gi() gives, not the prefab's component.
        am.InitCache();
        Host.RegisterAsset("Prefab/Audio/AudioManager", prefab);
        return AudioManager.gi();
    }

    static GameObject Player<T>() where T : CacheBehaviour
    {
        var go = Host.NewPrefab(typeof(T).Name, typeof(AudioSource), typeof(T));
        go.GetComponent<T>().InitCache();
        return go;
    }

    /// <summary>
    /// Active leaves out inactive, pooled children; All passes true to include them, which lets
    /// tests prove a player was reused rather than added.
    /// </summary>
    public static T[] Active<T>(AudioManager am) where T : Component => am.GetComponentsInChildren<T>();
    public static T[] All<T>(AudioManager am) where T : Component => am.GetComponentsInChildren<T>(true);
    public static AudioSource Src(Component c) => c.GetComponent<AudioSource>();
}

public class AudioTests : WorldTest
{
    [Fact]
    public void Play2dSe_PlaysNamedEffectOnPooledPlayerAndPoolsItWhenDone()
    {
        MakeGlobal();
        var am = AudioRig.Build();
        am.Play2dSe("SE_UI_SUBMIT");
        var player = Assert.Single(AudioRig.Active<Se2d>(am));
        Assert.True(AudioRig.Src(player).isPlaying);
        Assert.Equal("Audio/Se/SE_UI_SUBMIT", AudioRig.Src(player).clip.name);

        // After the 0.5 s clip plus a margin, the player is back in the pool and no longer active.
        Host.Run(AudioRig.cSeLength + 0.1f);
        Assert.Empty(AudioRig.Active<Se2d>(am));

        am.Play2dSe(SeList.SE_UI_CANCEL);
        Assert.Same(player, Assert.Single(AudioRig.All<Se2d>(am)));
        Assert.True(AudioRig.Src(player).isPlaying);
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Exception || l.type == LogType.Error);
    }

    [Fact]
    public void PlaySe_OncePerFramePerEffect_3dAtPosition_DelayedAfterDelay()
    {
        MakeGlobal();
        var am = AudioRig.Build();
        Frames(1);
        am.Play2dSe(SeList.SE_UI_SELECT);
        // The same effect twice in one frame plays once. The 3D call by name and the one by enum
        // count as one effect too, so the first position wins.
        am.Play2dSe(SeList.SE_UI_SELECT);
        am.Play3dSe("PLAYER_ATK1", new Vector3(1, 2, 3));
        am.Play3dSe(SeList.PLAYER_ATK1, new Vector3(4, 5, 6));
        Assert.Single(AudioRig.Active<Se2d>(am));
        var se3d = Assert.Single(AudioRig.Active<Se3d>(am));
        Assert.Equal(new Vector3(1, 2, 3), se3d.transform.position);

        Frames(1);
        am.Play2dSe(SeList.SE_UI_SELECT);
        // A frame later the same effect plays again on a second player, while the first 0.5 s one
        // is still sounding.
        Assert.Equal(2, AudioRig.Active<Se2d>(am).Length);

        am.DelayPlay3dSe(SeList.SE_DISABLE, new Vector3(7, 0, 0), 1f);
        // At 0.9 s of a 1 s delay nothing plays; 0.2 s more starts the delayed effect at its
        // position.
        Host.Run(0.9f);
        Assert.DoesNotContain(AudioRig.Active<Se3d>(am), s => AudioRig.Src(s).isPlaying);
        Host.Run(0.2f);
        var delayed = Assert.Single(AudioRig.Active<Se3d>(am), s => AudioRig.Src(s).isPlaying);
        Assert.Equal(new Vector3(7, 0, 0), delayed.transform.position);
        Assert.Equal("Audio/Se/SE_DISABLE", AudioRig.Src(delayed).clip.name);
    }

    [Fact]
    public void PlaySeByName_UnknownNames_WarnOrLogAndPlayNothing()
    {
        MakeGlobal();
        var am = AudioRig.Build();
        am.TryPlay2dSe("NO_SUCH_SE");
        am.Play3dSe("NO_SUCH_SE", Vector3.zero);
        am.TryPlay3dSe("NO_SUCH_SE", Vector3.zero);
        Assert.Empty(AudioRig.All<Se2d>(am));
        Assert.Empty(AudioRig.All<Se3d>(am));
        // The Try calls and Play3dSe log an unknown name as an error, while Play2dSe below only
        // warns; none of them creates a player.
        Assert.Contains(Host.logs, l => l.type == LogType.Error && l.message.Contains("NO_SUCH_SE"));

        am.Play2dSe("NO_SUCH_SE");
        Assert.Contains(Host.logs, l => l.type == LogType.Warning && l.message.Contains("NO_SUCH_SE"));
        am.PlaySuccessSe(); // the dummy plays nothing
        Assert.Empty(AudioRig.All<Se2d>(am));
    }

    [Fact]
    public void SeLoops_KeepPlayingUntilStopped_UserKeyPairPlaysOnceAtATime()
    {
        MakeGlobal();
        var am = AudioRig.Build();
        var holder = new GameObject("Holder").transform;
        var loop2d = am.Play2dSeLoop(SeList.SE_UI_SELECT);
        var loop3d = am.TryPlay3dSeLoop(SeList.PLAYER_ATK1, holder, "enemy", "engine");
        // A second loop with the same holder, user and key is refused with null while the first
        // plays; once it stops, the pair can start again.
        Assert.Null(am.TryPlay3dSeLoop(SeList.PLAYER_ATK1, holder, "enemy", "engine"));

        Host.Run(AudioRig.cSeLength * 3);
        Assert.True(loop2d.isPlaying && loop3d.isPlaying);

        am.StopAll2dSeLoop();
        loop3d.Stop();
        Frames(2);
        Assert.False(loop2d.gameObject.activeSelf);
        // Stopped 2D loops go back to the pool with their loop flag cleared.
        Assert.False(loop2d.loop);
        Assert.NotNull(am.TryPlay3dSeLoop(SeList.PLAYER_ATK1, holder, "enemy", "engine"));
    }

    [Fact]
    public void Play3dSeClip_OnAPlayerPooledFromALoop_PlaysOnceAndPools()
    {
        MakeGlobal();
        var am = AudioRig.Build();
        // The 3D loop is stopped at once, so a player that has looped is pooled; the one-shot on
        // it must still end and pool after its 0.2 s clip.
        am.Play3dSeLoop(SeList.PLAYER_ATK1, am.transform).Stop();
        Frames(1);
        var se = am.Play3dSe(Host.CreateAudioClip("short", 0.2f), Vector3.zero);
        Host.Run(0.5f);
        Assert.False(se.gameObject.activeSelf);
    }

    [Fact]
    public void PlayBgm_PlaysIntro_SchedulesLoopAtIntroEnd_FadeoutFadesAndStops()
    {
        MakeGlobal();
        var am = AudioRig.Build();
        Assert.True(am.PlayBgm(AudioRig.sTown));
        Host.Run(0.5f);
        var intro = Assert.Single(AudioRig.Active<BgmSection>(am));
        Assert.Equal("town_intro", intro.Aus.clip.name);
        Assert.True(intro.IsPlaying());

        Host.Run(1.0f); // within 2 s of the intro's end the loop is queued
        var loop = AudioRig.Active<BgmSection>(am).Single(b => b != intro);
        Assert.Equal("town_loop", loop.Aus.clip.name);
        // At 1.5 s, 1.5 s of intro remain, inside the 2 s window, so the loop section exists but
        // its time is still 0.
        Assert.Equal(0f, loop.Aus.time);

        // 3 - 1.5 + 0.25 brings the clock to 3.25 s: the intro has ended, and the loop has played
        // about 0.25 s of its own time.
        Host.Run(AudioRig.cIntroLength - 1.5f + 0.25f);
        Assert.False(intro.IsPlaying());
        Assert.True(loop.IsPlaying());
        Assert.InRange(loop.Aus.time, 0.2f, 0.3f);
        Host.Run(AudioRig.cLoopLength); // the loop queues itself again at its end
        loop = Assert.Single(AudioRig.Active<BgmSection>(am), b => b.IsPlaying());
        Assert.Equal("town_loop", loop.Aus.clip.name);
        Assert.InRange(loop.Aus.time, 0.2f, 0.3f);

        var fade = am.FadeoutBgm(1f);
        Host.Run(0.5f);
        // Half way through a 1 s fade the volume lies between its ends; at 1.1 s the task
        // completes and no section is active.
        Assert.InRange(loop.Aus.volume, 0.1f, 0.9f);
        Host.Run(0.6f);
        Assert.True(fade.IsCompleted);
        Assert.Empty(AudioRig.Active<BgmSection>(am));
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Exception || l.type == LogType.Error);
    }

    [Fact]
    public void PlayBgm_InTheFrameTheIntroPools_PlaysTheNewIntro()
    {
        MakeGlobal();
        var am = AudioRig.Build();
        am.PlayBgm(AudioRig.sTown);
        Host.Step();
        var intro = Assert.Single(AudioRig.Active<BgmSection>(am));
        while (!intro.IsSleep()) Host.Step();
        // This call comes right after the stepping above finds the intro sleeping, so the replay
        // lands in the frame the intro is pooled; the third argument rewinds the same track.
        am.PlayBgm(AudioRig.sTown, -1f, true);
        Frames(2);
        Assert.Equal("town_intro", Assert.Single(AudioRig.Active<BgmSection>(am)).Aus.clip.name);
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Warning);
    }

    [Fact]
    public void PlayBgm_SameTrackIgnoredUnlessRewound_PlayOrStopNoneStops_VolumeApplies()
    {
        MakeGlobal();
        var am = AudioRig.Build();
        am.PlayBgm(AudioRig.sTown, 0.5f);
        Host.Run(1f);
        var intro = Assert.Single(AudioRig.Active<BgmSection>(am));
        Assert.Equal(0.5f, intro.Aus.volume);
        Assert.False(am.PlayBgm(BgmList.NONE)); // the table's entry 0 is the same track
        // The refused call leaves the playing intro alone: its time is still about 1 s.
        Assert.Equal(1f, intro.Aus.time, 0.05f);

        Assert.True(am.PlayBgm(BgmList.NONE, -1f, true));
        Frames(1);
        var again = Assert.Single(AudioRig.Active<BgmSection>(am));
        // Rewinding restarts from 0, and with the volume argument at -1 the test expects full
        // volume 1 rather than the earlier 0.5.
        Assert.True(again.Aus.time < 0.1f);
        Assert.Equal(1f, again.Aus.volume);
        am.ChangeBgmVolume(0.3f);
        Assert.Equal(0.3f, again.Aus.volume);

        Assert.True(am.PlayOrStopBgm("NONE"));
        Frames(1);
        Assert.Empty(AudioRig.Active<BgmSection>(am));
    }

    [Fact]
    public void Mixer_TakesSavedVolumesAsDecibels_MuteIsFloor()
    {
        var global = MakeGlobal();
        var am = AudioRig.Build();
        Frames(1);
        am.mMixer.GetFloat("BgmVolume", out var bgm);
        Assert.Equal(-1.938f, bgm, 3); // 80 of 100 -> 20*log10(0.8)
        am.mMixer.GetFloat("MasterVolume", out var master);
        Assert.Equal(0f, master);

        global.mSaveData.mAudioSettings.mPlayAudio = false;
        am.ApplySettingsToMixer();
        am.mMixer.GetFloat("MasterVolume", out master);
        // With audio turned off in the save data, the master is held at the -80 dB floor.
        Assert.Equal(-80f, master);
        am.ChangeMixerVolumeSe(50);
        am.mMixer.GetFloat("SeVolume", out var se);
        // 50 of 100 gives 20·log10(0.5) ≈ -6.021 dB.
        Assert.Equal(-6.021f, se, 3);
    }

    [Fact]
    public void PlayGameMusic_StopsBgmAndStartsOnDspClockAfterDelay()
    {
        MakeGlobal();
        var am = AudioRig.Build();
        Host.RegisterAsset("Audio/Music/song", Host.CreateAudioClip("song", 10f));
        am.PlayBgm(AudioRig.sTown);
        Host.Run(1f);
        // Here the delay is 0.5 s and the start position 2 s. start is the DSP time plus the
        // delay; until then the BGM is stopped and the music time reads 2.
        am.PlayGameMusic("song", 0.5, 2.0, out var start);
        Assert.Equal(UnityEngine.AudioSettings.dspTime + 0.5, start, 6);
        Host.Run(0.4f);
        Assert.Empty(AudioRig.Active<BgmSection>(am));
        Assert.Equal(2f, am.GetMusicTime(), 0.01f);
        Host.Run(0.6f);
        Assert.True(am.IsMusicPlaying());
        // At 1 s, which is 0.5 s past the scheduled start, the time is about 2 + 0.5 = 2.5.
        Assert.InRange(am.GetMusicTime(), 2.45f, 2.55f);
        // The test expects a time equal to the clip's 10 s length to be refused.
        Assert.False(am.TrySetMusicTime(10f));

        var first = am.GetComponentsInChildren<AudioSource>().Single(s => s.name == "GameMusic");
        am.PlayGameMusic("song", 0.0, 0.0, out _); // replaces the playing track
        Host.Step();
        // Replacing the track destroys the old GameMusic object, so Unity's null check makes first
        // false after a step.
        Assert.False(first);
        Assert.Single(am.GetComponentsInChildren<AudioSource>(), s => s.name == "GameMusic" && s.isPlaying);
    }

    [Fact]
    public void BgmNames_LoopStartTagAndSuffixes_ClipPathFallbacks()
    {
        // A numeric suffix such as _12.5 is read as the loop start in seconds and stripped;
        // town_loop has none, so it gives 0 and stays unchanged.
        Assert.Equal(12.5f, SoldanexAudio.CalcBgmLoopStartFromPath("town_12.5"));
        Assert.Equal("town", SoldanexAudio.RemoveBgmLoopStartTag("town_12.5"));
        Assert.Equal(0f, SoldanexAudio.CalcBgmLoopStartFromPath("town_loop"));
        Assert.Equal("town_loop", SoldanexAudio.RemoveBgmLoopStartTag("town_loop"));
        Assert.True(SoldanexAudio.HasBgmIntroSuffix("town_intro"));
        Assert.Equal("town", SoldanexAudio.RemoveBgmIntroLoopSuffix("town_loop"));
        Assert.Equal("town", SoldanexAudio.RemoveBgmIntroLoopSuffix("town_intro"));

        var info = ScriptableObject.CreateInstance<BgmInfo>();
        info.mClipPathLoop = "loop";
        Assert.Equal("loop", info.GetClipPath(true)); // loop start 0: the loop may open
        info.mLoopStart = 2f;
        // With a loop start of 2 s and no single path, no path is returned for the opening. A
        // single path, once set, is returned instead, while passing false gives the loop path.
        Assert.Equal("", info.GetClipPath(true));
        info.mClipPath = "single";
        Assert.Equal("single", info.GetClipPath(true));
        Assert.Equal("loop", info.GetClipPath(false));
    }

    [Fact]
    public void FadeAudio_LerpsFromCurrentVolume_FadeStopStops()
    {
        MakeGlobal();
        var src = new GameObject("S").AddComponent<AudioSource>();
        src.clip = Host.CreateAudioClip("c", 10f);
        src.volume = 0.8f;
        src.Play();
        var fade = SoldanexAudio.FadeStopAudio(src, 1f);
        Host.Run(0.5f);
        // Half way through 1 s the volume is near half of the starting 0.8, so the fade lerps from
        // the current volume rather than from 1.
        Assert.InRange(src.volume, 0.3f, 0.5f);
        Assert.True(src.isPlaying);
        Host.Run(0.6f);
        Assert.Equal(0f, src.volume);
        Assert.False(src.isPlaying);
    }
}
