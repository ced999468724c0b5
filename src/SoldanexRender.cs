using UnityEngine;

public static class SoldanexRender
{
    /// <summary>
    /// RenderTextureを透明でクリアする
    /// （「Editor/Render To Texture」からコピペ）
    /// <remarks>
    /// <para> 使用例:ビューポート外対策。一部の隙間エリアだけ使用しているRenderTextureをペイントするとき
    /// (例：リップシンクフレーム枠として大きめのテクスチャを作りたい)
    /// </para>
    /// </remarks>
    /// </summary>
    public static void ClearRenderTexture(RenderTexture render_tex)
    {
        // The previous target is restored afterwards so the caller's rendering is unaffected.
        // Depth and color are cleared to transparent black.
        var currentActiveRT = RenderTexture.active;
        RenderTexture.active = render_tex;

        GL.Clear(true, true, Color.clear);

        RenderTexture.active = currentActiveRT;
    }
}
