// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic: colour, material and raycast target held; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;
        private Material m_Material;
        private Color m_Color = Color.white;

        // Whether the pointer's raycast hits it (the UI input module's test of the UI under the pointer).
        public bool raycastTarget { get; set; } = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        // Unity hands back the shared default UI material when none is set.
        public virtual Material material
        {
            get
            {
                if (m_Material != null)
                {
                    return m_Material;
                }
                if (s_DefaultUI == null)
                {
                    s_DefaultUI = new Material();
                    s_DefaultUI.name = "Default UI Material";
                }
                return s_DefaultUI;
            }
            set { m_Material = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>(); }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
