// Stand-in for Unity's UnityEngine.UI.Selectable: holds interactable, navigation and colours; selects itself when the mouse presses it; moves the selection along explicit navigation, or (automatic, horizontal, vertical) to the nearest selectable in the move's direction.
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

        // As the engine's: the move goes along explicit navigation, or where the mode navigates on
        // the move's axis (automatic: both), to the nearest selectable in its direction.
        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = FindSelectableOnMove(eventData.moveVector);
            if (next != null && next.IsActive())
            {
                next.Select();
            }
        }

        internal Selectable FindSelectableOnMove(Vector2 move)
        {
            if (move.x == 0f && move.y == 0f)
            {
                return null;
            }
            bool horizontal = Mathf.Abs(move.x) > Mathf.Abs(move.y);
            Selectable next;
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                next = horizontal ? (move.x > 0f ? m_Navigation.selectOnRight : m_Navigation.selectOnLeft) : (move.y > 0f ? m_Navigation.selectOnUp : m_Navigation.selectOnDown);
            }
            else if ((m_Navigation.mode & (horizontal ? Navigation.Mode.Horizontal : Navigation.Mode.Vertical)) != 0)
            {
                next = FindSelectable(horizontal ? new Vector3(Mathf.Sign(move.x), 0f, 0f) : new Vector3(0f, Mathf.Sign(move.y), 0f));
            }
            else
            {
                next = null;
            }
            return next;
        }

        // The engine's search (from the selectable's position, not its rect's edge): of the other
        // active, interactable, navigable selectables ahead in the direction, the one with the most
        // distance along it for its squared distance.
        private Selectable FindSelectable(Vector3 direction)
        {
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (Selectable other in FindObjectsOfType<Selectable>())
            {
                Vector3 toOther = other.transform.position - transform.position;
                float along = Vector3.Dot(direction, toOther);
                if (other != this && other.IsActive() && other.interactable && other.m_Navigation.mode != Navigation.Mode.None && along > 0f && along / toOther.sqrMagnitude > bestScore)
                {
                    bestScore = along / toOther.sqrMagnitude;
                    best = other;
                }
            }
            return best;
        }
    }
}
