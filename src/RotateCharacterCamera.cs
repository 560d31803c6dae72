using UnityEngine;

/// <summary>
/// Lets the player drag to swing the camera around a shown character (m_Pivot). GetOrigin and
/// GetForward give the camera's resting place and facing, before any swing.
/// </summary>
public class RotateCharacterCamera : MonoBehaviour
{
	public Transform m_Pivot;
	/// <summary>Degrees turned per screen pixel dragged.</summary>
	public float m_DegreesPerPixel = 0.3f;

	private Vector3 m_Origin;
	private Vector3 m_Forward;
	private Quaternion m_Rotation;
	private float m_Angle;
	private Vector3 m_LastMouse;

	public Vector3 GetOrigin()
	{
		return m_Origin;
	}

	public Vector3 GetForward()
	{
		return m_Forward;
	}

	private void Awake()
	{
		m_Origin = transform.position;
		m_Forward = transform.forward;
		m_Rotation = transform.rotation;
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			m_LastMouse = Input.mousePosition;
		}
		if (!Input.GetMouseButton(0) || m_Pivot == null)
		{
			return;
		}
		m_Angle += (Input.mousePosition.x - m_LastMouse.x) * m_DegreesPerPixel;
		m_LastMouse = Input.mousePosition;
		Quaternion swing = Quaternion.Euler(0f, m_Angle, 0f);
		transform.position = m_Pivot.position + swing * (m_Origin - m_Pivot.position);
		transform.rotation = swing * m_Rotation;
	}
}
