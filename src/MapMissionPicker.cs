using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The missions of the map's selected location at one difficulty: one panel per mission, the last
/// chosen (or else the furthest unlocked) selected. It zooms in and out, and can be locked for the
/// tutorial.
/// </summary>
public class MapMissionPicker : MonoBehaviour
{
    public const string LAST_SELECTED_MISSION_PREFKEY = "LastSelectedMission";

    [SerializeField] MapMissionPanel m_PanelTemplate;
    [SerializeField] Transform m_PanelParent;

    List<MapMissionPanel> m_Panels = new List<MapMissionPanel>();
    System.Action<int> m_OnMissionSelected;
    bool m_Animating;
    bool m_Locked;

    public void SetUp(menu_Map.MapLocation location, int difficulty, System.Action<int> onMissionSelected)
    {
        Clear();
        m_OnMissionSelected = onMissionSelected;
        menu_Map.MapLocation.Mission[] missions = location.m_Difficulties[difficulty].m_Missions;
        m_PanelTemplate.gameObject.SetActive(false);

        int furthestUnlocked = 0;
        for (int i = 0; i < missions.Length; i++)
        {
            MapMissionPanel panel = Instantiate(m_PanelTemplate, m_PanelParent);
            panel.gameObject.SetActive(true);
            int index = i;
            panel.Setup(missions[i], () => OnPanelClicked(index));
            m_Panels.Add(panel);
            if (DB.BattleDB.BattleIsUnlocked(missions[i].m_BattleID))
                furthestUnlocked = i;
        }

        int last = PlayerPrefs.GetInt(LAST_SELECTED_MISSION_PREFKEY, -1);
        bool lastValid = last >= 0 && last < missions.Length && DB.BattleDB.BattleIsUnlocked(missions[last].m_BattleID);
        if (missions.Length > 0)
            SelectMission(lastValid ? last : furthestUnlocked, true);

        m_Animating = true;
        ZoopAnimation.StartZoop(gameObject, true, () => m_Animating = false);
    }

    void OnPanelClicked(int missionIndex)
    {
        if (m_Locked || m_Animating)
            return;
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        SelectMission(missionIndex, true);
    }

    /// <summary>
    /// Selects even while the player's selection is locked (the tutorial selects this way).
    /// </summary>
    public void SelectMission(int missionIndex, bool notify)
    {
        for (int i = 0; i < m_Panels.Count; i++)
            m_Panels[i].SetSelected(i == missionIndex);
        if (notify && m_OnMissionSelected != null)
            m_OnMissionSelected(missionIndex);
    }

    public void LockMissionSelection()
    {
        m_Locked = true;
    }

    public void UnlockMissionSelection()
    {
        m_Locked = false;
    }

    public void Clear()
    {
        foreach (MapMissionPanel panel in m_Panels)
            Destroy(panel.gameObject);
        m_Panels.Clear();
        m_Animating = false;
    }

    /// <summary>
    /// Zooms the picker out and clears it once the animation ends.
    /// </summary>
    public void AnimatedClear()
    {
        if (IsClear())
            return;
        m_Animating = true;
        ZoopAnimation.StartZoop(gameObject, false, Clear);
    }

    public bool IsAnimating()
    {
        return m_Animating;
    }

    public bool IsClear()
    {
        return m_Panels.Count == 0;
    }
}
