// Stand-in for Unity's asset access (UnityEngine.TextAsset, UnityEngine.Resources, Addressables and the
// ResourceManagement handles): one registry of assets by address, filled by the host (Host.RegisterAsset).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        readonly byte[] mBytes;
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }
        public TextAsset(byte[] bytes) { mBytes = bytes; }
        public string text => Encoding.UTF8.GetString(mBytes);
        public byte[] bytes => (byte[])mBytes.Clone();
    }

    public static partial class Resources
    {
        /// <summary>
        /// Looks up the exact address in Host's registry, not a Resources folder as in Unity; an
        /// asset of another type gives null.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Host.FindAsset(path, typeof(T)) as T;
    }

    public static partial class Host
    {
        static readonly Dictionary<string, Object> sAssets = new Dictionary<string, Object>();
        static readonly HashSet<GameObject> sPrefabs = new HashSet<GameObject>();

        /// <summary>Registers an asset under an address, read by Resources.Load and Addressables.</summary>
        public static T RegisterAsset<T>(string address, T asset) where T : Object
        {
            // An unnamed asset takes the last path part of its address as name, so "bgm/title"
            // gives "title".
            if (string.IsNullOrEmpty(asset.name)) asset.name = System.IO.Path.GetFileName(address);
            sAssets[address] = asset;
            return asset;
        }

        /// <summary>Registers a text file as a TextAsset.</summary>
        public static TextAsset RegisterText(string address, string text) => RegisterAsset(address, new TextAsset(text));

        /// <summary>
        /// A prefab as the editor holds it: an inactive object outside every scene, so none of its
        /// components wake; Instantiate gives an active copy.
        /// </summary>
        public static GameObject NewPrefab(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var t in components) go.AddComponent(t);
            Object.DontDestroyOnLoad(go);
            sPrefabs.Add(go);
            return go;
        }

        internal static bool IsPrefab(Object obj) => obj is GameObject go && sPrefabs.Contains(go);

        internal static Object FindAsset(string address, Type type)
        {
            return address != null && sAssets.TryGetValue(address, out var a) && type.IsInstanceOfType(a) ? a : null;
        }

        static void ClearAssets()
        {
            sAssets.Clear();
            sPrefabs.Clear();
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
        Type ResourceType { get; }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>Loads here finish at once; the handle only carries the outcome.</summary>
    public partial struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(TObject result, AsyncOperationStatus status, Exception exception = null)
        {
            Result = result;
            Status = status;
            OperationException = exception;
        }

        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }
        public Exception OperationException { get; }
        public Task<TObject> Task => System.Threading.Tasks.Task.FromResult(Result);
        public TObject WaitForCompletion() => Result;
        /// <summary>
        /// Awaiting a handle never waits or throws here: even a failed one gives a finished task
        /// with a default result.
        /// </summary>
        public TaskAwaiter<TObject> GetAwaiter() => Task.GetAwaiter();
    }
}

namespace UnityEngine.AddressableAssets
{
    public partial class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key) : base($"No Location found for Key={key}") { }
    }

    public static partial class Addressables
    {
        class Location : IResourceLocation
        {
            public string PrimaryKey { get; set; }
            public Type ResourceType { get; set; }
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            var list = new List<IResourceLocation>();
            var asset = Host.FindAsset(key as string, type ?? typeof(Object));
            // At most one location per key, named by the key string; a non-string key finds
            // nothing and still succeeds with an empty list.
            if (asset != null) list.Add(new Location { PrimaryKey = (string)key, ResourceType = asset.GetType() });
            return new AsyncOperationHandle<IList<IResourceLocation>>(list, AsyncOperationStatus.Succeeded);
        }

        /// <summary>Nothing is held by a handle here, so releasing one frees nothing.</summary>
        public static void Release<T>(AsyncOperationHandle<T> handle) { }

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            if (Host.FindAsset(key as string, typeof(T)) is T asset)
                return new AsyncOperationHandle<T>(asset, AsyncOperationStatus.Succeeded);
            return new AsyncOperationHandle<T>(default, AsyncOperationStatus.Failed, new InvalidKeyException(key));
        }
    }
}
