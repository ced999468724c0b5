// Stand-ins for small engine packages: UnityEngine.Pool.ObjectPool, UnityEngine.Networking.UnityWebRequest.EscapeURL
// and UnityEngine.Localization's selected locale.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Pool
{
    public partial class ObjectPool<T> where T : class
    {
        readonly Stack<T> mFree = new Stack<T>();
        readonly Func<T> mCreate;
        readonly Action<T> mOnGet, mOnRelease, mOnDestroy;
        readonly int mMaxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            mCreate = createFunc;
            mOnGet = actionOnGet;
            mOnRelease = actionOnRelease;
            mOnDestroy = actionOnDestroy;
            mMaxSize = maxSize;
        }

        public T Get()
        {
            var item = mFree.Count > 0 ? mFree.Pop() : mCreate();
            mOnGet?.Invoke(item);
            return item;
        }

        /// <summary>
        /// collectionCheck is ignored here, so a second release of one item pushes it twice;
        /// Unity's pool throws then.
        /// </summary>
        public void Release(T item)
        {
            mOnRelease?.Invoke(item);
            if (mFree.Count < mMaxSize) mFree.Push(item);
            else mOnDestroy?.Invoke(item);
        }
    }
}

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest
    {
        public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);
    }
}

namespace UnityEngine.Localization
{
    public partial class Locale : ScriptableObject
    {
        public string code { get; private set; }
        public static Locale CreateLocale(string code) => new Locale { code = code, name = code };
    }
}

namespace UnityEngine.Localization.Settings
{
    public partial class LocalizationSettings : ScriptableObject
    {
        public static Locale SelectedLocale { get; set; }

        /// <summary>
        /// Done at once with a null result here; Unity's handle gives the settings object.
        /// </summary>
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation =>
            new AsyncOperationHandle<LocalizationSettings>(null, AsyncOperationStatus.Succeeded);
    }
}
