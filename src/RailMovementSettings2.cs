using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rail movement settings: the motion curves and, per map, the camera orientations and the
/// formations. A map without its own entry uses the entries of map -1; without those, a default
/// camera and a line formation.
/// </summary>
public class RailMovementSettings2 : ScriptableObject
{
	public AnimationCurve m_CharacterMotionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	public AnimationCurve m_CameraMotionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	public List<CameraOrientation2> m_CameraOrientations = new List<CameraOrientation2>();
	public List<Formation2> m_Formations = new List<Formation2>();

	public CameraOrientation2 FindCameraOrientation(int mapID, bool boss = false)
	{
		CameraOrientation2 found = m_CameraOrientations.Find(x => x.m_MapID == mapID && x.m_Boss == boss)
			?? m_CameraOrientations.Find(x => x.m_MapID == -1 && x.m_Boss == boss)
			?? m_CameraOrientations.Find(x => x.m_MapID == -1);
		return found ?? new CameraOrientation2 { m_MapID = mapID, m_Boss = boss };
	}

	public Formation2 FindFormation(int mapID, bool player, bool boss, int characterCount)
	{
		System.Predicate<Formation2> fits = x => x.m_Player == player && x.m_Boss == boss && x.GetPlacementCount() == characterCount;
		Formation2 found = m_Formations.Find(x => x.m_MapID == mapID && fits(x)) ?? m_Formations.Find(x => x.m_MapID == -1 && fits(x));
		return found ?? Formation2.Line(characterCount, player, boss);
	}
}
