/*
 * Pooled positional effect source: Pop places it, and it returns itself to the pool once silent,
 * so Play must follow Pop in the same frame.
 */
using UnityEngine;

public class Se3d : PoolObj<Se3d>
{
	[SerializeField, Me(true)]
	private AudioSource mSource;

	protected override void Init()
	{
		this.gameObject.SetActive(true);
	}

	protected override void Sleep()
	{
		// Only loop is reset here; the playback time is not rewound.
		this.mSource.loop = false;
		this.gameObject.SetActive(false);
	}

	public AudioSource GetAudioSource()
	{
		return mSource;
	}

	public static Se3d Pop(Vector3 position)
	{
		Se3d se3d = PoolObj<Se3d>.PopImpl();
		se3d.transform.position = position;
		return se3d;
	}

	private void Update()
	{
        if (!Application.isFocused) {
            return;
        }

        if (!this.mSource.isPlaying) {
			PoolObj<Se3d>.Pool(this);
		}
	}
}
