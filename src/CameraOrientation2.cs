using UnityEngine;

/// <summary>
/// Where the battle camera sits for a map, relative to the player group's waypoint: its position
/// and look point offsets (in the waypoint's frame) and field of view; separate entries for boss
/// waves.
/// </summary>
[System.Serializable]
public class CameraOrientation2
{
	public int m_MapID = -1;
	public bool m_Boss;
	public Vector3 m_CameraPositionOffset = new Vector3(6.0f, 5.0f, -8.0f);
	public Vector3 m_CameraLookPointOffset = new Vector3(0.0f, 1.0f, 6.0f);
	public float m_FieldOfView = 40.0f;
}
