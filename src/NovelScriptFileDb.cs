/*
 * ScriptableObject with two serialized lists, one of path strings and one of TextAssets, loaded
 * from the fixed path NovelScript/NovelScriptFileDb.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

/// <summary>
/// ノベルスクリプトファイルの管理テーブル
/// すべてのノベルスクリプトの実態を含んでいる
/// </summary>
public class NovelScriptFileDb : ScriptableObject
{
    /// <summary>
    /// Only loads: when no asset exists at the path, TryLoad returns null and nothing is created.
    /// </summary>
    public static NovelScriptFileDb LoadOrCreateAndUpdate()
    {
        var path = "NovelScript/NovelScriptFileDb";
        return SoldanexResource.TryLoad<NovelScriptFileDb>(path);
    }

    [SerializeField] List<string> mNovelPathes = new List<string>();

    [SerializeField] List<TextAsset> mNovelScripts = new List<TextAsset>();
}
