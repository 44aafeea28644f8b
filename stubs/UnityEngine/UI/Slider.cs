// Stand-in for the Unity engine: Slider (value clamped to min..max, onValueChanged fires on change, arrow keys move it when selected).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IMoveHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        // As in Unity, a new maximum clamps the value again.
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }

        public float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_WholeNumbers) v = Mathf.Round(v);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        // Left-to-right: Left and Right step the value by a tenth of its range (1 for whole numbers).
        public virtual void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            float step = m_WholeNumbers ? 1 : (m_MaxValue - m_MinValue) * 0.1f;
            if (eventData.moveDir == MoveDirection.Left) value -= step;
            else if (eventData.moveDir == MoveDirection.Right) value += step;
        }
    }
}
