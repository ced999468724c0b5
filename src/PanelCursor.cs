/*
 * Drives directional cursor selection over the buttons of registered KuiPanelManager panels, and
 * moves a set of corner and edge cursor widgets to frame the selected button. Panels queued by
 * TryAddPanel join only once they report IsShowAndStable, after which RefleshCtrlButtons rebuilds
 * the flat button list and picks a cursor index. Each Update then lerps the widgets, hides or
 * shows the cursor when the input style switches to or from pointing, and otherwise turns
 * direction, submit and cancel input into moves and OnPress or OnHover calls. A move goes through
 * the button's receiver when it has one, else through box casts and an angle search.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

//GUIの管理、描画、ボタンクリックなどのコールバック
//は行っていないクラスです。
//GUIの機能が薄いため、実装を変えてにれを置き換えても
//GUIが成り立つように設計しています。
public class PanelCursor : CacheBehaviour
{
    [SerializeField]
    private Transform[] mCursorWidgets;
	[SerializeField]
	private Vector3[] mCursorNrmPos;

    public bool mIsAutoHide = true;
    public float mCursorMoveLerp = 0.4f;

    /// <summary>
    /// Panels under control; their mPointControlls, in this list's order, make up mButtons.
    /// </summary>
    private List<KuiPanelManager> mCtrlPanels = new List<KuiPanelManager>();
    /// <summary>
    /// Panels waiting to become shown and stable before they join mCtrlPanels.
    /// </summary>
    private List<KuiPanelManager> mAddPanelRequests = new List<KuiPanelManager>();
    private List<OnPressCaller> mButtons = new List<OnPressCaller>();
    private Vector2 mColSize;
    private Vector2 mColCenter;

    /// <summary>
    /// How long a direction has been held; 0 means not held, so the next press moves at once.
    /// </summary>
    private float mInputMoveTime = 0.0f;
    /// <summary>
    /// Index into mButtons; -1 after Disable until a rebuild picks a button.
    /// </summary>
    private int mCursorIdx = -1;
    /// <summary>
    /// Stays -1 when no controlled panel's close button is among mButtons.
    /// </summary>
    private int mCloseButtonIdx = -1;
    private bool mIsShowCursor = false;
    /// <summary>
    /// Button that got OnPress(true) from submit, so that only it receives the matching release.
    /// </summary>
    private OnPressCaller mHoldingButton;

	/// <summary>
	/// Adds a named child pivot and its unit offset together, keeping both lists the same length
	/// and order.
	/// </summary>
	private void TryAddCursor(ref List<Transform> widgets, ref List<Vector3> nrm_pos, string pivot_name, int x, int y)
	{
        Transform pivot = SoldanexComp.TryGetChild<Transform>(transform, pivot_name);
        if (pivot != null)
        {
            nrm_pos.Add(new Vector3(x, y));
            widgets.Add(pivot);
        }
    }

    /// <summary>
    /// Keeps only the pivots that exist among the nine names; for example Ru pairs with (1,1) and
    /// is later placed at the top-right corner of the button's rect, Center with (0,0) at its
    /// middle.
    /// </summary>
    public override bool InitCache()
    {
        var nrm_pos = new List<Vector3>();
        var widgets = new List<Transform>();

        TryAddCursor(ref widgets, ref nrm_pos, "Center", 0, 0);

        TryAddCursor(ref widgets, ref nrm_pos, "Ld", -1, -1);
        TryAddCursor(ref widgets, ref nrm_pos, "Lu", -1, 1);
        TryAddCursor(ref widgets, ref nrm_pos, "Rd", 1, -1);
        TryAddCursor(ref widgets, ref nrm_pos, "Ru", 1, 1);

        TryAddCursor(ref widgets, ref nrm_pos, "Up", 0, 1);
        TryAddCursor(ref widgets, ref nrm_pos, "Left", -1, 0);
        TryAddCursor(ref widgets, ref nrm_pos, "Right", 1, 0);
        TryAddCursor(ref widgets, ref nrm_pos, "Down", 0, -1);

		mCursorWidgets = widgets.ToArray();
		mCursorNrmPos = nrm_pos.ToArray();
        
        return true;
    }

    private void Awake()
    {
        // Hides every widget and clears the cursor until panels are added.
        Disable();
    }
	
	void Update ()
	{
	    // Pending panels are promoted first so this frame works on the current button list; with
	    // no buttons nothing below runs.
	    ApplyAddPanelRequest();

        if(mButtons.Count <= 0)
        {
            return;
        }

	    CtrlCursorWidgets(false);

        // A frame that shows or hides the cursor ends here, so the style switch is not also taken
        // as a move or press.
        if(JudgeShowHideCursor())
        {
            return;
        }
        CtrlMoveInputCursor();
	}

    private void ApplyAddPanelRequest()
    {
        // Panels not yet stable stay queued and are checked again next frame; promoted ones are
        // removed from the queue, and the buttons are rebuilt once if any joined.
        if(mAddPanelRequests.Count > 0)
        {
            bool isChanged = false;
            foreach(var panel in mAddPanelRequests)
            {
                if(panel.IsShowAndStable())
                {
                    mCtrlPanels.Add(panel);
                    isChanged = true;
                }
            }

            if(isChanged)
            {
                RefleshCtrlButtons();
            }
            mAddPanelRequests.RemoveAll(x => x.IsShowAndStable());
        }
    }

    /// <summary>
    /// Moves each widget part of the way toward its target around the current button; is_lerp_skip
    /// places it there in one step.
    /// </summary>
    private void CtrlCursorWidgets(bool is_lerp_skip)
    {
        var cur_button = mButtons[mCursorIdx];
        if(IsValidToCursor(cur_button) == false)
        {
            return;
        }


        // Half the button's rect in world units: a 200x50 rect at lossy scale 0.01 gives (1,
        // 0.25), so Ru lands 1 right and 0.25 up from the centre.
        var button_scale = cur_button.transform.lossyScale;

        var alt_scale = new Vector3(
            button_scale.x * mColSize.x,
            button_scale.y * mColSize.y
            );
        alt_scale *= 0.5f;

        Vector3 alt_center = Vector3.Scale(button_scale, mColCenter);

        for (int i = 0; i < mCursorWidgets.Length; ++i)
        {
            var anchor_pos = cur_button.transform.position;
            // A receiver can supply its own anchor point in place of the button's position.
            if(cur_button.mpReceiver != null)
            {
                anchor_pos = cur_button.mpReceiver.GetButtonAnchorPos(cur_button);
            }

            var alt = anchor_pos + alt_center + Vector3.Scale(mCursorNrmPos[i], alt_scale) - mCursorWidgets[i].transform.position;
            // Frame-rate independent smoothing: with lerp 0.4, Dt of 1/60 gives r = 0.4 and Dt of
            // 1/30 gives 1 - 0.6^2 = 0.64, the same as two steps at 1/60.
            float r = 1.0f - Mathf.Pow(1.0f - mCursorMoveLerp, SoldanexTime.Dt * 60.0f);
            
            if (is_lerp_skip == false)
            {
                alt = alt * r;
            }

            mCursorWidgets[i].transform.position += alt;
        }
    }

    /// <summary>
    /// Pointing input hides the cursor and any other style shows it; returns true only on the frame
    /// the state changes.
    /// </summary>
    private bool JudgeShowHideCursor()
    {
        if(MyInput.gi().IsInputStylePointing())
        {
            if(TryHide())
            {
                return true;
            }
        }
        else
        {
            if(TryShow())
            {
                return true;
            }
        }

        return false;
    }

    private void CtrlMoveInputCursor()
    {
        // If the current button is no longer valid, jump to another; with none valid, input is
        // ignored this frame.
        if(IsValidToCursor(mButtons[mCursorIdx]) == false)
        {
            if(TryMoveToOther() == false)
            {
                return;
            }
        }

        float h = MyInput.gi().GetHorizontalRaw();
        float v = MyInput.gi().GetVerticalRaw();

        Veci2 mv = CalcInputMove(h, v);
        if (mv != Veci2.zero)
        {
            float next_time = mInputMoveTime + TimeManager.gi().GetDeltaTime();
            // The first frame of a hold moves at once; after 0.35 of hold time, further moves
            // happen when SoldanexTime.IsInterval reports the 0.12 step between the old and new
            // hold time.
            if(mInputMoveTime == 0.0f || (mInputMoveTime >= 0.35f && SoldanexTime.IsInterval(mInputMoveTime, next_time, 0.12f)))
            {
                if(TryMove(mv))
                {
                    AudioManager.gi().PlaySelectSe();
                    // A move drops the held button, so releasing submit over the new button does
                    // not send it OnPress(false).
                    mHoldingButton = null;
                }
            }

            mInputMoveTime = next_time;
        }
        else
        {
            if(IsHide())
            {
                //非表示中はクリック出来ない
                return;
            }
            // Letting go of the direction resets the repeat timer.
            mInputMoveTime = 0.0f;

            if (MyInput.gi().GetCancelDown())
            {
                // A handled cancel ends the frame, so a submit in the same frame is not processed.
                if (TryCancelDown())
                {
                    return;
                }
            }

            if (MyInput.gi().GetSubmitDown())
            {
                mHoldingButton = mButtons[mCursorIdx];
                
                //クリック時の処理、普通は各種ハンドラが呼び出されます
                mButtons[mCursorIdx].OnPress(true);
            }
            else if (MyInput.gi().GetSubmitUp())
            {
                // The release reaches a button only if it is still under the cursor and was the
                // one pressed.
                if(mButtons[mCursorIdx] == mHoldingButton && mHoldingButton != null)
                {
                    mHoldingButton.OnPress(false);
                }
                mHoldingButton = null;
            }
        }
    }

    /// <summary>
    /// The first cancel moves the cursor to the close button with the cancel sound, and a cancel
    /// while already on it presses it; returns false when no close button is registered.
    /// </summary>
    private bool TryCancelDown()
    {
        if(mCloseButtonIdx < 0)
        {
            return false;
        }

        if(mCursorIdx != mCloseButtonIdx)
        {
            AudioManager.gi().PlayCancelSe();
            SetCursorByIdx(mCloseButtonIdx);
            return true;
        }
        else
        {
            //閉じるボタンを押して終了
            mButtons[mCursorIdx].OnPress(true);
            return true;
        }
    }

    /// <summary>
    /// A button with a receiver lets the receiver decide the move; otherwise the search runs over
    /// all buttons.
    /// </summary>
    private bool TryMove(Veci2 mv)
    {
        if(mButtons[mCursorIdx].mpReceiver == null)
        {
            return TryMoveDefault(mv);
        }
        return mButtons[mCursorIdx].mpReceiver.OnCursorTryMove(mButtons[mCursorIdx], mv);
    }

    public bool TryMoveDefault(Veci2 mv)
    {
        return TryMoveDefaultInList(mv, mButtons);
    }

    /// <summary>
    /// Tries a 3D box cast, then a 2D box cast, then an angle search from the current button along
    /// mv, taking the first valid hit that is in move_to_buttons.
    /// </summary>
    public bool TryMoveDefaultInList(Veci2 mv, List<OnPressCaller> move_to_buttons)
    {
        Vector3 dir = mv.vector3Xy;
        Vector2 colsize = mColSize;

        Vector3 first = mButtons[mCursorIdx].transform.position;
        first.z = 0.0f;

        //boxを引き伸ばして自分自身にeditorから当たらないようにする、boxにヌケを作らないように少し伸ばす
        Vector3 sc = mButtons[mCursorIdx].transform.lossyScale.x * colsize;
        // Half extents are the button's x lossy scale times its rect size, so a 200x50 rect at
        // scale 0.01 casts half size (2, 0.5) with depth 10 from a point with z zeroed.
        sc.z = 10.0f;

        //レイキャストを飛ばす
        var hits = new List<RaycastHit>();
        hits.AddRange(Physics.BoxCastAll(first, sc, dir));
        // Ascending distance, so the nearest hit is tried first.
        hits.Sort((a, b) =>
        {
            if (a.distance - b.distance < 0)
            {
                return -1;
            }
            else if (a.distance - b.distance > 0)
            {
                return 1;
            }
            return 0;
        });

        foreach (var hit in hits)
        {
            //始点から離れていないと弾く
            if (hit.distance <= 0.0f)
            {
                continue;
            }
            // The cast starts inside the current button, so its own collider is skipped.
            if (hit.collider.transform == mButtons[mCursorIdx].transform)
            {
                continue;
            }

            var hit_com = hit.collider.transform.GetComponent<OnPressCaller>();
            // Hits that fail IsValidToCursor or are not in move_to_buttons are passed over.
            if (IsValidToCursor(hit_com) && move_to_buttons.Contains(hit_com))
            {
                SetCursor(hit_com);
                return true;
            }
        }

        var hits2 = new List<RaycastHit2D>();
        // The 2D cast uses the same extents with no rotation.
        hits2.AddRange(Physics2D.BoxCastAll(first, mButtons[mCursorIdx].transform.lossyScale.x * colsize, 0, dir));
        //2Dの場合は距離で比較しない、最初の当たった物になる
        foreach (var hit in hits2)
        {
            //始点から離れていないと弾く
            if (hit.fraction <= 0.0f)
            {
                continue;
            }
            if (hit.collider.transform == mButtons[mCursorIdx].transform)
            {
                continue;
            }

            var hit_com = hit.collider.transform.GetComponent<OnPressCaller>();
            if (IsValidToCursor(hit_com) && move_to_buttons.Contains(hit_com))
            {
                SetCursor(hit_com);
                return true;
            }
        }

        //レイキャストは当たらないが、「方向」に対して近いボタンがあったらそちらに行く
        int best = -1;
        for (int i = 0; i < move_to_buttons.Count; ++i)
        {
            if (move_to_buttons[i] == mButtons[mCursorIdx])
            {
                continue;
            }

            var hit_com = move_to_buttons[i];
            if (IsValidToCursor(hit_com) == false)
            {
                continue;
            }

            Vector3 first2 = move_to_buttons[i].transform.position;
            first2.z = 0.0f;
            Vector3 alt = first2 - first;

            // Candidates within 45 degrees of the direction compete on squared distance; moving
            // right, a button at (3,1), about 18 degrees, beats one at (5,0), and one at (1,2),
            // about 63 degrees, is ignored.
            float ang = Vector3.Angle(alt, dir);

            if (ang < 45.0f)
            {
                if (best >= 0)
                {
                    Vector3 f2 = move_to_buttons[best].transform.position;
                    f2.z = 0.0f;
                    if (alt.sqrMagnitude < (f2 - first).sqrMagnitude)
                    {
                        best = i;
                    }
                }
                else
                {
                    best = i;
                }
                continue;
            }
        }

        if (best >= 0)
        {
            SetCursor(move_to_buttons[best]);
            return true;
        }

        return false;
    }

    /// <summary>
    /// A button counts only if it is listed in mButtons, active itself and reports IsVisible.
    /// </summary>
    private bool IsValidToCursor(OnPressCaller button)
    {
        return mButtons.Contains(button)
            && button.gameObject.activeSelf
            && button.IsVisible();
    }

    /// <summary>
    /// The current index is never chosen; returns false when no other button is valid.
    /// </summary>
    public bool TryMoveToOther()
    {
        //優先度の高い前方の有効なボタンを探す
        for (int i = mCursorIdx - 1; i >= 0; --i)
        {
            if(IsValidToCursor(mButtons[i]))
            {
                SetCursorByIdx(i);
                return true;
            }
        }

        //前方にボタンがなかったら、後方の有効なボタンを探す
        for (int i = mCursorIdx + 1; i < mButtons.Count; ++i)
        {
            if (IsValidToCursor(mButtons[i]))
            {
                SetCursorByIdx(i);
                return true;
            }
        }

        //有効なボタンが一つもない
        return false;
    }

    /// <summary>
    /// Each axis counts when its magnitude is at least 0.5; h = 0.7, v = -0.2 gives Veci2.right,
    /// and h = -0.6, v = 0.9 gives -right plus forward.
    /// </summary>
    public static Veci2 CalcInputMove(float h, float v)
    {
        Veci2 mv = Veci2.zero;

        if (Mathf.Abs(h) >= 0.5f)
        {
            mv += (h < 0) ? -Veci2.right : Veci2.right;
        }
        if (Mathf.Abs(v) >= 0.5f)
        {
            mv += (v < 0) ? -Veci2.forward : Veci2.forward;
        }

        return mv;
    }

    public void SetCursor(OnPressCaller button, bool is_hover=true)
    {
        int idx = mButtons.IndexOf(button);
        SetCursorByIdx(idx, is_hover);
    }

    /// <summary>
    /// Unhovers the old button when its index is in range, switches, then hovers the new one unless
    /// is_hover is false.
    /// </summary>
    private void SetCursorByIdx(int idx, bool is_hover = true)
    {
        if(mCursorIdx >= 0 && mCursorIdx < mButtons.Count)
        {
            mButtons[mCursorIdx].OnHover(false);
            mButtons[mCursorIdx].OnKeyHover(false);
        }

        SetCursorNoReaction(idx);

        if (is_hover)
        {
            mButtons[mCursorIdx].OnHover(true);
            mButtons[mCursorIdx].OnKeyHover(true);
        }
    }

    /// <summary>
    /// Changes the index and refreshes the rect size and centre used by the cursor frame and box
    /// casts, with no hover calls; objects without a RectTransform count as a unit square at the
    /// origin.
    /// </summary>
    private void SetCursorNoReaction(int idx)
    {
        mCursorIdx = idx;

        //カーソルサイズを計算する
        var rtran = mButtons[mCursorIdx].GetComponent<RectTransform>();
        if (rtran)
        {
            mColSize = rtran.rect.size;
            mColCenter = rtran.rect.center;
        }
        else
        {
            mColSize = Vector2.one;
            mColCenter = Vector2.zero;
        }
    }
    

    /// <summary>
    /// A panel already controlled or queued is ignored; a new one joins later through
    /// ApplyAddPanelRequest.
    /// </summary>
    public void TryAddPanel(KuiPanelManager panel)
    {
        if (mCtrlPanels.Contains(panel) || mAddPanelRequests.Contains(panel))
        {
            return;
        }

        mAddPanelRequests.Add(panel);
    }

    /// <summary>
    /// Controlled panels are dropped and the buttons rebuilt, queued panels are just dequeued, and
    /// unknown panels return false.
    /// </summary>
    public bool TryRemovePanel(KuiPanelManager panel)
    {
        if(mCtrlPanels.Contains(panel))
        {
            //当該コンポーネントの持つ操作ボタンのカーソルを解除・また「はじめに注目するボタン」に指定されている場合は、はじめのボタンに指定する。
            for (int i = 0; i < panel.mPointControlls.Length; ++i)
            {
                // If the cursor is on one of this panel's buttons, that button is passed to
                // SetCursorStartButton before removal.
                if (mButtons[mCursorIdx] == panel.mPointControlls[i])
                {
                    panel.SetCursorStartButton(panel.mPointControlls[i]);
                }
            }
            mCtrlPanels.Remove(panel);
            RefleshCtrlButtons();
            return true;
        }
        else if(mAddPanelRequests.Contains(panel))
        {
            mAddPanelRequests.Remove(panel);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds mButtons from every controlled panel in order and clears any held button.
    /// </summary>
    public void RefleshCtrlButtons()
    {
        var old = default(OnPressCaller);
        mHoldingButton = null;
        if (mCursorIdx >= 0 && mCursorIdx < mButtons.Count)
        {
            old = mButtons[mCursorIdx];
        }

        mButtons = new List<OnPressCaller>();
        mCloseButtonIdx = -1;
        foreach(var p in mCtrlPanels)
        {
            mButtons.AddRange(p.mPointControlls);
        }
        // When several close buttons match, the last one in list order becomes mCloseButtonIdx.
        for(int i = 0; i < mButtons.Count; ++i)
        {
            var button = mButtons[i];
            foreach(var p in mCtrlPanels)
            {
                if(p.mCloseButton != null && p.mCloseButton == button)
                {
                    mCloseButtonIdx = i;
                }
            }
        }


        if (mButtons.Count > 0)
        {
            int newCursorIndex = 0;
            // Start at 0, overridden by each panel's CursorStartButton in order so the last listed
            // one wins, then by the previous button if it is still present.
            for(int i = 0; i < mCtrlPanels.Count; ++i)
            {
                var select = mCtrlPanels[i].CursorStartButton;
                if (select != null && mButtons.Contains(select))
                {
                    newCursorIndex = mButtons.IndexOf(select);
                }
            }
            for(int i = 0; i < mButtons.Count; ++i)
            {
                if(mButtons[i] == old)
                {
                    newCursorIndex = i;
                }
            }

            
            // In pointing mode, or when the cursor stays on the same button, the index changes
            // silently; otherwise the old button is unhovered and the new one hovered.
            if(MyInput.gi().IsInputStylePointing() || (old != null && mButtons[newCursorIndex] == old))
            {
                SetCursorNoReaction(newCursorIndex);
            }
            else
            {
                if (old != null)
                {
                    old.OnHover(false);
                    old.OnKeyHover(false);
                }

                SetCursorNoReaction(newCursorIndex);

                mButtons[newCursorIndex].OnHover(true);
                mButtons[newCursorIndex].OnKeyHover(true);
            }
            

            // Cursor visibility is then matched to the current input style.
            if (MyInput.gi().IsInputStylePointing())
            {
                TryHide();
            }
            else
            {
                TryShow();
            }
        }
        else
        {
            // With no buttons left, the cursor resets and the widgets hide.
            Disable();
        }
    }

    /// <summary>
    /// Acts only when auto-hide is on and the cursor is shown: clears hover on the current button,
    /// hides the widgets and drops the held button.
    /// </summary>
    private bool TryHide()
    {
        if(mIsAutoHide == false)
        {
            return false;
        }

        if (mIsShowCursor)
        {
            if (mCursorIdx >= 0 && mCursorIdx < mButtons.Count)
            {
                mButtons[mCursorIdx].OnHover(false);
                mButtons[mCursorIdx].OnKeyHover(false);
            }

            foreach (var cur in mCursorWidgets)
            {
                cur.gameObject.SetActive(false);
            }

            mIsShowCursor = false;

            mHoldingButton = null;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows the widgets, restores hover and snaps the widgets onto the button so they do not glide
    /// in from old positions.
    /// </summary>
    private bool TryShow()
    {
        if(mIsShowCursor == false)
        {
            foreach (var cur in mCursorWidgets)
            {
                cur.gameObject.SetActive(true);
            }

            mIsShowCursor = true;

            mHoldingButton = null;

            if (mCursorIdx >= 0 && mCursorIdx < mButtons.Count)
            {
                mButtons[mCursorIdx].OnHover(true);
                mButtons[mCursorIdx].OnKeyHover(true);
            }

            CtrlCursorWidgets(true);

            return true;
        }

        return false;
    }

    private bool IsHide()
    {
        return !mIsShowCursor;
    }

    /// <summary>
    /// Index -1 marks no selection, and the collision size falls back to one.
    /// </summary>
    private void Disable()
    {
        mCursorIdx = -1;
        mColSize = Vector2.one;
        mIsShowCursor = false;
        foreach (var cur in mCursorWidgets)
        {
            cur.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Selects the button whose transform matches, with no hover calls; false if this component is
    /// disabled, has no buttons or none matches.
    /// </summary>
    public bool TryMoveToBackground(Transform button)
    {
        if (enabled == false || mButtons.Count <= 0)
        {
            return false;
        }

        for (int i = 0; i < mButtons.Count; ++i)
        {
            if (button == mButtons[i].transform)
            {
                SetCursorNoReaction(i);
                return true;
            }
        }

        return false;
    }
}
