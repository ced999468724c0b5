/*
 * Abstract serializable base for save data, holding a timestamp, a version number, the quality
 * level, audio settings and the language. Subclasses supply version upgrades, and gi returns the
 * instance held by GlobalBase.
 */
using Soldanex.Core.NovelEngine;
using System;
using UnityEngine;

[Serializable]
public abstract class SaveDataBase
{
    /// <summary>保存した日</summary>
    public DateTime mTimeStamp;
    public int mSaveDataVersion;

    public eGameQualityLevel mGameQualityLevel;

    public AudioSettings mAudioSettings;

    public eLanguage mLanguage;

    public abstract void UpgradeVersion();

    public static SaveDataBase gi()
    {
        return GlobalBase.gi().SaveDataBase;
    }

    public virtual void Init()
    {
    }

    public eLanguage GetLanguage() => mLanguage;

    public int GetLangIdx() => (int)mLanguage;

    public string GetLanguageStr() => MyLocalize.GetLangStr(mLanguage);

    /// <summary>
    /// The enum's default value, zero, counts as the developer language.
    /// </summary>
    public bool IsDeveloperLanguage() => mLanguage == default(eLanguage);

    public bool IsCurrentLanguage(eLanguage language) => mLanguage == language;

    public bool IsOldVersion()
    {
        // Versions below 2, such as 0 and 1, count as old.
        return mSaveDataVersion < 2;
    }

    /// <summary>
    /// Adopts Unity's current quality level when the stored one differs, and returns true only in
    /// that case; e.g. a stored 2 with Unity at 3 becomes 3 and returns true.
    /// </summary>
    public bool TrySyncQualityLevelWithUnityQualitySettings()
    {
        if ((int)mGameQualityLevel != QualitySettings.GetQualityLevel())
        {
            mGameQualityLevel = (eGameQualityLevel)QualitySettings.GetQualityLevel();
            return true;
        }
        return false;
    }

    public virtual bool IsAdsEnable()
    {
        return true;
    }
}
