/*
 * Holds a scene-wide debug helper reachable through gi(), which returns whichever instance ran
 * Awake most recently.
 */
using UnityEngine;

public class DebugManager : MonoBehaviour {
    static DebugManager instance;

    bool mIsHideUiDebug = false;

    bool mIsDrawDebugUi = false;

    public static DebugManager gi() {
        return instance;
    }

    public void Awake() {
        instance = this;
		mIsHideUiDebug = false;
	}

    /// <summary>
    /// Stores the flag in every build, but only in develop builds (SoldanexDebug.isDevelop) does it
    /// show or hide each IUiVisibleControl it finds; hiding passes false to ChangeUiVisible.
    /// </summary>
    private void ChangeIsHideUiDebug(bool is_hide_ui_debug) {
        mIsHideUiDebug = is_hide_ui_debug;
        if (SoldanexDebug.isDevelop) {
            foreach (var ui in InterfaceHelper.FindObjects<IUiVisibleControl>(false)) {
                ui.ChangeUiVisible(!is_hide_ui_debug);
            }
        }
    }

    public void ExecUpdate() {
    }

    public void EntryLabel(Vector3 position, string str, float time = 0) {
    }

    public void EntryWireSphere(Vector3 position, float radius, float time = 0) {
    }

    public void EntryWireCube(Vector3 position, Vector3 size, float time = 0) {
    }
}
