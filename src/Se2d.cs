/*
 * Pooled non-positional effect source that returns itself to the pool as soon as it is not
 * playing.
 */
using UnityEngine;

public class Se2d : PoolObj<Se2d>
{
	[SerializeField, Me(true)]
	private AudioSource mSource;

	protected override void Init()
	{
		this.gameObject.SetActive(true);
	}

	/// <summary>
	/// Rewinds and clears loop so a reused source starts as a one-shot.
	/// </summary>
	protected override void Sleep()
	{
		mSource.time = 0.0f;
		this.mSource.loop = false;
		this.gameObject.SetActive(false);
	}

	public static Se2d Pop(AudioClip clip, float volume, float pitch)
	{
		Se2d p = PoolObj<Se2d>.PopImpl();

		AudioSource source = p.GetAudioSource();
		source.clip = clip;
		source.pitch = pitch;
		source.volume = volume;

		return p;
	}

	public AudioSource GetAudioSource()
	{
		return mSource;
	}

	private void Update()
	{
        // Callers must Play in the same frame as Pop, because the next Update pools any silent
        // source; nothing is pooled while the app is unfocused.
        if (!Application.isFocused) {
            return;
        }

		if (!this.mSource.isPlaying) {
			PoolObj<Se2d>.Pool(this);
		}
	}

	public void StopIfLoopPlaying()
	{
		if (mSource.loop) {
			if (mSource.isPlaying) {
				mSource.Stop();
			}
		}
	}
}
