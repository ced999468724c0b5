/*
 * Lazily created, scene-surviving entry point that turns effect names, EffectList values or raw
 * prefabs into Effect instances. Enum-based calls look up a prefab in the EffectTable loaded in
 * Awake and pass it to Effect.Create, which reuses a pooled instance for that prefab or
 * instantiates a new one.
 */
using UnityEngine;

public class EffectManager : MonoBehaviour {
    private static EffectManager instance;

    public static EffectManager gi() {
        if (!instance) {
            // AddComponent runs Awake before instance is assigned, so the table is loaded during
            // this call.
            instance = new GameObject { name = "EffectManager" }.AddComponent<EffectManager>();
        }
        return instance;
    }

    EffectTable mEffectTable = null;

    void Awake() {
        if(instance != null) {
            Debug.LogErrorFormat("EffectManager already exists.");
            DestroyImmediate(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        mEffectTable = EffectTable.LoadInstance();
    }

    //NOTE:: いろんなインターフェースがあります

    //指定したエフェクト名単語で再生
    public Effect TryShot(string effect_name, Vector3 pos, Quaternion rot) {
        EffectList idx = default(EffectList);
        // The -1 fallback marks an unknown name, which returns null instead of an effect.
        if (SoldanexEnum.TryParse(ref idx, effect_name, unchecked((EffectList)(-1)))) {
            return Shot(idx, pos, rot);
        }
        return null;
    }

    public Effect Shot(string effect_name, Vector3 pos, Quaternion rot) {
        EffectList idx = SoldanexEnum.Parse(effect_name, EffectList.Generic);
        // Unknown names fall back to Generic, so a name that parses to Generic also returns null.
        if (idx == EffectList.Generic) { return null; }
        return Shot(idx, pos, rot);
    }

    public Effect Shot(EffectList effect, Vector3 pos, Transform parent) {
        return Effect.Create(mEffectTable.Get(effect), pos, parent);
    }

    public Effect Shot(EffectList effect, Vector3 pos) {
        return Effect.Create(mEffectTable.Get(effect), pos);
    }

    public Effect Shot(EffectList effect, Vector3 pos, Quaternion rot) {
        return Effect.Create(mEffectTable.Get(effect), pos, rot);
    }

    public Effect Shot(EffectList effect, Vector3 pos, Quaternion rot, Vector3 local_scale) {
        return Effect.Create(mEffectTable.Get(effect), pos, rot, local_scale);
    }

    public Effect Shot(GameObject origin, Vector3 pos) { return Shot(origin, pos, Quaternion.identity); }
    public Effect Shot(GameObject origin, Vector3 pos, Quaternion rot) {
        return Effect.Create(origin, pos, rot);
    }

    //強制メモリ解放
    public void ClearEffectCache() {
        // Later Create calls build new pools and instantiate fresh objects.
        Effect.ClearPool();
    }
}
