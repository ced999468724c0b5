/*
 * Shared UI helpers and a base panel type. A static helper class sizes images, picks the enable
 * and disable colours, converts screen points to UI units, reads and writes the alpha of a Graphic
 * or CanvasGroup, and finds where text wraps so explicit line breaks can be inserted.
 * KuiAlphaWidget is a small handle that resolves that Graphic-or-CanvasGroup choice once so alpha
 * can be set repeatedly. KuiPanelControl forwards show, hide and visibility queries to a
 * KuiPanelManager on the same object, which the panel sequencing helpers await.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UniRx.Async;
using DG.Tweening;
using System.Linq;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds either a Graphic or a CanvasGroup, or neither in its empty form. SetAlpha on the empty
/// form does nothing, and GetAlpha returns 1. Unlike SetUiAlpha, it never changes blocksRaycasts.
/// </summary>
public class KuiAlphaWidget {
	Graphic mWidget;
	CanvasGroup mPanel;
	bool mIsEmpty = false;
	public KuiAlphaWidget(Graphic widget) {
		mWidget = widget;
	}
	public KuiAlphaWidget(CanvasGroup panel) {
		mPanel = panel;
	}
	public KuiAlphaWidget() {
		mIsEmpty = true;
	}
	public void SetAlpha(float alpha) {
		if (mIsEmpty) return;
		if (mWidget) {
			var color = mWidget.color;
			color.a = alpha;
			mWidget.color = color;
		}
		else if (mPanel) {
			mPanel.alpha = alpha;
		}
	}
	/// <summary>
	/// Also returns 1 when the wrapped object no longer passes Unity's existence check.
	/// </summary>
	public float GetAlpha() {
		if (mIsEmpty) return 1f;
		else if (mWidget) {
			return mWidget.color.a;
		}
		else if (mPanel) {
			return mPanel.alpha;
		}
		return 1f;
	}
}

public static class Kui {
	/// <summary>
	/// Makes the longer side equal square_width and keeps the sprite's aspect ratio. For example, a
	/// 200×100 sprite with width 64 has aspect 2, so its size becomes (64, 32).
	/// </summary>
	static public void FitImageToSquare(Image image_obj, int square_width) {
		var sprite = image_obj.sprite;
		var aspect = sprite.rect.width / sprite.rect.height;
		var obj_size = square_width;
		if (aspect >= 1) {
			image_obj.rectTransform.sizeDelta = new Vector2( obj_size, obj_size / aspect );
		}
		else {
			image_obj.rectTransform.sizeDelta = new Vector2( obj_size * aspect, obj_size );
		}
	}
	public const string cCloseButton = "CloseButton";
	static public Color ColorEnable() {
		return (Color)SoldanexColor.GetFromHex32( Cons.cUiColorEnable );
	}
	static public Color ColorDisable() {
		return (Color)SoldanexColor.GetFromHex32( Cons.cUiColorDisable );
	}
	static public Color ColorEnableDisable(bool enable) {
		if (enable == false) {
			return ColorDisable();
		}
		return ColorEnable();
	}

	static public void SetButtonEnable(bool enable, Graphic label_or_icon, Graphic sprite) {
		label_or_icon.color = ColorEnableDisable( enable );
		sprite.color = ColorEnableDisable( enable );
	}

	static public void SetButtonEnable(bool enable, Graphic widget) {
		widget.color = ColorEnableDisable( enable );
	}
	static public float ScreenAspect() {
		return (float)Screen.width / (float)Screen.height;
	}
	/// <summary>
	/// Hover scales RGB by 0.7 and forces alpha to 1, so (1, 0.5, 0, 0.5) becomes (0.7, 0.35, 0,
	/// 1). Without hover the given colour is restored unchanged.
	/// </summary>
	static public void SetHoverColor(Graphic widget, Color true_color, bool hover) {
		widget.color = (hover) ?
			new Color( true_color.r * 0.7f, true_color.g * 0.7f, true_color.b * 0.7f, 1f ) :
			true_color;
	}

	/// <summary>
	/// The viewport z is a distance from the camera. Negating the camera's z means that, for a
	/// camera facing +z, the result lies on the z = 0 plane.
	/// </summary>
	static public Vector3 ViewportToWorlPoint(Vector2 view_port_pos, Camera ui_camera) {
		var screen_point = (Vector3)view_port_pos;
		screen_point.z = -ui_camera.transform.position.z;
		return ui_camera.ViewportToWorldPoint( screen_point );
	}

	static public Vector2 ScreenToViewPortPoint(Vector2 screen_point) {
		// Origin at screen centre, scaled by screen height. On a 1920×1080 screen, (1920,540)
		// becomes about (0.889, 0), which is about (240, 0) in UI units.
		return ( ( screen_point - new Vector2( Screen.width, Screen.height ) * 0.5f ) / Screen.height );
	}

	static public Vector2 ViewPortPointToUi(Vector2 viewport_point) {
		return viewport_point * 270f;
	}
	static public Vector2 ScreenPointToUiPoint(Vector2 screen_point) {
		return ViewPortPointToUi( ScreenToViewPortPoint( screen_point ) );
	}

	/// <summary>
	/// A Graphic on the object wins over a CanvasGroup. If it has neither, the method logs an error
	/// and reports fully opaque.
	/// </summary>
	static public float GetUiAlpha(GameObject obj) {
		var graphic = SoldanexComp.TryGet<Graphic>( obj.transform, obj.transform );
		if (graphic) {
			return graphic.color.a;
		}

		var panel = SoldanexComp.TryGet<CanvasGroup>( obj.transform, obj.transform );
		if (panel) {
			return panel.alpha;
		}

		Debug.LogErrorFormat( "{0} has no panel or widget", obj );
		return 1f;
	}

	static public void SetUiAlpha(GameObject obj, float alpha) {
		var graphic = SoldanexComp.TryGet<Graphic>( obj.transform, obj.transform );
		if (graphic) {
			var color = graphic.color;
			color.a = alpha;
			graphic.color = color;
			return;
		}

		var panel = SoldanexComp.TryGet<CanvasGroup>( obj.transform, obj.transform );
		if (panel) {
			panel.alpha = alpha;
			// A group below 0.01 alpha stops catching pointer events. For example, 0.005 makes it
			// click-through, while 0.01 still blocks.
			panel.blocksRaycasts = alpha >= 0.01f;
			return;
		}

		Debug.LogErrorFormat( "{0} has no panel or widget", obj );
	}
	/// <summary>
	/// Never returns null. An object with neither component gets the empty widget, whose calls are
	/// no-ops.
	/// </summary>
	static public KuiAlphaWidget GetAlphaWidget(GameObject obj) {
		var graphic = SoldanexComp.TryGet<Graphic>( obj.transform, obj.transform );
		if (graphic) {
			return new KuiAlphaWidget( graphic );
		}

		var panel = SoldanexComp.TryGet<CanvasGroup>( obj.transform, obj.transform );
		if (panel) {
			return new KuiAlphaWidget( panel );
		}
		return new KuiAlphaWidget();
	}

	/// <summary>
	/// Turns the label's automatic wraps into explicit '\n' characters in message. It returns true
	/// only if at least one was inserted.
	/// </summary>
	static public bool TryFillDelimeterLabelMessage(ref string message, Text label) {
		var line_generator = new TextGenerator();

		line_generator.Populate( message, label.GetGenerationSettings( label.rectTransform.sizeDelta ) );
		int add_text_count = 0;
		foreach (var line in line_generator.lines) {
			var target_char_pos = line.startCharIdx + add_text_count;
			if (target_char_pos <= 0) {
				continue;
			}
			if (message[target_char_pos - 1] == '\n') {
				continue;
			}

			//一度に大量に += すると遅いかもしれない!
			message = message.Insert( target_char_pos, "\n" );
			add_text_count += 1;
		}
		return add_text_count > 0;
	}
	/// <summary>
	/// This TextMeshPro variant returns true whenever the layout has a line count other than one,
	/// even if every break was already a '\n' and nothing was inserted.
	/// </summary>
	static public bool TryFillDelimeterLabelMessage(ref string message, TMPro.TextMeshProUGUI label) {
		// The label's text and size are put back after measuring, so measuring does not leave the
		// label showing message.
		var  default_text = label.text;
		var default_size = label.rectTransform.sizeDelta;
		var  info = label.GetTextInfo( message );
		label.rectTransform.sizeDelta = default_size;
		label.text = default_text;

		var lines = info.lineInfo;
		if (info.lineCount == 1) {
			return false;
		}

		// It walks from the second-to-last line down to the first, so each insertion only shifts
		// characters after indices still to be used. The last line gets no break after it.
		for (int i = info.lineCount - 2; i >= 0; --i) {
			var index = lines[i].lastCharacterIndex;
			if (message[index] == '\n') {
				continue;
			}
			message = message.Insert( index + 1, "\n" );
		}
		return true;
	}
	/// <summary>
	/// Yields the same positions that TryFillDelimeterLabelMessage would fill, in the original
	/// text's indices, without modifying the message. It is lazy, so the layout runs when
	/// enumeration starts.
	/// </summary>
	public static IEnumerable<int> GetAutoLineBreakPoints(string message, UnityEngine.UI.Text label) {
		var line_generator = new TextGenerator();
		line_generator.Populate( message, label.GetGenerationSettings( label.rectTransform.sizeDelta ) );

		foreach (var line in line_generator.lines) {
			var target_char_pos = line.startCharIdx;
			if (target_char_pos <= 0)
				continue;

			if (message[target_char_pos - 1] == '\n')
				continue;

			yield return target_char_pos;
		}
	}
	public static IEnumerable<int> GetAutoLineBreakPoints(string message, TMPro.TextMeshProUGUI label) {
		//GetTextInfo かならず 一度データをとらないと 呼び出し前のデータがのこる?
		var  default_text = label.text;
		var default_size = label.rectTransform.sizeDelta;
		var  info = label.GetTextInfo( message );
		label.rectTransform.sizeDelta = default_size;
		label.text = default_text;

		var lines = info.lineInfo;
		if (info.lineCount == 1) {
			yield break;
		}

		// Yields in ascending order. Each point is one past a line's last character, and the last
		// line never yields.
		for (int i = 0; i < info.lineCount - 1; ++i) {
			var index = lines[i].lastCharacterIndex;
			if (message[index] == '\n') {
				continue;
			}

			yield return index + 1;
		}
	}

	/// <summary>
	/// The hide finishes completely before the second panel is activated and starts showing, so the
	/// two never animate together.
	/// </summary>
	public static async UniTask HideAndShowPanel(KuiPanelControl hide_panel, KuiPanelControl show_panel) {
		await hide_panel.HideTs();
		show_panel.gameObject.SetActive( true );
		await show_panel.ShowTs();
	}
	/// <summary>
	/// Activates the panel, shows it, and waits until something else hides it and its easing stops.
	/// Only then is the object deactivated.
	/// </summary>
	public static async UniTask ShowAndWaitHide(KuiPanelControl panel) {
		panel.gameObject.SetActive( true );
		await panel.ShowTs();
		await UniTask.WaitUntil( () => panel.IsHideAndStable() );
		panel.gameObject.SetActive( false );
	}


	public static void HideAll(params KuiComponent[] comps) {
		foreach (var it in comps) {
			it.Hide();
		}
	}
	/// <summary>
	/// Returns false when called with no components.
	/// </summary>
	public static bool IsAnyVisible(params KuiComponent[] comps) {
		return comps.Any( x => x.IsVisible() );
	}

	public static void SetWidth(UnityEngine.RectTransform rect_trans, float width) {
		rect_trans.sizeDelta = new Vector2( width, rect_trans.sizeDelta.y );
	}
	public static void SetHeight(UnityEngine.RectTransform rect_trans, float height) {
		rect_trans.sizeDelta = new Vector2( rect_trans.sizeDelta.x, height );
	}
}

/// <summary>
/// Panel/PageControlの間に要素を仕込みやすくしたクラス
/// </summary>
public abstract class KuiPanelControl : IOnGUIReceiver
{
  private KuiPanelManager mSelfKuiPanelManager;
  /// <summary>
  /// Looks the manager up on first use and caches it. It stays null if there is none, and the
  /// forwarding methods below then fail.
  /// </summary>
  public KuiPanelManager kuiPanelManager
  {
    get
    {
      if (mSelfKuiPanelManager == null)
      {
        mSelfKuiPanelManager = GetComponent<KuiPanelManager>();
      }
      return mSelfKuiPanelManager;
    }
  }

  /// <summary>
  /// Gives a KuiPanelManager on the same object its LateAwake call during this component's Awake,
  /// so it is set up before any forwarding call.
  /// </summary>
  protected virtual void Awake()
  {
    var kpm = GetComponent<KuiPanelManager>();
    if (kpm)
    {
      kpm.LateAwake();
    }
  }

  public virtual void OnShow()
  {
  }

  public virtual void OnHide()
  {
  }

  /// <summary>
  /// Ignores which button started the move and uses the manager's default cursor movement.
  /// </summary>
  public override bool OnCursorTryMove(OnPressCaller button_from, Veci2 move)
  {
    return this.kuiPanelManager.mPanelCursor.TryMoveDefault(move);
  }

  public override Vector3 GetButtonAnchorPos(OnPressCaller button_selected)
  {
    return button_selected.transform.position;
  }

  public Coroutine ShowCr()
  {
    return this.kuiPanelManager.ShowCr();
  }

  public async UniTask ShowTs()
  {
    await this.kuiPanelManager.ShowTs();
  }

  public Coroutine HideCr()
  {
    return this.kuiPanelManager.HideCr();
  }

  public async UniTask HideTs()
  {
    await this.kuiPanelManager.HideTs();
  }

  public void Show()
  {
    this.kuiPanelManager.Show();
  }

  public void Hide()
  {
    this.kuiPanelManager.Hide();
  }

  public Coroutine WaitForEased()
  {
    return this.kuiPanelManager.WaitForEased();
  }

  public bool IsVisible()
  {
    return this.kuiPanelManager.IsVisible();
  }

  /// <summary>
  /// Stable means no easing is in progress, so both this and IsHideAndStable are false during any
  /// show or hide animation.
  /// </summary>
  public bool IsVisibleAndStable()
  {
    return this.kuiPanelManager.IsVisible() && !this.kuiPanelManager.IsEasing();
  }

  public bool IsHideAndStable()
  {
    return !this.kuiPanelManager.IsVisible() && !this.kuiPanelManager.IsEasing();
  }
}
