using System.Collections.Generic;
using UnityEngine;

namespace Core.UI
{
    /// <summary>
    /// Marks a UI area that takes the taps over it: while it is active, screen-space input under its
    /// rect is to be ignored by the world behind it.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class InterceptInputBehaviour : MonoBehaviour
    {
        private static readonly List<InterceptInputBehaviour> s_Active = new List<InterceptInputBehaviour>();

        public static bool IgnoreInput(Vector3 screenPosition)
        {
            foreach (InterceptInputBehaviour intercept in s_Active)
            {
                if (((RectTransform)intercept.transform).ScreenRectForRectTransform().Contains(screenPosition))
                {
                    return true;
                }
            }
            return false;
        }

        private void OnEnable()
        {
            s_Active.Add(this);
        }

        private void OnDisable()
        {
            s_Active.Remove(this);
        }
    }
}
