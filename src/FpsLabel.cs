/*
 * Shows frames per second averaged over each 120 frames of game time and, in develop builds, the
 * last frame's real-time duration in milliseconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class FpsLabel : CacheBehaviour
{
	[SerializeField][MeAttribute(true)] Text mLabel;
	float mLastFpsTookTime;
	float mLastRealTime;
	string mLastLabel;
	int mCount;
	
	void Awake()
	{
		mLastFpsTookTime = Time.time;
		mCount = 0;
		mLastLabel = "";
		mLastRealTime = 0f;
	}
	
	void Update()
	{
		var now_real_time = Time.realtimeSinceStartup;
		// On the first frame mLastRealTime is 0, so this shows the whole time since startup.
		var delta_ms = ((now_real_time - mLastRealTime) * 1000f).ToString("F2");
		mLastRealTime = now_real_time;
		++mCount;
		const int cFpsInterval = 120;
		if(mCount%cFpsInterval==0){
			var now_time=Time.time;
			// If 120 frames take 2 seconds of Time.time, this gives 60.00.
			var fps = cFpsInterval / (now_time - mLastFpsTookTime);
			mLastLabel = "FPS:"+fps.ToString("F2");
			mLastFpsTookTime = now_time;
		}
		mLabel.text = mLastLabel + (SoldanexDebug.isDevelop? "   delta:"+delta_ms : "");
	}
}
