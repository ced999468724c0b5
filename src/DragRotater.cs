/*
 * A rotation handle that turns a DragBlock about its hinge while pressed. The angle comes from the
 * pointer's sweep around the hinge position captured at press time. The host panel
 * (IUseRotateBlock) decides whether rotation may start, which body type is used, and whether the
 * release is accepted. A rejected release restores the start rotation. AppearToBlock places the
 * handle on a block's hinge and Kill hides it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragRotater : CacheBehaviour, IUseTouch, IPointerDownHandler, IPointerUpHandler
{
	DragBlock mTarget;
	bool mIsHover=false;
	IUseRotateBlock mHost;
	Vector3 mTouchStartWp;
	Vector3 mStartHingePos;
	float mDragStartAngle;
	Quaternion mStartRot;

	TouchKeeper mTouchKeeper = new TouchKeeper();
	[SerializeField] KuiPanelControl mHostCache;
	[SerializeField] Camera mUiCamera;

	public override bool InitCache()
	{
		mHostCache = SoldanexComp.Get<KuiPanelControl>(this, transform.parent);
		// The camera is taken from the child named "2DCamera" under the grandparent.
		mUiCamera = SoldanexComp.Get<Camera>(this, transform.parent.parent.Find("2DCamera"));
		return true;
	}

	void Awake()
	{
		mHost = mHostCache as IUseRotateBlock;
		// A DragBlock on this same object becomes the target and is disabled, so its own OnPress
		// and Update ignore input; without one the handle is deactivated until AppearToBlock.
		var block = SoldanexComp.Get<DragBlock>(this, this);
		if(block){
			mTarget = block;
			mTarget.enabled = false;
		}else{
			gameObject.SetActive(false);
		}
	}

	void Update()
	{
		if(mIsHover){
			var sp = MyInput.gi().GetTouchPosition(this);
			var wp = SoldanexCamera.ScreenToWorldPointFlex(mUiCamera, new Vector3(sp.x, sp.y, -mUiCamera.transform.position.z) );
			var handle_pos = mTouchStartWp - mStartHingePos;
			var drag_pos = wp - mStartHingePos;
			// Zeroing z keeps FromToRotation in the XY plane, so the result turns about z. A press
			// at hinge+(1,0) and a pointer at hinge+(0,1) add 90° to the start rotation.
			handle_pos.z = 0;
			drag_pos.z = 0;
			var drag_rot = Quaternion.FromToRotation(handle_pos, drag_pos) * mStartRot;
			// Dynamic bodies rotate through SetRotWithRigid, limited to 15° per frame, and other
			// types are set directly.
			if(mHost.GetRotateType() == RigidbodyType2D.Dynamic){
				mTarget.SetRotWithRigid(mStartHingePos, drag_rot);
			}else{
				mTarget.SetRotAtHinge(mStartHingePos, drag_rot);
			}
			mHost.OnRotateStay(mTarget);
		}
	}

	//DragBlockへの追従
	public void AppearToBlock(DragBlock target)
	{
		gameObject.SetActive(true);
		transform.position = target.GetHingePos();
		mTarget = target;
	}

	public void Kill()
	{
		gameObject.SetActive(false);
		mTarget = null;
	}

	void OnPress(bool isPressed)
	{
		if(enabled){
			if(isPressed && !MyInput.gi().IsTouchDown()){//入力イベントは排他的
				return;
			}
			if(isPressed){
				if(!mHost.IsCanRotate(mTarget))return;
				var drag_type = mHost.GetRotateType();
				mIsHover = true;
				MyInput.gi().StartTouch(this);
				var sp = MyInput.gi().GetTouchPosition(this);
				var wp = SoldanexCamera.ScreenToWorldPointFlex(mUiCamera, new Vector3(sp.x, sp.y, -mUiCamera.transform.position.z) );
				mTouchStartWp = wp;
				mStartRot = mTarget.transform.rotation;
				mStartHingePos = mTarget.GetHingePos();
				mTarget.SetBodyType(drag_type);
				mHost.OnRotateStarted(mTarget);
			}
			else{
				// A release with no active rotation is ignored; if the host rejects it, the start
				// rotation is restored about the start hinge.
				if(!mIsHover)return;
				mIsHover = false;
				mTarget.SetBodyType(RigidbodyType2D.Static);
				if(!mHost.OnRotateReleased(mTarget)){
					mTarget.SetRotAtHinge(mStartHingePos, mStartRot);
				}
			}
		}
	}

	private void OnDrawGizmos()
	{
		if(mTarget==null)return;
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(mTarget.GetHingePos(), transform.lossyScale.x*3f);
	}

	public TouchKeeper GetTouchKeeper()
	{
		return mTouchKeeper;
	}
	/// <summary>
	/// True while a rotation drag is in progress.
	/// </summary>
	public bool IsYield()
	{
		return mIsHover;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		OnPress(true);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		OnPress(false);
	}
}
