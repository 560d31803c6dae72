using UnityEngine;

namespace Core
{
	/// <summary>
	/// A position and rotation taken from a transform or computed, without a scene object.
	/// </summary>
	public class SimpleTransform
	{
		private readonly Vector3 m_Position;
		private readonly Quaternion m_Rotation;

		public SimpleTransform(Transform transform) : this(transform.position, transform.rotation)
		{
		}

		public SimpleTransform(Vector3 position, Quaternion rotation)
		{
			m_Position = position;
			m_Rotation = rotation;
		}

		public Vector3 GetPosition()
		{
			return m_Position;
		}

		public Quaternion GetRotation()
		{
			return m_Rotation;
		}
	}
}
