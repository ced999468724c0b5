/*
 * Drives a camera object's transform from a swappable poser that supplies a position and a look-at
 * point. Each frame (from Update or FixedUpdate, as chosen by mUpdateType, or from an outside
 * MyUpdate call) it blends from the previous poser while a switch eases, smooths toward that aim
 * with an exponential lerp, then adds quake offsets and optional pixel snapping before writing the
 * transform. The unshaken pose is kept apart so shakes never feed back into the smoothing. An Init
 * method must set the first poser; the Start methods and ChangeCamera swap posers with an ease,
 * and mIsStable reports when the camera has settled.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// カメラの位置や角度を決めるオブジェクト.
/// カメラのゆれや、イージングも移行も担当する.
/// </summary>
public class PoserCamera : CacheBehaviour {
    /// <summary>
    /// Its fieldOfView and aspect feed the focus offset and the horizon limit, and it is handed to
    /// the posers that are built here.
    /// </summary>
    [MeAttribute(true)] [SerializeField] Camera mCameraCache = null;

    CameraPoserBase mCurrentCamera;

    /// <summary>
    /// The poser being eased away from; it is non-null only during a switch, and both
    /// CalcAimPositionAndRotation and ProceedEase clear it once mEaseTime reaches mEaseTimeMax.
    /// </summary>
    CameraPoserBase mPrevCamera;
    //イージング中のみセットされる変数
    float mCameraEaseVelocity = 100.0f;

    CameraPoserBase mTempCamera;
    float mLerpTime; //現在のカメラ位置ゆれ時間
    float mPrevLerpTime;//前回のカメラ位置ゆれ時間
    float mLerpChangeTime;//カメラのゆれを何秒かけて変えるか.
    float mEaseTime; //カメラ交代イージング中に使う時間変数
    float mEaseTimeMax; //カメラ交代イージングに使う時間最大値

    Vector3 mCameraTruePos = new Vector3(); //カメラのゆれを考慮しない場合のカメラ座標
    Quaternion mCameraTrueRot = new Quaternion();//カメラのゆれを考慮しない場合のカメラ回転角

    Vector3 mLastDeltaPos = Vector3.zero; //最後のアップデート時の移動量
    Quaternion mLastDeltaRot = Quaternion.identity; //最後のアップデート時の回転量

    Vector2 mFocusInViewport = new Vector2(0.5f, 0.5f); //視点位置 左下を0, 右上を1, 1.0以下も可能.
    Vector3 mAimMarginSize = new Vector3(); //ロックオン時に小さくして上に持っていくオフセット.

    public override bool InitCache() { base.InitCache(); return true; }

    List<ICameraQuake> mCameraQuakes = new List<ICameraQuake>();

    bool mIsStable = false; //カメラが目標座標に達しているかどうか. 状態変更命令直後にはfalseになる.
    /// <summary>
    /// With the default Non, neither Unity callback calls MyUpdate, so the camera stays still until
    /// SetUpdateType is called or MyUpdate is called from outside.
    /// </summary>
    PoserUpdateType mUpdateType = PoserUpdateType.Non;

    bool mIsPixelPerfectTrans = false;
    /// <summary>
    /// The world length of one pixel used by TrySnapPixel; the default is 1/32 of a unit.
    /// </summary>
    float mLengthPerPixel = 0.03125f;

    /// <summary>
    /// Resets the smoothing base to the object's current pose so that the first lerp after an Init
    /// starts from where the camera already is.
    /// </summary>
    void InitCore() {
        mIsStable = false;
        mCameraTruePos = transform.position;
        mCameraTrueRot = transform.rotation;
    }

    void FixedUpdate() {
        if (mUpdateType != PoserUpdateType.FixedUpdate) {
            return;
        }

        MyUpdate();
    }
    void Update() {
        if (mUpdateType != PoserUpdateType.Update) {
            return;
        }

        MyUpdate();
    }

    /// <summary>
    /// Order matters: the aim is computed first, because it may end an ease, and the stored true
    /// pose is updated before quake and snapping are applied.
    /// </summary>
    public void MyUpdate() {
        Vector3 aim_pos;
        Quaternion aim_rot;
        CalcAimPositionAndRotation(out aim_pos, out aim_rot);

        // CalcAimPositionAndRotation has already cleared a finished ease, so ProceedEase returns
        // true, meaning not stable, only while an ease is still running.
        bool is_stable = ! ProceedEase();

        Vector3 true_pos;
        Quaternion true_rot;
        ApplyLerp(out true_pos, out true_rot, aim_pos, aim_rot);

        // The position threshold scales with the ease speed: at the default 100 the camera counts
        // as settled within 1 unit of the aim.
        if ((aim_pos - true_pos).sqrMagnitude > mCameraEaseVelocity * 0.01f* mCameraEaseVelocity * 0.01f) {
            is_stable = false;
        }

        if (Quaternion.Angle(true_rot, aim_rot) > 0.5f) {
            is_stable = false;
        }

        // Saved before CtrlQuake and TrySnapPixel, so the next frame lerps from the unshaken,
        // unsnapped pose.
        mCameraTruePos = true_pos;
        mCameraTrueRot = true_rot;

        CtrlQuake(ref true_pos);

        TrySnapPixel(ref true_pos);

        // The deltas compare against the transform that was written last frame, so they include
        // shake and snapping.
        mLastDeltaPos = true_pos - transform.position;
        mLastDeltaRot = true_rot * Quaternion.Inverse(transform.rotation);

        transform.position = true_pos;
        transform.rotation = true_rot;

        mIsStable = is_stable;
    }

    /// <summary>
    /// Moves the stored true pose a frame-rate-independent fraction toward the aim; mLerpTime is
    /// the time needed to close 90% of the gap.
    /// </summary>
    void ApplyLerp(out Vector3 true_pos, out Quaternion true_rot, Vector3 aim_pos, Quaternion aim_rot) {
        float lerp_time;

        // A change time of zero uses the new lerp time at once, a negative one keeps the old
        // value, and a positive one moves mPrevLerpTime toward mLerpTime by Dt/change-time of the
        // remaining gap each frame.
        if (mLerpChangeTime == 0) {
            lerp_time = mLerpTime;
        } else if (mLerpChangeTime <= 0) {
            lerp_time = mPrevLerpTime;
        } else {
            lerp_time = Mathf.Lerp(mPrevLerpTime, mLerpTime, SoldanexTime.Dt / mLerpChangeTime);
            mPrevLerpTime = lerp_time;
        }

        float rate;
        // Zero snaps (rate 1) and a negative value freezes (rate 0). For example, with Dt 0.016
        // and lerp_time 0.16, rate = 1 − 0.1^0.1 ≈ 0.21 of the gap per frame.
        if (lerp_time == 0) {
            rate = 1.0f;
        } else if (lerp_time <= 0) {
            rate = 0;
        } else {
			rate = 1.0f - Mathf.Pow(0.1f, SoldanexTime.Dt / lerp_time);
        }

        true_pos = Vector3.Lerp(mCameraTruePos, aim_pos, rate);
        true_rot = Quaternion.Slerp(mCameraTrueRot, aim_rot, rate);
    }

    /// <summary>
    /// Finished quakes are collected and removed after the loop, because removing from a List while
    /// a foreach runs over it throws.
    /// </summary>
    void CtrlQuake(ref Vector3 true_pos) {
        List<ICameraQuake> remove_quake = null;
        foreach (ICameraQuake itr in mCameraQuakes) {
            bool is_end = itr.CtrlQuake(ref true_pos);
            if(is_end) {
                if (remove_quake == null) {
                    remove_quake = new List<ICameraQuake>();
                }
                remove_quake.Add(itr);
            }
        }
        if (remove_quake != null) {
            mCameraQuakes.RemoveAll(x => { return remove_quake.Contains(x); });
        }
    }

    /// <summary>
    /// The position is divided by the pixel length, turned into whole grid steps by Veci3.Round and
    /// scaled back; at 1/32, x = 1.01 is 32.32 steps.
    /// </summary>
    void TrySnapPixel(ref Vector3 true_pos) {
        if(mIsPixelPerfectTrans) {
            var calc_pos = Veci3.Round(true_pos / mLengthPerPixel);
            true_pos = mLengthPerPixel * calc_pos.vector3;
        }
    }

    //================================

    bool ProceedEase() {
        // Advances the ease clock by SoldanexTime.Dt and returns whether an ease is still in
        // progress.
        if (mPrevCamera != null) {
            if (mEaseTime >= mEaseTimeMax) {
                mEaseTime = 0;
                mEaseTimeMax = 0;
                mPrevCamera = null;
                return false;
            } else {
                mEaseTime += SoldanexTime.Dt;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gets the poser's camera position and look-at point, blends both from the previous poser
    /// during an ease, then orients the camera to look from the position to the look-at point.
    /// </summary>
    void CalcAimPositionAndRotation(out Vector3 pos, out Quaternion rot) {
        Vector3 pos1, pos2;
        mCurrentCamera.GetPositionAndLookAt(out pos1, out pos2);

        // With mEaseTimeMax 0, as StartLookAtHere sets, 0 >= 0 holds on the first frame, so the
        // switch takes effect at once without blending.
        if (mPrevCamera != null) {
            if (mEaseTime >= mEaseTimeMax) {
                mEaseTime = 0;
                mEaseTimeMax = 0;
                mPrevCamera = null;
            } else {
                Vector3 prev_pos1, prev_pos2;
                mPrevCamera.GetPositionAndLookAt(out prev_pos1, out prev_pos2);
                // For example, 0.25 s into a 1 s ease gives a rate of 0.25 for both points.
                float easeRate = mEaseTime / mEaseTimeMax;
                pos1 = SoldanexVec.CalcIpLerp(prev_pos1, pos1, easeRate);
                pos2 = SoldanexVec.CalcIpLerp(prev_pos2, pos2, easeRate);
            }
        }

        float distance = (pos1 - pos2).magnitude;

        // The offset directions come from this rotation, so the focus shift is in screen space.
        Quaternion out_rot = Quaternion.LookRotation(pos2 - pos1, Vector3.up);
        Vector3 right, up, forward;
        SoldanexVec.GetUnitXyz(out forward, out up, out right, out_rot);

        Vector3 out_pos = pos1;
        // The visible height at the look-at distance is 2·d·tan(fov/2); moving by (focus−0.5) of
        // that height shifts the target on screen, e.g. focus y 0.5 makes no shift.
        out_pos += -up * distance * (mFocusInViewport.y - 0.5f) * Mathf.Tan(Mathf.Deg2Rad * mCameraCache.fieldOfView * 0.5f) * 2.0f;
        // The horizontal shift uses the same visible-height term multiplied by aspect, because the
        // visible width is the height times the aspect.
        out_pos += -right * distance * (mFocusInViewport.x - 0.5f) * Mathf.Tan(Mathf.Deg2Rad * mCameraCache.fieldOfView * 0.5f) * 2.0f * mCameraCache.aspect ;

        pos = out_pos;
        rot = out_rot;
    }

    public eCameraType GetFocusMode() {
        return mCurrentCamera.GetCameraType();
    }

    void StartOverlook(Bounds bounds) {
        var floor_ex = bounds.size;
        floor_ex = new Vector3(floor_ex.x, 0, floor_ex.z);
        float space;
        if (mCameraCache.aspect < 1) {
            space = floor_ex.magnitude / Mathf.Tan((mCameraCache.fieldOfView * mCameraCache.aspect) * 0.9f * Mathf.PI / 180);
        } else {
            space = floor_ex.magnitude / Mathf.Tan((mCameraCache.fieldOfView) * 0.9f * Mathf.PI / 180);
        }
    }

    public void InitCamera(CameraPoserBase camera) {
        InitCore();

        mCurrentCamera = camera;
    }

    /// <summary>
    /// The old poser becomes mPrevCamera and a new ease starts from time 0.
    /// </summary>
    public void ChangeCamera(CameraPoserBase camera, float ease_time = -1) {
        var replaced = mCurrentCamera;
        // When a switch arrives mid-ease, the previous poser becomes a fixed look point 1 unit in
        // front of the current transform, so the new ease starts from where the camera actually is
        // instead of jumping.
        if (mPrevCamera != null) {
			Vector3 pos = transform.position + (transform.forward * 1.0f);
            mPrevCamera = new CameraLookPoint3d(mCameraCache, pos, 1.0f, transform.rotation);
        } else {
            mPrevCamera = mCurrentCamera;
        }

        this.mCurrentCamera = camera;

        // Position bounds are carried over only when both the old and the new poser are
        // CameraFocus2dBase.
        if (mCurrentCamera is CameraFocus2dBase && replaced is CameraFocus2dBase) {
            (mCurrentCamera as CameraFocus2dBase).SetPosBounds((replaced as CameraFocus2dBase).GetPosBounds());
        }

        mEaseTime = 0;

        // A negative ease_time derives the duration from speed: posers 50 units apart at the
        // default velocity of 100 take 0.5 s.
        if (ease_time < 0) {
            float space = (mPrevCamera.GetOnlyPosition() - mCurrentCamera.GetOnlyPosition()).magnitude;
            mEaseTimeMax = space / mCameraEaseVelocity;
        } else {
            mEaseTimeMax = ease_time;
        }
    }

    /// <summary>
    /// Drops any ease and the smoothing, and places the camera on the aim at once. Quake and
    /// snapping are not applied until the next MyUpdate.
    /// </summary>
    public void SkipLerp() {
        mPrevCamera = null;

        Vector3 pos;
        Quaternion rot;
        CalcAimPositionAndRotation(out pos, out rot);

        transform.position = mCameraTruePos = pos;
        transform.rotation = mCameraTrueRot = rot;

        mIsStable = true;
    }

    public void InitFirstPerson(float pitch_min, float pitch_max) {
        InitCore();
        mCurrentCamera = new CameraFirstPerson(mCameraCache, transform.position, transform.forward, pitch_min, pitch_max);
    }

    public void InitFollow2d(ICameraTarget target, float distance) {
        InitCore();
        mCurrentCamera = new CameraFollow2d(target, distance, mAimMarginSize, transform.rotation);
    }

	public void InitLookAt(Vector3 look_at, float distance){
        InitCore();
		mCurrentCamera = new CameraLookPoint2d(mCameraCache, look_at, distance, transform.rotation);
    }

	/// <summary>
	/// Looks at a point distance units ahead along the camera's forward, so the view does not
	/// change.
	/// </summary>
	public void InitLookAtHere(float distance){
        var position = transform.position + (transform.forward * distance);
        InitLookAt(position, distance);
    }

    public void StartFollow2d(ICameraTarget target, float distance = -1, float ease_time = -1) {
        // A non-positive distance keeps the current poser's distance; the new poser also keeps the
        // current rotation.
        ChangeCamera(new CameraFollow2d(target, distance > 0 ? distance : mCurrentCamera.GetDistance(), mAimMarginSize, mCurrentCamera.GetRotation()), ease_time);
    }

    public void StartLookAt(ICameraTarget target) {
        ChangeCamera(new CameraLookPoint2d(mCameraCache, target.GetFocusPosition(), mCurrentCamera.GetDistance(), mCurrentCamera.GetRotation()), -1);
    }

    public void StartLookAt(Vector3 look_at, float ease_time = -1) {
        StartLookAt(look_at, mCurrentCamera.GetDistance(), mCurrentCamera.GetRotation(), ease_time);
    }

    public void StartLookAt(Vector3 look_at, float distance, Quaternion rotation, float ease_time = -1) {
        ChangeCamera(new CameraLookPoint2d(mCameraCache, look_at, distance, rotation), ease_time);
    }

    public void StartFollow2dTemp(ICameraTarget temp_target) {
        Debug.LogErrorFormat("follow temp is not implemented.");
        mTempCamera = new CameraFollow2d(temp_target, mCurrentCamera.GetDistance(),  mAimMarginSize, mCurrentCamera.GetRotation());
    }

    public void StartLookAtHere() {
        // Freezes the current look-at as a look-point poser with ease time 0; the Pan methods and
        // LimitOnHorizon use this to change poser types without a visible jump, although ApplyLerp
        // still smooths.
        ChangeCamera(new CameraLookPoint2d(mCameraCache, mCurrentCamera.GetOnlyLookAt(), mCurrentCamera.GetDistance(), mCurrentCamera.GetRotation()), 0);
    }

    public void ClearTempCamera() {
        mTempCamera = null;
    }

    /// <summary>
    /// Changes a clone rather than the current poser, so the new distance is reached through a
    /// normal speed-based ease. The current poser must be a CameraFocus2dBase.
    /// </summary>
    public void ChangeAimDistance(float aimDistance) {
        var temp = mCurrentCamera.Clone() as CameraFocus2dBase;
        temp.SetDistance(aimDistance);
        ChangeCamera(temp);
    }

    /// <summary>
    /// These setters change the current poser in place with no ease, and they need it to be a
    /// CameraFocus2dBase.
    /// </summary>
    public void SetAimDistance(float aimDistance) {
        (mCurrentCamera as CameraFocus2dBase).SetDistance(aimDistance);
    }

    public void SetRotation(Quaternion rot) {
        (mCurrentCamera as CameraFocus2dBase).SetRotation(rot);
    }

    public void SetPosBounds(Bounds bounds) {
        (mCurrentCamera as CameraFocus2dBase).SetPosBounds(bounds);
    }

    public void ClearPosBounds() {
        (mCurrentCamera as CameraFocus2dBase).ClearPosBounds();
    }

    public void SetAimMargin(Vector3 focus_margin_size) {
        mAimMarginSize = focus_margin_size;
    }

    public bool IsQuake() {
        return mCameraQuakes.Count > 0;
    }
    /// <summary>
    /// 無限にカメラをゆらし続ける. StopQuake()で止める.
    /// </summary>
    /// <param name="amp">揺れの大きさ.</param>
    public bool StartQuakeInf(float amp) {
        // A time of -1 is passed for the endless shake; it is added straight to the list, so an
        // existing CameraQuakeNormal is not overridden.
        StartQuake(new CameraQuakeNormal(-1, amp, 1.0f));
        return true;
    }
    /// <summary>
    /// カメラをゆらす、TryStartQuakeが成功して戻り値がtrueの場合は、カメラを止める時にStopQuakeを呼ぶこと.
    /// </summary>
    /// <param name="time">ゆらす時間</param>
    /// <param name="amp">ゆれの大きさ</param>
    /// <param name="dampRate">1に近いほどなかなか収まらない </param>
    public bool StartQuake(float time, float amp, float dampRate = 1.0f) {
        // An active CameraQuakeNormal is reused through TryOverrideQuake, so this overload never
        // adds a second one. It returns true in every case.
        foreach (var itr in mCameraQuakes) {
            if (itr is CameraQuakeNormal) {
                (itr as CameraQuakeNormal).TryOverrideQuake(time, amp, dampRate);
                return true;
            }
        }

        mCameraQuakes.Add(new CameraQuakeNormal(time, amp, dampRate));
        return true;
    }

    public void TryStartQuake(ICameraQuake camera_quake) {
        if (IsExistQuake(camera_quake)) {
            return;
        }

        StartQuake(camera_quake);
    }

    /// <summary>
    /// A duplicate is only warned about and is still added, so it would be applied twice each
    /// frame; TryStartQuake is the variant that skips duplicates.
    /// </summary>
    public void StartQuake(ICameraQuake camera_quake) {
        if (IsExistQuake(camera_quake)) {
            Debug.LogWarningFormat(this, "開始済みのカメラ振動[{0}]を開始しようとしました", camera_quake);
        }
        mCameraQuakes.Add(camera_quake);
    }

    public void StopQuake(ICameraQuake camera_quake) {
        if (!IsExistQuake(camera_quake)) {
            Debug.LogWarningFormat(this, "開始していないカメラ振動[{0}]を止めようとしました", camera_quake);
        }
        // List.Remove takes out only the first matching entry.
        mCameraQuakes.Remove(camera_quake);
    }

    public bool IsExistQuake(ICameraQuake camera_quake) {
        return mCameraQuakes.Contains(camera_quake);
    }

    public void TryStopQuake(ICameraQuake camera_quake) {
        if (!IsExistQuake(camera_quake)) {
            return;
        }

        StopQuake(camera_quake);
    }

    public void StopQuakeAll() {
        mCameraQuakes.Clear();
    }

    /// <summary>
    /// カメラ位置が戻ろうとするスピードを指定する.
    /// </summary>
    /// <param name="lerp_time">低いと速く戻る.</param>
    /// <param name="lerp_change_time">低いと変更画像にそのスピードになる.</param>
    public void SetCameraLerpTime(float lerp_time, float lerp_change_time = 0) {
        // The old lerp time becomes the starting point for the blend that ApplyLerp runs over
        // lerp_change_time.
        mPrevLerpTime = mLerpTime;
        mLerpTime = lerp_time;
        mLerpChangeTime = lerp_change_time;
    }

    public float GetCameraLerp() {
        return mLerpTime;
    }
    /// <summary>
    /// boundsの中に水平線が納まるように制限する.
    /// </summary>
    public void LimitOnHorizon(Bounds bounds) {
        //3次元
        var poser = mCurrentCamera;
        Vector3 right, up, front;
        // Projects 70% of the view's edges onto the horizontal plane at height 0 and, if that
        // footprint lies wholly outside bounds on the x or z axis, moves a look-point poser by the
        // gap.
        SoldanexVec.GetUnitXyz(out front, out up, out right, poser.GetRotation());
        Vector3 pos, look_at;
        poser.GetPositionAndLookAt(out pos, out look_at);
        Vector3 pos_on_ground = pos;
        pos_on_ground.y = 0;

        float view_ratio = 0.7f; //範囲をなるべくすくなく

        float range_full_v = mCameraCache.fieldOfView * 0.5f * view_ratio;
        // The vertical half-FOV is turned into a horizontal one: at 60° and 16:9, atan(tan 30° ×
        // 1.78) ≈ 45.7°, so about 32° after the 0.7 factor.
        float range_full_h = Mathf.Atan(Mathf.Tan(mCameraCache.fieldOfView * 0.5f * Mathf.Deg2Rad) * mCameraCache.aspect) * Mathf.Rad2Deg * view_ratio;
        Vector3 dir_full_l  = Quaternion.AngleAxis(-range_full_h, up) * front;
        Vector3 dir_full_r = Quaternion.AngleAxis(range_full_h, up) * front;
        Vector3 dir_full_u = Quaternion.AngleAxis(range_full_v, right) * front;
        Vector3 dir_full_d = Quaternion.AngleAxis(-range_full_v, right) * front;

        // Each edge ray from the camera meets the ground plane through pos_on_ground, which is the
        // plane y = 0.
        Vector3 light_l = SoldanexVec.CalcIntersectPlaneLine(pos_on_ground, Vector3.up, pos, dir_full_l);
        Vector3 light_r = SoldanexVec.CalcIntersectPlaneLine(pos_on_ground, Vector3.up, pos, dir_full_r);
        Vector3 light_u = SoldanexVec.CalcIntersectPlaneLine(pos_on_ground, Vector3.up, pos, dir_full_u);
        Vector3 light_d = SoldanexVec.CalcIntersectPlaneLine(pos_on_ground, Vector3.up, pos, dir_full_d);

        // The rectangle takes x from the left and right hits and z from the down and up hits.
        Bounds screen_bounds = SoldanexBounds.CreateFrom2Poses(new Vector3(light_l.x, 0, light_d.z), new Vector3(light_r.x, 0, light_u.z));
        Vector3 to_inner = Vector3.zero;
        // The shift only closes the gap until the edges touch: a screen max.x of 3 against a
        // bounds min.x of 5 gives to_inner.x = 2.
        if (screen_bounds.max.x < bounds.min.x) {
            to_inner.x = -(screen_bounds.max.x - bounds.min.x);
        }
        if (screen_bounds.min.x > bounds.max.x) {
            to_inner.x = -(screen_bounds.min.x - bounds.max.x);
        }

        if (screen_bounds.max.z < bounds.min.z) {
            to_inner.z = -(screen_bounds.max.z - bounds.min.z);
        }
        if (screen_bounds.min.z > bounds.max.z) {
            to_inner.z = -(screen_bounds.min.z - bounds.max.z);
        }

        // Only LookPoint2d posers can Move, so another poser type is first replaced in place.
        if (to_inner != Vector3.zero) {
            if (mCurrentCamera.GetCameraType() != eCameraType.LookPoint2d) {
                StartLookAtHere();
            }
            (mCurrentCamera as CameraLookPoint2d).Move(to_inner);
        }
    }
    /// <summary>
    /// 位置y軸の値をミニマムからマックスに制限する.
    /// </summary>
    public void LimitY(float minY, float maxY, float aimZ = 0) {
        // Writes the transform directly, shifting the camera height so that the visible band of y
        // at depth aimZ stays inside minY to maxY.
        Vector3 pos = transform.position;

        if(pos.z >= aimZ) {
            //カメラがターゲットの後ろにいるバグをとめる
            return;
        }

        // Screen point (0,0) at depth aimZ − pos.z is the bottom-left corner of the view at the
        // target's depth; its y is the lowest visible height.
        Vector3 calc_check_pos = mCameraCache.ScreenToWorldPoint(new Vector3(0, 0, aimZ - pos.z));

        float minEndY = calc_check_pos.y;
        // The top edge is the bottom edge mirrored about the camera's height, which holds for a
        // view that is vertically symmetric around the camera.
        float maxEndY = calc_check_pos.y + (pos.y - calc_check_pos.y) * 2;

        bool isOverDown = minEndY < minY;
        bool isOverTop = maxY < maxEndY;

        // When the band is taller than the range on both sides, the camera is centred instead: a
        // range of 0 to 10 gives y = 5.
        if(isOverDown && isOverTop) {
            pos.y = ((minY + maxY) / 2.0f);
        } else {
            if (isOverDown) {
                pos.y += (minY - minEndY);
            }
            if (isOverTop) {
                pos.y += (maxY - maxEndY);
            }
        }

        transform.position = pos;
    }

    public void Rotate(Vector2 normalized_move) {
        (mCurrentCamera as CameraFirstPerson).Rotate(normalized_move);
    }

    /// <summary>
    /// Panning needs a LookPoint2d poser, so another type is first frozen into one at the current
    /// look-at.
    /// </summary>
    public void PanHorizontal(Vector2 normalizedMove) {
        if (mCurrentCamera.GetCameraType() != eCameraType.LookPoint2d) {
            StartLookAtHere();
        }
        (mCurrentCamera as CameraLookPoint2d).PanHorizontal(normalizedMove);
    }

    public void Pan(Vector2 normalizedMove) {
        if (mCurrentCamera.GetCameraType() != eCameraType.LookPoint2d) {
            StartLookAtHere();
        }
        (mCurrentCamera as CameraLookPoint2d).Pan(normalizedMove);
    }

    public void Zoom(float zoomRate) {
        (mCurrentCamera as CameraFocus2dBase).Zoom(zoomRate);
    }

    public void RotateRight(float degree) {
        (mCurrentCamera as CameraFirstPerson).GetDirCtrl().RotateRight(degree);
    }

    public void RotateUp(float degree) {
        (mCurrentCamera as CameraFirstPerson).GetDirCtrl().RotateUp(degree);
    }

    System.Collections.IEnumerator WaitForStable_IE() {
        mIsStable = false;
        while (!mIsStable) {
            yield return new WaitForEndOfFrame();
        }
    }

    public bool IsStable() {
        return mIsStable;
    }

    /// <summary>
    /// The flag is cleared first so that a stable state from before the call cannot end the wait;
    /// the wait only ends when a MyUpdate frame finds the camera settled, so it never ends while
    /// mUpdateType is Non and nothing else calls MyUpdate.
    /// </summary>
    public async UniRx.Async.UniTask WaitForStable() {
        mIsStable = false;
        while (!mIsStable) {
            await UniRx.Async.UniTask.DelayFrame(1);
        }
    }

    public Coroutine WaitForStableCr() {
        return StartCoroutine(WaitForStable_IE());
    }

    public void SetFocusInViewport(Vector2 focus_in_viewport) {
        mFocusInViewport = focus_in_viewport;
    }

    /// <summary>
    /// Flattens the forward and right axes onto the ground plane. Looking straight down flattens
    /// forward to zero, and Normalize then leaves it zero.
    /// </summary>
    public void CalcHorizontalDir(out Vector3 front, out Vector3 right) {
        front = transform.forward;
        front.y = 0;
        front.Normalize();

        right = transform.right;
        if (right.y != 0) {
            right.y = 0;
            right.Normalize();
        }
    }
    /// <summary>
    /// カメラのターゲットを取得する.
    /// カメラがターゲットを持つ場合以外は何がくるかわからない.
    /// </summary>
    public ICameraTarget GetTarget() {
        // Only works while the current poser is a CameraFollow2d.
        return (mCurrentCamera as CameraFollow2d).GetTarget();
    }

    public bool IsCurrentTarget(ICameraTarget target) {
        return GetTarget() == target;
    }

    public void SetCameraEaseSpeed(float velocity) {
        mCameraEaseVelocity = velocity;
    }

    public Vector3 GetLookAt() {
        return mCurrentCamera.GetOnlyLookAt();
    }

    public void SetUpdateType(PoserUpdateType type) {
        mUpdateType = type;
    }

    /// <summary>
    /// カメラの最終フレームから今回までの移動量を取得.
    /// </summary>
    public Vector3 GetLastDeltaPos() {
        return mLastDeltaPos;
    }

    public CameraPoserBase GetCurrentPoser() {
        return mCurrentCamera;
    }
        
    /// <summary>
    /// Turns snapping on with the given world length per pixel; TrySnapPixel applies it each
    /// update.
    /// </summary>
    public void EnablePixelPerfectTrans(float length_per_pixel) {
        mIsPixelPerfectTrans = true;
        mLengthPerPixel = length_per_pixel;
    }
}
