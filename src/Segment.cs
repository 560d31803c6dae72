using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A piece of a rail: a curve through its waypoints, sampled into points. Between two waypoints the
/// curve is a cubic Bezier that leaves the first along its forward by mForwardInfluence and reaches
/// the second along its forward from mBackwardInfluence behind it. splineMap gives, per point, the
/// waypoint whose leg it lies on.
/// </summary>
public class Segment : MonoBehaviour
{
	const int POINTS_PER_LEG = 20;

	public Waypoint[] mWaypoints = new Waypoint[0];
	[HideInInspector] public Vector3[] points = new Vector3[0];
	[HideInInspector] public int[] splineMap = new int[0];

	public void Build()
	{
		List<Vector3> pts = new List<Vector3>();
		List<int> map = new List<int>();
		for (int i = 0; i + 1 < mWaypoints.Length; ++i)
		{
			Vector3 p0 = mWaypoints[i].transform.position;
			Vector3 p3 = mWaypoints[i + 1].transform.position;
			Vector3 p1 = p0 + mWaypoints[i].transform.forward * mWaypoints[i].mForwardInfluence;
			Vector3 p2 = p3 - mWaypoints[i + 1].transform.forward * mWaypoints[i + 1].mBackwardInfluence;
			for (int s = 0; s < POINTS_PER_LEG; ++s)
			{
				float t = (float)s / POINTS_PER_LEG, u = 1f - t;
				pts.Add(u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3);
				map.Add(i);
			}
		}
		if (mWaypoints.Length > 0)
		{
			pts.Add(mWaypoints[mWaypoints.Length - 1].transform.position);
			map.Add(mWaypoints.Length - 1);
		}
		points = pts.ToArray();
		splineMap = map.ToArray();
	}
}
