/*
 * Moves a point along a chain of segments, each a sampled `points` polyline built from waypoints,
 * and gives a facing for any sampled point. CalculatePosition advances a position by a signed
 * distance and updates the caller's segment and point indices. CalculateRotation turns the nearest
 * distinct neighbouring point into a level look rotation. A boss segment can take the place of the
 * last segment index, and every per-index lookup goes through GetActiveSegment so that swap
 * applies everywhere. Organize renames the segment and waypoint GameObjects and moves them under
 * this rail's transform.
 */
using UnityEngine;
using System;
using Core;

[Serializable]
public class Rail : MonoBehaviour
{
	/// <summary>
	/// When true and mBossSegment is set, GetActiveSegment hands out the boss segment for the last
	/// index reported by GetSegmentCount.
	/// </summary>
	public bool mBossRail = false;
	
	public int mDefaultFormation = 0;

	[SerializeField]
	private Segment mBossSegment = null;

	[SerializeField]
	private Segment[] mSegments = new Segment[0];

	public Segment[] GetSegments() { return mSegments; }
	public void SetSegments(Segment[] segments) { mSegments = segments;}

	public Segment GetBossSegment() { return mBossSegment; }
	public void SetBossSegment(Segment bossSegment) { mBossSegment = bossSegment; }

	/// <summary>
	/// A boss rail with no regular segments but a boss segment reports 1, so index 0 reaches the
	/// boss segment. Otherwise the count is mSegments.Length, so the boss segment takes the place
	/// of the last regular segment rather than being appended.
	/// </summary>
	public int GetSegmentCount()
	{
		if(mBossRail && mSegments.Length < 1 && mBossSegment != null){
			return 1;
		}
		return mSegments.Length;
	}

	/// <summary>
	/// Example: three segments on a boss rail give count 3, so index 2 returns mBossSegment and
	/// indices 0 and 1 return mSegments. Any index outside the array logs an error and returns
	/// null.
	/// </summary>
	public Segment GetActiveSegment(int segmentIndex)
	{
		if (mBossRail && mBossSegment != null && segmentIndex == GetSegmentCount() - 1) {
			return mBossSegment;
		}
		else if (0 <= segmentIndex && segmentIndex < mSegments.Length){
			return mSegments[segmentIndex];
		}
		Debug.LogError("Rail.GetSegment: Segment index " + segmentIndex + " is out of range.", this);
		return null;
	}

	public void BuildSegment(int segmentIndex)
	{
		GetActiveSegment(segmentIndex).Build();
	}

	public void BuildBossSegment(){
		if(mBossSegment != null){
			mBossSegment.Build();
		}
	}

	/// <summary>
	/// Loops over mSegments indices through BuildSegment, so on a boss rail the last index builds
	/// the boss segment instead of mSegments[last].
	/// </summary>
	public void BuildRail()
	{
		for (int i = 0; i < mSegments.Length; i++) {
			BuildSegment(i);
		}
	}

	/// <summary>
	/// Walks the segment's sampled points by the signed distance `movement`. positionIndex is the
	/// next point ahead of the current position. Positive movement walks forward, negative walks
	/// back, and zero snaps to the indexed point. Only the position of targetTransform is written.
	/// </summary>
	public void CalculatePosition(ref LocalTransform targetTransform, ref int segmentIndex, ref int positionIndex, float movement)
	{
		Vector3 worldPosition = targetTransform.mPosition;
		// This branch never changes segmentIndex. It stops either part-way to a point, with
		// positionIndex on that point, or with positionIndex equal to points.Length.
		if (movement > Util.EPSILON) // right
		{
			while (positionIndex < GetActiveSegment(segmentIndex).points.Length)
			{
				Vector3 distance = GetActiveSegment(segmentIndex).points[positionIndex] - worldPosition;
				worldPosition = GetActiveSegment(segmentIndex).points[positionIndex];
				movement -= distance.magnitude;
				// Overshoot: the step went past the remaining distance, so the position is pulled
				// back along the step. Example: position x=0, points at x=1 and x=3, movement 1.5.
				// After the first point, movement is 0.5 and the index is 2. After the second
				// point, movement is -1.5, so the result is 3 - 1.5 = x=1.5.
				if (movement < -Util.EPSILON)
				{
					worldPosition += distance.normalized * movement;
					movement -= distance.normalized.magnitude * movement;
					break;
				}
				else
				{
					++positionIndex;
				}
			}
		}
		else if (movement < -Util.EPSILON) // left
		{
			// The point behind the position is positionIndex-1. ValidateIndices carries a -1 into
			// the previous segment's last point, except on the first segment.
			--positionIndex;
			ValidateIndices(ref segmentIndex, ref positionIndex);
			while (positionIndex >= 0)
			{
				Vector3 distance = worldPosition - GetActiveSegment(segmentIndex).points[positionIndex];
				worldPosition = GetActiveSegment(segmentIndex).points[positionIndex];
				// Movement is negative here, so the covered distance is added. Once it turns
				// positive the walk went too far, and offsetting along `distance` moves back
				// toward the point just left.
				movement -= -distance.magnitude;
				if (movement > 0)
				{
					worldPosition += distance.normalized * movement;
					movement -= distance.normalized.magnitude * movement;
					break;
				}
				else
				{
					--positionIndex;
					ValidateIndices(ref segmentIndex, ref positionIndex);
				}
			}
			// The walk ran off the start of the first segment with distance left over. The rest is
			// extrapolated along the facing at point 0. Because movement is negative, the position
			// lands behind the rail start.
			if (positionIndex < 0 && movement < 0)
			{
				// used to be targetController, but we don't want to share the boss controller's orientation, we need it for orientationController
				LocalTransform	orientationController = new LocalTransform(worldPosition, targetTransform.mRotation);
				CalculateRotation(ref orientationController, segmentIndex, 0);
				worldPosition += orientationController.mForward * movement;
				movement -= orientationController.mForward.magnitude * movement;
			}
		}
		else
		{
			ValidateIndices(ref segmentIndex, ref positionIndex);
			if (positionIndex < GetActiveSegment(segmentIndex).points.Length)
			{
				worldPosition = GetActiveSegment(segmentIndex).points[positionIndex];
			}
		}
		targetTransform.mPosition = worldPosition;
	}

	/// <summary>
	/// Searches backward from positionIndex-1, clamped to the last point, for a point at least 0.01
	/// from the current position. If none is found it searches forward from positionIndex+1. With
	/// no distinct neighbour it uses the forward of the waypoint that splineMap links to
	/// positionIndex. The found direction has y zeroed so the rotation stays level.
	/// </summary>
	public void CalculateRotation(ref LocalTransform targetTransform, int segmentIndex, int positionIndex)
	{
		Vector3 direction = Vector3.zero;
		int prev = Mathf.Min(positionIndex - 1, GetActiveSegment(segmentIndex).points.Length - 1);
		for (; direction.magnitude < 0.01f && prev >= 0; --prev)
		{
			direction = targetTransform.mPosition - GetActiveSegment(segmentIndex).points[prev];
		}
		int next = positionIndex + 1;
		for (; direction.magnitude < 0.01f && next < GetActiveSegment(segmentIndex).points.Length; ++next)
		{
			direction = GetActiveSegment(segmentIndex).points[next] - targetTransform.mPosition;
		}

		if (direction.magnitude < 0.01f)
		{
			Segment segment = GetActiveSegment(segmentIndex);
			if (segment == null)
			{
				Debug.LogError(Str.Build(name, ".Rail.CalculateRotation: Null segment at index ", segmentIndex.ToString(), "."), null);
				return;
			}
			int wpi = segment.splineMap[positionIndex];
			Waypoint waypoint = segment.mWaypoints[wpi];
			if (waypoint == null)
			{
				Debug.LogError(Str.Build(name, ".Rail.CalculateRotation: Null waypoint on segment \"", segment.name, "\" at index "
					, wpi.ToString(), "."), null);
				return;
			}
			targetTransform.mRotation = Quaternion.LookRotation(waypoint.transform.forward, Vector3.up);
		}
		else
		{
			direction.y = 0.0f;
			targetTransform.mRotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
		}
	}

	/// <summary>
	/// Matches waypoints by GameObject instance ID and skips null slots. On a miss it returns false
	/// with both outputs at -1.
	/// </summary>
	public bool FindWaypoint(Waypoint waypoint, out int segmentIndex, out int waypointIndex)
	{
		segmentIndex = -1;
		waypointIndex = -1;
		for (int segments = 0; segments < mSegments.Length; ++segments)
		{
			for (int waypoints = 0; waypoints < GetActiveSegment(segments).mWaypoints.Length; ++waypoints)
			{
				if (GetActiveSegment(segments).mWaypoints[waypoints] == null)
					continue;
				if (GetActiveSegment(segments).mWaypoints[waypoints].gameObject.GetInstanceID() == waypoint.gameObject.GetInstanceID())
				{
					segmentIndex = segments;
					waypointIndex = waypoints;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Names each segment "&lt;rail&gt;.Sg&lt;n&gt;", adding "_Boss" when it is the boss segment.
	/// Each waypoint then gets "&lt;segment name&gt;.Wp&lt;n&gt;". Segments are reparented under
	/// the rail and waypoints under their segment, with SetAsLastSibling keeping the hierarchy in
	/// array order.
	/// </summary>
	public void Organize()
	{
		for (int sg = 0; sg < mSegments.Length; ++sg)
		{
			GetActiveSegment(sg).gameObject.name = gameObject.name + ".Sg" + sg;
			if(GetActiveSegment(sg) == mBossSegment){
				GetActiveSegment(sg).gameObject.name += "_Boss";
			}
			GetActiveSegment(sg).transform.SetParent(transform);
			GetActiveSegment(sg).transform.SetAsLastSibling();
			for (int wp = 0; wp < GetActiveSegment(sg).mWaypoints.Length; ++wp)
			{
				if (GetActiveSegment(sg).mWaypoints[wp] == null)
				{
					continue;
				}
				GetActiveSegment(sg).mWaypoints[wp].gameObject.name = GetActiveSegment(sg).gameObject.name + ".Wp" + wp;
				GetActiveSegment(sg).mWaypoints[wp].transform.SetParent(GetActiveSegment(sg).transform);
				GetActiveSegment(sg).mWaypoints[wp].transform.SetAsLastSibling();
			}
		}
	}

	/// <summary>
	/// Clamps segmentIndex into range, then moves at most one step across a segment boundary.
	/// Example: segment 1 with splineIndex -1 becomes segment 0 with splineIndex = len0 - 1. On the
	/// first and last segments the out-of-range index is left for the caller's loop bounds to
	/// catch.
	/// </summary>
	private void ValidateIndices(ref int segmentIndex, ref int splineIndex)
	{
		if (segmentIndex < 0)
		{
			splineIndex = 0;
			segmentIndex = 0;
		}

		if (segmentIndex >= mSegments.Length)
		{
			segmentIndex = mSegments.Length - 1;
			splineIndex = GetActiveSegment(segmentIndex).points.Length - 1;
		}

		if (splineIndex < 0 && segmentIndex > 0)
		{
			--segmentIndex;
			splineIndex += GetActiveSegment(segmentIndex).points.Length;
		}

		if (splineIndex >= GetActiveSegment(segmentIndex).points.Length && segmentIndex < (mSegments.Length - 1))
		{
			splineIndex -= GetActiveSegment(segmentIndex).points.Length;
			++segmentIndex;
		}
	}
}
