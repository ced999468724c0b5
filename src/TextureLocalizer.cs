/*
 * For an Image component: at Start it calls ApplyLocalize, which only logs an error, and then
 * destroys this component.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class TextureLocalizer : CacheBehaviour
{
    public Texture2D[] mTextures = null;

    [SerializeField]
    Image mTexture = null;
    string mJp;

    private void Awake()
    {
    }

    void Start()
    {
        ApplyLocalize();
        Destroy(this);
    }

    public void ApplyLocalize()
    {
        Debug.LogError("Not Impl");
    }
}
