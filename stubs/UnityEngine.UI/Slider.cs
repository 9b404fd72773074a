// Stand-in for Unity's UnityEngine.UI.Slider: value clamped to its range; a changed value fires onValueChanged; a left or right move that navigation takes nowhere steps it by a tenth of the range.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        private float m_Value;
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public float normalizedValue
        {
            get
            {
                if (m_MinValue == m_MaxValue)
                {
                    return 0f;
                }
                return (m_Value - m_MinValue) / (m_MaxValue - m_MinValue);
            }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        // As the engine's (a horizontal slider): a left or right move that navigation takes nowhere
        // steps the value by a tenth of its range.
        public override void OnMove(AxisEventData eventData)
        {
            Vector2 move = eventData.moveVector;
            if (Mathf.Abs(move.x) > Mathf.Abs(move.y) && FindSelectableOnMove(move) == null)
            {
                Set(m_Value + Mathf.Sign(move.x) * (m_MaxValue - m_MinValue) * 0.1f);
            }
            else
            {
                base.OnMove(eventData);
            }
        }

        private void Set(float input)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            m_OnValueChanged.Invoke(newValue);
        }
    }
}
