/*
Soldanex.Cameraパッケージのポーザーのインターフェース
カメラコンポーネントを持つとか継承するとかすると複雑で辛くなるので、
ロジックだけはここに抽出して、実際のカメラはCameraCtrlが受け持つ
unityCameraは常に独立していて、私のCameraCtrlは常にunityCameraを追従追跡するようにする
CameraCtrl->unityCamera->AudioListener
*/
using UnityEngine;

public abstract class CameraPoserBase
{
	//シリアライズでスナップしたい場合は値渡しして作るのがいいので、参照、refのoutはやめて直接型指定で返す
	public abstract void GetPositionAndLookAt( out UnityEngine.Vector3 position, out UnityEngine.Vector3 look_at );
	public abstract eCameraType GetCameraType();
	//↑を個別に使うもんだが、↑の方が無駄に計算してるなら実装を変える
	public virtual UnityEngine.Vector3 GetOnlyPosition()
	{
		Vector3 position, look_at;
		GetPositionAndLookAt( out position, out look_at );
		return position;
	}
	public virtual UnityEngine.Vector3 GetOnlyLookAt()
	{
		Vector3 position, look_at;
		GetPositionAndLookAt( out position, out look_at );
		return look_at;
	}
	public virtual float GetDistance()
	{
		Vector3 position, look_at;
		GetPositionAndLookAt( out position, out look_at );
		return ( position - look_at ).magnitude;
	}
	public Vector3 GetForward()	 { return GetRotation() * Vector3.forward; }
	public Vector3 GetUp()		 { return GetRotation() * Vector3.up; }
	public Vector3 GetRight()	 { return GetRotation() * Vector3.right; }
	public virtual UnityEngine.Quaternion GetRotation()
	{
		Vector3 position, look_at;
		GetPositionAndLookAt( out position, out look_at );
		return Quaternion.LookRotation( look_at - position, Vector3.up ); //正面方向に対し2番目の方向は必ず世界軸とする		
	}


	public virtual CameraPoserBase Clone() { return MemberwiseClone() as CameraPoserBase; }
	public virtual void OnDrawGizmos( Transform transform ) { }
}

public class EulerDirCtrl
{
	float mYaw, mPitch;
	float mPitchMin, mPitchMax;
	public EulerDirCtrl( Vector3 front_dir, float pitch_min, float pitch_max )
	{
		mYaw = SoldanexMath.Mod( 90f - SoldanexVec.SignedAngleXz( front_dir ), 360f );
		mPitch = -90f + Vector3.Angle( Vector3.up, front_dir );
		mPitchMin = pitch_min;
		mPitchMax = pitch_max;
	}
	//単位回転運動からunity3dの座標系、zを正面にして角度をつけたときのxy平面に写した後の傾き、で計算してます
	public Vector3 GetForward()
	{
		return Quaternion.Euler( mPitch, mYaw, 0 ) * Vector3.forward;
	}
	//カメラのフォーカス位置を中心に、カメラ位置を動かす（カメラ観点なら、カメラは回りカメラに対するフォーカス位置は回らない)
	public void RotateRight( float degree ) //水平回転
	{
		mYaw += degree;
	}
	public void RotateUp( float degree ) //垂直回転
	{
		mPitch = Mathf.Clamp( mPitch + degree, mPitchMin, mPitchMax ); //90°以上でちょっと引き返した後違う回転になって不自然、-89°グラグラムズイ
	}
	public float GetYaw() { return mYaw; }
	public void SetYaw( float yaw ) { mYaw = yaw; }
	public float GetPitch() { return mPitch; }
	public void SetPitch( float pitch ) { mPitch = Mathf.Clamp( pitch, mPitchMin, mPitchMax ); }
	public EulerDirCtrl Clone() { return MemberwiseClone() as EulerDirCtrl; }
}
public class CameraFirstPerson : CameraPoserBase
{
	Camera mCameraCache;

	EulerDirCtrl mDirCtrl;

	Vector3 mPosition;
	public const float cLookDis = 1;
	public CameraFirstPerson( Camera camera_cache, Vector3 position, Vector3 front_dir, float pitch_min, float pitch_max )
	{
		mCameraCache = camera_cache;
		mPosition = position;
		mDirCtrl = new EulerDirCtrl( front_dir, pitch_min, pitch_max );
	}
	public override eCameraType GetCameraType() { return eCameraType.FirstPerson; }
	public override void GetPositionAndLookAt( out UnityEngine.Vector3 position, out UnityEngine.Vector3 look_at )
	{
		position = mPosition;
		Vector3 forward_axis = mDirCtrl.GetForward();
		look_at = mPosition + forward_axis * cLookDis;
	}
	public void Rotate( Vector2 normalized_move )
	{
		Vector2 move = mCameraCache.fieldOfView * normalized_move;
		mDirCtrl.RotateRight( -move.x );
		mDirCtrl.RotateUp( -move.y );

	}
	public EulerDirCtrl GetDirCtrl() { return mDirCtrl; }
	public override CameraPoserBase Clone() { var ret = base.Clone() as CameraFirstPerson; ret.mDirCtrl = mDirCtrl.Clone(); return ret; }

}
//かつてのカメラフォーカス用
//2d時、z軸（前方面）を基準に回転して、フォーカスポイントを動かせる
public abstract class CameraFocus2dBase : CameraPoserBase
{
	public const float cDisMin = 5f;
	public const float cDisMax = 43f;
	protected float mAimDistance;
	protected Quaternion mRot;
	Bounds mPosBounds;
	public CameraFocus2dBase( float aim_distance, Quaternion rot )
	{
		mAimDistance = aim_distance;
		mRot = rot;
	}
	protected abstract Vector3 GetLookAt();
	public override Quaternion GetRotation()
	{
		//z軸の角度は常に0にすべきでない。2dだからといって、3dでもバイク等はモデルがロール回転を持つ。回転しないのは2dゲーム限定。
		return mRot;
	}

	public override float GetDistance() { return mAimDistance; }
	public void SetPosBounds( Bounds bounds ) { mPosBounds = bounds; }
	public Bounds GetPosBounds() { return mPosBounds; }
	public void ClearPosBounds() { mPosBounds = SoldanexBounds.Empty(); }
	public override void GetPositionAndLookAt( out UnityEngine.Vector3 position, out UnityEngine.Vector3 look_at )
	{
		look_at = GetLookAt();

		//フォーカス位置がカメラにうつらないと困るので、首振り等はできるものの位置変化は固定
		Vector3 unit_x, unit_y, unit_z;
		SoldanexVec.GetUnitXyz( out unit_z, out unit_y, out unit_x, mRot );
		position = look_at - unit_z * mAimDistance;

		if ( mPosBounds.extents.sqrMagnitude > 0 ) //bounds全部0かどうか
		{
			var diff = mPosBounds.ClosestPoint( position ) - position;
			look_at += diff; //外側にちかければ、外に追いやるように視点もへこませる
			position += diff; //外側にちかけれは外に追いやるように移動させる
		}

	}
	public void Zoom( float zoomRate )
	{
		mAimDistance *= 1 / zoomRate;
		mAimDistance = Mathf.Clamp( mAimDistance, cDisMin, cDisMax );
	}
	public void SetDistance( float distance ) { mAimDistance = distance; }
	public void SetRotation( Quaternion rotation ) { mRot = rotation; }
	public override void OnDrawGizmos( Transform transform )
	{
		base.OnDrawGizmos( transform );
		if ( mPosBounds.extents.sqrMagnitude > 0 ) //bounds全部0かどうか
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireCube( mPosBounds.center, mPosBounds.size );
		}

	}

}

//プレイヤーを捉えるタイプ
public class CameraFollow2d : CameraFocus2dBase
{
	ICameraTarget mTarget;
	Vector3 mLastLookAt;
	Vector3 mMoveMarginSize;

	bool mIsInit = true;
	public CameraFollow2d( ICameraTarget target, float aim_distance, Vector3 move_margin_size, Quaternion rot )
		: base( aim_distance, rot )
	{
		mTarget = target;
		mMoveMarginSize = move_margin_size;
	}
	protected override Vector3 GetLookAt()
	{
		Vector3 look_at = mTarget.GetFocusPosition();
		if ( mIsInit )
		{
			mIsInit = false;
		} else if ( mMoveMarginSize.sqrMagnitude > 0 )
		{
			//近い値はそのまま、遠い値はmoveMarginで止まった値を計算して返す
			var bounds = new Bounds( look_at, mMoveMarginSize * 2 );
			//境界面の矩形内部
			look_at = bounds.ClosestPoint( mLastLookAt );

		}

		mLastLookAt = look_at;
		return look_at;
	}
	public ICameraTarget GetTarget() { return mTarget; }
	public override eCameraType GetCameraType() { return eCameraType.Follow2d; }

}

//現状2d視点のフォーカスポイント
public class CameraLookPoint2d : CameraFocus2dBase
{
	Camera mCameraCache;
	Vector3 mFocusPoint;


	public CameraLookPoint2d( Camera camera_cache, Vector3 focus_point, float aim_distance, Quaternion rot )
		: base( aim_distance, rot )
	{
		mFocusPoint = focus_point;
		mCameraCache = camera_cache;

	}
	protected override Vector3 GetLookAt() { return mFocusPoint; }
	public void Move( Vector3 move ) { mFocusPoint += move; }
	//カメラに対する正射影平面を動かしつつ、一方で距離を変えない、その結果フォーカスポイントが、
	//XYだけのパン、遠くだと大きく動くのでどちらでも
	public void Pan( Vector2 normalizedMove )
	{
		Vector3 unit_right, unit_up; SoldanexVec.GetUnitXy( out unit_right, out unit_up, mRot );
		Vector2 move = Mathf.Tan( mCameraCache.fieldOfView * Mathf.PI / 180 ) * normalizedMove * mAimDistance;
		mFocusPoint += -( unit_up * move.y + unit_right * move.x );
	}
	//カメラに対する正射影平面を動かしつつ、一方で距離を変えない、その結果フォーカスポイントが、
	//その平面と世界水平平面の交線上から移動するすなわち見た目上近づく
	public void PanHorizontal( Vector2 normalizedMove )
	{
		Vector3 pre_focus_point = mFocusPoint;
		Pan( normalizedMove );
		Vector3 unit_x, unit_y, unit_z;
		SoldanexVec.GetUnitXyz( out unit_z, out unit_y, out unit_x, GetRotation() );
		var ortho_side = unit_y; ortho_side.y = 0;
		if ( SoldanexVec.IsNearZero( ref ortho_side, 0.0001f ) ) return;
		ortho_side.Normalize();
		float theta = Vector3.Angle( unit_y, ortho_side );
		var v_diff = mFocusPoint - pre_focus_point; //単位回転の伴わないズレの方向
		v_diff = SoldanexVec.GetVFoot( v_diff, unit_z ); //単位回転の伴わないズレのうちzに射影した部分
		float to_move_length = Mathf.Tan( theta * Mathf.Deg2Rad ) * v_diff.magnitude;
		float dot_sign = Vector3.Dot( v_diff, GetUp() ) >= 0 ? 1 : -1;
		mFocusPoint += ortho_side * to_move_length * dot_sign;
		mFocusPoint.y = pre_focus_point.y;

	}

	public override eCameraType GetCameraType() { return eCameraType.LookPoint2d; }

}
public class CameraLookPoint3d : CameraPoserBase
{
	EulerDirCtrl mDirCtrl;
	Vector3 mFocusPoint;
	float mAimDistance;
	public CameraLookPoint3d( Camera camera_cache, Vector3 focus_point, float aim_distance, Quaternion rot )
	{
		mDirCtrl = new EulerDirCtrl( rot * Vector3.forward, -89, 89 );
		mAimDistance = aim_distance;
		mFocusPoint = focus_point;
	}
	public override eCameraType GetCameraType() { return eCameraType.Other; }
	public override void GetPositionAndLookAt( out UnityEngine.Vector3 position, out UnityEngine.Vector3 look_at )
	{
		look_at = mFocusPoint;
		position = look_at + -mDirCtrl.GetForward() * mAimDistance;
	}
	public EulerDirCtrl GetDirCtrl() { return mDirCtrl; }
	public override CameraPoserBase Clone() { var ret = base.Clone() as CameraLookPoint3d; ret.mDirCtrl = mDirCtrl.Clone(); return ret; }

}
//追従する対象を軸に回転できるカメラ
public class CameraOrbitFollow3d : CameraPoserBase
{
	EulerDirCtrl mDirCtrl;
	ICameraTarget mTarget;
	float mAimDistance;
	public CameraOrbitFollow3d( Camera camera_cache, ICameraTarget target, float aim_distance, Quaternion rot )
	{
		mDirCtrl = new EulerDirCtrl( rot * Vector3.forward, -89, 89 );
		mAimDistance = aim_distance;
		mTarget = target;
	}
	public override eCameraType GetCameraType() { return eCameraType.Other; }
	public override void GetPositionAndLookAt( out UnityEngine.Vector3 position, out UnityEngine.Vector3 look_at )
	{
		look_at = mTarget.GetFocusPosition();
		position = look_at + -mDirCtrl.GetForward() * mAimDistance;
	}
	public EulerDirCtrl GetDirCtrl() { return mDirCtrl; }
	public override CameraPoserBase Clone() { var ret = base.Clone() as CameraOrbitFollow3d; ret.mDirCtrl = mDirCtrl.Clone(); return ret; }
	public void SetAimDistance( float distance ) { mAimDistance = distance; }
	public void SetTarget( ICameraTarget target ) { mTarget = target; }
}
public class CameraSyncTransform : CameraPoserBase
{
	Transform mSyncTrans;

	public CameraSyncTransform( Transform sync_trans ) { mSyncTrans = sync_trans; }
	public override eCameraType GetCameraType() { return eCameraType.Other; }
	public override void GetPositionAndLookAt( out UnityEngine.Vector3 position, out UnityEngine.Vector3 look_at )
	{
		position = mSyncTrans.position;
		look_at = mSyncTrans.position + mSyncTrans.forward * CameraFirstPerson.cLookDis;

	}

}
public class CameraFollow2dMainSub : CameraPoserBase
{
	Camera mCameraCache;
	ICameraTarget mTarget, mSubTarget;
	float mSubTargetMinDis, mSubTargetMaxDis, mSubTargetPadding;
	Quaternion mRot;
	Vector2 mSafeFrameNormalized = Vector2.one;
	public CameraFollow2dMainSub( Camera camera_cache, ICameraTarget main_target, ICameraTarget sub_target, Quaternion rot, float min_dis, float max_dis, float padding, Vector2 safe_frame_normalized )
	{
		mCameraCache = camera_cache;
		mTarget = main_target;
		mSubTarget = sub_target;
		mRot = rot;
		mSubTargetMinDis = min_dis;
		mSubTargetMaxDis = max_dis;
		mSubTargetPadding = padding;
		mSafeFrameNormalized = safe_frame_normalized;
	}
	public override eCameraType GetCameraType() { return eCameraType.Follow2dMainSub; }
	public override void GetPositionAndLookAt( out Vector3 position, out Vector3 look_at )
	{
		var main_pos = mTarget.GetFocusPosition();
		var sub_pos = mSubTarget.GetFocusPosition();
		//計算用にカメラ座標系に落とす
		var main_pose = mCameraCache.transform.InverseTransformPoint( main_pos );
		var sub_pose = mCameraCache.transform.InverseTransformPoint( sub_pos );
		//mainとsubが画面におさまるようにする(マージンつかった分画面小さくなる計算)
		Bounds bounds = SoldanexBounds.CreateFrom2Poses( main_pose, sub_pose );
		bounds.Expand( mSubTargetPadding );
		var near_center = new Vector3( bounds.center.x, bounds.center.y, bounds.min.z );
		//tan計算
		var pos_new_safe = mCameraCache.transform.TransformPoint( near_center );
		var theta_v_rad = Mathf.Deg2Rad * mCameraCache.fieldOfView * 0.5f;
		var theta_h_rad = Mathf.Atan( Mathf.Tan( theta_v_rad ) * mCameraCache.aspect );
		var tantan_v = Mathf.Tan( theta_v_rad );
		var tantan_h = Mathf.Tan( theta_h_rad );
		//画面安全枠考慮
		Vector2 offsetted_size = new Vector2( ( bounds.max.x - bounds.min.x ) / mSafeFrameNormalized.x, ( bounds.max.y - bounds.min.y ) / mSafeFrameNormalized.y );
		//tan＝xy/z此処から出す
		var dis_h = offsetted_size.x * 0.5f / tantan_h;
		var dis_v = offsetted_size.y * 0.5f / tantan_v;
		var dis_new = Mathf.Max( dis_h, dis_v );
		dis_new = Mathf.Max( dis_new, mSubTargetMinDis );
		Vector3 unit_z;
		SoldanexVec.GetUnitZ( out unit_z, mRot );
		if ( dis_new < mSubTargetMaxDis )
		{
			look_at = pos_new_safe;
			position = pos_new_safe + dis_new * -unit_z;
		} else
		{
			var max_aim_size = new Vector2( tantan_h * mSubTargetMaxDis * 2, tantan_v * mSubTargetMaxDis * 2 );
			var offset_ratio = dis_h > dis_v ? max_aim_size.x / offsetted_size.x : max_aim_size.y / offsetted_size.y;
			//収まる割合でmain側から中心へ寄せる
			var lerpPos = Vector3.Lerp( new Vector3( main_pose.x, main_pose.y, bounds.min.z ), near_center, offset_ratio );
			look_at = mCameraCache.transform.TransformPoint( lerpPos );
			position = look_at + mSubTargetMaxDis * -unit_z;
		}

	}
	public override void OnDrawGizmos( Transform transform )
	{
	}
}
//UnityStandardAssetsからの写敵
public class CameraQuakeNormal : ICameraQuake
{
	float mQuakeAmp;
	float mDampRate;
	float mQuakeTime;
	float mQuakeTimeMax;
	public CameraQuakeNormal( float time, float amp, float damp_rate )
	{
		mQuakeTimeMax = time;
		mQuakeTime = 0f;
		mQuakeAmp = amp;
		mDampRate = damp_rate;
	}
	public bool TryOverrideQuake( float time, float amp, float damp_rate )
	{
		if ( amp >= mQuakeAmp )
		{
			mQuakeTimeMax = time;
			mQuakeTime = 0f;
			mQuakeAmp = amp;
			mDampRate = damp_rate;
			return true;
		}
		return false;
	}
	bool ICameraQuake.CtrlQuake( ref Vector3 true_pos )
	{
		if ( mQuakeTimeMax > 0 )
		{
			float quake_amp = Mathf.Lerp( mQuakeAmp, mQuakeAmp * mDampRate, mQuakeTime / mQuakeTimeMax );
			Vector3 quake_amount = Random.insideUnitSphere * quake_amp;
			true_pos = true_pos + quake_amount;
		} else if ( mQuakeTimeMax <= 0f )
		{
			float quake_amp = mQuakeAmp;
			Vector3 quake_amount = Random.insideUnitSphere * quake_amp;
			true_pos = true_pos + quake_amount;
		}
		mQuakeTime += SoldanexTime.Dt;
		if ( mQuakeTime >= mQuakeTimeMax && mQuakeTimeMax >= 0 )
		{
			mQuakeTime = mQuakeTimeMax = 0;
			mQuakeAmp = 0f;
			mDampRate = 1f;
			return true;
		}
		return false;
	}

}
//カメラの視野角を一定に保つ　視野角変更はやめて視線までの距離を変えるようにした方がいい
[ExecuteInEditMode]
public class FovyControl : CacheBehaviour
{
	public float mFovy0;
	[SerializeField]
	Camera mCamera = null;

	public override bool InitCache()
	{
		mCamera = SoldanexComp.Get<Camera>( this, this );
		mFovy0 = mCamera.fieldOfView;
		return true;
	}
	void Awake()
	{
		SyncFovy( Application.isPlaying );

	}
	void SyncFovy( bool is_force )
	{
		if ( !mCamera.orthographic || is_force )
		{
			float aspect = Kui.ScreenAspect();
			float fovy = Mathf.Rad2Deg * ( 2 * Mathf.Atan( 16f / 9f / aspect * Mathf.Tan( Mathf.Deg2Rad * mFovy0 * 0.5f ) ) );   //16:9基準の垂直視野角を現在のアスペクト比に合わせて変換する
			if ( is_force || !SoldanexMath.IsNear( mCamera.fieldOfView, fovy, 1f ) )
			{
				mCamera.fieldOfView = fovy;
			}
		}
	}
# if UNITY_EDITOR
	private void Update()
	{
		if ( !Application.isPlaying )
		{
			if ( mCamera.aspect != Kui.ScreenAspect() )
			{
				SyncFovy( false );
			}
		}
	}
# endif
}
