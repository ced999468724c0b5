/*
 * Checks SoldanexResource and SoldanexNovel loading against assets registered on Host: typed
 * existence checks, direct and async loads, BinaryFormatter-serialized tables and novel scripts
 * under NovelScript/, including which misses give null quietly and which log an error.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class ResourceTests : WorldTest
{
    [Serializable]
    public class Table
    {
        public int[] mValues;
    }

    /// <summary>
    /// Counts error logs so far; the asset test checks it after each group of loads.
    /// </summary>
    static int Errors() => Host.logs.FindAll(l => l.type == LogType.Error).Count;

    [Fact]
    public void Assets_LoadByAddressAndMissingOnesLogAndGiveNull()
    {
        var text = Host.RegisterText("Data/a", "abc");
        Assert.True(SoldanexResource.CalcIsExist<TextAsset>("Data/a"));
        Assert.False(SoldanexResource.CalcIsExist<GameObject>("Data/a"));
        Assert.Same(text, SoldanexResource.LoadSafe<TextAsset>("Data/a"));
        Assert.Same(text, SoldanexResource.TryLoad<TextAsset>("Data/a"));
        var async_load = SoldanexResource.LoadAsync<TextAsset>("Data/a");
        Frames(1);
        Assert.Same(text, async_load.Result);
        Assert.Equal(0, Errors());

        // TryLoad gives null for a missing asset without logging, while LoadSafe with the wrong
        // type and LoadAsync for a missing asset each log one error, two in all.
        Assert.Null(SoldanexResource.TryLoad<TextAsset>("Data/none"));
        Assert.Equal(0, Errors());
        Assert.Null(SoldanexResource.LoadSafe<GameObject>("Data/a"));
        var missing = SoldanexResource.LoadAsync<TextAsset>("Data/none");
        Frames(1);
        Assert.Null(missing.Result);
        Assert.Contains(Host.logs, l => l.type == LogType.Error && l.message == "resource:Data/none is not found.");
        Assert.Equal(2, Errors());
    }

    [Fact]
    public void SerializedResource_DeserializesToNewObjectAndMissingOrOtherTypeGiveNull()
    {
        var stream = new MemoryStream();
        // The table is stored as BinaryFormatter bytes inside a TextAsset; each load deserializes
        // a new object, so two loads give distinct instances.
        new BinaryFormatter().Serialize(stream, new Table { mValues = new[] { 3, 1, 4 } });
        Host.RegisterAsset("Data/table", new TextAsset(stream.ToArray()));

        var first = SoldanexResource.TryLoadSerializeResource<Table>("Data/table");
        var second = SoldanexResource.LoadSerializeResource<Table>("Data/table");
        Assert.Equal(new[] { 3, 1, 4 }, first.mValues);
        Assert.NotSame(first, second);
        Assert.Null(SoldanexResource.TryLoadSerializeResource<Table>("Data/none"));
        // Asking for a type the bytes do not hold gives null.
        Assert.Null(SoldanexResource.LoadSerializeResource<string>("Data/table"));
    }

    [Fact]
    public void NovelScripts_LoadUnderNovelScriptFolderAndMissingOnesLog()
    {
        var script = Host.RegisterText("NovelScript/intro", "hello[p]");
        var db = Host.RegisterAsset("NovelScript/NovelScriptFileDb", ScriptableObject.CreateInstance<NovelScriptFileDb>());

        // Script names are looked up under NovelScript/, so intro finds NovelScript/intro; a
        // missing name logs with that full path.
        Assert.True(SoldanexNovel.IsExist("intro"));
        Assert.Same(script, SoldanexNovel.LoadScript("intro"));
        Assert.Same(db, NovelScriptFileDb.LoadOrCreateAndUpdate());
        Assert.False(SoldanexNovel.IsExist("none"));
        Assert.Null(SoldanexNovel.LoadScript("none"));
        Assert.Contains(Host.logs, l => l.message == "resource:NovelScript/none is not found.");
    }
}
