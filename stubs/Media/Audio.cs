// Stand-in for UnityEngine.AudioSource/AudioClip/AudioSettings.dspTime and UnityEngine.Audio.AudioMixer(Group) (Unity engine): silent, on simulated DSP time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A blank clip: only its sample count, rate and channels.</summary>
    public partial class AudioClip : Object
    {
        int m_Samples, m_Frequency;

        AudioClip() { }

        public int samples => m_Samples;
        public int frequency => m_Frequency;
        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;

        /// <summary>
        /// The channels and stream arguments are ignored in this stub; Unity keeps the channel
        /// count on the clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
    }

    /// <summary>The DSP clock: advances by the unscaled frame time (MediaLoop).</summary>
    public sealed partial class AudioSettings
    {
        internal static double s_DspTime;
        public static double dspTime => s_DspTime;
    }

    /// <summary>
    /// Plays nothing; its play position (in samples) advances on the DSP clock, scaled by pitch.
    /// Play/PlayScheduled start now or at a DSP time; SetScheduledEndTime stops at one.
    /// </summary>
    public partial class AudioSource : Behaviour
    {
        enum State { Stopped, Playing, Paused }

        public AudioClip clip { get; set; }
        /// <summary>
        /// Stored as given, whereas Unity clamps volume to the range 0 to 1.
        /// </summary>
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        [NoClone] State m_State;
        [NoClone] double m_Pos; // samples
        [NoClone] double m_StartDsp = double.NegativeInfinity;
        [NoClone] double m_EndDsp = double.PositiveInfinity;

        static readonly HashSet<AudioSource> s_Active = new HashSet<AudioSource>(ReferenceEqualityComparer.Instance);

        public bool isPlaying => m_State == State.Playing;

        public float time
        {
            get => clip != null && clip.frequency > 0 ? (float)(m_Pos / clip.frequency) : 0f;
            set { if (clip != null) m_Pos = Math.Max(0.0, (double)value * clip.frequency); }
        }

        public int timeSamples
        {
            get => (int)m_Pos;
            set => m_Pos = Math.Max(0, value);
        }

        public void Play() => Start(double.NegativeInfinity);

        public void PlayScheduled(double time) => Start(time);

        public void SetScheduledEndTime(double time)
        {
            if (m_State != State.Stopped) m_EndDsp = time;
        }

        public void Pause()
        {
            if (m_State == State.Playing) m_State = State.Paused;
        }

        public void UnPause()
        {
            if (m_State == State.Paused) m_State = State.Playing;
        }

        public void Stop()
        {
            m_State = State.Stopped;
            m_Pos = 0;
            m_StartDsp = double.NegativeInfinity;
            m_EndDsp = double.PositiveInfinity;
        }

        void Start(double startDsp)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (clip == null) return;
            if (m_State == State.Paused && double.IsNegativeInfinity(startDsp))
            {
                m_State = State.Playing; // resume
                return;
            }
            if (m_State == State.Playing) m_Pos = 0; // a playing source restarts
            m_State = State.Playing;
            m_StartDsp = startDsp;
            m_EndDsp = double.PositiveInfinity;
            s_Active.Add(this);
        }

        // Advances the play position over the DSP interval [from, to].
        void Advance(double from, double to)
        {
            if (m_State != State.Playing) return;
            if (!isActiveAndEnabled || clip == null) { Stop(); return; }
            double a = Math.Max(from, m_StartDsp), b = Math.Min(to, m_EndDsp);
            if (b > a) m_Pos += (b - a) * pitch * clip.frequency;
            if (m_Pos >= clip.samples)
            {
                if (loop && clip.samples > 0) m_Pos %= clip.samples;
                else { Stop(); return; }
            }
            if (to >= m_EndDsp) Stop();
        }

        internal static void AdvanceAll(double from, double to)
        {
            var list = new List<AudioSource>(s_Active);
            foreach (var s in list)
            {
                if (!s) { s_Active.Remove(s); continue; }
                s.Advance(from, to);
                if (s.m_State == State.Stopped) s_Active.Remove(s);
            }
        }

        internal static void ResetAll() => s_Active.Clear();
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps its exposed parameters by name; mixes nothing.</summary>
    public partial class AudioMixer : Object
    {
        Dictionary<string, float> m_Params = new Dictionary<string, float>();

        /// <summary>
        /// Any name is stored here and the call always returns true, whereas Unity returns false
        /// for a name that is not an exposed parameter of the mixer.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Params[name] = value; return true; }
        /// <summary>
        /// Here only a name set earlier through SetFloat gives true, whereas Unity also returns
        /// true for an exposed parameter that was never set and reports its current value.
        /// </summary>
        public bool GetFloat(string name, out float value) => m_Params.TryGetValue(name, out value);
    }

    public partial class AudioMixerGroup : Object
    {
    }
}
