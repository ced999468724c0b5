/*
 * Moves a Camera's orthographicSize toward a target size each Update. It does this either by a
 * timed linear lerp set up by SetSizeLerp, or by closing 20% of the remaining gap each frame.
 * InitCache fetches the camera, and Init must follow it to record the initial size, which negative
 * sizes fall back to. mIsStable shows whether the target has been reached, and WaitForStable waits
 * for it.
 */
using System.Collections;
using UnityEngine;

//orthographicSizeは視野画面半分の縦幅サイズ
public class OrthoCameraCtrl : CacheBehaviour
{
	[SerializeField]
	Camera mCamera = null;
	float mInitialSize;
	float mAimSize;
	bool mIsStable;	//設定値に到達しているか


	//lerp用
	float mLerpFromSize;
	float mLerpTime, mLerpTimeMax;

	public override bool InitCache()
	{
		mCamera = SoldanexComp.Get<Camera>( this, this );
		return true;
	}
	/// <summary>
	/// Call this after InitCache. ResetSize() and negative sizes return to the value captured here.
	/// </summary>
	public void Init() { mAimSize = mInitialSize = mCamera.orthographicSize; }
	private void Update()
	{
		if ( mCamera.orthographicSize != mAimSize )
		{
			if ( mLerpTimeMax > 0 )
			{
				// With lerp_time 0.5 and Dt 0.1, frames use params 0, 0.2, 0.4, 0.6 and 0.8, and
				// the fifth frame then snaps to mAimSize.
				var lerp_param = mLerpTime / mLerpTimeMax;
				mCamera.orthographicSize = SoldanexMath.CalcIpLerp( mLerpFromSize, mAimSize, lerp_param, eIpType.Linear, 0f );
				mLerpTime += SoldanexTime.Dt;
				if ( mLerpTime >= mLerpTimeMax )
				{
					mLerpTime = mLerpTimeMax = 0f;
					//終わりのフレームで目標値にそろえる
					mCamera.orthographicSize = mAimSize;
				}
			}
			else
			{
				// From 5 toward 10 the size goes 6, then 6.8, and so on, and it snaps once it is
				// within 0.02 so the equality test can succeed.
				mCamera.orthographicSize = Mathf.Lerp( mCamera.orthographicSize, mAimSize, 0.2f );
				if ( SoldanexMath.IsNear( mAimSize, mCamera.orthographicSize, 0.02f ) )//停止させたい微差
				{
					mCamera.orthographicSize = mAimSize;
				}
			}

		}
		mIsStable = mAimSize == mCamera.orthographicSize;
	}

	public bool SetSizeByX(float size)
	{
		// Turns a half-width into the half-height orthographicSize: 8 at aspect 16/9 gives 4.5.
		var set_size = size / mCamera.aspect;
		return SetSize( set_size );
	}

	public float GetSize()
	{
		return mCamera.orthographicSize;
	}

	public bool SetSize( float size ) //ズーム用
	{
		if ( size < 0 ) size = mInitialSize;
		if ( mAimSize != size ) {
			mAimSize = size;
			mIsStable = false;
			return true;
		}
		// An unchanged target cancels any timed lerp, so Update falls back to the 20% approach.
		StopLerp();
		return false;		//揃ってた
	}
	public void ResetSize(float size)
	{
		SetSize( size );
		SkipLerp();
	}
	public bool ResetSize()
	{
		if ( mAimSize != mInitialSize ) {
			mAimSize = mInitialSize;
			mIsStable = false;
			return true;
		}
		return false;
	}
	public void SetSizeLerp( float size, float lerp_time )
	{
		if ( size < 0 ) size = mInitialSize;
		// If the target is unchanged, a running lerp keeps its timing. A lerp_time of zero or less
		// uses the 20% approach.
		if ( mAimSize != size ) {
			mLerpFromSize = mCamera.orthographicSize;
			mAimSize = size;
			mIsStable = false;
			mLerpTimeMax = lerp_time;
			mLerpTime = 0f;
		}
	}
	void StopLerp()
    {
		mLerpTimeMax = mLerpTime = 0;
    }
	public void SkipLerp()
	{
		StopLerp();
		mCamera.orthographicSize = mAimSize;
		mIsStable = true;
	}
	IEnumerator WaitForStable_Ie()
	{
		while ( true )
		{
			if ( mIsStable ) break;
			// The flag is checked once per frame until Update reports the target reached.
			yield return new WaitForEndOfFrame();
		}
	}
	public Coroutine WaitForStable()
	{
		return StartCoroutine( WaitForStable_Ie() );
	}
}
