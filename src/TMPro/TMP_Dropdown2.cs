using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// The game's own dropdown, forked from TextMeshPro's TMP_Dropdown. Each option can carry the
    /// string id and table it was localized from, and OnShow runs whenever the list opens.
    /// Choosing an item of the open list sets value, which shows the option's text in the caption
    /// and fires onValueChanged.
    /// </summary>
    public class TMP_Dropdown2 : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string m_Text;

            // The localization key and table the text came from (empty when the text is not
            // localized).
            public string StringId;
            public StringTableId StringTable;

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(string text, string stringId) : this(text, stringId, StringTableId.UI_STRINGS)
            {
            }

            public OptionData(string text, string stringId, StringTableId table)
            {
                this.text = text;
                StringId = stringId;
                StringTable = table;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private RectTransform m_Template;

        [SerializeField]
        private TMP_Text m_CaptionText;

        [SerializeField]
        private int m_Value;

        [SerializeField]
        private List<OptionData> m_Options = new List<OptionData>();

        [SerializeField]
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        /// <summary>
        /// Runs each time the list opens (the screens play their select sound here).
        /// </summary>
        public Action OnShow;

        private GameObject m_Dropdown;
        private readonly List<Toggle> m_Items = new List<Toggle>();

        /// <summary>
        /// The inactive list object that is copied when the list opens. Its first Toggle is the
        /// item that is copied once per option, with the option text in the item's TMP_Text.
        /// </summary>
        public RectTransform template
        {
            get { return m_Template; }
            set { SetPropertyUtility.SetClass(ref m_Template, value); }
        }

        public TMP_Text captionText
        {
            get { return m_CaptionText; }
            set
            {
                if (SetPropertyUtility.SetClass(ref m_CaptionText, value))
                    RefreshShownValue();
            }
        }

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>
        /// The index of the chosen option. As in TMP_Dropdown, a new value is taken only while
        /// there are options, is clamped to them, and fires onValueChanged.
        /// </summary>
        public int value
        {
            get { return m_Value; }
            set { SetValue(value); }
        }

        private void SetValue(int newValue)
        {
            if (newValue == m_Value || m_Options.Count == 0)
                return;

            m_Value = Mathf.Clamp(newValue, 0, m_Options.Count - 1);
            RefreshShownValue();
            m_OnValueChanged.Invoke(m_Value);
        }

        /// <summary>
        /// Shows the chosen option's text in the caption (empty when the value is out of range).
        /// </summary>
        public void RefreshShownValue()
        {
            if (m_CaptionText == null)
                return;

            if (m_Options.Count > 0 && m_Value >= 0 && m_Value < m_Options.Count)
                m_CaptionText.text = m_Options[m_Value].text ?? string.Empty;
            else
                m_CaptionText.text = string.Empty;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            Hide();
        }

        /// <summary>
        /// Opens the list: one item per option, the chosen one switched on and selected.
        /// </summary>
        public void Show()
        {
            if (!IsActive() || !interactable || m_Dropdown != null)
                return;

            if (OnShow != null)
                OnShow();

            if (m_Template == null)
                return;

            m_Dropdown = Instantiate(m_Template.gameObject, transform);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.SetActive(true);

            Toggle itemTemplate = m_Dropdown.GetComponentInChildren<Toggle>(true);
            if (itemTemplate == null)
                return;

            itemTemplate.gameObject.SetActive(false);
            itemTemplate.gameObject.AddComponent<DropdownItem>();
            Toggle selected = null;
            for (int i = 0; i < m_Options.Count; i++)
            {
                Toggle item = Instantiate(itemTemplate, itemTemplate.transform.parent);
                item.gameObject.name = "Item " + i + (m_Options[i].text != null ? ": " + m_Options[i].text : string.Empty);
                item.gameObject.SetActive(true);

                TMP_Text label = item.gameObject.GetComponentInChildren<TMP_Text>(true);
                if (label != null)
                    label.text = m_Options[i].text;

                item.isOn = i == m_Value;
                if (item.isOn)
                    selected = item;

                item.onValueChanged.AddListener(x => OnSelectItem(item));
                // As in TMP_Dropdown, automatic navigation does not work in the list: each item
                // leads up and down to its neighbours.
                Toggle above = m_Items.Count > 0 ? m_Items[m_Items.Count - 1] : null;
                item.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = above };
                if (above != null)
                    above.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = above.navigation.selectOnUp, selectOnDown = item };
                m_Items.Add(item);
            }

            // The open list is the menu on top, which keeps the pad's selection among its items.
            SelectableMenu menu = m_Dropdown.AddComponent<SelectableMenu>();
            m_Items.ForEach(menu.Add);
            MenuManager.RegisterMenu(menu);

            if (selected != null)
                selected.Select();
        }

        /// <summary>
        /// Closes the list if it is open and gives the selection back to the dropdown.
        /// </summary>
        public void Hide()
        {
            if (m_Dropdown == null)
                return;

            DestroyList();
            Select();
        }

        private void OnSelectItem(Toggle toggle)
        {
            // Clicking the item that is already on switches it off; it stays the chosen one.
            if (!toggle.isOn)
                toggle.isOn = true;

            int selectedIndex = m_Items.IndexOf(toggle);
            if (selectedIndex < 0)
                return;

            value = selectedIndex;
            Hide();
        }

        private void DestroyList()
        {
            m_Items.Clear();
            // Hidden at once: destroyed only at the frame's end, the list's menu would stay on top
            // until then and take the selection back from the dropdown.
            if (m_Dropdown != null)
            {
                m_Dropdown.SetActive(false);
                Destroy(m_Dropdown);
            }
            m_Dropdown = null;
        }

        private void OnDisable()
        {
            DestroyList();
        }

        /// <summary>
        /// On each item of the open list, as in TMP_Dropdown: cancel (Esc, the pad's B) closes the
        /// list and leaves the value as it was.
        /// </summary>
        protected internal class DropdownItem : MonoBehaviour, ICancelHandler
        {
            public virtual void OnCancel(BaseEventData eventData)
            {
                GetComponentInParent<TMP_Dropdown2>().Hide();
            }
        }
    }
}
