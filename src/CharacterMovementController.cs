/*
 * SetupController builds the rail and its boss segment, creates the controller object and places
 * it at the start of the first segment. StartMovement arms a walk; Update then advances a timer,
 * places the controller along the current segment, and at the end stops and moves on to the next
 * segment. Members are children keyed by position index, and each takes the formation slot of its
 * rank among the current keys, so gaps close up. IsFinishedRail turns true once the segment index
 * passes the last segment, and StartMovement does nothing after that.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core;

/// <summary>
/// Moves a group (the heroes, or one wave of opponents) along its rail, one segment per movement,
/// keeping the members in their formation around it. The members are children of the
/// controller, placed by formation in the order of their position indices.
/// </summary>
public class CharacterMovementController : MonoBehaviour
{
	/// <summary>Walking speed along the rail, in units per second.</summary>
	public float m_Speed = 5.0f;

	private Rail m_Rail;
	private Formation2 m_Formation;
	private AnimationCurve m_MotionCurve;
	/// <summary>
	/// Sorted so that a key's rank in iteration is its placement slot.
	/// </summary>
	private readonly SortedDictionary<int, Transform> m_Members = new SortedDictionary<int, Transform>();
	private int m_SegmentIndex;
	private bool m_Moving;
	private float m_Timer;
	private float m_Walk;

	public static CharacterMovementController SetupController(Rail rail, Formation2 formation, AnimationCurve motionCurve)
	{
		rail.BuildRail();
		rail.BuildBossSegment();
		CharacterMovementController controller = new GameObject(rail.name + "_Controller").AddComponent<CharacterMovementController>();
		controller.m_Rail = rail;
		controller.m_Formation = formation;
		controller.m_MotionCurve = motionCurve;
		controller.PlaceAt(controller.CalculateSegmentStartOrientation());
		return controller;
	}

	public void AddMember(Transform member, int positionIndex)
	{
		// An existing entry at the same index is replaced; the earlier transform is not unparented
		// here.
		m_Members[positionIndex] = member;
		// The member keeps its world pose until SnapMembersToPositions moves it into its slot.
		member.SetParent(transform, true);
	}

	public void RemoveMemberAtPosition(int positionIndex)
	{
		Transform member;
		if (m_Members.TryGetValue(positionIndex, out member))
		{
			m_Members.Remove(positionIndex);
			// The member is only unparented if it is still under this controller.
			if (member != null && member.parent == transform)
			{
				member.SetParent(null, true);
			}
		}
	}

	public int GetMemberCount()
	{
		return m_Members.Count;
	}

	public void SetFormation(Formation2 formation)
	{
		m_Formation = formation;
	}

	/// <summary>World position of the formation place that the member at positionIndex takes.</summary>
	public Vector3 GetWorldPositionForIndex(int positionIndex)
	{
		return transform.TransformPoint(Placement(PlacementIndex(positionIndex)).mPosition);
	}

	public void SnapMembersToPositions()
	{
		foreach (KeyValuePair<int, Transform> member in m_Members)
		{
			if (member.Value == null)
			{
				continue;
			}
			LocalTransform placement = Placement(PlacementIndex(member.Key));
			member.Value.localPosition = placement.mPosition;
			member.Value.localRotation = placement.mRotation;
		}
	}

	public void IncrementSegmentIndex()
	{
		++m_SegmentIndex;
		// This jumps to the start of the next segment without walking.
		PlaceAt(CalculateSegmentStartOrientation());
	}

	/// <summary>Walks the current segment after delay seconds; the next movement takes the next segment.</summary>
	public void StartMovement(float delay)
	{
		if (IsFinishedRail())
		{
			return;
		}
		m_Moving = true;
		// A negative timer counts down the delay; Update clamps t to 0 until then. For example,
		// delay 0.5, a 10-unit segment and speed 5 give a 2 s walk that ends 2.5 s after the call.
		m_Timer = -delay;
		m_Walk = SegmentLength() / m_Speed;
	}

	public float GetMovementDuration()
	{
		// Min(0, timer) is minus the delay still left, so the example above reports 2.5 s at the
		// start. When not moving, this is the walk time of the current segment.
		return IsFinishedRail() ? 0f : (m_Moving ? m_Walk - Mathf.Min(0f, m_Timer) : SegmentLength() / m_Speed);
	}

	public float GetMovementDurationRemaining()
	{
		// A pending delay is counted, since a negative timer adds to the walk time.
		return m_Moving ? Mathf.Max(0f, m_Walk - m_Timer) : 0f;
	}

	public bool IsMoving()
	{
		return m_Moving;
	}

	public bool IsFinishedRail()
	{
		return m_SegmentIndex >= m_Rail.GetSegmentCount();
	}

	public SimpleTransform CalculateSegmentStartOrientation()
	{
		return OrientationAt(0f);
	}

	public SimpleTransform CalculateSegmentEndOrientation()
	{
		return OrientationAt(1f);
	}

	private void Update()
	{
		if (!m_Moving)
		{
			return;
		}
		m_Timer += Time.deltaTime;
		// A zero-length segment finishes in one frame.
		float t = m_Walk > Util.EPSILON ? Mathf.Clamp01(m_Timer / m_Walk) : 1f;
		PlaceAt(OrientationAt(m_MotionCurve != null ? m_MotionCurve.Evaluate(t) : t));
		if (t >= 1f)
		{
			m_Moving = false;
			++m_SegmentIndex;
		}
	}

	private void PlaceAt(SimpleTransform orientation)
	{
		transform.position = orientation.GetPosition();
		transform.rotation = orientation.GetRotation();
	}

	private int PlacementIndex(int positionIndex)
	{
		// With keys {0, 2, 5}, the member at 5 takes slot 2. An index with no member uses itself.
		// The result is clamped, so any extra members share the last slot.
		int rank = m_Members.ContainsKey(positionIndex) ? m_Members.Keys.ToList().IndexOf(positionIndex) : positionIndex;
		return Mathf.Clamp(rank, 0, Mathf.Max(0, m_Formation.GetPlacementCount() - 1));
	}

	private LocalTransform Placement(int index)
	{
		// An empty formation yields a new LocalTransform.
		return index < m_Formation.GetPlacementCount() ? m_Formation.GetPlacement(index) : new LocalTransform();
	}

	private Vector3[] SegmentPoints()
	{
		// Past the end, the last segment is used, so start and end orientations stay defined; with
		// no segments there are no points.
		int index = Mathf.Min(m_SegmentIndex, m_Rail.GetSegmentCount() - 1);
		Segment segment = index >= 0 ? m_Rail.GetActiveSegment(index) : null;
		return segment != null ? segment.points : new Vector3[0];
	}

	private float SegmentLength()
	{
		Vector3[] points = SegmentPoints();
		float length = 0f;
		for (int i = 1; i < points.Length; ++i)
		{
			length += Vector3.Distance(points[i - 1], points[i]);
		}
		return length;
	}

	/// <summary>Position at fraction t of the current segment's length, facing along the rail (flat).</summary>
	private SimpleTransform OrientationAt(float t)
	{
		Vector3[] points = SegmentPoints();
		if (points.Length == 0)
		{
			return new SimpleTransform(transform.position, transform.rotation);
		}
		// The loop subtracts leg lengths until the distance falls within a leg, and the last leg
		// takes any leftover. For points (0,0,0), (3,0,0), (3,0,4) with t 0.5, 3.5 of 7 units
		// lands 0.5 into the second leg, at (3,0,0.5).
		float remaining = Mathf.Clamp01(t) * SegmentLength();
		int i = 1;
		for (; i < points.Length; ++i)
		{
			float leg = Vector3.Distance(points[i - 1], points[i]);
			if (remaining <= leg || i == points.Length - 1)
			{
				break;
			}
			remaining -= leg;
		}
		// A single point has no leg, so the controller stands on it and keeps its rotation.
		if (points.Length == 1)
		{
			return new SimpleTransform(points[0], transform.rotation);
		}
		Vector3 from = points[i - 1], to = points[i];
		Vector3 direction = to - from;
		Vector3 position = direction.magnitude > Util.EPSILON ? from + direction.normalized * Mathf.Min(remaining, direction.magnitude) : to;
		// The direction is flattened so the group stays upright on slopes. A purely vertical leg
		// leaves the rotation unchanged.
		direction.y = 0f;
		Quaternion rotation = direction.magnitude > Util.EPSILON ? Quaternion.LookRotation(direction.normalized, Vector3.up) : transform.rotation;
		return new SimpleTransform(position, rotation);
	}
}
