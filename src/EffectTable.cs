/*
 * Asset holding one prefab path per EffectList value; it is loaded once through SoldanexResource
 * and queried by EffectManager.
 */
using UnityEngine;

public class EffectTable : ScriptableObject {
    const string cTablePath = "Table/EffectTable";

    [SerializeField]
    string[] mEffectTable;

    public static EffectTable LoadInstance() {
        return SoldanexResource.LoadSafe<EffectTable>(cTablePath);
    }

    public GameObject Get(EffectList effect) {
        // The array is indexed by the enum's integer value, so its order must match EffectList.
        return SoldanexResource.TryLoad<GameObject>(mEffectTable[(int)effect]);
    }

    public GameObject FindEffect(string effect_name) {
        EffectList idx = SoldanexEnum.Parse(effect_name, unchecked((EffectList)(-1)));
        if((int)idx == -1) {
            return null;
        }
        return Get(idx);
    }
}
