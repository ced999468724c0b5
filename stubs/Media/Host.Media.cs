// Stand-in for the engine's audio/animation frame work (Unity engine): the DSP clock and animator updates on the Host frame, plus host-side helpers.
using System.Runtime.CompilerServices;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    static class MediaLoop
    {
#pragma warning disable CA2255 // the hooks must be in place before the first frame
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            Host.AddHook(HostStage.EarlyUpdate, () =>
            {
                double from = AudioSettings.s_DspTime;
                AudioSettings.s_DspTime += Time.unscaledDeltaTime;
                AudioSource.AdvanceAll(from, AudioSettings.s_DspTime);
            });
            Host.AddHook(HostStage.Update, Animator.UpdateAll);
            Host.onReset += () =>
            {
                AudioSettings.s_DspTime = 0;
                AudioSource.ResetAll();
                RenderTexture.active = null;
                Gizmos.color = Color.white;
            };
        }
    }

    public static partial class Host
    {
        /// <summary>An animation clip of the given length (seconds); loop makes it a looping clip.</summary>
        public static AnimationClip CreateAnimationClip(string name, float length, bool loop = false)
            => new AnimationClip { name = name, m_Length = length, m_Loop = loop };

        /// <summary>A blank audio clip of the given length in seconds (AudioClip.Create at the given rate).</summary>
        public static AudioClip CreateAudioClip(string name, float seconds, int frequency = 44100)
            => AudioClip.Create(name, (int)System.Math.Round(seconds * frequency), 1, frequency, false);

        /// <summary>As the 2D physics engine would: sends OnTriggerEnter2D(other) to target's scripts.</summary>
        public static void TriggerEnter2D(GameObject target, Collider2D other)
            => target.SendMessage("OnTriggerEnter2D", other, SendMessageOptions.DontRequireReceiver);
    }
}
