/*
 * Persistent audio service that plays pooled one-shot and looping sound effects, a DSP-scheduled
 * game music track, and BGM that loops by chaining sections back to back. Effects take their clips
 * from SeTable and play through Se2d or Se3d objects, which return themselves to their pools once
 * silent. A per-frame set drops repeat requests for the same effect, and Update clears it every
 * frame. BGM state is mBgmInfo plus mBgmSections: PlayBgm starts a first section, then CtrlBgm
 * schedules each loop section to start at the DSP time the current one ends. Mixer levels come
 * from saved settings through exposed mixer parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;
using UniRx.Async;
using System;

public class AudioManager : CacheBehaviour
{
    public AudioMixer mMixer;
    public AudioMixerGroup mBgmGroup;
    public AudioMixerGroup mSeGroup;
    public AudioMixerGroup mVoiceGroup;

	/// <summary>
	/// Optional prefab for BGM sections; the BgmSection pool is configured only when this is
	/// assigned.
	/// </summary>
	public GameObject mBgmSectionOrigin;

    [SerializeField]
    SeTable mSeTable;
    [SerializeField]
    BgmTable mBgmTable;
    [SerializeField]
	GameObject mSe3dPrefab;
    [SerializeField]
	GameObject mSe2dPrefab;

    /// <summary>
    /// Track last started by PlayBgm, or null after StopBgm; PlayBgm and the fade methods use it to
    /// tell what is current.
    /// </summary>
    BgmInfo mBgmInfo;
    float mLoopStart;
    /// <summary>
    /// Sections in play order: index 0 is the one sounding now, and a second entry is its
    /// successor, scheduled to start when the first ends.
    /// </summary>
    List<BgmSection> mBgmSections;
    /// <summary>
    /// Source of the current game music track; PlayGameMusic replaces it, and the music getters and
    /// StopGameMusic expect it to be set.
    /// </summary>
    AudioSource mGameMusic;

    /// <summary>
    /// Maps fade progress to a volume multiplier in FadeoutBgm.
    /// </summary>
    public AnimationCurve mBgmFadeoutCurve;

    /// <summary>
    /// Lazy singleton: the first call instantiates the AudioManager prefab from Resources and
    /// caches its component.
    /// </summary>
    public static AudioManager gi()
    {
        if (!instance) {
            var prefab = Resources.Load<GameObject>("Prefab/Audio/AudioManager");
            var go = GameObject.Instantiate(prefab);
            go.name = "AudioManager";
            instance = go.GetComponent<AudioManager>();
        }
        return instance;
    }

    private static AudioManager instance;
    /// <summary>
    /// Last value passed to ChangeBgmVolume; newly created sections start at this level.
    /// </summary>
    float mBgmVolume = 1;

    public const float cSeVolumeDefault = 1.0f;
    public const float cBgmVolumeDefault = 1.0f;

    /// <summary>
    /// Replaces the serialized table references with the tables loaded from Resources.
    /// </summary>
    public override bool InitCache()
    {
        mSeTable = SeTable.LoadInstance();
        mBgmTable = BgmTable.LoadInstance();

		return true;
    }

    /// <summary>
    /// Effects started this frame. CtrlSe clears it every Update, so a second request for the same
    /// effect within one frame is dropped.
    /// </summary>
    HashSet<SeList> mJustPlaySeSet = new HashSet<SeList>();
    /// <summary>
    /// Looping 3D effects keyed by user name, then by key. An entry blocks TryPlay3dSeLoop from
    /// starting the same pair again until CtrlSe sees its source stop.
    /// </summary>
    Dictionary<string, Dictionary<string, Se3d>> mUserLoopSe = new Dictionary<string, Dictionary<string, Se3d>>();

    void Awake()
    {
        // gi assigns instance only after Instantiate returns, so the Awake of the copy it creates
        // still sees null and keeps itself; any copy created after that destroys itself.
        if (instance != null) {
            Debug.LogErrorFormat("AudioManager already exists.");
            DestroyImmediate(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        mBgmSections = new List<BgmSection>();

        if(mBgmSectionOrigin){
            // Sets up the pools with their prefabs, passing this manager's transform along with
            // each one.
            PoolObj<BgmSection>.SetOriginal(mBgmSectionOrigin, transform);
        }
        PoolObj<Se3d>.SetOriginal(mSe3dPrefab, transform);
        PoolObj<Se2d>.SetOriginal(mSe2dPrefab, transform);
    }

    void Start()
    {
        ApplySettingsToMixer();
    }

    public void Play2dSe(string se_name, float volume = cSeVolumeDefault, float pitch = 1.0f)
    {
        SeList se = SeList.DUMMY_2D;
        SoldanexDebug.Warning(SoldanexEnum.TryParse<SeList>(ref se,se_name),this,"2dSe[{0}] is not found.",se_name);

        // Returns without playing whenever se is still DUMMY_2D after the parse attempt, which is
        // also its starting value.
        if (se == SeList.DUMMY_2D) {
            return;
        }
        Play2dSe(se,volume,pitch);
    }

    public void TryPlay2dSe(string se_name, float volume = cSeVolumeDefault, float pitch = 1.0f)
    {
        // The DUMMY_2D check in the overload below decides whether anything plays.
        SeList se = SoldanexEnum.TryParse<SeList>( se_name );
        TryPlay2dSe(se, volume, pitch);
    }

    public void TryPlay2dSe(SeList se, float volume = cSeVolumeDefault, float pitch = 1.0f)
    {
        if (se != SeList.DUMMY_2D) {
            Play2dSe(se, volume, pitch);
        }
    }

    public void Play2dSe(SeList se, float volume = cSeVolumeDefault, float pitch = 1.0f)
    {
        if (se == SeList.DUMMY_2D) {
            Debug.LogWarningFormat("Dummy se was played");
            return;
        }
        // Per-frame dedupe: for example, three hits in one frame that request the same effect
        // produce one sound.
        if (mJustPlaySeSet.Contains(se)) {
            return;
        }
        mJustPlaySeSet.Add(se);
        // Play is called right away because Se2d.Update returns any source that is not playing to
        // the pool.
        var audio_source = Se2d.Pop(mSeTable.GetClip(se), volume, pitch ).GetAudioSource();
        audio_source.Play();
    }

    /// <summary>
    /// Skips the dedupe set and does not start playback. The caller must Play the source before
    /// that Se2d's next Update, or it goes back to the pool.
    /// </summary>
    public Se2d Pop2dDirect(SeList se, float volume = cSeVolumeDefault, float pitch = 1.0f)
    {
        return Se2d.Pop( mSeTable.GetClip(se), volume, pitch);
    }

    public void Play3dSe(string se_name, Vector3 position, float volume = cSeVolumeDefault, float pitch = 1.0f)
    {
        SeList se = SeList.PLAYER_ATK1;
        // A name that fails to parse logs an error and plays nothing.
        if(SoldanexEnum.TryParse<SeList>(ref se,se_name)){
            Play3dSe(se, position, volume, pitch);
        }else{
            Debug.LogError("Cannot Find Se : "+se_name);
        }
    }

    /// <summary>
    /// Plays any clip with no per-frame dedupe and returns the pooled object so the caller can
    /// adjust it while it sounds.
    /// </summary>
    public Se3d Play3dSe(AudioClip clip, Vector3 position, float volume = cSeVolumeDefault, float pitch = 1.0f )
    {
        var se_3d = Se3d.Pop(position);
        var audio_source = se_3d.GetAudioSource();
        audio_source.clip = clip;
        audio_source.volume = volume;
        audio_source.pitch = pitch;
        audio_source.Play();
        return se_3d;
    }

    public void DelayPlay3dSe( SeList se, Vector3 position, float delay, float volume = cSeVolumeDefault, float pitch = 1.0f )
    {
        // The dedupe check runs when the delayed call fires, not when it is scheduled.
        Task.DelayDo( delay, ()=>{ Play3dSe(se, position, volume, pitch); });
    }

    public void TryPlay3dSe(string se_name, Vector3 position, float volume = cSeVolumeDefault, float pitch = 1.0f)
    {
        SeList se = SeList.PLAYER_ATK1;
        // Unlike Play3dSe(string), a name that fails to parse is ignored silently.
        if (SoldanexEnum.TryParse<SeList>(ref se,se_name)) {
            Play3dSe(se, position, volume, pitch);
        }
    }

    public void Play3dSe(SeList se, Vector3 position, float volume = cSeVolumeDefault, float pitch = 1.0f)
    {
        // A negative volume means the default; for example, -1 becomes 1.0.
        if (volume < 0.0f) {
            volume = cSeVolumeDefault;
        }
        if (mJustPlaySeSet.Contains(se)) {
            return;
        }
        mJustPlaySeSet.Add(se);

        var se_3d = Se3d.Pop(position);

        var audio_source = se_3d.GetAudioSource();

        audio_source.clip = mSeTable.GetClip(se);
        audio_source.volume = volume;
        // Pooled sources are reused, so loop is cleared explicitly for a one-shot.
        audio_source.loop = false;
        audio_source.pitch = pitch;

        audio_source.Play();
    }


    /// <summary>
    /// Returns the looping source so the caller can stop it; once it stops, Se2d.Update hands it
    /// back to the pool.
    /// </summary>
    public AudioSource Play2dSeLoop(SeList se, float volume = cSeVolumeDefault, float pitch = 1.0f)
    {
        if (se == SeList.DUMMY_2D) {
            Debug.LogWarningFormat("Dummy se was played");
            return null;
        }

        var audio_source = Se2d.Pop(mSeTable.GetClip(se), volume, pitch).GetAudioSource();
        audio_source.Play();
        audio_source.loop = true;

        return audio_source;
    }

    public AudioSource Play3dSeLoop(SeList se, Transform parent, float volume = cSeVolumeDefault, float pitch = 1.0f)
    {
        // The position is copied from the parent once; this method does nothing else with the
        // transform.
        var se_3d = Se3d.Pop(parent.position);
        var audio_source = se_3d.GetAudioSource();
        audio_source.clip = mSeTable.GetClip(se);
        audio_source.volume = volume;
        audio_source.pitch = pitch;

        audio_source.Play();
        audio_source.loop = true;

        return audio_source;
    }

    public AudioSource TryPlay3dSeLoop(SeList se, Transform parent, string se_user, string key, float volume = cSeVolumeDefault, float pitch = 1.0f)
    {
        // Returns null without starting anything while this user/key pair is still registered.
        if (mUserLoopSe.ContainsKey(se_user) && mUserLoopSe[ se_user ].ContainsKey(key)) {
            return null;
        }
        var se_3d = Se3d.Pop(parent.position);
        var audio_source = se_3d.GetAudioSource();
        audio_source.clip = mSeTable.GetClip(se);
        audio_source.volume = volume;
        audio_source.pitch = pitch;

        audio_source.Play();
        audio_source.loop = true;

        // Registers the pair so CtrlSe can drop it once the source stops playing.
        if (!mUserLoopSe.ContainsKey(se_user)) {
            mUserLoopSe.Add(se_user, new Dictionary<string, Se3d>());
        }

        var user_data = mUserLoopSe[se_user];
        if (user_data.ContainsKey(key)) {
            Debug.LogWarningFormat(this, se_user + ":" + key + " がないはずだったのに既にある");
        }
        if (!user_data.ContainsKey(key)) {
            user_data.Add(key, se_3d);
        }

        return audio_source;
    }

    public AudioClip LoadSe(SeList se)
    {
        return mSeTable.GetClip(se);
    }

    /// <summary>
    /// Loads the clip from the same path PlayGameMusic uses and discards the result.
    /// </summary>
    public void LoadGameMusic(string music_name)
    {
        SoldanexResource.LoadSafe<AudioClip>("Audio/Music/" + music_name);
    }

    public void PlayGameMusic(string music_name, double delay_time, double play_from_time, out double scheduled_play_time, float volume_scale = 1.0f)
    {
        // BGM and any previous game music are stopped, so this track is the only one using the BGM
        // group.
        StopBgm();
        if (mGameMusic != null) {
            StopGameMusic();
        }
        var go = new GameObject("GameMusic");
        go.AddComponent<AudioSource>();
        go.transform.parent = transform;
        mGameMusic = go.GetComponent<AudioSource>();
        mGameMusic.outputAudioMixerGroup = mBgmGroup;
        mGameMusic.volume = volume_scale;
        mGameMusic.clip = SoldanexResource.LoadSafe<AudioClip>("Audio/Music/" + music_name);
        // Scheduled on the DSP clock. With dspTime at 100.0 and delay_time 0.5, playback starts at
        // 100.5, and that value is returned so callers can sync to it. UnityEngine is named
        // explicitly because AudioSettings in this class is the saved-settings type.
        double play_time = UnityEngine.AudioSettings.dspTime + delay_time;
        // Sets the start offset within the clip before scheduling.
        mGameMusic.time = (float)play_from_time;
        mGameMusic.PlayScheduled(play_time);
        scheduled_play_time = play_time;
    }

    public void StopGameMusic()
    {
        mGameMusic.Stop();
        Destroy(mGameMusic.gameObject);
    }

    public bool IsMusicPlaying()
    {
        return mGameMusic != null && mGameMusic.isPlaying;
    }

    public float GetMusicTime()
    {
        return mGameMusic.time;
    }

    public bool TrySetMusicTime(float time)
    {
        // Rejects times at or past the end. For example, 120 on a 120-second clip returns false
        // and leaves the position unchanged.
        if (time >= mGameMusic.clip.length) {
            return false;
        }

        mGameMusic.time = time;

        return true;
    }

    public float GetMusicTimeLength()
    {
        return mGameMusic.clip.length;
    }

    public void PlaySimpleLoopBgm(string bgm_name, float firstVolume = -1, bool forceRewind = false)
    {
        // Parses the name into BgmList and looks up its info; PlayBgm sets the return value and
        // the rewind rules.
        PlayBgm( mBgmTable.GetBgmInfo(SoldanexEnum.Parse<BgmList>(bgm_name) ), firstVolume, forceRewind );
    }

    public void LoadBgm(BgmList bgm_name)
    {
        // Loads both the first-section and loop-section clip paths, which may resolve to the same
        // path.
        LoadBgmClip( mBgmTable.GetBgmInfo(bgm_name), true );
        LoadBgmClip( mBgmTable.GetBgmInfo(bgm_name), false );
    }

    public bool PlayBgm(BgmList bgm_name, float firstVolume = -1, bool forceRewind = false)
    {
        return PlayBgm( mBgmTable.GetBgmInfo(bgm_name), firstVolume, forceRewind );
    }

    public bool PlayOrStopBgm(string bgm_name, float firstVolume = -1, bool forceRewind = false)
    {
        return PlayOrStopBgm( SoldanexEnum.Parse<BgmList>(bgm_name), firstVolume, forceRewind );
    }

    public bool PlayOrStopBgm(BgmList bgm_name, float firstVolume = -1, bool forceRewind = false)
    {
        // NONE stops BGM and still reports true.
        if (bgm_name == BgmList.NONE) {
            StopBgm();
            return true;
        }

        return PlayBgm( bgm_name, firstVolume, forceRewind );
    }

    string CalcBgmPath(string bgm_name)
    {
        return string.Format("Audio/Bgm/{0}", bgm_name);
    }

    /// <summary>
    /// Returns false without touching playback when the same track, compared by content through
    /// IsSame, is already current and forceRewind is false. Otherwise it tears down all sections
    /// and starts a fresh first section immediately.
    /// </summary>
    public bool PlayBgm(BgmInfo bgm_info, float firstVolume = -1f, bool forceRewind = false)
    {
        StopAllCoroutines();

        if (!forceRewind) {
            if(BgmInfo.IsSame(mBgmInfo, bgm_info)) {
                return false;
            }
        }

        mBgmInfo = bgm_info;
        mLoopStart = mBgmInfo.mLoopStart;

        DestroyBgmSectionAll();
        // The section is created at the old mBgmVolume; ChangeBgmVolume below then applies the
        // requested level, or 1.0 when firstVolume is negative.
        BgmSection bs = MakeAddBgmSection(true);
        bs.PlayNow();

        ChangeBgmVolume(firstVolume < 0f ? cBgmVolumeDefault : firstVolume);

        return true;
    }

    public void StopBgm()
    {
        StopAllCoroutines();
        // Clearing mBgmInfo lets a later PlayBgm of the same track start again instead of
        // returning false.
        mBgmInfo = null;
        DestroyBgmSectionAll();
    }

    public async UniTask FadeoutBgmIfNeed(string next_bgm_name)
    {
        BgmList next_bgm = default(BgmList);
        // Names that fail to parse do nothing.
        if (SoldanexEnum.TryParse<BgmList>(ref next_bgm, next_bgm_name)) {
            await FadeoutBgmIfNeed(next_bgm);
        }
    }

    public async UniTask FadeoutBgmIfNeed(BgmList next_bgm)
    {
        // NONE maps to null, so any current track fades out.
        BgmInfo next_info = next_bgm == BgmList.NONE ? null : mBgmTable.GetBgmInfo(next_bgm);

        // This compares by reference, not with IsSame: it fades only when something is current and
        // the next track's info object is a different one.
        if ( mBgmInfo != null && next_info != mBgmInfo ) {
            await FadeoutBgm();
        }
    }

    public async UniTask FadeoutBgm(float fade_time = -1f)
    {
        if (mBgmInfo == null) {
            return;
        }
        // A negative value means the track's default, which is 1 second unless the asset sets
        // another.
        fade_time =  fade_time < 0 ? mBgmInfo.mDefaultFadeoutTime : fade_time;

        // Captured once, so each step scales the starting level instead of compounding on the
        // previous step.
        float start_volume = GetBgmVolume();

        await Task.ForNrm(fade_time, (t)=> {
            ChangeBgmVolume( mBgmFadeoutCurve.Evaluate(t) * start_volume );
        });

        // The StopBgm after the fade also resets mBgmInfo.
        StopBgm();
    }

    bool IsBgmPlaying()
    {
        // Counts list entries, not audio playback state.
        return mBgmSections.Count > 0;
    }

    void Update()
    {
        CtrlBgm();
        CtrlSe();
    }

    void CtrlSe()
    {
        // Clearing here limits the dedupe window to one frame.
        mJustPlaySeSet.Clear();

        foreach (var user in mUserLoopSe.Keys) {
            var user_ses = mUserLoopSe[user];
            // Keys are collected first because removing from a Dictionary while enumerating its
            // keys throws.
            List<string> remove_keys = null;
            foreach (var key in user_ses.Keys) {
                if (!user_ses[key].GetAudioSource().isPlaying) {
                    if (remove_keys == null) {
                        remove_keys = new List<string>();
                    }
                    remove_keys.Add(key);
                }
            }

            if (remove_keys != null) {
                remove_keys.ForEach( x => user_ses.Remove(x));
            }
        }
    }

    void CtrlBgm()
    {
        if (IsBgmPlaying()) {
            RecoverBgmFromFailure();
            BgmSection bs = mBgmSections[0];
            // Within the last 2 seconds of the current section, and with no successor yet, the
            // handover is scheduled. The current section stops exactly at its end DSP time, and a
            // loop section is scheduled to start at that same time. The count check stops a second
            // successor from being added on later frames of that window.
            if (bs.CalcIsEndSoon() && mBgmSections.Count <= 1) {
                double end_time = 0.0;
                bs.StopScheduledAtEnd(out end_time);
                float from_time = 0.0f;
                var next_bs = MakeAddBgmSection(false);
                next_bs.PlayScheduledFromTime( end_time, from_time);
            }
        }
    }

    /// <summary>
    /// Sections that are still active are destroyed rather than pooled; the list is emptied either
    /// way.
    /// </summary>
    void DestroyBgmSectionAll()
    {
        foreach (var bs in mBgmSections) {
            if (bs.IsSleep()) continue; // already back in the pool
            Destroy(bs.gameObject);
        }
        mBgmSections.Clear();
    }

    AudioClip LoadBgmClip(BgmInfo bgm_info, bool as_first)
    {
        return SoldanexResource.LoadSafe<AudioClip>(bgm_info.GetClipPath(as_first));
    }

    /// <summary>
    /// Loads the first-section clip when as_first is set, otherwise the loop clip. It then pops a
    /// section at the current BGM volume and appends it, without starting playback.
    /// </summary>
    BgmSection MakeAddBgmSection(bool as_first)
    {
        AudioClip clip = LoadBgmClip(mBgmInfo, as_first);

        BgmSection bs = BgmSection.Pop(clip, GetBgmVolume());
        mBgmSections.Add(bs);

        return bs;
    }

    void RecoverBgmFromFailure()
    {
        // Skipped while unfocused, like BgmSection.Update, which also does nothing then.
        if (!Application.isFocused) {
            return;
        }

        // Drops destroyed sections and those that pooled themselves after finishing, so the
        // successor of a finished section becomes index 0.
        mBgmSections.RemoveAll( x => x == null || x.IsSleep() );

        if (mBgmSections.Count == 0) {
            Debug.LogWarningFormat("何故かBGMのバッファが枯れてしまったので追加します");
            // The added section is not playing yet, so the check below starts it.
            MakeAddBgmSection(false);
        }

        // When no section is sounding, the first one is played immediately.
        bool is_stopped_all = !mBgmSections.Exists( x=> x.IsPlaying() );

        BgmSection play_first = mBgmSections[0];
        if (is_stopped_all) {
            Debug.LogWarningFormat("何故かBGMの全バッファが再生を停止してしまったので先頭を再生します");
            play_first.PlayNow();
        }
    }

    /// <summary>
    /// Stored for sections created later and applied to every existing section.
    /// </summary>
    public void ChangeBgmVolume(float volume)
    {
        mBgmVolume = volume;
        foreach (var bs in mBgmSections) {
            bs.ChangeVolume(volume);
        }
    }

    public float GetBgmVolume() { return mBgmVolume; }

    public void PlaySubmitSe()
    {
        Play2dSe(SeList.SE_UI_SUBMIT);
    }

    public void PlayCancelSe()
    {
        Play2dSe(SeList.SE_UI_CANCEL);
    }

    public void PlaySelectSe()
    {
        Play2dSe(SeList.SE_UI_SELECT);
    }

    public void PlaySuccessSe()
    {
        Play2dSe(SeList.DUMMY_2D);
    }

    public void PlayDisableSe()
    {
        Play2dSe(SeList.SE_DISABLE);
    }

    public void ApplySettingsToMixer()
    {
        // Here AudioSettings is the saved-settings type, not UnityEngine.AudioSettings.
        AudioSettings st = GlobalBase.gi().SaveDataBase.mAudioSettings;

        // Each setting divided by cVolumeMax gives a rate that is converted to decibels. Master is
        // 0 dB when audio is on and cMinDecibel when it is off. The parameter names must match
        // those exposed on mMixer.
        mMixer.SetFloat("BgmVolume", SoldanexMath.RateToDecibel(st.mBgmVolume / AudioSettings.cVolumeMax));
        mMixer.SetFloat("SeVolume", SoldanexMath.RateToDecibel(st.mSeVolume / AudioSettings.cVolumeMax));
        mMixer.SetFloat("MasterVolume", st.mPlayAudio ? 0.0f : SoldanexMath.cMinDecibel);
    }

    /// <summary>
    /// Sets only the BGM mixer parameter, on the same scale as ApplySettingsToMixer; the saved
    /// settings are left unchanged.
    /// </summary>
    public void ChangeMixerVolumeBgm( int volume_setting )
    {
        mMixer.SetFloat( "BgmVolume", SoldanexMath.RateToDecibel(volume_setting / AudioSettings.cVolumeMax));
    }

    public void ChangeMixerVolumeSe(int volume_setting)
    {
        mMixer.SetFloat("SeVolume", SoldanexMath.RateToDecibel(volume_setting / AudioSettings.cVolumeMax));
    }

	/// <summary>
	/// Checks only Se2d objects that are direct children of this manager and stops those set to
	/// loop; each stopped one is then pooled by its own Update.
	/// </summary>
	public void StopAll2dSeLoop()
	{
		foreach (Transform child in this.transform) {
			if(child.TryGetComponent<Se2d>(out var se2d)){
				se2d.StopIfLoopPlaying();
			}
		}
	}
}
