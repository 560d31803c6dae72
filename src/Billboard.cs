using UnityEngine;

/// <summary>
/// Keeps an object facing the camera. With an origin it also stays by it: at the origin plus
/// m_OffsetFromOrigin, pushed m_DistanceFromOrigin toward the camera (so it is drawn in front).
/// </summary>
public class Billboard : MonoBehaviour
{
	public Camera m_Camera;
	public Transform m_Origin;
	public Vector3 m_OffsetFromOrigin;
	public float m_DistanceFromOrigin;

	private void OnEnable()
	{
		if (m_Camera == null)
		{
			m_Camera = Camera.main;
		}
	}

	private void LateUpdate()
	{
		if (m_Camera == null)
		{
			return;
		}
		Vector3 cameraPosition = m_Camera.transform.position;
		if (m_Origin != null)
		{
			Vector3 anchor = m_Origin.position + m_OffsetFromOrigin;
			Vector3 toCamera = cameraPosition - anchor;
			transform.position = anchor + (toCamera.magnitude > Core.Util.EPSILON ? toCamera.normalized * m_DistanceFromOrigin : Vector3.zero);
		}
		transform.rotation = m_Camera.transform.rotation;
	}
}
