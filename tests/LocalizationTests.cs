/*
 * Loads a CSV message table through LocalizeFileDb and checks MyLocalize lookups and language
 * switching. LoadTables registers the database, which lists the table name, together with the CSV
 * text under the Localization paths. It then makes the global and loads all tables. cCsv covers
 * several cases: a per-platform key variant, an empty English cell, and a quoted key whose cell
 * holds a comma, doubled quotes and a line break.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class LocalizationTests : WorldTest
{
    class Listener : ILanguageChangedListener
    {
        public int mCount;
        public void OnLanguageChanged() => ++mCount;
    }

    /// <summary>
    /// The Comment column is dropped on load, so each key keeps its English and Japanese cells
    /// only.
    /// </summary>
    const string cCsv = "KEY,Comment,English,Japanese\n" +
                        "title,top,Title,Taitoru\n" +
                        "title_Standalone,pc,PC Title,PC Taitoru\n" +
                        "empty,,,Kara\n" +
                        "\"quoted\",,\"a, \"\"b\"\"\nc\",Q\n";

    static ExampleGlobal LoadTables(string csv)
    {
        var db = ScriptableObject.CreateInstance<LocalizeFileDb>();
        db.mFilePathes.Add("MainMessage");
        Host.RegisterAsset("Localization/LocalizeFileDb", db);
        Host.RegisterText("Localization/Text/MainMessage", csv);
        var global = MakeGlobal();
        Assert.True(MyLocalize.InitAndLoadAll());
        return global;
    }

    [Fact]
    public void LanguageChange_ReappliesTmProAndLabelLocalizersAndTellsListeners()
    {
        var global = LoadTables(cCsv);
        var tmp = new GameObject("Tmp").AddComponent<TmProLocalizer>();
        var label = new GameObject("Label").AddComponent<LabelLocalizer>();
        var common = new GameObject("Common").AddComponent<TmProLocalizer>();
        tmp.mKey = label.mKey = common.mKey = "title";
        // A common localizer always reads the English column, whatever the saved language.
        common.mIsAsCommon = true;
        tmp.InitCache();
        label.InitCache();
        common.InitCache();
        var listener = new Listener();
        MyLocalize.RegisterLanguageChangedListener(listener);
        Frames(1);
        // After one frame, the non-common localizers show the English text.
        Assert.Equal("Title", tmp.GetComponent<TextMeshPro>().text);
        Assert.Equal("Title", label.GetComponent<Text>().text);

        global.mSaveData.mLanguage = eLanguage.Japanese;
        // The label is inactive while the language changes, yet it shows Japanese once it is
        // re-enabled.
        label.gameObject.SetActive(false); // hidden during the change, shown after it
        MyLocalize.ApplyAllLocalizerNow();
        Frames(1);
        label.gameObject.SetActive(true);
        MyLocalize.UnregisterLanguageChangedListener(listener);

        Assert.Equal("Taitoru", tmp.GetComponent<TextMeshPro>().text);
        Assert.Equal("Taitoru", label.GetComponent<Text>().text);
        // The common localizer stays English, the listener hears exactly one change, and the
        // selected locale becomes "ja".
        Assert.Equal("Title", common.GetComponent<TextMeshPro>().text);
        Assert.Equal(1, listener.mCount);
        Assert.Equal("ja", LocalizationSettings.SelectedLocale.code);
    }

    [Fact]
    public void Lookups_ReadSavedLanguageColumnPlatformKeyFirstAndFallBackOnMissingText()
    {
        var global = LoadTables(cCsv);
        global.mSaveData.mLanguage = eLanguage.Japanese;

        Assert.Equal("Taitoru", MyLocalize.Get("MainMessage", "title"));
        Assert.Equal("Title", MyLocalize.GetCommon("MainMessage", "title"));
        // The platform variant "title_Standalone" is preferred. "empty" has no such variant, so it
        // falls back to its plain key.
        Assert.Equal("PC Taitoru", MyLocalize.GetFlexiblePlatform("MainMessage", "title"));
        Assert.Equal("Kara", MyLocalize.GetFlexiblePlatform("MainMessage", "empty"));
        // The quoted cell keeps its comma, its un-doubled quotes and its line break.
        Assert.Equal("a, \"b\"\nc", MyLocalize.GetCommon("MainMessage", "quoted"));
        // missing key, empty cell, unknown table: the "table,key" fallback text
        Assert.Equal("MainMessage,none", MyLocalize.Get("MainMessage", "none"));
        Assert.Equal("MainMessage,empty", MyLocalize.GetCommon("MainMessage", "empty"));
        Assert.Equal("Other,title", MyLocalize.Get("Other", "title"));
        // There are four keys: title, title_Standalone, empty and quoted.
        Assert.Equal(4, MyLocalize.GetLabelNum("MainMessage"));
    }

    [Fact]
    public void CrlfTable_ReadsTheSameOnASecondLoad()
    {
        LoadTables("KEY,English\r\na,b\r\nc,d");
        // Loading the CRLF table a second time still reads c as d.
        MyLocalize.InitAndLoadAll();
        Assert.Equal("d", MyLocalize.GetCommon("MainMessage", "c"));
    }

    [Fact]
    public void CrlfTable_ReadsAsLfTableAndBadHeadersGiveNull()
    {
        var crlf = Encoding.UTF8.GetBytes(cCsv.Replace("\n", "\r\n"));
        var dic = MyLocalize.LoadMessageDic(crlf, "crlf");
        // With CRLF line ends, the parse matches the LF table: the Comment column is dropped and
        // the quoted cell still holds only an LF.
        Assert.Equal(new[] { "Title", "Taitoru" }, dic["title"]);
        Assert.Equal(new[] { "a, \"b\"\nc", "Q" }, dic["quoted"]);
        Assert.Equal(4, dic.Count);

        // A first header cell other than the key header, or a header with no language column,
        // makes the whole table null.
        Assert.Null(MyLocalize.LoadMessageDic(Encoding.UTF8.GetBytes("Name,English\na,b\n"), "bad"));
        Assert.Null(MyLocalize.LoadMessageDic(Encoding.UTF8.GetBytes("KEY\na\n"), "narrow"));
        // a duplicate key keeps the first row; "Id" columns are skipped like "Comment" ones
        var dup = MyLocalize.LoadMessageDic(Encoding.UTF8.GetBytes("MessageKey,Id,English\na,0,1\na,1,2\n"), "dup");
        // "MessageKey" is accepted as the key header, and only the first row for "a" is kept.
        Assert.Equal(new[] { "1" }, dup["a"]);
        // Three errors are logged, one for each of the bad, narrow and duplicate tables.
        Assert.Equal(3, Host.logs.FindAll(l => l.type == LogType.Error).Count);
    }
}
