/*
 * Tests the save layer through files under "save/": a write, read-back and backup round trip, a
 * fresh save when no file exists, and a refused load of a file that names another data type. Each
 * test builds its world with MakeGlobal, and the save data it creates is what gets written or
 * checked.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using UnityEngine;

public class SaveTests : WorldTest
{
    [Fact]
    public void SaveData_RoundTripsThroughEncryptedFileAndBackupCopiesIt()
    {
        var global = MakeGlobal();
        global.mSaveData.mPlayCount = 7;
        global.mSaveData.mLanguage = eLanguage.Japanese;
        SoldanexSave.SaveSaveData(global.mSaveData);

        var bytes = File.ReadAllBytes("save/save.dat");
        // The type name must not appear as plain UTF-8 in the written bytes, so the file is not
        // stored as readable text.
        Assert.DoesNotContain("ExampleSaveData", Encoding.UTF8.GetString(bytes));

        ExampleSaveData loaded = null;
        SoldanexSave.LoadSaveData(ref loaded);
        // NotSame shows that loading builds a new object instead of handing back the instance that
        // was saved.
        Assert.NotSame(global.mSaveData, loaded);
        Assert.Equal(7, loaded.mPlayCount);
        Assert.Equal(eLanguage.Japanese, loaded.mLanguage);
        Assert.Equal(global.mSaveData.mTimeStamp, loaded.mTimeStamp);

        SoldanexSave.BackupSaveData(loaded);
        // The backup is compared byte for byte with the saved file, so backing up copies the file
        // exactly as written.
        Assert.Equal(bytes, File.ReadAllBytes("save/save.dat.bak"));
    }

    [Fact]
    public void MissingFile_GivesFreshInitSaveAndBackupOnlyLogs()
    {
        // The quality level is set before MakeGlobal, so the fresh save built there sees level 2.
        QualitySettings.SetQualityLevel(2);
        var save = MakeGlobal().mSaveData;
        Assert.Equal(2, save.mSaveDataVersion);
        Assert.NotNull(save.mAudioSettings);
        // a loaded save follows the engine's quality level
        Assert.Equal(eGameQualityLevel.Medium, save.mGameQualityLevel);

        // No save file exists here, so the backup writes nothing and reports an error log instead
        // of throwing.
        SoldanexSave.BackupSaveData(save);
        Assert.False(File.Exists("save/save.dat.bak"));
        Assert.Contains(Host.logs, l => l.type == LogType.Error);
    }

    [Serializable]
    public class OtherSaveData : SaveDataBase
    {
        /// <summary>
        /// Set only by the deserialization callback, so it stays false unless an instance is
        /// actually built from the file.
        /// </summary>
        public static bool sBuilt;
        public override void UpgradeVersion() { }
        [OnDeserialized] void Built(StreamingContext context) => sBuilt = true;
    }

    [Fact]
    public void LoadSaveData_RefusesAFileNamingAnotherTypeBeforeBuildingIt()
    {
        MakeGlobal();
        SoldanexSave.SaveSaveData(new OtherSaveData());
        ExampleSaveData loaded = null;
        // The file names OtherSaveData while the caller asks for ExampleSaveData, so loading
        // throws; sBuilt staying false shows the check runs before any object is constructed.
        Assert.Throws<SerializationException>(() => SoldanexSave.LoadSaveData(ref loaded));
        Assert.False(OtherSaveData.sBuilt);
    }
}
