/*
 * A scene transition that shows or hides a KuiComponent with an optional sound. The object is
 * activated before showing and deactivated after hiding. A positive ease time overrides the
 * component's ease time for that one transition and is reset afterward; the default -1 keeps the
 * configured time.
 */
using Constant;
using UniRx.Async;
using UnityEngine;
using SE_LIST = Constant.SeList;

public class ShowHideTransitionPanel : SceneTransitionBase
{
	[MeAttribute(true)][SerializeField] KuiComponent mComp;
	[EnumString(typeof(SE_LIST))]
	public string mShowSe;
	[EnumString(typeof(SE_LIST))]
	public string mHideSe;
	//メイン開始
	public override async UniTask StartEaseIn(float ease_time_in=-1f)
	{
		gameObject.SetActive(true);
		if(ease_time_in>0f)mComp.SetEaseTimeIn(ease_time_in);
		if(!string.IsNullOrEmpty(mShowSe))AudioManager.gi().Play2dSe(mShowSe, 1f, 1f);
		await mComp.ShowTs();
		if(ease_time_in>0f)mComp.ResetEaseTimeIn();
	}

	//終了開始
	public override async UniTask StartEaseOut(float ease_time_out=-1f)
	{
		if(ease_time_out>0f)mComp.SetEaseTimeOut(ease_time_out);
		if(!string.IsNullOrEmpty(mHideSe))AudioManager.gi().Play2dSe(mHideSe, 1f, 1f);
		await mComp.HideTs();
		if(ease_time_out>0f)mComp.ResetEaseTimeOut();
		gameObject.SetActive(false);
	}
}
