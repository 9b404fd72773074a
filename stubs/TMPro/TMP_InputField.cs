// Stand-in for TextMeshPro's TMP_InputField: holds its text; a changed text fires onValueChanged.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = string.Empty;
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value)
                {
                    return;
                }
                // Unlike TextMeshPro, no character limit or content validation applies; only null
                // characters go.
                m_Text = (value ?? string.Empty).Replace("\0", string.Empty);
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }
}
