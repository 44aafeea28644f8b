// Stand-in for the Unity engine: Toggle and ToggleGroup (setting isOn fires onValueChanged; a group keeps one on).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get { return m_IsOn; } set { Set(value); } }

        public ToggleGroup group
        {
            get { return m_Group; }
            set {
                m_Group = value;
                if (m_Group != null && m_IsOn && IsActive()) m_Group.NotifyToggleOn(this);
            }
        }

        // Joining the group when enabled: an on toggle turns the group's others off.
        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null && m_IsOn) m_Group.NotifyToggleOn(this);
        }

        void Set(bool value)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive()) {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)) {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
            }
            onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        // The active, enabled toggles that name this group.
        List<Toggle> Toggles()
        {
            List<Toggle> list = new List<Toggle>();
            // Found by scanning every Toggle in the scene, while Unity's group keeps a list that
            // its toggles register with.
            foreach (Toggle t in FindObjectsOfType<Toggle>()) if (t.group == this && t.IsActive()) list.Add(t);
            return list;
        }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in Toggles()) if (t != toggle) t.isOn = false;
        }

        public bool AnyTogglesOn() { return Toggles().Exists(t => t.isOn); }
    }
}
