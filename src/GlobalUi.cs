/*
 * Holds a single global UI instance that, in Awake, instantiates the CanvasGlobal prefab at x =
 * 1280, looks up its novel, dialog and transition children and keeps the canvas across scene
 * loads. It also owns two optional render textures, one for UI and one for the scene, each shown
 * through its own mesh. Callers check or fetch a texture with the Try methods, which also reveal
 * its mesh, and release it with the Disable methods. Other code reaches the canvas, panels and
 * camera through gi() and the getters.
 */
using UnityEngine;
using System;
using UniRx.Async;

/// <summary>
/// RenderTexture生成、GlobalCanvasの管理者
/// </summary>
public class GlobalUi : MonoBehaviour
{
    /// <summary>
    /// Set by the latest Awake; gi() returns null before any GlobalUi has woken.
    /// </summary>
    private static GlobalUi instance;
    /// <summary>
    /// Null means no UI render texture exists; the Exist, Try and Disable methods all key off this
    /// null check.
    /// </summary>
    private RenderTexture mUiRenderTex;
    private RenderTexture mSceneRenderTex;
    [SerializeField] private MeshRenderer mUiRenderMesh;
    [SerializeField] private MeshRenderer mSceneRenderMesh;
    private Transform mCanvasGlobal;
    private Transform mNovelUiPanel;
    private DialogPanel mDialogPanel;
    private Transform mTooltipPanel;
    private ISceneTransition mDefaultTransition;

    public static GlobalUi gi()
    {
        return GlobalUi.instance;
    }

    public void Awake()
    {
        instance = this;
        GameObject canvasGlobal = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("Prefab/Ui/Canvas/CanvasGlobal"), new Vector3(1280,0,0), Quaternion.identity);
        if (canvasGlobal.gameObject.activeSelf == false) // prefabのままだとactiveだが、今後のためにそのように処理。
        {
            canvasGlobal.gameObject.SetActive(true);
        }
        canvasGlobal.name = "CanvasGlobal";
        mNovelUiPanel = canvasGlobal.transform.Find("NovelPanel");
        mDialogPanel = SoldanexComp.TryGetChild<DialogPanel>(canvasGlobal.transform, "DialogPanel");
        // Stored as ISceneTransition, so GetDefaultTransition callers do not depend on the
        // concrete panel type.
        mDefaultTransition = SoldanexComp.Get<SceneTransitionBase>(this, canvasGlobal.transform.Find("TransitionPanel")); // 安全のためActive状態で確認
        this.mCanvasGlobal = canvasGlobal.transform;
        // Keeps the instantiated canvas alive across scene loads, so the cached child references
        // stay valid.
        DontDestroyOnLoad(canvasGlobal);
    }

    private void EnableRenderTexUi(int width, int height)
    {
        if (SoldanexDebug.isDevelop)
        {
            Debug.LogFormat("Ui RenderTex[{0},{1}] was created", width, height);
        }
        // Creates an ARGB32 texture and binds it as the mesh material's main texture. The mesh's
        // active state is left alone until a Try method runs.
        mUiRenderTex = new RenderTexture(width, height, 1, RenderTextureFormat.ARGB32);
        mUiRenderTex.name = "RenderTexUi";
        mUiRenderTex.Create();
        mUiRenderMesh.material.mainTexture = mUiRenderTex;
    }

    private void EnableRenderTexScene(int width, int height)
    {
        if (SoldanexDebug.isDevelop)
        {
            Debug.LogFormat("Scene RenderTex[{0},{1}] was created", width, height);
        }
        mSceneRenderTex = new RenderTexture(width, height, 1, RenderTextureFormat.ARGB32);
        mSceneRenderTex.name = "SceneRenderTex";
        mSceneRenderTex.Create();
        mSceneRenderMesh.material.mainTexture = mSceneRenderTex;
    }

    public bool IsExistRenderTexUi()
    {
        return mUiRenderTex != null;
    }

    public bool IsExistRenderTexScene()
    {
        return mSceneRenderTex != null;
    }

    /// <summary>
    /// Returns the texture only if it exists, and in that case also activates its display mesh.
    /// When it returns false, the mesh is left as it was.
    /// </summary>
    public bool TryGetAndStartRenderTexUi(out RenderTexture render_tex)
    {
        if (mUiRenderTex != null)
        {
            render_tex = mUiRenderTex;
            this.mUiRenderMesh.gameObject.SetActive(true);
            return true;
        }
        render_tex = null;
        return false;
    }

    /// <summary>
    /// Works like the UI version but for the scene texture and scene mesh.
    /// </summary>
    public bool TryGetAndStartRenderTexScene(out RenderTexture render_tex)
    {
        if (mSceneRenderTex != null)
        {
            render_tex = mSceneRenderTex;
            this.mSceneRenderMesh.gameObject.SetActive(true);
            return true;
        }
        render_tex = null;
        return false;
    }

    /// <summary>
    /// Destroys the texture, nulls the field so the Exist check turns false, and hides the mesh.
    /// Calling it when no texture exists does nothing.
    /// </summary>
    public void DisableRenderTexUi()
    {
        if (IsExistRenderTexUi())
        {
            if (SoldanexDebug.isDevelop)
            {
                Debug.LogFormat("delete Ui RenderTex");
            }
            UnityEngine.Object.Destroy(mUiRenderTex);
            this.mUiRenderTex = null;
            this.mUiRenderMesh.gameObject.SetActive(false);
        }
    }

    public void DisableRenderTexScene()
    {
        if (IsExistRenderTexScene())
        {
            if (SoldanexDebug.isDevelop)
            {
                Debug.LogFormat("delete Scene RenderTex");
            }
            UnityEngine.Object.Destroy(mSceneRenderTex);
            this.mSceneRenderTex = null;
            this.mSceneRenderMesh.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides both meshes but keeps both textures, so a later Try call can show them again.
    /// </summary>
    public void HideRenderTex()
    {
        this.mUiRenderMesh.gameObject.SetActive(false);
        this.mSceneRenderMesh.gameObject.SetActive(false);
    }

    /// <summary>
    /// Activates the panel before returning it, so callers can start a dialog even when the panel
    /// was left inactive.
    /// </summary>
    public DialogPanel GetDialogPanel()
    {
        if (mDialogPanel.gameObject.activeSelf == false)
        {
            mDialogPanel.gameObject.SetActive(true);
        }
        return mDialogPanel;
    }

    public ISceneTransition GetDefaultTransition()
    {
        return mDefaultTransition;
    }

    public Transform GetNovelPanel()
    {
        return mNovelUiPanel;
    }

    public Transform GetCanvasRoot()
    {
        return mCanvasGlobal;
    }

    public Camera GetGlobalUiCamera()
    {
        // Searches the canvas for the 2dCamera child on every call; the result is not cached.
        return SoldanexComp.GetChild<Camera>(mCanvasGlobal, "2dCamera");
    }

    /// <summary>
    /// dp値をUiSizeでの値に変換する。
    /// </summary>
    public float DpToUiSize(int dp)
    {
        // 270とは標準のUiSizeの設定値。
        return (270 * (dp * Screen.dpi / 160) / Screen.height);
    }

    /// <summary>
    /// Inspector用デバッグ
    /// </summary>
    public void InitPixelRenderTexNoUse()
    {
        // Releases only the scene render texture; the UI render texture stays.
        this.DisableRenderTexScene();
    }
}
