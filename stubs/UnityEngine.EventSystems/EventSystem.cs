// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: always present, tracks the selected object; its input module says whether the pointer is over UI; no raycasts of its own.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        public static EventSystem current
        {
            get
            {
                // Unlike Unity, where current is null with no enabled EventSystem, one is found or
                // created here.
                if (s_Current == null)
                {
                    s_Current = FindObjectOfType<EventSystem>();
                }
                if (s_Current == null)
                {
                    s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                return s_Current;
            }
            set
            {
                s_Current = value;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        internal bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        public BaseInputModule currentInputModule
        {
            // Unity tracks the module it activated; here the module is looked up on this object at
            // each call.
            get { return GetComponent<BaseInputModule>(); }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (ReferenceEquals(selected, m_CurrentSelected))
            {
                m_SelectionGuard = false;
                return;
            }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        // As the input module's pointer found it: over a UI object or not.
        public bool IsPointerOverGameObject()
        {
            return currentInputModule != null && currentInputModule.IsPointerOverGameObject(-1);
        }

        // No graphics are hit-tested: the list comes back empty.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }
    }
}
