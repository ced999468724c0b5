/*
 * Sets the attached UI Text to the 'MainMessage' entry for mKey, in the saved language, at Start
 * and again after each language change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LabelLocalizer : CacheBehaviour, ILocalizer
{
    public string mKey;

    [SerializeField]
    Text mLabel = null;

    public override bool InitCache()
    {
        mLabel = SoldanexComp.Get<Text>(this, this);
        return true;
    }

    private void Start()
    {
        ApplyLocalize();
    }

    public void ApplyLocalize()
    {
        mLabel.text = MyLocalize.Get("MainMessage", mKey);
    }

    public void OnPostLanguageChanged()
    {
        ApplyLocalize();
    }
}
