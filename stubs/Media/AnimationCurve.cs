// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity engine): cubic Hermite evaluation with wrap modes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct Keyframe
    {
        float m_Time, m_Value, m_InTangent, m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    /// <summary>
    /// Keys sorted by time. Between two keys: cubic Hermite on the left key's outTangent and the right key's
    /// inTangent (an infinite tangent holds the left value). Outside the keys: preWrapMode/postWrapMode
    /// (Loop, PingPong, else clamped to the end key).
    /// </summary>
    public partial class AnimationCurve
    {
        List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set
            {
                m_Keys = new List<Keyframe>(value ?? Array.Empty<Keyframe>());
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_Keys.Count;
        public Keyframe this[int index] => m_Keys[index];

        /// <summary>Inserts the key in time order; -1 when a key already sits at its time.</summary>
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
            if (i < m_Keys.Count && m_Keys[i].time == key.time) return -1;
            m_Keys.Insert(i, key);
            return i;
        }

        /// <summary>Replaces the key at index; if another key sits at the new time, the old time is kept. Returns the key's new index.</summary>
        public int MoveKey(int index, Keyframe key)
        {
            var old = m_Keys[index];
            m_Keys.RemoveAt(index);
            if (m_Keys.Exists(k => k.time == key.time)) key.time = old.time;
            return AddKey(key);
        }

        /// <summary>
        /// Sets both tangents of the key to one slope: the blend (1+w)/2 * left slope + (1-w)/2 * right slope
        /// of its neighbour segments (weight 0 averages them); an end key takes its one segment's slope.
        /// </summary>
        public void SmoothTangents(int index, float weight)
        {
            var k = m_Keys[index];
            bool hasL = index > 0, hasR = index < m_Keys.Count - 1;
            float slope = 0f;
            float sl = hasL ? Slope(m_Keys[index - 1], k) : 0f;
            float sr = hasR ? Slope(k, m_Keys[index + 1]) : 0f;
            if (hasL && hasR) slope = (1f + weight) * 0.5f * sl + (1f - weight) * 0.5f * sr;
            else if (hasL) slope = sl;
            else if (hasR) slope = sr;
            k.inTangent = slope;
            k.outTangent = slope;
            m_Keys[index] = k;
        }

        static float Slope(Keyframe a, Keyframe b)
        {
            float dt = b.time - a.time;
            return dt != 0f ? (b.value - a.value) / dt : 0f;
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            float t0 = m_Keys[0].time, t1 = m_Keys[n - 1].time, span = t1 - t0;
            if (time < t0 || time > t1)
            {
                var mode = time < t0 ? preWrapMode : postWrapMode;
                if (mode == WrapMode.Loop && span > 0f) time = t0 + Repeat(time - t0, span);
                else if (mode == WrapMode.PingPong && span > 0f)
                {
                    float r = Repeat(time - t0, span * 2f);
                    time = t0 + (r > span ? span * 2f - r : r);
                }
                else return time < t0 ? m_Keys[0].value : m_Keys[n - 1].value;
            }
            int i = 0;
            while (i < n - 2 && time > m_Keys[i + 1].time) i++;
            return Hermite(m_Keys[i], m_Keys[i + 1], time);
        }

        static float Repeat(float t, float len) => t - (float)Math.Floor(t / len) * len;

        static float Hermite(Keyframe a, Keyframe b, float time)
        {
            float dt = b.time - a.time;
            if (dt <= 0f) return a.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f, h10 = s3 - 2f * s2 + s, h01 = -2f * s3 + 3f * s2, h11 = s3 - s2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }
}
