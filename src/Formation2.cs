using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The places of a group's members relative to the group's controller, for a map, side (player or
/// opponent), boss wave and member count.
/// </summary>
[System.Serializable]
public class Formation2
{
	public string name = string.Empty;
	public int m_MapID = -1;
	public bool m_Player;
	public bool m_Boss;
	public Vector3[] m_Positions = new Vector3[0];
	public float[] m_Angles = new float[0];

	public int GetPlacementCount()
	{
		return m_Positions.Length;
	}

	public void SetPlacementCount(int count)
	{
		System.Array.Resize(ref m_Positions, count);
		System.Array.Resize(ref m_Angles, count);
	}

	public LocalTransform GetPlacement(int index)
	{
		return new LocalTransform(m_Positions[index], Quaternion.Euler(0f, index < m_Angles.Length ? m_Angles[index] : 0f, 0f));
	}

	public void SetPlacement(int index, LocalTransform placement)
	{
		m_Positions[index] = placement.mPosition;
		m_Angles[index] = placement.mRotation.eulerAngles.y;
	}

	/// <summary>
	/// A plain formation for any count: members side by side, SPACING apart, alternating rows
	/// staggered back so nobody blocks another.
	/// </summary>
	public static Formation2 Line(int count, bool player, bool boss)
	{
		const float SPACING = 2.0f;
		Formation2 formation = new Formation2();
		formation.name = "Line" + count;
		formation.m_Player = player;
		formation.m_Boss = boss;
		formation.SetPlacementCount(count);
		for (int i = 0; i < count; ++i)
		{
			formation.m_Positions[i] = new Vector3((i - (count - 1) * 0.5f) * SPACING, 0f, (i % 2) * -SPACING * 0.5f);
		}
		return formation;
	}
}
