/*
 * Pooled AudioSource wrapper for one piece of BGM; AudioManager keeps a list of these and chains
 * them with DSP-scheduled stops and starts.
 */
using UnityEngine;

public class BgmSection : PoolObj<BgmSection>
{
	[SerializeField, Me(true)]
	private AudioSource mAus;

	/// <summary>
	/// Set once the source has been seen playing, so a freshly popped section that is waiting for
	/// its scheduled start is not pooled early.
	/// </summary>
	bool mIsAlreadyPlay;

	public static BgmSection Pop(AudioClip clip, float volume)
	{
		BgmSection p = PoolObj<BgmSection>.PopImpl();
		p.Init(clip, volume);
		return p;
	}

	protected override void Init()
	{
		this.gameObject.SetActive(true);
		this.mAus.time = 0f;
	}

	protected override void Sleep()
	{
		this.gameObject.SetActive(false);
	}

	public void Init(AudioClip clip, float volume)
	{
		this.mAus.clip = clip;
		this.mAus.volume = volume;
		// 0 is the highest AudioSource priority.
		this.mAus.priority = 0;
		this.mIsAlreadyPlay = false;
	}

	public void ChangeVolume( float volume )
	{
		this.mAus.volume = volume;
	}

	private void Update()
	{
        if (!Application.isFocused) {
            return;
        }

		if (this.mAus.isPlaying && !this.mIsAlreadyPlay) {
			this.mIsAlreadyPlay = true;
		}
		// Once a section has played, stopping means it has finished, so it returns itself to the
		// pool.
		if (!this.mAus.isPlaying && this.mIsAlreadyPlay) {
			PoolObj<BgmSection>.Pool(this);
		}
	}

	public AudioSource Aus
	{
		get
		{
			return this.mAus;
		}
	}

	public bool IsSleep()
	{
		return !gameObject.activeSelf;
	}

    public void PlayNow()
    {
        mAus.Play();
    }

    public bool IsPlaying()
    {
        return mAus.isPlaying;
    }

    public bool CalcIsEndSoon()
    {
        // True within the last 2 seconds, for example past 118 s of a 120 s clip.
        return
            mAus.isPlaying &&
            (mAus.time > (mAus.clip.length - 2.0f));
    }

    public void StopScheduledAtEnd(out double scheduled_end_time)
    {
        // Converts the remaining samples to seconds through a whole count of 44.1 kHz samples. For
        // example, 48000 samples left at 48000 Hz gives 44100, which is 1.0 s.
        double remaining_time = (ulong)((mAus.clip.samples - mAus.timeSamples) * 44100.0f / mAus.clip.frequency) / 44100.0;
        double dsp_time = UnityEngine.AudioSettings.dspTime;

        scheduled_end_time = dsp_time + remaining_time;
        mAus.SetScheduledEndTime( scheduled_end_time );
    }

    public void PlayScheduledFromTime( double scheduled_dsp_time, float from_time )
    {
        mAus.PlayScheduled( scheduled_dsp_time );
    }
}
