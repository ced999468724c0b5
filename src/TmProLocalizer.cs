/*
 * Fills the attached TextMeshPro with the 'MainMessage' entry for mKey at Start and after language
 * changes. It uses the saved language, or language index 0 regardless of the setting when
 * mIsAsCommon is set.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshPro))]
public class TmProLocalizer : CacheBehaviour, ILocalizer
{
    public string mKey;

    [SerializeField]
    TextMeshPro mLabel = null;

    public bool mIsAsCommon = false; // 設定した言語にかかわらず英語のものを使う

    public override bool InitCache()
    {
        mLabel = SoldanexComp.Get<TextMeshPro>(this, this);
        return true;
    }

    private void Awake()
    {
    }

    private void Start()
    {
        ApplyLocalize();
    }

    public void ApplyLocalize()
    {
        if (mIsAsCommon)
        {
            mLabel.text = MyLocalize.GetCommon("MainMessage", mKey);
        }
        else
        {
            mLabel.text = MyLocalize.Get("MainMessage", mKey);
        }
    }

    public void OnPostLanguageChanged()
    {
        ApplyLocalize();
    }
}
