/*
 * A draggable 2D block that follows the pointer through its Rigidbody2D while held, and reports
 * each step to a host panel found in its parents. The host decides whether a press is consumed,
 * whether a drag may start, and whether a release is accepted. A rejected release returns the
 * block to the pose saved when the drag started. Hinge helpers flip, rotate or snap the block
 * while moving it so the hinge point stays fixed in world space.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragBlock : CacheBehaviour, IUseTouch, IHingePosBlock,
	IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// True only between StartDrag and EndDrag; it gates pointer following in Update, release
	/// handling and hover reports.
	/// </summary>
	bool mIsHover = false;
	/// <summary>
	/// World offset from the block origin to the touch point at drag start; Update subtracts it so
	/// the block keeps its grip point instead of jumping its origin under the pointer.
	/// </summary>
	Vector3 mTouchRelPos;
	Vector3 mLastAimWp;

	IUseDragBlock mHost;
	eDirection mDir;
	/// <summary>
	/// Pivot in the block's local space, used by flip, rotation, snapping and grid placement.
	/// </summary>
	public Vector3 mHingePos = Vector3.zero;
	public bool mIsFlip;
	TouchKeeper mTouchKeeper = new TouchKeeper();

	Vector3 mDragStartPos;
	Quaternion mDragStartRot;
	float mDragTime;

	/// <summary>
	/// Resolves the rigidbody, the nearest KuiPanelControl from the parent upward, and the camera,
	/// which is read through the host's IUseDragBlock interface.
	/// </summary>
	public override bool InitCache()
	{
		mRigid = SoldanexComp.Get<Rigidbody2D>(this, this);
		mHostCache = SoldanexComp.GetInParentsOrMe<KuiPanelControl>(this, transform.parent);
		mUiCamera = (mHostCache as IUseDragBlock).GetUiCamera();
		return true;
	}

	[SerializeField][MeAttribute(true)] Rigidbody2D mRigid;
	[SerializeField] KuiPanelControl mHostCache;

	public void InitCore()
	{
		mHost = mHostCache as IUseDragBlock;

		var col = GetComponent<BoxCollider2D>();
		if(col){
			const float cCorrectPixel = 3f;
			const float cPixelToScale = 0.05208334f;
			// Divides by world scale so the collider shrinks by a fixed world amount: 3 ×
			// 0.05208334 ≈ 0.156, and with lossyScale 2 the local size drops by about 0.078 per
			// axis.
			var margin = new Vector2(cCorrectPixel*cPixelToScale/transform.lossyScale.x, cCorrectPixel*cPixelToScale/transform.lossyScale.y);
			col.size -= margin;
		}
		mDragTime = 0f;
	}

	private void Awake()
	{
		// InitCore runs here only when the host was already cached; otherwise mHost stays unset
		// until InitCore is called.
		if(mHostCache!=null){
			InitCore();
		}
	}

	public Vector3 GetAimWp()
	{
		return mLastAimWp;
	}

	UnityEngine.Camera mUiCamera;

	void Update()
	{
		if(mIsHover){
			var sp = MyInput.gi().GetTouchPosition(this);
			// Uses the same screen-to-world conversion as StartDrag, so the aim and mTouchRelPos
			// are in the same space.
			var aim = SoldanexCamera.ScreenToWorldPointFlex(mUiCamera, new Vector3(sp.x, sp.y, -mUiCamera.transform.position.z) ) - mTouchRelPos;
			// The aim is kept apart from the body position, since MovePosition goes through
			// physics; GetAimWp and the gizmo read this value.
			mLastAimWp = aim;
			mRigid.MovePosition(aim);
			mHost.OnDragStay(this);

			// Accumulated only while dragging; StartDrag and InitCore reset it to zero.
			mDragTime += TimeManager.gi().GetDeltaTime();
		}
	}

	public float GetDragTime()
	{
		return mDragTime;
	}

	/// <summary>
	/// One static buffer shared by every instance, so GetCollider allocates nothing.
	/// </summary>
	private static Collider2D[] cColsBuffer = new Collider2D[32];

	public void SetBodyType(RigidbodyType2D body_type)
	{
		mRigid.bodyType = body_type;
	}
	/// <summary>
	/// Registers the touch with MyInput before reading its position, then records the pose that
	/// ResetToStart restores.
	/// </summary>
	public void StartDrag()
	{
		mIsHover = true;
		mRigid.bodyType = mHost.GetDragType();
		MyInput.gi().StartTouch(this);
		var sp = MyInput.gi().GetTouchPosition(this);
		var wp = SoldanexCamera.ScreenToWorldPointFlex(mUiCamera, new Vector3(sp.x, sp.y, -mUiCamera.transform.position.z) );
		mTouchRelPos = wp - transform.position;

		mDragStartPos = transform.position;
		mDragStartRot = transform.rotation;
		mDragTime = 0f;
	}
	/// <summary>
	/// Moves the pose ResetToStart returns to without changing the drag state.
	/// </summary>
	public void StoreDragStart()
	{
		mDragStartPos = transform.position;
		mDragStartRot = transform.rotation;
	}
	public void EndDrag()
	{
		mIsHover = false;
		// Static keeps the released block where it stopped until the host or a reset moves it.
		mRigid.bodyType = RigidbodyType2D.Static;
	}
	public void ResetToStart()
	{
		transform.position = mDragStartPos;
		transform.rotation = mDragStartRot;
	}
	/// <summary>
	/// A press is first offered to the host; if the host returns true the press is marked used and
	/// no drag starts. Otherwise a press starts a drag when IsCanDrag allows, and a release ends
	/// it, resetting the pose when OnDragReleased returns false.
	/// </summary>
	public void OnPress(bool isPressed)
	{
		if(enabled){
			if(isPressed && !MyInput.gi().IsTouchDown()){//同一フレームで裏にあるものいじられると困る
				return;
			}
			if(mHost.OnPress(this, isPressed)){
				if(isPressed){
					MyInput.gi().SetTouchDownUsed();
				}
				return;
			}
			if(isPressed){
				if(!mHost.IsCanDrag(this))return;
				StartDrag();
				mHost.OnDragStarted(this);
			}
			else{
				// A release with no active drag is ignored, e.g. after the host consumed the
				// press.
				if(!mIsHover)return;
				EndDrag();
				if(!mHost.OnDragReleased(this)){
					ResetToStart();
				}
			}
		}
	}
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.TransformPoint(mHingePos), transform.lossyScale.x*0.3f);
		Gizmos.color = Color.cyan;
		if(mIsHover){
			Gizmos.DrawWireSphere(mLastAimWp, transform.lossyScale.x*2f);
		}
	}

	public Vector3 GetHingePosRaw()
	{
		return mHingePos;
	}
	public Vector3 GetHingePosLocal()
	{
		return transform.parent.InverseTransformPoint(GetHingePos());
	}
	public Vector3 GetHingePos()
	{
		return transform.TransformPoint(mHingePos);
	}
	public eDirection GetDir()
	{
		return mDir;
	}

	/// <summary>
	/// The rotation is rebuilt from mIsFlip and mDir alone, with y 180° mirroring and z = mDir ×
	/// 90° (value 1 gives 90°). The position is then shifted by the hinge's displacement so the
	/// hinge stays put.
	/// </summary>
	public void FlipAtHinge()
	{
		var hp = GetHingePos();
		mIsFlip = !mIsFlip;
		transform.rotation = Quaternion.Euler(0f, (mIsFlip? 180: 0), (int)mDir*90);
		var hp2 = GetHingePos();
		transform.position += hp-hp2;
	}

	/// <summary>
	/// mDir comes from the block's up vector; rotate_max 2 or 4 uses VectorXyToDir, and any other
	/// value uses VectorXyToDir8.
	/// </summary>
	public void RefleshDir(int rotate_max)
	{
		if(rotate_max == 2){
			mDir = DirUtil.VectorXyToDir(transform.up);
		}
		else if(rotate_max == 4){
			mDir = DirUtil.VectorXyToDir(transform.up);
		}
		else{
			mDir = DirUtil.VectorXyToDir8(transform.up);
		}
	}

	public Vector3 GetDragStartPos()
	{
		 return mDragStartPos;
	}
	public Quaternion GetDragStartRot()
	{
		 return mDragStartRot;
	}

	public TouchKeeper GetTouchKeeper()
	{
		return mTouchKeeper;
	}

	/// <summary>
	/// With grid (1, 0) and grid_size 0.5, this returns the world point of local hinge + (0.5, 0,
	/// 0).
	/// </summary>
	public Vector3 GetGridedPos(Veci2 grid, float grid_size)
	{
		return transform.TransformPoint(mHingePos + grid.vector3Xy * grid_size);
	}

	public Vector3 GetGridedPos(Vector3 db_local)
	{
		return transform.TransformPoint(mHingePos + db_local);
	}

	/// <summary>
	/// The angle difference is wrapped into [-180, 180] and clamped to ±15° per call. For a target
	/// of 350° and a current angle of 10°, the difference 340 becomes -20, is clamped to -15, and
	/// the aim becomes -5°. Angular velocity is zeroed, and the position is set so the hinge sits
	/// on aim_hinge_wp using the transform's current rotation.
	/// </summary>
	public void SetRotWithRigid(Vector3 aim_hinge_wp, Quaternion rot)
	{
		var tgt_r = rot.eulerAngles.z;
		float rot_df = tgt_r - mRigid.rotation;

		for(;rot_df>180f;rot_df-=360f);
		for(;rot_df<-180f;rot_df+=360f);

		rot_df = Mathf.Clamp(rot_df, -15, 15);

		tgt_r = mRigid.rotation + rot_df;

		mRigid.MoveRotation(tgt_r);

		mRigid.angularVelocity = 0f;
		transform.position = aim_hinge_wp - transform.TransformVector(mHingePos);
	}
	public void SetRotAtHinge(Vector3 aim_hinge_wp, Quaternion rot)
	{
		transform.rotation = rot;
		transform.position = aim_hinge_wp - transform.TransformVector(mHingePos);
	}
	/// <summary>
	/// The flip is removed before reading z so snapping works on the plain z angle, then
	/// re-applied. The unit is 360 / rotate_max, so 4 gives 90°. The hinge's world position is
	/// restored afterward.
	/// </summary>
	public void SnapRotation(int rotate_max)
	{
		var hinge_wp = GetHingePos();
		var rot = transform.rotation;
		var aim_unit_r = 360f / rotate_max;
		if(mIsFlip){
			rot *= Quaternion.Euler(0f, 180f, 0f);
		}
		var snapped = Quaternion.Euler(0f, 0f, SoldanexMath.GetNearGridCenter(rot.eulerAngles.z, aim_unit_r));
		if(mIsFlip){
			snapped = snapped * Quaternion.Euler(0f, 180f, 0f);
		}
		transform.rotation = snapped;
		transform.position = hinge_wp - transform.TransformVector(mHingePos);
	}

	public Transform GetTransform()
	{
		return transform;
	}

	/// <summary>
	/// Returns the first attached collider, or null if none. The static buffer is shared, so the
	/// result is read at once.
	/// </summary>
	public Collider2D GetCollider()
	{
		if(mRigid.attachedColliderCount>0)
		{
			mRigid.GetAttachedColliders(cColsBuffer);
			return cColsBuffer[0];
		}
		return null;
	}
	public void OnPointerDown(PointerEventData eventData)
	{
		OnPress(true);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		OnPress(false);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Hover is reported only when not dragging and the host currently allows dragging this
		// block.
		if(!mIsHover && mHost.IsCanDrag(this)){
			mHost.OnHover(this, true);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if(!mIsHover && mHost.IsCanDrag(this)){
			mHost.OnHover(this, false);
		}
	}
}
