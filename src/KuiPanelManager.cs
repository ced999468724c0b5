/*
 * Shows and hides a panel like its base class, and adds two jobs. On show it forwards OnShow to a
 * KuiPanelControl on the same object and registers itself with a PanelCursor. On hide it forwards
 * OnHide, unregisters, and clears hover on each point control. Without a panel control it
 * initializes in Awake; otherwise Init waits for LateAwake.
 */
using UnityEngine;

public class KuiPanelManager : KuiComponent
{
  public OnPressCaller[] mPointControlls;
  public OnPressCaller mCloseButton;
  [SerializeField, Me]
  KuiPanelControl mPanelControl;
  public PanelCursor mPanelCursor;

  public OnPressCaller CursorStartButton { get; private set; }

  /// <summary>
  /// Overrides Awake without calling the base, so TryAutoInit is skipped and Init runs only through
  /// the paths here.
  /// </summary>
  public override void Awake()
  {
    mPanelControl = SoldanexComp.TryGet<KuiPanelControl>(this, this);
    if (mPanelControl == null)
    { // PanelControlがない時は、すぐに初期化。ある場合は、PanelControlのAwakeからLateAwakeで初期化
      Init();
    }
  }

  public void LateAwake()
  {
    if (mPanelControl == null)
    {
      // Falls back to Get when the control was not found in Awake, before Init runs.
      mPanelControl = SoldanexComp.Get<KuiPanelControl>(this, this);
    }
    Init();
  }

  public void InitButtons()
  {
    foreach (var button in mPointControlls)
    {
      button.Init();
    }
  }

  protected override void OnShow()
  {
    if (mPanelControl)
    {
      mPanelControl.OnShow();
    }
    EnableControl();
  }

  protected override void OnHide()
  {
    if (mPanelControl)
    {
      mPanelControl.OnHide();
    }
    DisableControl();
    // Clears hover on every button so none stays highlighted after the panel is hidden.
    foreach (var button in mPointControlls)
    {
      button.OnHover(false);
    }
  }

  public void EnableControl()
  {
    TryRegisterToCursor();
  }

  public void DisableControl()
  {
    TryUnRegisterFromCursor();
  }

  private void TryRegisterToCursor()
  {
    // Panels without point controls or a cursor never register, and TryUnRegisterFromCursor
    // returns early on the same check.
    if (mPointControlls == null ||
        mPointControlls.Length == 0 ||
        mPanelCursor == null)
    {
      return;
    }

    var pc = mPanelCursor;
    // Activates the cursor's object before adding the panel to it.
    pc.gameObject.SetActive(true);
    pc.TryAddPanel(this);
  }

  private void TryUnRegisterFromCursor()
  {
    if (mPointControlls == null ||
        mPointControlls.Length == 0 ||
        mPanelCursor == null)
    {
      return;
    }

    mPanelCursor.TryRemovePanel(this);
  }
  public PanelCursor GetPanelCursor()
  {
    return this.mPanelCursor;
  }

  public void SetCursorStartButton(OnPressCaller hover_button)
  {
    CursorStartButton = hover_button;
  }
}
