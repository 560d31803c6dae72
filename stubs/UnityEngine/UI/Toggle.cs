// Stand-in for Unity's UnityEngine.UI.Toggle: isOn, and onValueChanged when it changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public Graphic graphic;
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                // There is no ToggleGroup here: turning a toggle on never turns others off, unlike
                // Unity's grouped toggles.
                if (m_IsOn == value) return;
                m_IsOn = value;
                PlayEffect(false);
                onValueChanged.Invoke(m_IsOn);
            }
        }

        // The checkmark graphic shows only while on.
        void PlayEffect(bool instant)
        {
            if (graphic != null) graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
        }

        protected override void OnEnable() { base.OnEnable(); PlayEffect(true); }

        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
    }
}
