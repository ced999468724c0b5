/*
 * Swaps the main texture of one skinned mesh renderer, and its emission map when the material has
 * one, to follow the animator's current state. Awake builds a table from hashed state names to
 * textures and records the starting texture. Update reads the current state of layer 0 each frame
 * and writes a texture only when it differs from the last one written.
 */
using System.Collections.Generic;
using UnityEngine;

public class MorphController : CacheBehaviour
{
	[SerializeField] private Animator mAnimator;
	public SkinnedMeshRenderer mMorphRenderer;								//モーフ対象レンダラー
	public string[] mMorphAnim;												//モーフ実際は再生させない、vmd名から取得
	public Texture2D[] mMorphTex;											//モーフ対象テクスチャ

	private Texture2D mDefaultTex;											//デフォルトテクスチャ
	private Texture2D mCurrentTex;											//今はどのテクスチャがセットされているか
	private Dictionary<int, Texture2D> mMorphDic = null;					//モーフアニメ名をキーに引っ張り出す。毎回データから名前を取って暗号化してコンパイルされてと重たいのでバイナリで突っ込む
	private bool mIsIncludeEmission;                                                        //マテリアルにエミッションが含むかどうか、これ使う時はマテリアルは1thかつmainTex=ベース　エミッションが使われてないと思われる
	private const int cNoMorph = -1;

    public override bool InitCache()
    {
		mAnimator = GetComponent<Animator>();
		return true;
    }
    void Awake()
	{
		mMorphDic = new Dictionary<int, Texture2D>();
		for (int i = 0; i < mMorphAnim.Length; i++)
		{
			// Index i of mMorphAnim pairs with index i of mMorphTex, and the key hashes the name
			// plus ".vmd": the state short-named "Smile.vmd" gets the texture at Smile's index. A
			// repeated name makes Dictionary.Add throw.
			mMorphDic.Add(Animator.StringToHash(mMorphAnim[i] + ".vmd"), mMorphTex[i]);
		}

        mIsIncludeEmission = mMorphRenderer.sharedMaterial.HasProperty("_EmissionMap");
		mDefaultTex = (Texture2D)mMorphRenderer.sharedMaterial.mainTexture;
		mCurrentTex = mDefaultTex;
	}

	// Update is called once per frame
	void Update()
	{
		AnimatorStateInfo animatorStateInfo = mAnimator.GetCurrentAnimatorStateInfo(0);        //まずは現在のクリップネームを取得
        // Update reads mAnimator, which InitCache fills from the same GameObject unless the
        // serialized field already holds it.
        Texture2D next = mDefaultTex;                                                          //空ならデフォルト
        if (mMorphDic.ContainsKey(animatorStateInfo.shortNameHash))
        {
            next = mMorphDic[animatorStateInfo.shortNameHash];
        }

        // Comparing with mCurrentTex skips repeated material writes. The change goes to
        // sharedMaterial, so every renderer using that material shows it.
        if(next != mCurrentTex)
        {
            mMorphRenderer.sharedMaterial.mainTexture = next;     //テクスチャ置き換え
            if (mIsIncludeEmission)
            {
                mMorphRenderer.sharedMaterial.SetTexture("_EmissionMap", next);
            }
            mCurrentTex = next;
        }
	}
}
