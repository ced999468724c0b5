/*
 * Base class for components that receive UI input events. Every handler is a virtual no-op that
 * subclasses override as needed. By default, OnCursorTryMove returns false, and GetButtonAnchorPos
 * returns the selected button's world position.
 */
using UnityEngine;


public abstract class IOnGUIReceiver : CacheBehaviour
{
    public virtual void OnPress(GameObject button, bool isPress)
    {
    }

    public virtual void OnHold(GameObject button)
    {
    }

    public virtual void OnKeyHover(GameObject button, bool hover)
    {
    }
    
    public virtual void OnHover(GameObject button, bool hover)
    {
    }

    /// <summary>
    /// KuiTooltip要素のhover中にフレームカウント後、一度呼ばれるイベント。
    /// </summary>
    public virtual void OnTooltip(GameObject button, bool show)
    {
    }

    public virtual bool OnCursorTryMove(OnPressCaller button_from, Veci2 move)
    {
        return false;
    }

    public virtual Vector3 GetButtonAnchorPos(OnPressCaller button_selected)
    {
        return button_selected.transform.position;
    }
}
