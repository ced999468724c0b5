/*
 * Holds localized message tables read from CSV text assets and looks strings up by file path, key
 * and language index. InitAndLoadAll reads the path list from the LocalizeFileDb asset and loads
 * each file into a static dictionary keyed by path. In each table a key maps to one string per
 * kept column. Lookups made before the load return the 'path,key' fallback. ApplyAllLocalizerNow
 * switches the Unity Localization locale and waits for initialization. It then notifies the
 * registered listeners and the ILocalizer objects returned by InterfaceHelper.FindObjects.
 */
using UniRx.Async;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class MyLocalize
{
    public static eLanguage language { get; set; } // UnityLocalizeの方の設定を使うのでここでの設定は無意味。デフォルトでEnglishであれば問題ない。

    /// <summary>
    /// Outer key is the message path and inner key the CSV key column; GetImpl indexes each array
    /// directly with the language index.
    /// </summary>
    static Dictionary<string, Dictionary<string, string[]>> mDictionary = new Dictionary<string, Dictionary<string, string[]>>(); //メッセージの格納
    /// <summary>
    /// A HashSet, so registering the same listener twice notifies it once.
    /// </summary>
    static HashSet<ILanguageChangedListener> mLanguageChangedListeners = new HashSet<ILanguageChangedListener>();

    public static eLanguage GetLangFromIdx(int idx) { return (eLanguage)idx; }
    public static string GetLangStr(eLanguage lang)
    {
        // Indexes Cons.cLangCode by the enum's integer value, so the enum order and that array
        // must line up.
        return Cons.cLangCode[(int)lang];
    }

    public static bool InitAndLoadAll()
    {
        // Each path is read from Resources at Localization/Text/<path>; loading again replaces the
        // tables for the same paths.
        LocalizeFileDb db = LoadLocalizeFileDb();
        List<string> pathes = db.GetPathes();
        foreach (var path in pathes)
        {
            LoadMessageFile(path);//リソースからメッセージファイルを読み込みmDictionaryに入れる
        }
        return true;
    }

    public static bool CalcIsExistMessage(string message_path)
    {
        return SoldanexResource.CalcIsExist<TextAsset>(MessageToResourcePath(message_path));
    }

    /// <summary>
    /// E.g. 'MainMessage' becomes 'LocalizeText/MainMessage.csv', which differs from the
    /// Localization/Text/ path used for loading.
    /// </summary>
    public static string MessageToLocalizePath(string message_path)
    {
        return $"LocalizeText/{message_path}.csv";
    }
    public static string LocalizeToMessagePath(string localize_path)
    {
        return SoldanexStr.UnExtension(SoldanexStr.GetSuffix(localize_path, "LocalizeText/"));
    }

    public static Dictionary<string, string[]> LoadMessageDic(string message_path)
    {
        TextAsset asset = SoldanexResource.LoadSafe<TextAsset>(MessageToResourcePath(message_path));
        return LoadMessageDic(asset.bytes, message_path);
    }

    //指定のcsvメッセージ本体データを読み込む
    static void LoadMessageFile(string message_path, bool is_reload = false)
    {
        Dictionary<string, string[]> dic = LoadMessageDic(message_path);
        // Replaces any table already loaded under the same path; a file that fails to parse stores nothing.
        if (dic != null) mDictionary[message_path] = dic;
    }

    //Localization Dictionary Load Code 3.0
    //Assetのロードで発生するByteをメッセージ化する機能の実体。
    public static Dictionary<string, string[]> LoadMessageDic(byte[] bytes, string message_path_for_debug)
    {
        // 改行コードの種類を判定
        // bytes内のLFコードが「変更前のLF」か「変更後のLF」かを判定する。
        // 変更前のLFコードはCRLFになっているので、まずCRを削除してから、念のため残ったLFも削除してする。
        int DeletedCRByte = 0;
        // Collapses each CR/LF pair, in either order, into one '\n' by shifting the rest of the
        // array left in place and counting removals. E.g. 'a\r\nb' becomes 'a\nbb', and the count
        // of 1 trims it to 'a\nb' below. The input array is modified.
        for (int i = 0; i < bytes.Length - 1; i++)
        {
            if ((bytes[i] == (byte)'\n') && (bytes[i + 1] == (byte)'\r') ||
                (bytes[i] == (byte)'\r') && (bytes[i + 1] == (byte)'\n')) //最後に\nが入るパターンと\rが入るパターンがある（iOSバージョンの差？）
            {
                //ここを通るのは改行コードがUnity.2019.1(Crlfverser)の時のCsvファイル
                bytes[i] = (byte)'\n';
                for (int j = i + 1; j < bytes.Length - 1; j++)
                {
                    bytes[j] = bytes[j + 1];
                }
                DeletedCRByte++;
            }
        }

        // Cuts off the duplicated tail bytes left behind by the shifts.
        byte[] lfBytes = new byte[bytes.Length - DeletedCRByte];
        for (int i = 0; i < lfBytes.Length; i++)
        {
            lfBytes[i] = bytes[i];
        }

        ByteReader reader = new ByteReader(lfBytes);
        // The first CSV row is the header: column 0 names the key and the rest name the value
        // columns.
        BetterList<string> columns = reader.ReadCSV(); //カラムの一行目を読み込む

        if (columns.size < 2)
        {
            //free column available
            Debug.LogErrorFormat("fee columns in localize csv.");
            return null; //Free columns
        }

        // The first value must always be "KEY"
        string key = columns[0];
        // Any first header cell containing 'KEY' or 'Key' passes, so 'MsgKey' is accepted too.
        if (!key.Contains("KEY") && !key.Contains("Key"))
        {
            Debug.LogErrorFormat("message file[{0}]'s first value is not 'KEY' but {1}", message_path_for_debug, key);
            return null;
        }

        List<int> read_columns = new List<int>();
        for (int i = 1; i < columns.size; i++) //カラムの二行目からコマンドの名称が並ぶ
        {
            // Columns whose names contain 'Comment' or 'Id' are skipped; e.g. the header
            // KEY,Comment,English,Japanese keeps columns 2 and 3, so English lands at array index
            // 0.
            if (!columns[i].Contains("Comment") && !columns[i].Contains("Id"))
            {
                read_columns.Add(i);
            }
        }

        Dictionary<string, string[]> temp_dic = new Dictionary<string, string[]>();
        //Create the dictionary
        // Read the entire file into the dictionary
        columns = reader.ReadCSV(); //レコードの一行目
        // Rows are read until ReadCSV returns null.
        while (columns != null)
        {
            AddLabel(ref temp_dic, columns, read_columns);
            columns = reader.ReadCSV(); //そのファイルの最終行まで
        }

        return temp_dic;
    }

    static void AddLabel(ref Dictionary<string, string[]> dic, BetterList<string> values, List<int> read_columns)
    {
        // Rows with an empty first cell are skipped. A short row leaves its missing trailing
        // entries null, which GetImpl then reports as empty.
        if (values.size < 1 || string.IsNullOrEmpty(values[0])) return; //キーが空の行はスルー
        string[] value = new string[read_columns.Count];
        for (int i = 0; i < read_columns.Count; i++)
        {
            if (read_columns[i] >= values.size) break;
            value[i] = values[read_columns[i]];
        }
        // For a duplicate key the error is logged and the first row's values are kept.
        try { dic.Add(values[0], value); }
        catch (System.Exception e) { Debug.LogError("Unable to add '" + values[0] + "' to the Localization dictionary.\n" + e.Message); }
    }

    public static int GetLabelNum(string message_path)
    {
        if (!mDictionary.ContainsKey(message_path))
        {
            Debug.LogWarningFormat("message_path[{0}] not exist in mDictionary", message_path);
            return 0;
        }

        return mDictionary[message_path].Keys.Count;
    }

    /// <summary>
    /// Fallback returned on any miss, e.g. 'MainMessage,title'.
    /// </summary>
    static string NoValueStr(string message_path, string key) { return $"{message_path},{key}"; }
    public static string Get(string message_path, string key)
    {
        // The column comes from the language index in save data, not from the language property
        // above.
        int lang = GlobalBase.gi().SaveDataBase.GetLangIdx();
        return GetImpl(message_path, key, lang);
    }
    public static string GetCommon(string message_path, string key)
    {
        return GetImpl(message_path, key, 0); //常に英語を使う処理。
    }

    public static string GetFlexiblePlatform(string message_path, string key)
    {
        int lang = GlobalBase.gi().SaveDataBase.GetLangIdx();

        // Example: key 'title' first tries 'title_' followed by the text SoldanexEnum.ToString
        // gives for Cons.cPlatform.
        var platform_key = key + "_" + SoldanexEnum.ToString(Cons.cPlatform);
        if (ExistsLabelKey(message_path, platform_key))
        {
            return GetImpl(message_path, platform_key, lang); //プラットフォーム特化されていればそっち
        }
        return GetImpl(message_path, key, lang);//指定したプラットフォームのメッセージがなければ通常のをとる
    }

    static string GetImpl(string message_path, string key, int langIdx)
    {
        if (!mDictionary.ContainsKey(message_path))
        {
            Debug.LogWarningFormat("key:[" + key + "]を引くためのメッセージファイル[" + message_path + "] が存在しません.", message_path);
            return NoValueStr(message_path, key);
        }
        var dic = mDictionary[message_path];

        // A -1 index, a missing key, or an index past the row's array length falls through to the
        // fallback text.
        if (langIdx != -1 && dic.TryGetValue(key, out var labels))
        {
            if (langIdx < labels.Length)
            {
                var str = labels[langIdx];
                if (string.IsNullOrEmpty(str))
                {
                    Debug.LogWarningFormat("({0})Localization value is empty: '{1}' in '{2}'", GetLangStr((eLanguage)langIdx), key, message_path);
                    return NoValueStr(message_path, key);
                }
                return str;
            }
        }
        return NoValueStr(message_path, key);
    }

    public static bool ExistsLabelKey(string message_path, string key)
    {
        if (!mDictionary.ContainsKey(message_path))
        {
            return false;
        }

        return mDictionary[message_path].ContainsKey(key);
    }

    // 言語によるリソースパスの変更
    public static string MakeLocalizedResourcePath(string original_path, eLanguage lang)
    {
        // The default enum value keeps the plain path; other languages get 'Localization/<code>/'
        // in front, with <code> from GetLangStr.
        if (lang == default(eLanguage)) return original_path; //おおもとのパス
        return $"Localization/{GetLangStr(lang)}/{original_path}";
    }

    public static string MessageToResourcePath(string message_path)
    {
        return $"Localization/Text/{message_path}";
    }
    public static string ResourceToMessagePath(string resource_path)
    {
        return SoldanexStr.GetSuffix(resource_path, "Localization/Text/");
    }

    public static void ApplyAllLocalizerNow() { ApplyAllLocalizerTask().Forget(); } //コルーチンでないとAwaitが使えないのでUniTaskを明示的にForget

    static async UniTask ApplyAllLocalizerTask()
    {
        // The locale is built from the save data's language string, and listeners run only after
        // Unity Localization finishes initializing.
        LocalizationSettings.SelectedLocale = UnityEngine.Localization.Locale.CreateLocale(SaveDataBase.gi().GetLanguageStr());
        await LocalizationSettings.InitializationOperation.Task;

        // Null entries are removed before notifying, and localizers are refreshed only after every
        // listener has run.
        mLanguageChangedListeners.RemoveWhere(x => x == null);
        foreach (var listener in mLanguageChangedListeners)
        {
            listener.OnLanguageChanged();
        }
        foreach (var localizer in InterfaceHelper.FindObjects<ILocalizer>(true))
        {
            localizer.OnPostLanguageChanged();
        }
    }

    static LocalizeFileDb LoadLocalizeFileDb()
    {
        return SoldanexResource.TryLoad<LocalizeFileDb>("Localization/LocalizeFileDb");
    }

    public static void RegisterLanguageChangedListener(ILanguageChangedListener listener)
    {
        // The set holds strong references, so a listener stays registered until it is
        // unregistered.
        mLanguageChangedListeners.Add(listener);
    }

    public static void UnregisterLanguageChangedListener(ILanguageChangedListener listener)
    {
        mLanguageChangedListeners.Remove(listener);
    }
}
