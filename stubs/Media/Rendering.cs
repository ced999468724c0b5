// Stand-in for UnityEngine rendering holders (Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer, Material, Shader, Texture(2D), Sprite, RenderTexture, GL, Gizmos, Gradient, ParticleSystem) (Unity engine): values are kept, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object { }

    /// <summary>Keeps its textures by property name; HasProperty is true for a property set on it.</summary>
    public partial class Material : Object
    {
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        /// <summary>
        /// The shader argument is ignored, unlike Unity, where it becomes the material's shader and
        /// decides which properties the material has.
        /// </summary>
        public Material(Shader shader) { }
        public Material(Material source)
        {
            // Only the textures and the name are copied here, while Unity's copy constructor also
            // copies the shader and every other property of the source.
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            name = source.name;
        }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public bool HasProperty(string name) => m_Textures.ContainsKey(name);
        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out var t) ? t : null;
    }

    public partial class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    /// <summary>Pixels kept in memory (readable until Apply makes it no longer readable); GetPixel repeats coordinates outside the texture.</summary>
    public partial class Texture2D : Texture
    {
        Color[] m_Pixels;
        bool m_Readable = true;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color[Math.Max(0, width * height)];
        }

        int Index(int x, int y)
        {
            x %= width; if (x < 0) x += width;
            y %= height; if (y < 0) y += height;
            return y * width + x;
        }

        public Color GetPixel(int x, int y) => m_Readable ? m_Pixels[Index(x, y)] : throw new UnityException();
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) m_Readable = false; }
    }

    /// <summary>A whole-texture sprite from Create; textureRect is its rect.</summary>
    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;

        Sprite() { }
        /// <summary>
        /// The pivot is dropped in this stub, unlike Unity, where the sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public partial class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        /// <summary>Stand-in only: the colour GL.Clear last filled this texture with (nothing is drawn).</summary>
        public Color? m_ClearedTo;

        /// <summary>
        /// Depth and format are ignored here, unlike Unity, which keeps them on the texture.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Always true in this stub; Unity returns false when the texture cannot be created.
        /// </summary>
        public bool Create() => true;
    }

    public static partial class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { if (clearColor && RenderTexture.active != null) RenderTexture.active.m_ClearedTo = backgroundColor; }
    }

    /// <summary>Draws nothing; color is kept.</summary>
    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public partial struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public partial class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
    }

    /// <summary>enabled and materials are kept; material gives this renderer its own copy of the shared one.</summary>
    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        [NoClone] bool m_OwnMaterial;

        public Material material
        {
            get
            {
                if (!m_OwnMaterial)
                {
                    // The copy keeps the source's name, while Unity names the renderer's own copy
                    // with " (Instance)" added.
                    sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
                    m_OwnMaterial = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_OwnMaterial = true; }
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer { }

    public partial class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();
    }

    /// <summary>Emits nothing: Play/Pause/Stop set its state; main module values are kept.</summary>
    public partial class ParticleSystem : Component
    {
        public partial struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public partial struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
        }

        MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [NoClone] bool m_Playing;

        public MainModule main => new MainModule(this);
        public bool isPlaying => m_Playing;

        public void Play() { m_Playing = true; }
        public void Pause() { m_Playing = false; }
        public void Stop() { m_Playing = false; }
    }
}
