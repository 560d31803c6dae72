using UnityEngine;

/// <summary>
/// A point of a rail segment; the curve leaves it along its forward by mForwardInfluence and
/// arrives at it from mBackwardInfluence behind.
/// </summary>
public class Waypoint : MonoBehaviour
{
	public float mForwardInfluence = 1.0f;
	public float mBackwardInfluence = 1.0f;

	/// <summary>The waypoint's heading on the ground plane (x, z).</summary>
	public Vector2 forward2D
	{
		get
		{
			Vector3 forward = transform.forward;
			return new Vector2(forward.x, forward.z);
		}
	}
}
