/*
 * Generic pool for MonoBehaviours in which each closed type T has its own stack, template object
 * and parent. SetOriginal must be called first. PopImpl either reuses a pooled instance or
 * instantiates the template under the parent, and calls Init in both cases. Pool calls Sleep
 * before pushing the object back.
 */
#region

using System.Collections.Generic;
using Constant;
using UnityEngine;
using UnityEngine.SceneManagement;

#endregion

/// <summary>
/// プールで管理する場合はこのクラスを継承すること
/// </summary>
public abstract class PoolObj<T> : CacheBehaviour where T : MonoBehaviour
{
#region Fields

    /// <summary>
    /// Static fields exist separately for each PoolObj&lt;T&gt;, so pools of different T never
    /// share instances or templates.
    /// </summary>
    private static readonly Stack<T> mObjPool = new Stack<T>();
    private static GameObject mOrigin;
    private static Transform mParent;

#endregion

#region TreeFunction

    protected abstract void Init();
    protected abstract void Sleep();

#endregion

#region Public

    /// <summary>
    /// A null origin is logged as an error but is still stored.
    /// </summary>
    public static void SetOriginal(GameObject origin, Transform parent = null)
    {
        if (origin == null)
        {
            Debug.LogErrorFormat($"PoolObj<{typeof(T)}>のオリジナルがnullです");
        }

        mOrigin = origin;
        mParent = parent;
    }

#endregion

#region Helpers

    protected static T PopImpl()
    {
        T retval;
        if (mObjPool.Count > 0)
        {
            retval = mObjPool.Pop();
        }
        else
        {
            // Reached only when the stack is empty; until SetOriginal has run, mOrigin is null at
            // this point.
            var new_obj = Instantiate(mOrigin, mParent);
            retval = new_obj.GetComponent<T>();
            if (retval == null)
            {
                Debug.LogErrorFormat(new_obj,
                    $"PoolObj<{typeof(T)}>のオリジナルから生成した[{mOrigin}]に型[{typeof(T)}]がついていません");
            }
        }

        (retval as PoolObj<T>).Init();
        return retval;
    }

    /// <summary>
    /// プールにしまう(必要なら初期化)
    /// </summary>
    public static void Pool(T obj)
    {
        (obj as PoolObj<T>).Sleep();
        mObjPool.Push(obj);
    }

    /// <summary>
    /// Only drops the references; pooled objects are not destroyed here.
    /// </summary>
    public static void ClearPool()
    {
        mObjPool.Clear();
    }

#endregion
}
