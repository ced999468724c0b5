/*
 * Static loading layer over Addressables and BinaryFormatter. Each loader first checks with
 * CalcIsExist that a location exists for the key and type. Loads then block with
 * WaitForCompletion, except LoadAsync, which awaits the handle. Serialized resources are read as
 * TextAssets whose bytes are deserialized into a plain object, with IO failures logged and turned
 * into null.
 */
#region

using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UniRx.Async;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

#endregion

public static class SoldanexResource
{
    /// <summary>
    /// シリアライズ済みのファイルをロードする
    /// Object型でなくNew済みオブジェクトを取得する
    /// </summary>
    public static T TryLoadSerializeResource<T>(string path) where T : class
    {
        // Null from a missing asset or a failed read passes through, and an object of the wrong
        // type also becomes null through as.
        var obj = TryLoadSerializeResource(path);
        if (obj == null)
            return null;
        return obj as T;
    }

    /// <summary>
    /// 念のためexceptionを握りつぶさず上げる
    /// </summary>
    /// <remarks>
    /// <para>非同期化してもUnitaskでtry{}catch{}できるので対応を検討。現状は未対応</para>
    /// </remarks>
    public static T LoadSerializeResource<T>(string path) where T : class
    {
        // Uses the same loader as TryLoadSerializeResource<T>; that loader catches only
        // IOException, so other deserialization exceptions reach the caller.
        return TryLoadSerializeResource(path) as T;
    }

    public static bool CalcIsExist<T>(string resource_path) where T : UnityEngine.Object
    {
        var location_handle = Addressables.LoadResourceLocationsAsync(resource_path,
            typeof(T));

        // A handle that has already failed is released and reported as absent without waiting.
        if (location_handle.Status == AsyncOperationStatus.Failed)
        {
            Addressables.Release(location_handle);
            return false;
        }

        // Blocks until the location lookup finishes; a count above zero means at least one
        // location matches both the key and type T.
        location_handle.WaitForCompletion();
        var is_exist = location_handle.Result.Count > 0;
        Addressables.Release(location_handle);
        return is_exist;
    }

    static object TryLoadSerializeResource(string path)
    {
        var asset = TryLoad<TextAsset>(path);

        try
        {
            // A missing asset returns null without logging.
            if (asset != null)
            {
                return Deserialize(asset.bytes);
            }
            else
            {
                return null;
            }
        }
        catch (IOException ex)
        {
            Debug.LogError("cannot load serialize Asset: \"" + path + "\"");
            Debug.LogException(ex);
        }

        return null;
    }

    public static object Deserialize(byte[] bytes)
    {
        try
        {
            using (var stream = new MemoryStream(bytes))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
        catch (IOException ex)
        {
            Debug.LogException(ex);
        }

        return null;
    }

    /// <summary>
    /// Logs an error and returns null when the key has no location, or when Addressables throws
    /// InvalidKeyException during the load.
    /// </summary>
    public static T LoadSafe<T>(string path) where T : UnityEngine.Object
    {
        if (!CalcIsExist<T>(path))
        {
            Debug.LogError($"resource:{path} is not found.");
            return null;
        }

        try
        {
            var res = Addressables.LoadAssetAsync<T>(path);
            res.WaitForCompletion();
            return res.Result;
        }
        catch (InvalidKeyException e)
        {
            Debug.LogError($"resource:{path} is not found.");
        }

        return null;
    }

    /// <summary>
    /// Same checks as LoadSafe, but awaits the load instead of blocking; the existence check itself
    /// still blocks.
    /// </summary>
    public static async UniTask<T> LoadAsync<T>(string path) where T : UnityEngine.Object
    {
        if (!CalcIsExist<T>(path))
        {
            Debug.LogError($"resource:{path} is not found.");
            return null;
        }

        try
        {
            var wait_handler = Addressables.LoadAssetAsync<T>(path);
            await wait_handler;
            return wait_handler.Result;
        }
        catch (InvalidKeyException e)
        {
            Debug.LogError($"resource:{path} is not found.");
        }

        return null;
    }

    public static T TryLoad<T>(string path) where T : UnityEngine.Object
    {
        // Unlike LoadSafe, a missing resource returns null silently, which lets callers such as
        // DoMessagese probe a path.
        if (CalcIsExist<T>(path) == false)
            return default(T);

        var  res = Addressables.LoadAssetAsync<T>(path);
        // A load that has already failed returns null without waiting.
        if (res.Status == AsyncOperationStatus.Failed)
            return default(T);

        res.WaitForCompletion();
        return res.Result;
    }
}
