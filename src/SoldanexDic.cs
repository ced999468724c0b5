/*
 * Static helpers that read typed values out of string-keyed attribute dictionaries, and convert
 * dictionaries and hash sets to pair or parallel arrays and back.
 */
using System.Collections.Generic;
using UnityEngine;

public static class SoldanexDic {

    public static void GetValue(out string val, Dictionary<string, string> attr, string key) {
        val = "";
        // A missing key logs a warning and leaves val "".
        SoldanexDebug.Warning(attr.TryGetValue(key, out var found), "cannot find arg {0}", key);
        if (found != null) val = found;
    }

    public static void GetValue(out float val, Dictionary<string, string> attr, string key) {
        string valStr;
        SoldanexDebug.Warning(attr.TryGetValue(key, out valStr), "cannot find arg {0}", key);
        // A missing key leaves valStr null, so float.TryParse fails as well and val ends up 0;
        // parsing uses the current culture's number format.
        SoldanexDebug.Warning(float.TryParse(valStr, out val), "cannot parse str:\"{0}\" as float", valStr);
    }

    public static bool TryGetValueT<T>(ref T val, Dictionary<string, string> attr, string key) {
        // val is written only when the key exists, so the caller's initial value survives a
        // missing key.
        if (attr.ContainsKey(key)) {
            GetValueT(out val, attr, key);
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// A missing key passes a null string on to SoldanexCast.Parse.
    /// </summary>
    public static void GetValueT<T>(out T val, Dictionary<string, string> attr, string key) {
        try {
            string prim;
            SoldanexDebug.Warning(attr.TryGetValue(key, out prim), "cannot find arg {0}", key);
            val = SoldanexCast.Parse<T>(prim);
        } catch (System.NotSupportedException e) {
            Debug.LogException(e);
            val = default(T);
        }
    }

    public static bool HasKeys(Dictionary<string, string> attr, params string[] keys) {
        // An empty keys list returns true.
        foreach(string key in keys) {
            if (!attr.ContainsKey(key)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// 文字列KeyとEnumの紐づけ
    /// </summary>
    public static int GetValueEnumIdx(Dictionary<string, string> attr, string key, params string[] candidates) {
        // The indexer throws KeyNotFoundException if key is absent.
        return SoldanexStr.GetEnumIdx(attr[key], candidates);
    }

    /// <summary>
    /// セーブが出来ない連想配列のバージョン
    /// </summary>
    public static void DictionaryToKeyValueArray<T, S>(out KeyValue<T, S>[] key_value_array, Dictionary<T, S> dic) {
        var list = new List<KeyValue<T, S>>();
        // Pairs follow the dictionary's enumeration order.
        foreach (T k in dic.Keys) {
            list.Add(new KeyValue<T, S>(k, dic[k]));
        }
        key_value_array = list.ToArray();
    }

    /// <summary>
    /// セーブが出来ない連想配列のバージョン
    /// </summary>
    public static Dictionary<T, S> KeyValueArrayToDictionary<T, S>(KeyValue<T, S>[] key_value_array) {
        var dic = new Dictionary<T, S>();
        for (int i = 0; i < key_value_array.Length; i++) {
            // Dictionary.Add throws on a duplicate key, so the array must hold distinct keys.
            dic.Add(key_value_array[i].key, key_value_array[i].value);
        }
        return dic;
    }

    /// <summary>
    /// セーブが出来ない連想配列のバージョン
    /// </summary>
    public static void DictionaryToArray<T, S>(out T[] key_array, out S[] value_array, Dictionary<T, S> dic) {
        var key_list = new List<T>();
        var value_list = new List<S>();
        foreach (T k in dic.Keys) {
            key_list.Add(k);
            // Filling both lists in one pass keeps index i of the key and value arrays paired.
            value_list.Add(dic[k]);
        }
        key_array = key_list.ToArray();
        value_array = value_list.ToArray();
    }

    /// <summary>
    /// セーブが出来ない連想配列のバージョン
    /// </summary>
    public static Dictionary<T, S> ArrayToDictionary<T, S>(T[] key_array, S[] value_array) {
        var dic = new Dictionary<T, S>();
        for (int i = 0; i < key_array.Length; i++) {
            // The loop runs over key_array, so a shorter value_array throws and extra values are
            // ignored.
            dic.Add(key_array[i], value_array[i]);
        }
        return dic;
    }

    /// <summary>
    /// HashSetのUnityのSave対応
    /// </summary>
    public static void HashSetToArray<T>(out T[] key_array, HashSet<T> set) {
        // Element order follows the set's enumeration, which HashSet does not define.
        var key_list = new List<T>();
        foreach (T k in set) {
            key_list.Add(k);
        }
        key_array = key_list.ToArray();
    }

    /// <summary>
    /// HashSetのUnityのSave対応
    /// </summary>
    public static HashSet<T> ArrayToHashSet<T>(T[] key_array) {
        var set = new HashSet<T>();
        for (int i = 0; i < key_array.Length; i++) {
            // Duplicate entries collapse silently, since HashSet.Add just returns false.
            set.Add(key_array[i]);
        }
        return set;
    }

}
