// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the current one, selection, and UI raycasts through the raycasters.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            set { systems.Remove(value); if (value != null) systems.Insert(0, value); }
        }

        GameObject m_Selected;
        bool m_SelectionGuard;
        public GameObject currentSelectedGameObject { get { return m_Selected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        protected override void OnEnable() { base.OnEnable(); if (!systems.Contains(this)) systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); base.OnDisable(); }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard || selected == m_Selected) return;
            m_SelectionGuard = true;
            if (m_Selected != null) foreach (IDeselectHandler h in m_Selected.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
            m_Selected = selected;
            if (m_Selected != null) foreach (ISelectHandler h in m_Selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            m_SelectionGuard = false;
        }

        // Every enabled raycaster's hits, nearest (topmost) first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster r in BaseRaycaster.all.ToArray())
                if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
            // Hits from different raycasters are ordered by distance alone here, whereas Unity
            // first compares their cameras' depth and sort priorities; index is never compared,
            // and List.Sort is unstable, so equal hits keep no set order.
            raycastResults.Sort((a, b) => a.module == b.module ? b.depth.CompareTo(a.depth) : a.distance.CompareTo(b.distance));
        }
    }
}
