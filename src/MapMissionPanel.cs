using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One mission of the map's mission picker: its name, whether it is beaten or still locked, and
/// whether it is the one selected.
/// </summary>
public class MapMissionPanel : MonoBehaviour
{
    /// <summary>Prefs key of the winKey of the story battle last won, read by the map on return.</summary>
    public const string RECENT_BATTLE_WIN_KEY = "RecentBattleWinKey";

    [SerializeField] Text m_TxtName;
    [SerializeField] GameObject m_BeatenIcon;
    [SerializeField] GameObject m_LockedIcon;
    [SerializeField] GameObject m_SelectedFrame;
    [SerializeField] Button m_Button;

    public void Setup(menu_Map.MapLocation.Mission mission, System.Action onClicked)
    {
        m_TxtName.text = mission.m_MissionName;
        bool unlocked = DB.BattleDB.BattleIsUnlocked(mission.m_BattleID);
        m_BeatenIcon.SetActive(DB.BattleDB.BattleIsBeaten(mission.m_BattleID));
        m_LockedIcon.SetActive(!unlocked);
        m_Button.interactable = unlocked;
        m_Button.onClick.RemoveAllListeners();
        m_Button.onClick.AddListener(() => onClicked());
        SetSelected(false);
    }

    public void SetSelected(bool selected)
    {
        m_SelectedFrame.SetActive(selected);
    }
}
