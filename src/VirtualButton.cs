/*
 * An on-screen button that forwards press and release to MyInput under mButtonName. It can show
 * its panel only while pressed, and it accepts hits only on opaque pixels of the Back sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VirtualButton : CacheBehaviour, IPointerDownHandler, IPointerUpHandler, ICanvasRaycastFilter
{
	[SerializeField][MeAttribute(true)] CanvasGroup mPanel;
	[SerializeField][Child("Back", true)] Image mSprite;

	public string mButtonName="";

	bool mIsShowAtPress;
	Sprite mSp;
	public void OnPointerDown(PointerEventData eventData)
	{
		if(mIsShowAtPress)Show();
		MyInput.gi().SetVirtualButtonDown(mButtonName);
	}
	public void OnPointerUp(PointerEventData eventData)
	{
		if(mIsShowAtPress)Hide();
		MyInput.gi().SetVirtualButtonUp(mButtonName);
	}
	private void Awake()
	{
		mSp = mSprite.sprite;
	}

	public void Hide()
	{
		mPanel.alpha = 0f;
	}

	public void Show()
	{
		mPanel.alpha = 1f;
	}

	public void SetIsShowAtPress(bool is_show_at_press)
	{
		mIsShowAtPress = is_show_at_press;
	}

	/// <summary>
	/// The local point is shifted by the pivot and normalized to 0..1 over the rect, then mapped
	/// into the sprite's textureRect. With width 200 and pivot 0.5, local x 0 gives 0.5; with
	/// textureRect x 64 and width 128, the pixel column is 128. A hit needs alpha above zero.
	/// </summary>
	public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
	{
		// Without a sprite, the whole rect accepts hits.
		if(mSp == null)return true;
		var rt = (RectTransform)transform;
		Vector2 local;
		RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, sp, eventCamera, out local);
		var tex_norm_uv = new Vector2(
			(local.x + rt.pivot.x*rt.rect.width) / rt.rect.width,
			(local.y + rt.pivot.y*rt.rect.height) / rt.rect.height
		);

		var tex_rect = mSp.textureRect;
		var tex_x = Mathf.FloorToInt(tex_rect.x + tex_rect.width * tex_norm_uv.x);
		var tex_y = Mathf.FloorToInt(tex_rect.y + tex_rect.height * tex_norm_uv.y);

		try{
			return mSp.texture.GetPixel(tex_x, tex_y).a > 0;
		}catch(UnityException){
			Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
			// After one failure the filter is dropped, so later raycasts use the plain rect.
			mSp = null;
			return false;
		}
	}
}
