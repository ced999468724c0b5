/*
 * Serializable audio preferences, starting with playback on and both mBgmVolume and mSeVolume at
 * 80 of cVolumeMax 100.
 */
using System;

[Serializable]
public class AudioSettings
{
    public AudioSettings()
    {
        mPlayAudio = true;
        mBgmVolume = 80f;
        mSeVolume = 80f;
    }

    public const float cVolumeMax = 100f;

    //=============================
    public bool mPlayAudio;
    public float mBgmVolume;
    public float mSeVolume;
}
