using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class Effect : CacheBehaviour {
    //--------------------------------------------
    public float mLifeTime = 3.0f;
    public bool mIsUsePool = true;
    //--------------------------------------------
    static Dictionary<GameObject, Stack<Effect>> mObjPool = new Dictionary<GameObject, Stack<Effect>>();
    Stack<Effect> mSelfPool;
    float mSelfLifeTime = 0f;

    public static Effect Create(GameObject prefab, Vector3 pos, Transform parent = null) { return Create(prefab, pos, Quaternion.identity, Vector3.one, parent); }
    public static Effect Create(GameObject prefab, Vector3 pos, Quaternion rot, Transform parent = null) { return Create(prefab, pos, rot, Vector3.one, parent); }
    public static Effect Create(GameObject prefab, Vector3 pos, Quaternion rot, Vector3 local_scale, Transform parent = null) {
        if (!mObjPool.ContainsKey(prefab)) { mObjPool.Add(prefab, new Stack<Effect>()); }
        var stack = mObjPool[prefab];
        Effect effect;
        if (stack.Count > 0) {
            effect = stack.Pop();
            if (effect.transform.parent != parent) {
                effect.transform.parent = parent;
            }
        } else{
            var obj = Object.Instantiate(prefab, parent);
            effect = obj.GetComponent<Effect>();
            effect.SetSelfPool(stack);
        }
        effect.Init(pos, rot, local_scale);
        return effect;
    }
    public static void ClearPool() {
        mObjPool.Clear();
    }
    //--------------------------------------------
    public void SetSelfPool(Stack<Effect> selfPool) {
        mSelfPool = selfPool;
    }
    void Pool() {
        if (mSelfPool.Contains(this)) {
            Debug.LogError("同じEffectが二重でPoolされた");
        }
        mSelfPool.Push(this);
    }
    //--------------------------------------------
    public void Init(Vector3 pos, Quaternion rot, Vector3 local_scale) {
        transform.position = pos;
        transform.rotation = rot;
        transform.localScale = local_scale;
        mSelfLifeTime = 0f;
        mTraceTrans = null;
        gameObject.SetActive(true);
    }

    public void Sleep() {
        if (mIsUsePool) {
            if (gameObject.activeSelf) {
                gameObject.SetActive(false);
                Pool();
            }
        }else {
            //エフェクトは毎回初期化しないのでプールしない場合は破壊がデフォ
            Destroy(gameObject);
        }
    }
    void Start() {
#if UNITY_EDITOR
        if (mIsUsePool && mSelfPool == null) {
            Debug.LogWarningFormat(this, "Poolが有効なエフェクト[" + gameObject.name + "]が直接配置されています. 削除して下さい");
            return;
        }
#endif
    }
    void Update() {
        if (TimeManager.gi().GetPauseState() == ePauseState.eAllStop) { return; }

        if (mTraceTrans) {
            transform.position = mTraceTrans.position;
            if (mIsTraceRot) {
                transform.rotation = mTraceTrans.rotation;
            }
        }

        if ((mLifeTime > 0f) && (mSelfLifeTime >= mLifeTime)) {
            Sleep();
        }
        mSelfLifeTime += SoldanexTime.Dt;
    }

    public void Destroy() {
        Sleep();
    }

    void OnDisable() {
        //ループ再生やアイテムの時は別
        if (mLifeTime > 0f) {
            Sleep();
        }
    }

    //--------------------------------------------
    //追尾処理
    Transform mTraceTrans;
    bool mIsTraceRot;
    public void SetTraceTransform(Transform trans, bool traceRot) { mTraceTrans = trans; mIsTraceRot = traceRot; }

    //--------------------------------------------
    //動的Delete
    public async UniTask WaitDead() {
        await UniTask.WaitWhile(() => gameObject.activeSelf);
    }
}
