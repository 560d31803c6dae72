/*
 * Moves the object forward at a speed picked by the Speed enum and keeps it within the tether
 * distance of its origin by wrapping back or turning around, drawing the tether as a gizmo.
 */
using UnityEngine;

public class MovementTester : MonoBehaviour {

	public enum Movement
	{
		Endless,
		Loop,
		TurnAround,
	}

	public enum Speed
	{
		Hero,
		Enemy,
		Boss,
	}

	public Speed testSpeed;
	Vector3 originPosition;

	float speed = 0f;
	/// <summary>
	/// Indexed by Speed's integer value: Hero 18, Enemy 7, Boss 4.5 units per second.
	/// </summary>
	static readonly float[] SPEEDS = new float[]{18f, 7f, 4.5f};
	public float tetherDistance = 50f;

	public Movement movementType = Movement.TurnAround;

	// Use this for initialization
	void Start () {
		originPosition = transform.position;
		int speedIndex = (int) testSpeed;
		if (speedIndex >= SPEEDS.Length || speedIndex < 0)
		{
			Debug.LogError("If you see this sam have done something dumb tell him and he will fix it");
		}
		else
		{
			speed = SPEEDS[speedIndex];
		}
	}

	// Update is called once per frame
	void Update () {
		transform.position += transform.forward.normalized * speed * Time.deltaTime;
		float distance = Vector3.Distance(transform.position, originPosition);

		if (movementType == Movement.Loop && distance > tetherDistance)
		{
			// Loop moves back to origin plus the overshoot, e.g. tether 50 and distance 52 puts
			// the object 2 units ahead of origin.
			transform.position = originPosition + transform.forward * (distance - tetherDistance);
		}
		else if (movementType == Movement.TurnAround && distance > tetherDistance)
		{
			// TurnAround moves the origin to the tether end, flips the heading, and carries the
			// overshoot along the new heading.
			originPosition = originPosition + transform.forward.normalized * tetherDistance;
			transform.forward = -transform.forward;
			transform.position = originPosition + transform.forward.normalized * (distance - tetherDistance);
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawLine(originPosition, originPosition + transform.forward.normalized * tetherDistance);
	}
}
