// Stand-in for UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController, AnimationClip, Animation/AnimationState and WrapMode (Unity engine): state time only, no pose.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only three of Unity's WrapMode values exist here: Unity also has Default (0) and Once, which
    /// shares the value 1 with Clamp.
    /// </summary>
    public enum WrapMode { Loop = 2, PingPong = 4, ClampForever = 8 }

    /// <summary>A clip of a given length; curves set on it are kept (and give the length when none was set).</summary>
    public partial class AnimationClip : Object
    {
        internal float m_Length = -1f;
        internal bool m_Loop;
        List<(string path, Type type, string property, AnimationCurve curve)> m_Curves
            = new List<(string, Type, string, AnimationCurve)>();

        public bool isLooping => m_Loop;

        public float length
        {
            get
            {
                if (m_Length >= 0f) return m_Length;
                float len = 0f;
                foreach (var c in m_Curves)
                    if (c.curve != null && c.curve.length > 0) len = Math.Max(len, c.curve[c.curve.length - 1].time);
                return len;
            }
        }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_Curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
            if (curve != null) m_Curves.Add((relativePath, type, propertyName, curve));
        }
    }

    /// <summary>
    /// Holds the states of each layer (a name and its clip). Host side: new RuntimeAnimatorController(clips)
    /// makes one layer-0 state per clip, named after it; AddState adds a state of another name or layer.
    /// The first state of a layer is its default state.
    /// </summary>
    public partial class RuntimeAnimatorController : Object
    {
        internal List<List<(string name, AnimationClip clip)>> m_Layers = new List<List<(string, AnimationClip)>>();

        RuntimeAnimatorController() { }

        public RuntimeAnimatorController(params AnimationClip[] clips)
        {
            foreach (var c in clips) AddState(c.name, c);
        }

        public RuntimeAnimatorController AddState(string stateName, AnimationClip clip, int layer = 0)
        {
            while (m_Layers.Count <= layer) m_Layers.Add(new List<(string, AnimationClip)>());
            m_Layers[layer].Add((stateName, clip));
            return this;
        }

        public AnimationClip[] animationClips
        {
            get
            {
                var list = new List<AnimationClip>();
                foreach (var l in m_Layers)
                    foreach (var s in l)
                        if (s.clip != null && !list.Contains(s.clip)) list.Add(s.clip);
                return list.ToArray();
            }
        }
    }

    public partial struct AnimatorStateInfo
    {
        int m_FullPath, m_Name;
        float m_NormalizedTime, m_Length, m_Speed;
        bool m_Loop;

        internal AnimatorStateInfo(int fullPath, int shortName, float normalizedTime, float length, float speed, bool loop)
        {
            m_FullPath = fullPath; m_Name = shortName; m_NormalizedTime = normalizedTime;
            m_Length = length; m_Speed = speed; m_Loop = loop;
        }

        public int shortNameHash => m_Name;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public bool loop => m_Loop;

        /// <summary>True for the state's short name or its full path ("Base Layer.Name").</summary>
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_Name;
        }
    }

    /// <summary>
    /// Per layer: the current state and its time. Play is taken on the next Update; Update(dt) advances by
    /// dt * speed. Enabled animators are updated once a frame by Time.deltaTime (after behaviours' Update).
    /// No transitions: the next state is always empty.
    /// </summary>
    public partial class Animator : Behaviour
    {
        sealed class Layer
        {
            public int state = -1;     // index in the controller's layer
            public float time;
            public int pending = -1;
            public float pendingNormalizedTime;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        [NoClone] Dictionary<int, Layer> m_Layers;

        public static int StringToHash(string name)
        {
            // CRC-32 of the UTF-8 name.
            uint crc = 0xFFFFFFFFu;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        /// <summary>
        /// Layer names are fixed in this stub, so a full-path name for layer N matches only "Layer
        /// N.State" (or "Base Layer.State" on layer 0), whereas Unity builds the full path from
        /// each layer's own name in the controller.
        /// </summary>
        static string LayerName(int layer) => layer == 0 ? "Base Layer" : "Layer " + layer;

        List<(string name, AnimationClip clip)> States(int layer)
        {
            var c = runtimeAnimatorController;
            return c != null && layer >= 0 && layer < c.m_Layers.Count ? c.m_Layers[layer] : null;
        }

        Layer GetLayer(int layer)
        {
            m_Layers ??= new Dictionary<int, Layer>();
            if (!m_Layers.TryGetValue(layer, out var l)) m_Layers[layer] = l = new Layer();
            return l;
        }

        static int FindState(List<(string name, AnimationClip clip)> states, int hash)
        {
            if (states == null) return -1;
            for (int i = 0; i < states.Count; i++) if (StringToHash(states[i].name) == hash) return i;
            return -1;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var c = runtimeAnimatorController;
            if (c == null) return;
            int from = layer < 0 ? 0 : layer, to = layer < 0 ? c.m_Layers.Count - 1 : layer;
            for (int li = from; li <= to; li++)
            {
                int idx = FindState(States(li), stateNameHash);
                if (idx < 0) continue;
                var l = GetLayer(li);
                l.pending = idx;
                l.pendingNormalizedTime = normalizedTime;
                return;
            }
            Debug.LogWarning("Animator.GotoState: State could not be found");
        }

        public void Update(float deltaTime)
        {
            var c = runtimeAnimatorController;
            if (c == null) return;
            for (int li = 0; li < c.m_Layers.Count; li++)
            {
                var states = c.m_Layers[li];
                var l = GetLayer(li);
                if (l.pending >= 0)
                {
                    float len = StateLength(states[l.pending].clip);
                    if (!float.IsNegativeInfinity(l.pendingNormalizedTime)) l.time = l.pendingNormalizedTime * len;
                    else if (l.pending != l.state) l.time = 0f;
                    l.state = l.pending;
                    l.pending = -1;
                }
                else if (l.state < 0 && states.Count > 0)
                {
                    l.state = 0;
                    l.time = 0f;
                }
                if (l.state >= 0) l.time += deltaTime * speed;
            }
        }

        static float StateLength(AnimationClip clip) => clip != null ? clip.length : 1f;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var states = States(layerIndex);
            if (states == null || m_Layers == null || !m_Layers.TryGetValue(layerIndex, out var l) || l.state < 0) return default;
            var (name, clip) = states[l.state];
            float len = StateLength(clip);
            float nt = len > 0f ? l.time / len : 1f;
            return new AnimatorStateInfo(StringToHash(LayerName(layerIndex) + "." + name), StringToHash(name), nt, len, 1f,
                clip != null && clip.isLooping);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        internal static void UpdateAll()
        {
            foreach (var a in FindObjectsOfType<Animator>())
                if (a.isActiveAndEnabled) a.Update(Time.deltaTime);
        }
    }

    public partial class AnimationState
    {
        public AnimationClip clip { get; }
    }

    /// <summary>Legacy animation: holds no states (nothing adds clips to it); plays nothing.</summary>
    public partial class Animation : Behaviour, IEnumerable
    {
        /// <summary>
        /// Enumeration yields nothing here, whereas Unity's Animation enumerates one AnimationState
        /// for each clip added to it.
        /// </summary>
        public IEnumerator GetEnumerator() { yield break; }
    }
}
