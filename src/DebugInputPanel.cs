/*
 * Implements the UI-visibility callback as an empty method, so changes in UI visibility leave this
 * panel unaffected.
 */
using UnityEngine;

public class DebugInputPanel : KuiPanelControl, IUiVisibleControl
{
  void IUiVisibleControl.ChangeUiVisible(bool is_ui_visible)
  {
  }
}
