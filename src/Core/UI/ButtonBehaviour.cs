/*
 * A Selectable that turns pointer input into click, hold, release and select events, and scales a
 * target transform with DOTween to show pressed and selected states. Pointer down records the time
 * and starts the press scale. Update promotes the press to a hold after MIN_HOLD_DURATION. Pointer
 * up counts as a click only if no hold happened, the press was short and nothing was dragged.
 * ButtonUp ends each press, firing release after a hold and queueing the scale back. The
 * clickable, holdable and selectable flags act as an extra disabled state on top of interactable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Core.UI
{
    public class ButtonBehaviour : Selectable 
    {
        /// <summary>
        /// Times are unscaled real seconds. Once Update has turned a press into a hold, OnPointerUp
        /// fires no click, so a press gives a click or a hold, not both.
        /// </summary>
        public static readonly float MIN_HOLD_DURATION = 0.25f;
        public static readonly float MAX_CLICK_DURATION = 0.25f;

        public RectTransform m_TargetTransform;
        /// <summary>
        /// Multiplied with m_SelectedScale in ButtonDown, and the smaller of that product and this
        /// value is used.
        /// </summary>
        public float m_PressedScale = 1f;
        public float m_SelectedScale = 1f;
        public float m_PressDuration;
        public Image m_ButtonIcon;
        public Text m_ButtonText;
        /// <summary>
        /// ButtonRadioBehaviour turns this off, so its group, not the button, decides selection.
        /// </summary>
        public bool m_ToggleOnClick = true;

        public UnityEvent onClick = new UnityEvent();
        public UnityEvent onSelect = new UnityEvent();
        public UnityEvent onDeSelect = new UnityEvent();
        public UnityEvent onHold = new UnityEvent();
        public UnityEvent onRelease = new UnityEvent();

        /// <summary>
        /// The running scale tween, or null when none runs. QueScale chains new scales onto it.
        /// </summary>
        private Tweener m_CurrentTween;
        private float m_ButtonDownTime;
        private bool m_Down;
        private bool m_Held;
        private bool m_Selected;
        private bool m_Clickable = true;
        private bool m_Holdable = true;
        private bool m_Selectable = true;

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // the ButtonBehaviour practically ignores SelectionState.Disabled and only respects the custom properties.
            // Hence we must check whether the properties are exhibiting disabled logic, start with that assumption
            // and handle the cases below.
            bool disableTransition = m_Clickable && m_Holdable && m_Selectable && interactable;

            // When any flag or interactable is off, only a Disabled transition reaches the base
            // class, so hover or press tinting cannot replace the disabled look.
            if (!disableTransition && state != SelectionState.Disabled)
            {
                return;
            }
            
            base.DoStateTransition(state, instant);
        }

        public void AddListener_onClick(UnityAction call)
        {
            onClick.AddListener(call);
        }

        public void AddListener_onSelect(UnityAction call)
        {
            onSelect.AddListener(call);
        }

        public void AddListener_onDeSelect(UnityAction call)
        {
            onDeSelect.AddListener(call);
        }

        public void AddListener_onHold(UnityAction call)
        {
            onHold.AddListener(call);
        }
        
        public void AddListener_onRelease(UnityAction call)
        {
            onRelease.AddListener(call);
        }

        public bool clickable
        {
            get { return m_Clickable; }
            set
            {
                m_Clickable = value;
                SelectionStateChanged();
            }
        }

        public bool holdable
        {
            get { return m_Holdable; }
            set
            {
                m_Holdable = value;
                SelectionStateChanged();
            }
        }

        public bool selectable
        {
            get { return m_Selectable; }
            set
            {
                m_Selectable = value;
                SelectionStateChanged();
            }
        }

        public bool selected
        {
            get { return m_Selected; }
            set
            {
                // Does nothing on a non-selectable button. Otherwise it queues a scale only when
                // the value really changes, then fires select or deselect through ToggleSelected.
                if (!m_Selectable)
                {
                    return;
                }

                if (m_Selected && !value)
                {
                    QueScale(Vector3.one, m_PressDuration);
                }
                else if (!m_Selected && value)
                {
                    QueScale(Vector3.one * m_SelectedScale, m_PressDuration);
                }
                ToggleSelected(value);
            }
        }
        
        public void FakePress()
        {
            // Runs the tap path in one call, so onClick and the selection toggle fire without
            // pointer input. No hold can occur, because Update never runs between the steps.
            ButtonDown();
            ButtonClick();
            ButtonUp();
        }

        override public void OnPointerDown(PointerEventData eventData)
        {
            // A non-left button or a non-interactable press cancels any press already in progress
            // instead of starting one.
            if (!interactable || eventData.button != PointerEventData.InputButton.Left)
            {
                if (m_Down)
                {
                    ButtonUp();
                }
                return;
            }
            ButtonDown();
            base.OnPointerDown(eventData);
        }

        override public void OnPointerExit(PointerEventData eventData)
        {
            // Leaving the button ends the press, so a later pointer up finds m_Down false and
            // cannot click.
            if (m_Down)
            {
                ButtonUp();
            }
            base.OnPointerExit(eventData);
        }
        
        override public void OnPointerUp(PointerEventData eventData)
        {
            if (!m_Down)
            {
                return;    
            }

            // A tap released 0.1 s after down with no drag clicks. A press held past 0.25 s has
            // normally become a hold in Update, which blocks the click.
            if(!m_Held 
                && Time.realtimeSinceStartup - m_ButtonDownTime <= MAX_CLICK_DURATION 
                && !eventData.dragging)
            {
                ButtonClick();
            }
            
            // ButtonUp runs after ButtonClick, so the scale-back uses the selection the click has
            // just toggled.
            ButtonUp();
            base.OnPointerUp(eventData);
        }
        
        private void SelectionStateChanged()
        {
            if (m_Clickable && m_Holdable && m_Selectable && interactable)
            {
                DoStateTransition(Selectable.SelectionState.Normal, true);
            }
            else if (currentSelectionState != Selectable.SelectionState.Disabled)
            {
                // we need to explicitly disable the button if it's not clickable or selectable or holdable
                DoStateTransition(Selectable.SelectionState.Disabled, true);
            }
        }
        
        private void OnDisable()
        {
            // A disabled object receives no pointer up, so the press is ended here to fire
            // onRelease and clear m_Down.
            if (m_Held || m_Down)
            {
                ButtonUp();    
            }
        }

        private void Update()
        {
            if (!m_Down)
            {
                return;
            }
            
            if (!m_Held 
                && Time.realtimeSinceStartup - m_ButtonDownTime >= MIN_HOLD_DURATION)
            {
                // ButtonHold sets m_Held, so the hold fires once per press. When holdable is off
                // it returns early and is tried again every frame.
                ButtonHold();
            }
        }

        private void ButtonDown()
        {
            m_ButtonDownTime = Time.realtimeSinceStartup;
            m_Down = true;
            
            // With m_SelectedScale 1.2 and m_PressedScale 0.9, the product 1.08 loses to 0.9. With
            // m_SelectedScale 0.8, it gives 0.72.
            float pressedScale = Mathf.Min(m_SelectedScale * m_PressedScale, m_PressedScale);;

            // The press scale starts at once instead of waiting behind a running tween as QueScale
            // would.
            m_CurrentTween = m_TargetTransform.DOScale(Vector3.one * pressedScale, m_PressDuration).OnComplete(() =>
            {
                m_CurrentTween = null;
            });
        }

        private void ButtonUp()
        {
            // Release fires only for a press that became a hold, and before m_Down is cleared.
            if (m_Held)
            {
                ButtonRelease();
            }
            
            m_Down = false;

            QueScale(m_Selected ? Vector3.one * m_SelectedScale : Vector3.one, m_PressDuration);
        }

        private void ToggleSelected(bool value)
        {
            if (!m_Selectable)
            {
                return;
            }
            // Events fire only on a real change, so setting the same value again invokes nothing.
            if (!m_Selected && value)
            {
                onSelect.Invoke();
            }
            else if (m_Selected && !value)
            {
                onDeSelect.Invoke();
            }
            
            m_Selected = value;
        }

        private void ButtonHold()
        {
            // No hold starts when holdable is off or the object is inactive in the hierarchy.
            if (!m_Holdable || !gameObject.activeInHierarchy)
            {
                return;
            }

            m_Held = true;
            onHold.Invoke();
        }
        
        private void ButtonRelease()
        {
            m_Held = false;
            onRelease.Invoke();
        }
        
        private void ButtonClick()
        {
            // Clicks are dropped when clickable is off or the object is inactive, and then no
            // selection toggle happens either.
            if (!m_Clickable || !gameObject.activeInHierarchy)
            {
                return;
            }
            
            onClick.Invoke();
            
            if (m_ToggleOnClick)
            {
                ToggleSelected(!m_Selected);
            }
        }

        private void QueScale(Vector3 scale, float duration)
        {
            // With no tween running, the scale starts at once and clears m_CurrentTween when it
            // finishes.
            if (m_CurrentTween == null)
            {
                m_CurrentTween = m_TargetTransform.DOScale(scale, duration).OnComplete(() =>
                {
                    m_CurrentTween = null;
                });
                return;
            }

            // Otherwise the scale starts when the running tween completes. In DOTween each
            // OnComplete call replaces the earlier callback, so of several queued scales only the
            // latest runs.
            m_CurrentTween.OnComplete(() =>
            {
                m_CurrentTween = m_TargetTransform.DOScale(scale, duration).OnComplete(() =>
                {
                    m_CurrentTween = null;
                });
            });
        }
    }
}
