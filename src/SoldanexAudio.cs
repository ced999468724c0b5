/*
 * Static helpers for BGM path tags and for volume fades on any AudioSource.
 */
using UnityEngine;
using UniRx.Async;

public static class SoldanexAudio
{
    /// <summary>
    /// Returns 0 when no numeric tag is found.
    /// </summary>
    public static float CalcBgmLoopStartFromPath( string bgm_path )
    {
        float loop_start;
        int separator_idx;
        TryCalcBgmLoopStartCore(out loop_start, out separator_idx, bgm_path);
        return loop_start;
    }

    /// <summary>
    /// Cuts the path at the separator, so "field_12.5" becomes "field"; a path without a numeric
    /// tag comes back unchanged.
    /// </summary>
    public static string RemoveBgmLoopStartTag( string bgm_path )
    {
        float loop_start;
        int separator_idx;
        if (TryCalcBgmLoopStartCore(out loop_start, out separator_idx, bgm_path)) {
            return bgm_path.Substring(0, separator_idx);
        }
        return bgm_path;
    }

    /// <summary>
    /// Reads a loop start from the text after the last underscore. "field_12.5" gives 12.5 with
    /// separator_idx 5, while "field_a" and "field_" give false with loop_start 0. Parsing uses
    /// float.TryParse with the current culture.
    /// </summary>
    static bool TryCalcBgmLoopStartCore(out float loop_start, out int separator_idx, string bgm_path)
    {
        loop_start = 0f;
        separator_idx = -1;
        int idx = bgm_path.LastIndexOf("_");
        if (idx >= 0 && bgm_path.Length > (idx + 1) ) {
            string time_part = bgm_path.Substring( idx + 1 );
            float time = 0.0f;

            if (float.TryParse(time_part, out time)) {
                separator_idx = idx;
                loop_start = time;
                return true;
            }
        }
        return false;
    }

    public static bool HasBgmIntroSuffix( string bgm_path )
    {
        return SoldanexStr.StrHasSuffix( bgm_path, "_intro" );
    }

    public static string RemoveBgmIntroLoopSuffix(string bgm_path)
    {
        // Passes the path through TryGetPrefix with "_loop" and then with "_intro".
        bgm_path = SoldanexStr.TryGetPrefix(bgm_path, "_loop");
        bgm_path = SoldanexStr.TryGetPrefix(bgm_path, "_intro");

        return bgm_path;
    }

    public static async UniTask FadeStopAudio(AudioSource source, float time)
    {
        await FadeAudio(source, time, 0.0f);

        source.Stop();
    }
    /// <summary>
    /// FadeAudio changes the volume without restoring it, so resuming playback needs the volume set
    /// again.
    /// </summary>
    public static async UniTask FadePauseAudio(AudioSource source, float time)
    {
        await FadeAudio(source, time, 0.0f);

        source.Pause();
    }

    /// <summary>
    /// Lerps from the source's volume at call time toward to_volume as Task.ForNrm reports progress
    /// over time.
    /// </summary>
    public static async UniTask FadeAudio(AudioSource source, float time, float to_volume)
    {
        float from_volume = source.volume;

        await Task.ForNrm(time, (rate) =>{
            source.volume = Mathf.Lerp(from_volume, to_volume, rate);
        });
    }
}
