using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// The game's own text field, forked from TextMeshPro's TMP_InputField. A changed text fires
    /// onValueChanged; the field takes input while it is focused (ActivateInputField, or when it
    /// is selected), and leaving it (DeactivateInputField, deselecting or disabling it) fires
    /// onEndEdit with the final text.
    /// </summary>
    public class TMP_InputField2 : Selectable, IPointerClickHandler, ISubmitHandler, ISelectHandler, IDeselectHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private TMP_Text m_TextComponent;

        [SerializeField]
        private string m_Text = string.Empty;

        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        private bool m_AllowInput;

        /// <summary>
        /// The text object that shows the field's text.
        /// </summary>
        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                if (SetPropertyUtility.SetClass(ref m_TextComponent, value))
                    UpdateLabel();
            }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { SetPropertyUtility.SetClass(ref m_OnValueChanged, value); }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { SetPropertyUtility.SetClass(ref m_OnEndEdit, value); }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        private void SetText(string value)
        {
            if (m_Text == value)
                return;

            m_Text = value == null ? string.Empty : value.Replace("\0", string.Empty);
            m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;
        }

        /// <summary>
        /// Gives the field focus (and the selection) so it takes input.
        /// </summary>
        public void ActivateInputField()
        {
            if (m_AllowInput || !IsActive() || !interactable)
                return;

            m_AllowInput = true;

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.currentSelectedGameObject != gameObject)
                eventSystem.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Ends editing: the field loses focus and onEndEdit gets the text. With clearSelection
        /// the field is also deselected.
        /// </summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput)
                return;

            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);

            if (clearSelection)
            {
                EventSystem eventSystem = EventSystem.current;
                if (eventSystem != null && eventSystem.currentSelectedGameObject == gameObject)
                    eventSystem.SetSelectedGameObject(null);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            ActivateInputField();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }

        private void OnDisable()
        {
            DeactivateInputField();
        }
    }
}
