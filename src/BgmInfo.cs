/*
 * Data asset describing one BGM track: which clip path the first section and each looping section
 * use, plus a loop start and a fade-out time.
 */
using UnityEngine;

public class BgmInfo : ScriptableObject
{
    [HideInInspector]
    public float mDefaultFadeoutTime = 1f;

    public float mLoopStart;
    public string mClipPath;
    public string mClipPathIntro;
    public string mClipPathLoop;

    /// <summary>
    /// The first section prefers the intro, then the main clip, then the loop clip, but only when
    /// mLoopStart is 0. Later sections prefer the loop clip, then the main clip. With no match it
    /// logs an error and returns an empty string.
    /// </summary>
    public string GetClipPath(bool as_first)
    {
        if (as_first) {
            if (!string.IsNullOrEmpty(mClipPathIntro)) {
                return mClipPathIntro;
            }
            if (!string.IsNullOrEmpty(mClipPath)) {
                return mClipPath;
            }
            if (mLoopStart == 0f) {
                if (!string.IsNullOrEmpty(mClipPathLoop)) {
                    return mClipPathLoop;
                }
            }
            Debug.LogError("最初のBgmSectionとして再生出来るClipがないです");
            return "";
        }

        if (!string.IsNullOrEmpty(mClipPathLoop)) {
            return mClipPathLoop;
        }
        if (!string.IsNullOrEmpty(mClipPath)) {
            return mClipPath;
        }

        Debug.LogError("ループのBgmSectionとして再生出来るClipがないです");
        return "";
    }

    /// <summary>
    /// Compares the loop start and the three paths, ignoring fade time. Two nulls give true; a
    /// single null gives false.
    /// </summary>
    public static bool IsSame(BgmInfo a, BgmInfo b)
    {
        if ((a == null) || (b == null)) {
            return a == b;
        }
        return
            a.mLoopStart == b.mLoopStart &&
            a.mClipPath == b.mClipPath &&
            a.mClipPathIntro == b.mClipPathIntro &&
            a.mClipPathLoop == b.mClipPathLoop;
    }
}
