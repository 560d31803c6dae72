using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
    /// <summary>
    /// Runs an animation over its duration after a start delay, handing the progress (0 to 1) to
    /// AnimateValues each frame, and fires the actions added at given times (-1: at the end).
    /// </summary>
    public class UIBaseAnimationHandler : MonoBehaviour
    {
        [SerializeField] protected float m_Duration = 1f;
        [SerializeField] protected float m_StartDelay;

        private class AnimationEvent
        {
            public float time;
            public UnityAction action;
            public bool fired;
        }

        private readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        private bool m_Playing;
        private bool m_Started;
        private float m_Time;

        protected virtual float Duration { get { return m_Duration; } }

        public bool IsPlaying()
        {
            return m_Playing;
        }

        public void SetStartDelay(float delay)
        {
            m_StartDelay = delay;
        }

        public void AddAnimationEvent(float time, UnityAction action)
        {
            if (action != null)
            {
                m_Events.Add(new AnimationEvent { time = time, action = action });
            }
        }

        /// <summary>
        /// From the start (or on from where it is), with the events not yet fired to come.
        /// </summary>
        public void PlayAnimation(bool fromStart)
        {
            if (fromStart || !m_Playing)
            {
                m_Time = 0f;
                m_Started = false;
                foreach (AnimationEvent e in m_Events)
                {
                    e.fired = false;
                }
            }
            m_Playing = true;
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Ends the animation at once, firing every event not yet fired.
        /// </summary>
        public void ForceAllEvents()
        {
            m_Playing = false;
            FireEvents(float.MaxValue, true);
        }

        protected virtual void OnAnimationStart()
        {
        }

        protected virtual void AnimateValues(float delta)
        {
        }

        protected virtual void Update()
        {
            if (!m_Playing)
            {
                return;
            }
            m_Time += Time.deltaTime;
            float time = m_Time - m_StartDelay;
            if (time < 0f)
            {
                return;
            }
            if (!m_Started)
            {
                m_Started = true;
                OnAnimationStart();
            }
            float duration = Duration;
            bool end = time >= duration;
            AnimateValues(duration > 0f ? Mathf.Clamp01(time / duration) : 1f);
            if (end)
            {
                m_Playing = false;
            }
            FireEvents(time, end);
        }

        private void FireEvents(float time, bool end)
        {
            foreach (AnimationEvent e in m_Events.ToArray())
            {
                if (!e.fired && (e.time < 0f ? end : e.time <= time))
                {
                    e.fired = true;
                    e.action();
                }
            }
        }
    }
}
