// Stand-in for Unity's UnityEngine.UI.ScrollRect: scroll positions and velocity held; there is no layout to move.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        private float m_Horizontal;
        private float m_Vertical;

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public Scrollbar horizontalScrollbar { get; set; }

        public Vector2 velocity { get; set; }

        public float horizontalNormalizedPosition
        {
            get { return m_Horizontal; }
            set
            {
                m_Horizontal = value;
                if (horizontalScrollbar != null)
                {
                    horizontalScrollbar.value = value;
                }
            }
        }

        public float verticalNormalizedPosition
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                horizontalNormalizedPosition = value.x;
                verticalNormalizedPosition = value.y;
            }
        }

        // Content sizes are not laid out here, so a scroll event has nothing to move.
        public virtual void OnScroll(PointerEventData data)
        {
        }
    }
}
