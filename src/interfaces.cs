/*
 * Contracts that components implement so that other code can call them through the interface
 * alone. They cover camera shaking, hinge positions, language change notices, model index and key
 * mapping, novel event callbacks, scene transition easing, named signal inputs and outputs,
 * switches, UI visibility, cached objects, drag and rotate handling, and access to a state or
 * touch keeper. The only shared types are the Unity and UniTask types and the program's own block
 * and keeper classes.
 */
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public interface ICameraQuake
{
	/// <summary>
	/// The position is passed by ref so that an implementation can change it in place; the bool is
	/// its own result.
	/// </summary>
	bool CtrlQuake(ref Vector3 true_pos);
}

public interface IHingePosBlock
{
	Vector3 GetHingePosRaw();
	Transform GetTransform();
}

public interface ILanguageChangedListener
{
	void OnLanguageChanged();
}

public interface ILocalizer
{
	void OnPostLanguageChanged();
}

public interface IModelDefine
{
	string IdxToKey(int idx);
	int KeyToIdx(string key);
}

public interface INovelEventer
{
	/// <summary>
	/// Callbacks are looked up by string key.
	/// </summary>
	Dictionary<string, NovelEventCallback> GetCallbacks();
	UniTask OnEndOrSuspend();
	UniTask OnSubProcessEnd(string process_id);
}

public interface IReceiveNovelMessage
{
	void NotifyNovelMessageTextIsAdded(bool is_added);
}

public interface ISceneTransition
{
	/// <summary>
	/// Both ease methods default their time to -1f when no value is passed.
	/// </summary>
	UniTask StartEaseIn(float ease_time_in = -1f);
	void OnLoadProgress(float progress);
	void OnLoadEnd();
	bool IsEaseOutReady();
	UniTask StartEaseOut(float ease_time_out = -1f);
}

public interface ISignalIn
{
	string[] GetSignalInNames();
}

public interface ISignalOut
{
	string[] GetSignalOutNames();
}

/// <summary>
/// Offers awaitable and immediate forms of activation and deactivation side by side.
/// </summary>
public interface ISwitch
{
	bool IsActivated();
	UniTask ActivateAsync();
	UniTask DeactivateAsync();
	void Activate();
	void Deactivate();
}

public interface IToggleSwitch
{
	void Toggle();
}

public interface IUiVisibleControl
{
	void ChangeUiVisible(bool is_ui_visible);
}

public interface IUseCacheField
{
	bool InitCache();
	/// <summary>
	/// Object resolves to UnityEngine.Object because this file imports UnityEngine and not System.
	/// </summary>
	Object GetCacheObject();
}

/// <summary>
/// Every callback receives the DragBlock involved. The Press and Released callbacks return a bool,
/// and GetDragType chooses a RigidbodyType2D.
/// </summary>
public interface IUseDragBlock
{
	RigidbodyType2D GetDragType();
	void OnDragStarted(DragBlock block);
	bool OnDragReleased(DragBlock block);
	void OnDragStay(DragBlock block);
	bool IsCanDrag(DragBlock block);
	bool OnPress(DragBlock block, bool press);
	void OnHover(DragBlock block, bool hover);
	Camera GetUiCamera();
}

public interface IUseRotateBlock
{
	RigidbodyType2D GetRotateType();
	void OnRotateStarted(DragBlock block);
	bool OnRotateReleased(DragBlock block);
	void OnRotateStay(DragBlock block);
	bool IsCanRotate(DragBlock block);
}

public interface IUseSm
{
	SmKeeper GetSmKeeper();
}

public interface IUseStartDemo
{
	/// <summary>
	/// Returns a UnityEngine.Object, for the same reason as GetCacheObject.
	/// </summary>
	Object GetContext();
}

public interface IUseTouch
{
	TouchKeeper GetTouchKeeper();
}

public interface IUseTriggerEnter2DDelegate
{
	/// <summary>
	/// Receives both the GameObject and the Collider2D from a 2D trigger enter.
	/// </summary>
	void ReceiveTriggerEnter2D(GameObject go, Collider2D collision);
}
