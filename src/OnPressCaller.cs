/*
 * A button-like component that turns pointer events into press and hover calls on an
 * IOnGUIReceiver, with hover shown either by animator clips or by scaling and tinting its
 * Graphics. The widgets and their two visual states are captured in SaveBackScaleColor, which
 * SaveShowPose calls. Start then applies the unhovered look. With mIsUseHold set, OnHold fires
 * every frame while the button stays pressed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

/// <summary>
/// ボタンのつもり
/// OnMouse〜を引き継ぐ
/// </summary>
public class OnPressCaller : KuiComponent,
	IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
	public Key mShortCutKey = Key.None;
	public bool mIsColorHover = true;
	public bool mIsScaleHover = true;
	public IOnGUIReceiver mpReceiver;
	public bool mIsUseHold = false;
	List<Graphic> mWidgets = new List<Graphic>();
	[SerializeField] bool mIsHoverByAnim;
	[SerializeField] bool mIsUnHoverByAnim;
	[SerializeField] string mHoverClipName;
	[SerializeField] string mUnHoverClipName;

	bool mIsHold = false;
	/// <summary>
	/// The current look of this object's Graphic and its descendants becomes the hover state. The
	/// unhovered color scales RGB by 0.7 and keeps alpha, so (1, 0.5, 0) becomes (0.7, 0.35, 0),
	/// and the hover scale is 1.05 times the saved scale.
	/// </summary>
	void SaveBackScaleColor()
	{
		mWidgets = new List<Graphic>();
		var g = SoldanexComp.TryGet<Graphic>(this, this);
		if(g)mWidgets.Add(g);
		SoldanexTrans.RecursiveProcess(transform, (Transform child)=>{
			var g2 = SoldanexComp.TryGet<Graphic>(this, child);
			if(g2)mWidgets.Add(g2);
		}, true);
		mUnHoverScales = new Vector3[mWidgets.Count];
		mUnHoverColors = new Color[mWidgets.Count];
		mHoverScales = new Vector3[mWidgets.Count];
		mHoverColors = new Color[mWidgets.Count];
		for(var i=0; i<mWidgets.Count; ++i){
			var color=mWidgets[i].color;
			mUnHoverColors[i]=new Color(color.r*0.7f, color.g*0.7f, color.b*0.7f, mWidgets[i].color.a);
			mHoverColors[i]=mWidgets[i].color;
			mUnHoverScales[i] = mWidgets[i].transform.localScale;
			mHoverScales[i] = mWidgets[i].transform.localScale*1.05f;
		}
	}
	
	Vector3[] mUnHoverScales;
	Vector3[] mHoverScales;
	Color[] mUnHoverColors;
	Color[] mHoverColors;

	/// <summary>
	/// Animator layer used by every hover clip played here.
	/// </summary>
	const int cHoverLayer = 1;

	protected override void Start()
	{
		base.Start();
		// If SaveShowPose has not run yet, mWidgets is empty and only the animation branches can
		// act.
		OnHoverCore(false);
	}

	private void Update()
	{
		if(mIsUseHold && mIsHold && mpReceiver){
			mpReceiver.OnHold(gameObject);
		}
	}

	/// <summary>
	/// Ignored while a level loads or when disabled. A press counts as used if hold tracking or a
	/// receiver takes it, and then it is marked as the used touch-down; otherwise a warning is
	/// logged.
	/// </summary>
	public virtual void OnPress(bool isPressed)
	{
		if( GlobalBase.gi().IsLoadingLevel() ){
			return;
		}
		if(enabled)
		{
			var isUsed = false;
			if(mIsUseHold){
				mIsHold = isPressed;
				isUsed = true;
			}
			if(mpReceiver){
				mpReceiver.OnPress(gameObject, isPressed);
				isUsed = true;
			}
			if(isUsed){
				if(isPressed)MyInput.gi().SetTouchDownUsed();
			}
			else{
				Debug.LogWarning("OnPress:"+isPressed+" is not used.", this);
			}
		}
	}
	public virtual void OnKeyHover(bool hover)
	{
		if(!enabled)return;
		if(mpReceiver)mpReceiver.OnKeyHover(gameObject, hover);
	}
	public virtual void OnHover(bool hover)
	{
		if(!enabled)return;
		OnHoverCore(hover);
		if(mpReceiver)mpReceiver.OnHover(gameObject, hover);
	}
	/// <summary>
	/// An animation flag takes precedence for its own direction and skips the scale and color
	/// changes. When the first widget is this object, only it is scaled; otherwise each widget is
	/// scaled. Colors go through ColorWithAlpha with the widget's current color.
	/// </summary>
	void OnHoverCore(bool hover)
	{
		if(mIsHoverByAnim && hover){
			mAnim.Play("Hover", cHoverLayer);
			return;
		}
		if(mIsUnHoverByAnim && !hover){
			mAnim.Play("UnHover", cHoverLayer);
			return;
		}
		if(mWidgets.Count>0){
			if(mIsColorHover || mIsScaleHover){
				if(mIsScaleHover){
					if(mWidgets[0].transform == transform){
						mWidgets[0].transform.localScale = hover ? mHoverScales[0] : mUnHoverScales[0];
					}else{
						for(var i=0; i<mWidgets.Count; ++i){
							mWidgets[i].transform.localScale = hover ? mHoverScales[i] : mUnHoverScales[i];
						}
					}
				}
				if(mIsColorHover){
					for(var i=0; i<mWidgets.Count; ++i){
						mWidgets[i].color = SoldanexColor.ColorWithAlpha((hover ? mHoverColors[i] : mUnHoverColors[i]), mWidgets[i].color);
					}
				}
				foreach(var g in mWidgets){
					// DontRequireReceiver lets widgets without a MarkAsChanged method be skipped.
					g.gameObject.SendMessage("MarkAsChanged", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
	public void PlayAnimHover(string state_name){
		mAnim.Play(state_name, cHoverLayer);
	}
	void OnTooltip(bool show)
	{
		if(enabled){
			if(mpReceiver)mpReceiver.OnTooltip(gameObject, show);
		}
	}
	public override void SaveShowPose()
	{
		base.SaveShowPose();
		SaveBackScaleColor();
	}

	/// <summary>
	/// Pointer events are dropped while IsVisible() is false.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		if(!IsVisible())return;
		OnPress(true);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if(!IsVisible())return;
		OnPress(false);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if(!IsVisible())return;
		OnHover(true);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if(!IsVisible())return;
		OnHover(false);
	}

	public void OnSelect(BaseEventData eventData)
	{
		Debug.Log(gameObject.name+", Select", this);
	}

	public void OnDeselect(BaseEventData eventData)
	{
		Debug.Log(gameObject.name+", Deselect", this);
	}
}
