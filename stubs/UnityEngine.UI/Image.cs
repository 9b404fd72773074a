// Stand-in for Unity's UnityEngine.UI.Image: sprite, fill and drawing mode held.
namespace UnityEngine.UI
{
    /// <summary>
    /// Holds image settings as plain values; fillAmount is clamped to 0 to 1.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public Type type { get; set; }

        public bool preserveAspect { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }
}
