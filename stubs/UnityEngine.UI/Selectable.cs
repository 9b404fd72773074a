// Stand-in for Unity's UnityEngine.UI.Selectable: holds interactable, navigation and colours; selects itself when the mouse presses it; moves the selection along explicit navigation.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler
    {
        private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        private bool m_Interactable = true;
        private Image m_Image;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        public ColorBlock colors { get; set; }

        public Image image
        {
            get
            {
                if (m_Image == null)
                {
                    m_Image = GetComponent<Image>();
                }
                return m_Image;
            }
            set { m_Image = value; }
        }

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.alreadySelecting)
            {
                return;
            }
            system.SetSelectedGameObject(gameObject);
        }

        // As the engine's: the left button's press selects an interactable selectable that navigation reaches.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && interactable
                && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        // Explicit navigation only: there is no layout to search for the nearest selectable.
        public virtual void OnMove(AxisEventData eventData)
        {
            Vector2 move = eventData.moveVector;
            if (m_Navigation.mode != Navigation.Mode.Explicit || (move.x == 0f && move.y == 0f))
            {
                return;
            }
            Selectable next;
            if (Mathf.Abs(move.x) > Mathf.Abs(move.y))
            {
                next = move.x > 0f ? m_Navigation.selectOnRight : m_Navigation.selectOnLeft;
            }
            else
            {
                next = move.y > 0f ? m_Navigation.selectOnUp : m_Navigation.selectOnDown;
            }
            if (next != null && next.IsActive())
            {
                next.Select();
            }
        }
    }
}
