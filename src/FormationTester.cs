using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class FormationTester : MonoBehaviour
{
    public bool m_Player = false;
    public bool m_Boss = false;
    public int m_CurrentMapID = -1;
    public string m_CurrentFormationSettings = string.Empty;

    private bool m_PlayerCheck = false;
    private bool m_BossCheck = false;

    private int m_CharacterCountCheck = -1;

    private Formation2 m_Formation = null;
    private RailManager m_RailManager = null;
    private RailMovementSettings2 m_RailMovementSettings = null;

    private void UpdateFormation()
    {
        m_CurrentMapID = m_RailManager.m_MapID;
        m_CharacterCountCheck = transform.childCount;
        m_PlayerCheck = m_Player;
        m_BossCheck = m_Boss;
        m_Formation = m_RailMovementSettings.FindFormation(m_CurrentMapID, m_Player, m_Boss, transform.childCount);

        // Getting the display name for Formation 
        m_CurrentFormationSettings = m_Formation == null ? "Null" : m_Formation.name;
    }

    private void Update()
    {
        if (m_RailManager == null)
        {
            m_RailManager = FindObjectOfType<RailManager>();
        }

        if (m_RailMovementSettings == null)
        {
            m_RailMovementSettings = RailManager.LoadRailMovementSettings();
        }

        if ((m_RailManager == null) || (m_RailMovementSettings == null))
        {
            m_CurrentMapID = -1;
            // Getting the display name for Formation 
            m_CurrentFormationSettings = m_RailManager == null ? "No RailManager in scene." : "Cannot find RailMovementSettings file.";
            return;
        }

        if ((m_CurrentMapID != m_RailManager.m_MapID) || (m_BossCheck != m_Boss) || (m_PlayerCheck != m_Player) || (m_CharacterCountCheck != transform.childCount))
        {
            UpdateFormation();
        }

        if (m_Formation == null)
        {
            return;
        }

        // Getting the display name for Formation 
        transform.name = "Formation_" + m_Formation.name;
        for (int i = 0; i < m_Formation.GetPlacementCount(); i++)
        {
            if (i < transform.childCount)
            {
                Transform t = transform.GetChild(i);
                t.name = "Placement " + i;
                t.localPosition = m_Formation.GetPlacement(i).mPosition;
            }
        }
    }
}
