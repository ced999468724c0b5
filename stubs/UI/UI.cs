// Stand-in for UnityEngine.UI (Unity UI package) Graphic/Image/Text/Slider and UnityEngine.CanvasGroup /
// ICanvasRaycastFilter: plain value holders (nothing is drawn); Slider clamps and rounds its value for real.
using UnityEngine.Events;

namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public abstract partial class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public partial class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] int m_FontSize = 14;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            // Only the font size and extents are filled in, while Unity also fills in the font,
            // alignment, line spacing and wrap settings from the Text.
            return new TextGenerationSettings { fontSize = m_FontSize, generationExtents = extents };
        }
    }

    public partial class Slider : MonoBehaviour
    {
        public partial class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue = 0f;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers = false;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); } }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value);
        }

        // Clamps to min..max (rounded when wholeNumbers); fires onValueChanged only when the value changes.
        protected virtual void Set(float input)
        {
            var v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            m_OnValueChanged?.Invoke(v);
        }
    }
}
