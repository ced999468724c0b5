/*
 * Gathers input into one persistent singleton, MyInput, which each frame caches touch, mouse and
 * axis state so game code can read it through getters. Update runs UpdateTouch first and
 * UpdateAxis second. UpdateTouch rebuilds the touch-down, touch-up, flick, pan and pinch values
 * from EnhancedTouch and the mouse. UpdateAxis advances the hold counters and clears the virtual
 * button releases. StartTouch binds a caller's TouchKeeper to the finger that began this frame, or
 * to the mouse id, and UpdateTouch drops that binding once the touch ends. Buttons and axes go
 * through a SoldanexInputSystem controller plus an optional virtual stick and virtual buttons;
 * UpdateAxis calls that controller without a null check, so InitInputSystemControls has to run
 * before the first Update.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Soldanex.Controller.InputSystem;
using TouchPhase = UnityEngine.TouchPhase;



/// <summary>
/// タッチ管理をしやすいようユーザと送られたIDを紐付けます。
/// </summary>
public class TouchKeeper
{
    /// <summary>
    /// Finger id bound by StartTouch: a touch fingerId, cTouchIdMouse (-1) for the mouse, or
    /// cTouchIdInvalid (-2) before any binding.
    /// </summary>
    int mFingerId;
    /// <summary>
    /// Set only when StartTouch binds the mouse id, to KeyCode.Mouse0; otherwise it stays
    /// KeyCode.None.
    /// </summary>
    KeyCode mMouseButton;
    /// <summary>
    /// Read through isTouchUp and changed only by SetIsTouchUp.
    /// </summary>
    bool mIsTouchUp;

    public bool isTouchUp { get { return mIsTouchUp; } }

    /// <summary>
    /// Starts at the invalid id -2, which is not the mouse id, so TryGetTouch takes the finger
    /// search path for an unbound keeper.
    /// </summary>
    public TouchKeeper()
    {
        mFingerId = MyInput.cTouchIdInvalid;
        mMouseButton = KeyCode.None;
        mIsTouchUp = false;
    }

    public int GetFingerId()
    {
        return mFingerId;
    }

    public void SetFingerId(int id)
    {
        mFingerId = id;
    }

    public void SetTouchButton(KeyCode mouse_button)
    {
        mMouseButton = mouse_button;
    }

    public KeyCode GetTouchButton()
    {
        return mMouseButton;
    }

    public void SetIsTouchUp(bool is_touch_up)
    {
        mIsTouchUp = is_touch_up;
    }
}

/// <summary>
/// 入力を集約して取り扱うクラス
/// 
/// 
/// 仕様として、
/// ユーザが入力をしたかどうかはUpdate等で呼ばれるIsTouch(), IsTouchDown() 等で取ります
/// それを紐付けたゲームが取るための仕様はStartTouch(ユーザ)、IsTouchStarted(ユーザ)です
/// StartTouchを呼ぶことでMyInputはタッチを始めたユーザを記録し、対応するIDを紐付けです。
/// </summary>
public class MyInput : SingletonBehaviourCreateDontDestroy<MyInput>
{
    /// <summary>
    /// Touch center from the last touched frame, the base for the per-frame mTouchMove delta.
    /// </summary>
    Vector3 mPreTouchPosition = Vector3.zero;
    /// <summary>
    /// Pixel movement of the touch center over the last frame. It is kept on the release frame so
    /// the flick test can read the final stroke.
    /// </summary>
    Vector3 mTouchMove = Vector3.zero;

    /// <summary>
    /// Holds the previous frame's value until the end of UpdateTouch, and the current frame's value
    /// after that.
    /// </summary>
    bool mIsTouch;
    /// <summary>
    /// True only on a frame where a touch began or the left mouse button was pressed.
    /// </summary>
    bool mIsTouchDown;
    bool mIsFlickDetected;

    bool mIsTouchUp;
    eDirection mFlickDirection;
    /// <summary>
    /// Set by SetTouchDownUsed and cleared at the start of each UpdateTouch, so it suppresses
    /// IsTouchDown only for the rest of that frame.
    /// </summary>
    bool mIsTouchDownUsed;
    bool mIsTouchUpUsed;
    /// <summary>
    /// Previous frame's two-touch state while UpdateTouch runs; the pan and pinch deltas need it.
    /// </summary>
    bool mIsTwoTouch;

    /// <summary>
    /// Center of the touches on the last touched frame. It is used as the pan origin, the release
    /// position and the pinch center.
    /// </summary>
    Vector2 mTouchPrePosition;
    /// <summary>
    /// Zero on every frame except the release frame, where it holds the last touched center.
    /// </summary>
    Vector2 mTouchUpPosition;

    /// <summary>
    /// 正規化されてるパンムーブ値
    /// Nrm = Normalized.　垂直方向に1でスワイプするとこの値は1になる。
    /// </summary>
    Vector2 mPanMoveNormalized;
    /// <summary>
    /// Mouse pointer delta in pixels since the previous Update; zero when there is no mouse.
    /// </summary>
    Vector3 mMouseMove;
    Vector3 mMousePrePosition;

    Joystick mVirtualStick;

    /// <summary>
    /// Users registered by StartTouch. UpdateTouch removes a user once its touch reads Ended or
    /// Canceled.
    /// </summary>
    List<IUseTouch> mCurrentTouchUsers = new List<IUseTouch>();

    /// <summary>
    /// Zoom factor for the last two-touch frame, where 1 means no change. It is only assigned on
    /// two-touch frames, so it keeps its old value otherwise.
    /// </summary>
    float mPinchRate;
    /// <summary>
    /// Largest distance between two fingers on the previous two-touch frame, the denominator for
    /// the touchscreen pinch rate.
    /// </summary>
    float mPreMaxLength;

    eInputStyle mInputStyle = eInputStyle.KeyPad;

    /// <summary>
    /// Frames the horizontal input has been held; UpdateAxis resets it to 0 on release.
    /// </summary>
    int mHorizontalInputCount;
    int mVerticalInputCount;

    /// <summary>
    /// A key is present while its virtual button is held. The value starts at 1 in
    /// SetVirtualButtonDown and UpdateAxis adds one per frame, so GetButtonDown treats 1 as the
    /// press frame.
    /// </summary>
    Dictionary<string, int> mVirtualButtonCount = new Dictionary<string, int>();
    /// <summary>
    /// Names released through SetVirtualButtonUp since the last UpdateAxis, which clears the set.
    /// </summary>
    HashSet<string> mVirtualButtonUp = new HashSet<string>();

    public bool IsInputSystemInitialized { get; private set; } = false;
    /// <summary>
    /// Flick and move threshold in units where the screen's short side is 1. For example, on a
    /// 1920x1080 screen it is 0.03*1080 = 32.4 pixels per frame.
    /// </summary>
    public const float cFlickMoveSpd = 0.03f;

    /// <summary>
    /// Value that matches neither the mouse id nor the mouse branch in TryGetTouch.
    /// </summary>
    public const int cTouchIdInvalid = -2;

    /// <summary>
    /// Finger id that stands for the mouse; TryGetTouch builds a synthetic touch for it.
    /// </summary>
    public const int cTouchIdMouse = -1;

    public static string[] cHoldButtons = new string[]
    {
        "Submit","Cancel","Horizontal","Vertical","Pause"
    };

    /// <summary>
    /// Stays null until InitInputSystemControls runs. Every button, axis and binding call forwards
    /// to it.
    /// </summary>
    SoldanexInputSystem mInputSystemController = null;
    /// <summary>
    /// Action map name passed with every controller query.
    /// </summary>
    string mInputSystemActionMap = null;

    /// <summary>
    /// These event accessors return null until InitInputSystemControls has created the controller.
    /// </summary>
    public SoldanexInputSystemDeviceChangedEvent OnDeviceChanged => mInputSystemController?.OnDeviceChanged;
    public SoldanexInputSystemLastDeviceChangedEvent OnLastDeviceChanged => mInputSystemController?.OnLastDeviceChanged;
    public SoldanexInputSystemRebindedEvent OnRebinded => mInputSystemController?.OnRebinded;
    public SoldanexInputSystemRebindResetEvent OnRebindReset => mInputSystemController?.OnRebindReset;

    public InputDevice LastPeformedDevice => mInputSystemController?.LastPerformedDevice;

    /// <summary>
    /// Turning on EnhancedTouch makes activeTouches fill, which every touch count and center
    /// calculation in this class reads.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.Enable();
    }

    /// <summary>
    /// InputSystemの入力初期化
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="action_map_name"></param>
    public void InitInputSystemControls<T>(string action_map_name) where T : IInputActionCollection, System.IDisposable, new()
    {
        mInputSystemController = SoldanexInputSystem.Create<T>();

        mInputSystemController.Initialize();
        mInputSystemController.Enable();
        mInputSystemActionMap = action_map_name;
        IsInputSystemInitialized = true;
    }

    /// <summary>
    /// Runs before InitInputSystemControls on the first enable, so the null-conditional call does
    /// nothing then; after that it pairs with OnDisable.
    /// </summary>
    private void OnEnable()
    {
        // 入力再開
        mInputSystemController?.Enable();
    }

    private void OnDisable()
    {
        // 一時停止
        mInputSystemController?.Disable();
    }

    /// <summary>
    /// Disposes the controller and clears the field before the base singleton teardown.
    /// </summary>
    protected override void OnDestroy()
    {
        mInputSystemController?.Dispose();
        mInputSystemController = null;
        base.OnDestroy();
    }
    //============================================================
    // Update
    //============================================================
    void Update()
    {
        // Touch runs before axis so the touch state is settled before UpdateAxis advances the
        // counters and clears the virtual releases.
        UpdateTouch();
        UpdateAxis();
    }

    void UpdateTouch()
    {
        // Every one-frame flag is cleared first, so down, up and flick read true only on the frame
        // they happen.
        mIsTouchDown = false;
        mIsTouchDownUsed = false;
        mIsTouchUpUsed = false;

        mIsFlickDetected = false;
        mIsTouchUp = false;

        mTouchUpPosition = Vector2.zero;

        bool is_touch = false;
        bool is_two_touch = false;

        if (Mouse.current != null)
        {
            // On the first frame mMousePrePosition is zero, so that frame's delta equals the full
            // pointer position.
            var position = (Vector3)Mouse.current.position.ReadValue();
            mMouseMove = position - mMousePrePosition;
            mMousePrePosition = position;
        }
        else
        {
            mMouseMove = Vector3.zero;
        }

        // Any touch in the Began phase this frame counts as a touch down, however many touches are
        // active.
        if (UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count > 0)
        {
            foreach (var touch in UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches)
            {
                if (touch.phase == UnityEngine.InputSystem.TouchPhase.Began)
                {
                    mIsTouchDown = true;
                }
            }
        }

        // マウスかUnityEditor上での入力はmActiveTouchesに入らないので、以下の通り個別でチェックする
        {
            if (Mouse.current?.leftButton.wasPressedThisFrame ?? false)
            {
                mIsTouchDown = true;
            }
        }

        // The new value goes into a local because mIsTouch must still hold last frame's value for
        // the branches below.
        is_touch = CalcIsTouch();

        if (is_touch)
        {
            // Touch movement is tracked from the center of the touches, or the mouse without one.
            var position = (Vector3)GetTouchCenterPosition();

            // A touch that was not held last frame gets a zero delta, so the jump from the old
            // position is not counted as movement.
            if (mIsTouch)
            {
                mTouchMove = position - mPreTouchPosition;
            }
            else
            {
                mTouchMove = Vector3.zero;
            }

            mPreTouchPosition = position;
        }
        else if (mIsTouch)
        {
            // Release frame. The last frame's movement is scaled by the short screen side. For
            // example, on 1920x1080 a final delta of (40,0) gives 40/1080 ≈ 0.037, which is above
            // 0.03, so a flick is recorded with the direction from GetDirectionXY.
            var pixel_to_normalized = 1.0f / Mathf.Min(Screen.width, Screen.height);
            var flick_move = mTouchMove * pixel_to_normalized;

            if (flick_move.sqrMagnitude > cFlickMoveSpd * cFlickMoveSpd)
            {
                mIsFlickDetected = true;

                //flick位置がfixedずれてることに注意・
                mFlickDirection = SoldanexVec.GetDirectionXY(flick_move);
            }

            // mTouchPrePosition has not been updated this frame, so the release position is the
            // last touched center.
            mTouchUpPosition = mTouchPrePosition;
            mIsTouchUp = true;
        }

        is_two_touch = CalcIsTwoTouch();

        mPanMoveNormalized = Vector2.zero;

        if (is_two_touch)
        {
            {
                // The rate defaults to 1. A mouse wheel value overrides it at 7% per unit of y,
                // for example y = 1 gives 1.07 and y = -1 gives 0.93.
                var pinch_rate = 1.0f;

                var touch_max_length = 0.0f;

                touch_max_length = CalcTouchMaxLength();

                var vec = Mouse.current?.scroll.ReadValue() ?? default;
                if (vec != default)
                {
                    pinch_rate = 1.0f + vec.y * 0.07f;
                }

                // Pan and touchscreen pinch need a previous two-touch frame, so the first
                // two-touch frame keeps the pan at zero.
                if (mIsTwoTouch)
                {
                    var touch_center_position = GetTouchCenterPosition();

                    var move = touch_center_position - mTouchPrePosition;

                    if (Touchscreen.current != null)
                    {
                        // The rate is the ratio of the widest finger spread now to the one last
                        // frame, for example 330/300 = 1.1. The positive check avoids dividing by
                        // zero. On a touchscreen this value replaces the scroll-based rate.
                        if (mPreMaxLength > 0)
                        {
                            pinch_rate = touch_max_length / mPreMaxLength;
                        }
                    }

                    // The pan is divided by screen height, so a vertical swipe across the full
                    // screen gives 1. It reads zero on the first two-finger frame and without two
                    // touches.
                    mPanMoveNormalized = move / Screen.height;
                }
                mPinchRate = pinch_rate;
                // Stored even on the first two-touch frame, so the next frame has a denominator.
                mPreMaxLength = touch_max_length;
            }
        }

        mIsTouch = is_touch;
        mIsTwoTouch = is_two_touch;

        // Updated only while touching, so GetPinchCenter and the release position keep the last
        // held center afterwards.
        if (is_touch || is_two_touch)
        {
            mTouchPrePosition = GetTouchCenterPosition();
        }

        // A mouse-bound user is removed on the release frame because TryGetTouch reports Ended
        // when IsTouchUp is true. A finger id that cannot be found logs an error and yields a
        // Moved touch, so that user is kept.
        mCurrentTouchUsers.RemoveAll((user) =>
        {
            var touch = GetTouch(user);
            return touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
        }
        );
    }

    /// <summary>
    /// Counters give 1 on the press frame. For example, holding for 20 frames gives counts 1 to 20,
    /// and GetIntMove acts at counts 1, 12, 16 and 20.
    /// </summary>
    void UpdateAxis()
    {
        // The counters rise by one per frame while the action or virtual input is held, else reset to 0.
        // GetIntMove and the repeat pacing read them.
        if (mInputSystemController.GetButtonHold(mInputSystemActionMap, "Vertical") || CalcVirtualVerticalRaw() != 0.0f)
        {
            mVerticalInputCount++;
        }
        else
        {
            mVerticalInputCount = 0;
        }

        if (mInputSystemController.GetButtonHold(mInputSystemActionMap, "Horizontal") || CalcVirtualHorizontalRaw() != 0.0f)
        {
            mHorizontalInputCount++;
        }
        else
        {
            mHorizontalInputCount = 0;
        }

        {
            // The keys are copied to a list first so the dictionary is not being enumerated while
            // its values are written.
            var keys = mVirtualButtonCount.Keys.ToList();
            foreach (string virtual_btn in keys)
            {
                mVirtualButtonCount[virtual_btn] += 1;
            }
        }

        // A virtual release therefore stays visible to GetButtonUp only until the next UpdateAxis.
        mVirtualButtonUp.Clear();
    }

    /// <summary>
    /// Checks every pair of legacy Input.touches and keeps the largest distance. It returns 0 when
    /// touch is unsupported or there are fewer than two touches.
    /// </summary>
    float CalcTouchMaxLength()
    {
        var ret = 0.0f;
        if (Input.touchSupported && Input.touchCount > 1)
        {
            for (int i = 0; i < Input.touchCount; ++i)
            {
                for (int k = i + 1; k < Input.touchCount; ++k)
                {
                    ret = Mathf.Max((Input.touches[i].position - Input.touches[k].position).magnitude, ret);
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// カーソルでポインティングしてコマンド入力するスタイルに変更
    /// </summary>
    public void SetInputStylePointing()
    {
        Cursor.visible = true;
        mInputStyle = eInputStyle.Pointing;
    }

    /// <summary>
    /// ボタンを使った入力のスタイルに変更
    /// </summary>
    public void SetInputStyleKeyPad()
    {
        Cursor.visible = true;
        mInputStyle = eInputStyle.KeyPad;
    }

    /// <summary>
    /// タッチ開始時に指の IDを取得
    /// </summary>
    /// <returns></returns>
    int GetTouchBeganId()
    {
        if (Input.touchCount > 0)
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    return touch.fingerId;
                }
            }
        }

        Input.GetMouseButtonDown(0);

        return cTouchIdMouse;
    }

    /// <summary>
    /// タッチの管理を始める。
    /// 基本的に画面を押したユーザを紐づける
    /// </summary>
    /// <param name="user"></param>
    public void StartTouch(IUseTouch user)
    {
        TouchKeeper keeper = user.GetTouchKeeper();
        var finger_id = GetTouchBeganId();
        keeper.SetFingerId(finger_id);

        // マウスの左クリックを指定
        if (finger_id == cTouchIdMouse)
        {
            keeper.SetTouchButton(KeyCode.Mouse0);
        }

        mCurrentTouchUsers.Add(user);
    }

    /// <summary>
    /// タッチの位置を取得
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public Vector2 GetTouchPosition(IUseTouch user)
    {
        Touch touch;
        if (TryGetTouch(out touch, user))
        {
            return touch.position;
        }

        return GetTouchCenterPosition();
    }

    /// <summary>
    /// タッチ位置(物理座標) → ビューポート座標
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public Vector2 GetTouchPositionViewport(IUseTouch user)
    {
        var touch_pos = GetTouchPosition(user);
        return new Vector2(touch_pos.x / Screen.width, touch_pos.y / Screen.height);
    }

    /// <summary>
    /// タッチ位置(物理座標) →　正規化(短辺を1とした座標系)
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public Vector2 GetTouchPositionNormalized(IUseTouch user)
    {
        var touch_pos = GetTouchPosition(user);
        return new Vector2(touch_pos.x / Screen.height, touch_pos.y / Screen.height);
    }

    /// <summary>
    /// タッチした位置を取る
    /// </summary>
    /// <returns>タッチの位置</returns>
    public Vector2 GetTouchPositionOnDown()
    {
        var touch_id = GetTouchBeganId();

        Touch touch;
        TryGetTouch(out touch, touch_id);
        return touch.position;
    }

    /// <summary>
    /// タッチを離した時の位置を取る
    /// </summary>
    /// <returns></returns>
    public Vector2 GetTouchPositionOnUp()
    {
        return mTouchUpPosition;
    }

    /// <summary>
    /// マウスのポジションを取得
    /// PCのマウスを使ったUIのデバッグで使用するための特例
    /// </summary>
    /// <returns></returns>
    public Vector2 GetTouchPositionIfMouse()
    {
        return Input.mousePosition;
    }

    /// <summary>
    /// 何もタッチしてなくてもタッチとみなして取れるように空のタッチを作る
    /// </summary>
    /// <returns></returns>
    Touch MakeDefaultTouch()
    {
        var mouse_position = Input.mousePosition;
        return new Touch()
        {
            position = mouse_position,
            rawPosition = mouse_position,
            deltaPosition = mTouchMove,
            fingerId = cTouchIdMouse,
            phase = TouchPhase.Moved
        };
    }

    /// <summary>
    /// IDの情報からタッチを取る
    /// 見つからない場合でも予約されているエラータッチ（どの座標もタッチしてない状態）を返す
    /// </summary>
    /// <param name="user">ユーザ</param>
    /// <returns></returns>
    Touch GetTouch(IUseTouch user)
    {
        Touch touch;
        if (TryGetTouch(out touch, user.GetTouchKeeper().GetFingerId()))
        {
            return touch;
        }
        else
        {
            Debug.LogErrorFormat("cannot find touch. finger_id:{0}", user.GetTouchKeeper().GetFingerId());
            return MakeDefaultTouch();
        }
    }

    /// <summary>
    /// IDの情報からタッチを取る
    /// IDに対応したタッチがない場合、falseを返して中身は不定にする
    /// </summary>
    /// <param name="touch"></param>
    /// <param name="finger_id"></param>
    /// <returns></returns>
    bool TryGetTouch(out Touch touch, int finger_id)
    {
        touch = new Touch();

        if (finger_id == cTouchIdMouse)
        {
            touch = MakeDefaultTouch();
            touch.fingerId = finger_id;
            touch.phase = IsTouchDown() ? TouchPhase.Began : IsTouchUp() ? TouchPhase.Ended : TouchPhase.Moved;

            return true;
        }

        foreach (Touch elem in Input.touches)
        {
            if (elem.fingerId == finger_id)
            {
                touch = elem;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// IDの情報からタッチを取る
    /// IDに対応したタッチがない場合、falseを返して中身は不定にする
    /// </summary>
    /// <param name="touch"></param>
    /// <param name="user"></param>
    /// <returns></returns>
    bool TryGetTouch(out Touch touch, IUseTouch user)
    {
        touch = new Touch();
        var finger_id = user.GetTouchKeeper().GetFingerId();

        return TryGetTouch(out touch, finger_id);
    }

    /// <summary>
    /// StartTouchによりタッチを管理していたらtrueを返す
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public bool IsTouchStarted(IUseTouch user)
    {
        return mCurrentTouchUsers.Contains(user);
    }

    /// <summary>
    /// タッチしているか
    /// </summary>
    /// <returns>タッチしている場合true</returns>
    private bool CalcIsTouch()
    {
        if (UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count > 0)
        {
            return true;
        }

        // マウス入力か試す
        return Mouse.current?.leftButton.isPressed ?? false;
    }

    //複数タッチ
    private bool CalcIsTwoTouch()
    {
        if (UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count > 1)
        {
            return true;
        }

        // マウス入力かスクロール量で検証
        if (Mouse.current?.middleButton.isPressed ?? false)
        {
            return true;
        }

        return Mouse.current?.scroll?.IsActuated() ?? false;
    }

    /// <summary>
    /// タッチ位置 or マウスポジションを取れる状態なら真を返却.
    /// </summary>
    /// <returns></returns>
    public bool IsCanGetTouchPosition()
    {
        return true;
    }

	/// <summary>
	/// タッチの中点を取れる状態なら真を返却.
	/// </summary>
	/// <returns></returns>
	public bool IsCanGetTouchCenterPosition()
	{
		return true;
	}

    /// <summary>
    /// 最近タッチしたポジションを取得
    /// ピンチイン,アウト時に一番最後に押した指の方に寄席る、という操作をしたい場合に使用。
    /// </summary>
    /// <returns></returns>
    public Vector2 GetTouchLastPosition()
    {
        var touches = UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches;
        return touches.Count > 0
            ? touches[touches.Count - 1].startScreenPosition
            : (Vector2)Input.mousePosition;
    }

    /// <summary>
    /// タッチ中の点の平均位置を返却.
    /// </summary>
    /// <returns>The touch center position.</returns>
    public Vector2 GetTouchCenterPosition()
    {
        if (UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count > 0)
        {
            Vector2 averagedPosition = Vector2.zero;

            foreach (var elem in UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches)
            {
                averagedPosition += elem.screenPosition;
            }
            averagedPosition /= UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count;

            return averagedPosition;
        }
        else
        {
            // タッチ中でない場合はマウスのポジションを返却
            return Mouse.current?.position.ReadValue() ?? default;
        }
    }

    //============================================================
    // アクティブを取っていない
    //============================================================
    /// <summary>
    /// タッチしてる間ずっとTrue
    /// </summary>
    /// <returns></returns>
    public bool IsTouch()
    {
        return mIsTouch;
    }

    /// <summary>
    /// Ignores SetTouchDownUsed, unlike IsTouchDown.
    /// </summary>
    public bool GetTouchDownDirect()
    {
        return mIsTouchDown;
    }

    /// <summary>
    /// 今、タッチしているかどうか
    /// タッチし続けてる間は取れないことに注意
    /// </summary>
    /// <returns>タッチしている場合true</returns>
    public bool IsTouchDown()
    {
        return mIsTouchDown && !mIsTouchDownUsed;
    }

    /// <summary>
    /// 決定した時（Enterキーとか押した時）
    /// プレイヤーの番号入れます。　Auto,Player1,Player2
    /// </summary>
    /// <param name="player_idx">Auto,Player1,Player2</param>
    /// <returns></returns>
    public bool IsSubmitUp(int player_idx)
    {
        var command_name = string.Format("Submit{0}", player_idx);
        return GetButtonUp(command_name);
    }

    /// <summary>
    /// タッチを離した瞬間かどうか
    /// </summary>
    /// <returns>離した瞬間ならtrue</returns>
    public bool IsTouchUp()
    {
        return mIsTouchUp && !mIsTouchUpUsed;
    }

    /// <summary>
    /// id情報に対応するタッチが押された瞬間かどうか
    /// </summary>
    /// <returns>押した瞬間ならtrue</returns>
    public bool IsTouchDown(IUseTouch user)
    {

        for (int i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);
            if (touch.fingerId == user.GetTouchKeeper().GetFingerId())
            {
                return touch.phase == TouchPhase.Began;
            }
        }

        Debug.LogErrorFormat("touch with finget_id:{0} is not found.", user.GetTouchKeeper().GetFingerId());
        return IsTouchDown();
    }

    /// <summary>
    /// 指定した方向でフリックされたかどうか
    /// </summary>
    /// <param name="flick"></param>
    /// <returns></returns>
    public bool IsFlickDetected(eDirection flick)
    {
        return (IsFlickDetected() && GetFlickDirection() == flick);
    }

    /// <summary>
    /// 上下左右どっちかにタッチ動いて終わったかどうか
    /// </summary>
    /// <returns></returns>
    public bool IsFlickDetected()
    {
        return mIsFlickDetected;
    }

    public eDirection GetFlickDirection()
    {
        return mFlickDirection;
    }

    /// <summary>
    /// これを呼ばれるとTouchDownを取得できなくなる。
    /// GameCore側で、移動後のタッチ判定に誤検知させたくないことがあるので作った。
    /// </summary>
    public void SetTouchDownUsed()
    {
        mIsTouchDownUsed = true;
    }

    /// <summary>
    /// これを呼ばれるとTouchUpを取得できなくなる。
    /// GameCore側で、移動後のタッチ判定に誤検知させたくないことがあるので作った。
    /// </summary>
    public void SetTouchUpUsed()
    {
        mIsTouchUpUsed = true;
    }

    /// <summary>
    /// ピンチの中心位置を返却.(タッチ数が2つ未満の場合は最新のタッチ位置を返却)
    /// 正規化されている　画面短辺 = 1
    /// </summary>
    /// <returns>The pinch center.</returns>
    public Vector2 GetPinchCenter()
    {
        return mTouchPrePosition / Screen.height;
    }

    /// <summary>
    /// タッチ中の指が動いた指の動きをとる。正規化されている(画面短辺 = 1)
    /// </summary>
    /// <returns></returns>
    public Vector2 GetTouchMoveNormalized(IUseTouch user)
    {
        return GetTouch(user).deltaPosition / Screen.height;
    }

    /// <summary>
    /// タッチ中の指＋移動をあわせたパンの移動量を正規化された値でとる。
    /// </summary>
    /// <returns></returns>
    public Vector2 GetPanMoveNormalized()
    {
        return mPanMoveNormalized;
    }

    /// <summary>
    /// ピンチ率を返却
    /// </summary>
    /// <returns>The pinch rate.</returns>
    public float GetPinchRate()
    {
        return mPinchRate;
    }

    /// <summary>
    /// 二本以上でタッチしているかどうか
    /// </summary>
    /// <returns></returns>
    public bool IsTwoTouch()
    {
        return mIsTwoTouch;
    }

    //============================================================
    // Button.
    //============================================================
    //============================================================
    // GetButton系 
    //============================================================
    public bool GetSubmit()
    {
        return GetButton("Submit");
    }

    public bool GetSubmitDown()
    {
        return GetButtonDown("Submit");
    }

    public bool GetSubmitUp()
    {
        return GetButtonUp("Submit");
    }

    public bool GetCancel()
    {
        return GetButton("Cancel");
    }

    public bool GetCancelDown()
    {
        return GetButtonDown("Cancel");
    }

    public bool GetCancelUp()
    {
        return GetButtonUp("Cancel");
    }

    /// <summary>
    /// These keyboard getters return false when no keyboard is connected.
    /// </summary>
    public bool GetKeyDown(Key key)
    {
        return Keyboard.current?[key].wasPressedThisFrame ?? false;
    }

    public bool GetKeyUp(Key key)
    {
        return Keyboard.current?[key].wasReleasedThisFrame ?? false;
    }

    public bool GetKey(Key key)
    {
        return Keyboard.current?[key].isPressed ?? false;
    }

    public bool GetDebugKeyCtrl()
    {
        return false;
    }

    public bool GetDebugKeyShift()
    {
        if (Keyboard.current is Keyboard keyboard)
        {
            return keyboard.shiftKey.isPressed;
        }
        else
        {
            return false;
        }
    }

    public bool GetDebugKeyDown(Key key)
    {
        return false;
    }

	public bool GetDebugKeyUp(Key key)
	{
		return false;
    }

    public bool GetDebugKey(Key key)
	{
		return false;
    }

	/// <summary>
	/// Virtual buttons are not included in the held state.
	/// </summary>
	public bool GetButton(string button_name)
    {
        return mInputSystemController.GetButtonHold(mInputSystemActionMap,button_name);
    }

    /// <summary>
    /// いずれかのボタンがDown扱いだったら返す関数
    /// 効率は悪いので注意してください・・・
    /// </summary>
    /// <param name="button_names"></param>
    /// <returns></returns>
    public bool GetAnyButtonDown(params string[] button_names)
    {
        foreach (string name in button_names)
        {
            if (GetButtonDown(name))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// 仮ボタンのダウンを考慮したボタンダウンを取る
    /// </summary>
    /// <param name="button_name"></param>
    /// <returns></returns>
    public bool GetButtonDown(string button_name)
    {
        if(mInputSystemController.GetButtonDown(mInputSystemActionMap, button_name))
        {
            return true;
        }

        return mVirtualButtonCount.ContainsKey(button_name) && mVirtualButtonCount[button_name] == 1;
    }

    /// <summary>
    /// 仮ボタンのアップを考慮したボタンアップを取る
    /// </summary>
    /// <param name="button_name"></param>
    /// <returns></returns>
    public bool GetButtonUp(string button_name)
    {
        if(mInputSystemController.GetButtonUp(mInputSystemActionMap, button_name))
        {
            return true;
        }

        return mVirtualButtonUp.Contains(button_name);
    }

    /// <summary>
    /// GetAxisRawのHorizontal
    /// </summary>
    /// <returns></returns>
    public float GetHorizontalRaw()
    {
        float input_horizontal = mInputSystemController.GetInput<float>(mInputSystemActionMap, "Horizontal");
        float virtual_horizontal = CalcVirtualHorizontalRaw();
        return Mathf.Clamp(input_horizontal + virtual_horizontal, -1.0f, 1.0f);
    }

    public float GetVerticalRaw()
    {
        float input_vertical = mInputSystemController.GetInput<float>(mInputSystemActionMap, "Vertical");
        float virtual_vertical = CalcVirtualVerticalRaw();
        return Mathf.Clamp(input_vertical + virtual_vertical, -1.0f, 1.0f);
    }

    /// <summary>
    /// 横方向の仮入力受付をチェック
    /// <para>仮スティック、仮ボタンに分けて受付する</para>
    /// </summary>
    /// <returns></returns>
    float CalcVirtualHorizontalRaw()
    {
        float virtual_horizontal = 0.0f;

        // 仮スティックの受付
        if (mVirtualStick != null)
        {
            virtual_horizontal += mVirtualStick.Horizontal;
        }

        // 仮ボタンの受付
        if (mVirtualButtonCount.ContainsKey("Right"))
        {
            virtual_horizontal += 1.0f;
        }
        else if (mVirtualButtonCount.ContainsKey("Left"))
        {
            virtual_horizontal += -1.0f;
        }

        return virtual_horizontal;
    }

    /// <summary>
    /// 縦方向の仮入力受付をチェック
    /// <para>仮スティック、仮ボタンに分けて受付する</para>
    /// </summary>
    /// <returns></returns>
    float CalcVirtualVerticalRaw()
    {
        float virtual_vertical = 0.0f;

        // 仮スティックの受付
        if (mVirtualStick != null)
        {
            virtual_vertical += mVirtualStick.Vertical;
        }

        // 仮ボタンの受付
        if (mVirtualButtonCount.ContainsKey("Up"))
        {
            virtual_vertical += 1.0f;
        }
        else if (mVirtualButtonCount.ContainsKey("Down"))
        {
            virtual_vertical += -1.0f;
        }

        return virtual_vertical;
    }

    /// <summary>
    /// 引数に入ったアクション名に関連付けられたアクション入力を返す
    /// </summary>
    /// <param name="button_name"> アクション名 </param>
    /// <returns></returns>
    public float GetAxisRaw(string button_name)
    {
        return mInputSystemController.GetInput<float>(mInputSystemActionMap, button_name);
    }

    /// <summary>
    /// 引数に入ったアクション名に関連付けられたアクション入力を返す
    /// </summary>
    /// <param name="button_name"> アクション名 </param>
    /// <param name="player_idx"> アクションに付けられた、プレイヤー番号のKey </param>
    /// <returns></returns>
    public float GetAxisRaw(string button_name,int player_idx)
    {
        button_name = $"{button_name}{player_idx}";
        return GetAxisRaw(button_name);
    }

    /// <summary>
    /// 縦のインプットが押されている回数
    /// </summary>
    /// <returns></returns>
    public int GetHorizontalInputCount()
    {
        return mHorizontalInputCount;
    }

    /// <summary>
    /// 横のインプットが押されている回数
    /// </summary>
    /// <returns></returns>
    public int GetVerticalInputCount()
    {
        return mVerticalInputCount;
    }

    /// <summary>
    /// UIメニュー移動用のコマンド.
    /// InputButtonDownの効きが緩く、方向キー、スティック、どちらか押し続けても認識されない。
    /// また、選択状態を移動し続けるといった操作ではアクセシビリティーが低い。
    /// スティックの上下左右入力を..
    /// ・入力した瞬間
    /// ・しばらく押し続けていると、その後は早送り...
    /// である特定の値を返すように入れている。
    /// </summary>
    /// <returns>UIのメニューを移動するときに使う値.</returns>
    public Veci2 GetIntMove()
    {

        float horizontal = GetHorizontalRaw();
        if (IsIntervalCountForUiMove(mHorizontalInputCount) == false)
        {
            horizontal = 0.0f;
        }

        float vertical = GetVerticalRaw();
        if (IsIntervalCountForUiMove(mVerticalInputCount) == false)
        {
            vertical = 0.0f;
        }

        Veci2 move = new Veci2(0, 0);
        if (horizontal < -0.5f)
        {
            move.x--;
        }
        else if (horizontal > 0.5f)
        {
            move.x++;
        }

        if (vertical > 0.5f)
        {
            move.z++;
        }
        else if (vertical < -0.5f)
        {
            move.z--;
        }

        return move;
    }

    /// <summary>
    /// True on the press frame, then false for counts 2 to 11, then true every fourth frame from 12
    /// (12, 16, 20, and so on).
    /// </summary>
    public static bool IsIntervalCountForUiMove(int count)
    {
        return (count == 1) || (count >= 10 && ((count % 4) == 0));
    }

    public Vector3 GetMouseMove()
    {
        return mMouseMove;
    }

    public bool IsMouseMove()
    {
        return mMouseMove != Vector3.zero;
    }

    //============================================================
    // others.
    //============================================================
    /// <summary>
    /// マウスで入力するスタイルでの入力となっているかを取る
    /// </summary>
    /// <returns></returns>
    public bool IsInputStylePointing()
    {
        return mInputStyle == eInputStyle.Pointing;
    }

    /// <summary>
    /// 移動しているか
    /// </summary>
    /// <returns>移動している場合true</returns>
    public static bool IsMoved(Vector2 move_nrm)
    {
        return move_nrm.sqrMagnitude > MyInput.cFlickMoveSpd * MyInput.cFlickMoveSpd;
    }

    /// <summary>
    /// 入力のスタイル
    /// </summary>
    public enum eInputStyle
    {
        Pointing,       // ポインティング→今は未使用
        KeyPad,         // キーパッド→今の
    }

    /// <summary>
    /// 仮スティックを適用する
    /// </summary>
    /// <param name="virtual_stick"></param>
    public void ApplyVirtualStick(Joystick virtual_stick)
    {
        mVirtualStick = virtual_stick;
    }

    /// <summary>
    /// 仮ボタンを追加する
    /// </summary>
    /// <param name="button_name"></param>
    public void SetVirtualButtonDown(string button_name)
    {
        mVirtualButtonCount.Add(button_name, 1);
    }

    /// <summary>
    /// 仮ボタンを除去する
    /// </summary>
    /// <param name="button_name"></param>
    public void SetVirtualButtonUp(string button_name)
    {
        if (mVirtualButtonCount.ContainsKey(button_name))
        {
            mVirtualButtonCount.Remove(button_name);
        }

        mVirtualButtonUp.Add(button_name);
    }

    /// <summary>
    /// These binding accessors forward to the controller with the stored action map.
    /// </summary>
    public IEnumerable<InputAction> GetActions()
    {
        return mInputSystemController.GetActions(mInputSystemActionMap);
    }

    public InputAction GetAction(string action)
    {
        return mInputSystemController.GetAction(mInputSystemActionMap, action);
    }

    public InputBinding GetBinding(string actionPath, string group, string prevPath = null)
    {
        return mInputSystemController.GetBinding(mInputSystemActionMap, actionPath, group, prevPath);
    }

    /// <summary>
    /// compositePathで指定した際のバインドされている情報を取得
    /// </summary>
    /// <param name="actionName">アクション名</param>
    /// <param name="compositePath">コンポジットのパス</param>
    /// <param name="group">バインド先のグループ名</param>
    /// <param name="prevPath">バインド前も行うならそのもの、nullで入れない</param>
    /// <returns></returns>
    public InputBinding GetBinding(string actionName, string compositePath, string group, string prevPath)
    {
        return GetBinding(actionName, compositePath.Split('/'), group, prevPath);
    }

    /// <summary>
    /// compositePathで指定した際のバインドされている情報を取得
    /// </summary>
    /// <param name="actionName">アクション名</param>
    /// <param name="compositePath">コンポジットのパス</param>
    /// <param name="group">バインド先のグループ名</param>
    /// <param name="prevPath">バインド前も行うならそのもの、nullで入れない</param>
    /// <returns></returns>
    public InputBinding GetBinding(string actionName, string[] compositePath, string group, string prevPath)
    {
        return SoldanexInputSystem.GetBinding(GetAction(actionName), compositePath, group, prevPath);
    }

    public InputBinding GetBinding(System.Guid id)
    {
        return mInputSystemController.GetBinding(id);
    }

    /// <summary>
    /// 何かしらで入力があるボタンをチェックする
    /// </summary>
    /// <param name="control"></param>
    /// <returns>何かしらで入力があったかどうか</returns>
    public bool TryGetAnyButtonDown(out ButtonControl control)
    {
        return TryGetAnyButtonDown(null, out control);
    }

    /// <summary>
    /// 何かしらで入力があるボタンをチェックする
    /// 除外対象をつくれます。動的にアサインされているsystemのデバイスボタンをチェックするときに有効
    /// </summary>
    /// <param name="control"></param>
    /// <returns>何かしらで入力があったかどうか</returns>
    public bool TryGetAnyButtonDown(HashSet<ButtonControl> except_for ,out ButtonControl control)
    {
        return mInputSystemController.TryGetAnyButtonDown(out control) && except_for?.Contains(control) != true;
    }

    /// <summary>
    /// すべてのアクションをEnableにする
    /// </summary>
    public void EnableAllActions()
    {
        mInputSystemController.EnableAllActions(mInputSystemActionMap);
    }

    /// <summary>
    /// すべてのアクションをdisableにする
    /// </summary>
    public void DisableAllActions()
    {
        mInputSystemController.DisableAllActions(mInputSystemActionMap);
    }

    /// <summary>
    /// アクションに指定したデバイスのボタン割り当て
    /// </summary>
    /// <param name="id">アクションのguid</param>
    /// <param name="device">デバイス名</param>
    /// <param name="control">ボタン名</param>
    public void Rebind(System.Guid id, string device, string control)
    {

        // カスタムするのでこっち
        mInputSystemController.Rebind(new InputSystemConfig(id, SoldanexInputSystem.NewBindingPath(device,control)));
    }

    /// <summary>
    /// アクションに指定したデバイスのボタン割り当て
    /// </summary>
    /// <param name="id"></param>
    /// <param name="bindingPath"></param>
    public void Rebind(System.Guid id, string bindingPath)
    {
        mInputSystemController.Rebind(new InputSystemConfig(id, bindingPath));
    }

    /// <summary>
    /// Passes the list straight to the controller without the action map name.
    /// </summary>
    public void ApplyRebindingList<T>(IEnumerable<T> rebindings) where T : IInputSystemConfig
    {
        mInputSystemController.ApplyRebindingList(rebindings);
    }

    public void ResetRebinding(string actionName, string group)
    {
        mInputSystemController.ResetBinding(mInputSystemActionMap, actionName, group);
    }

    public void ResetRebindings(IEnumerable<string> actionNames ,string group)
    {
        mInputSystemController.ResetBindings(mInputSystemActionMap, actionNames, group);
    }

    public void ResetRebindings(string group)
    {
        mInputSystemController.ResetBindings(mInputSystemActionMap, group);
    }


    /// <summary>
    /// リバインド状態からぬけるまで処理が止まるのでコルーチンにしておいてください
    /// </summary>
    /// <param name="action">リバインドする対象のアクション</param>
    /// <param name="targetId">リバインドする対象のバインドのID</param>
    /// <param name="cancelControl">リバインドを中断するコントロール</param>
    /// <param name="usablePaths">使用できるデバイスのパス</param>
    /// <param name="replacableGroup">入れ替え可能なグループ</param>
    /// <param name="replacableActionpaths">入れ替え可能なアクションのパス</param>
    /// <returns></returns>
    public UniRx.Async.UniTask<bool> InteractiveRebindAsync(InputAction action, System.Guid targetId, InputControl cancelControl = null, IEnumerable<string> usablePaths = null, string replacableGroup = null, ISet<string> replacableActionpaths = null)
    {
        return mInputSystemController.InteractiveRebindAsync(mInputSystemActionMap, action, targetId, cancelControl, usablePaths, replacableGroup, replacableActionpaths);
    }
}
