/*
 * Slides an object along local X with DOTween and, once loopTime has passed, snaps it back and
 * repeats the move.
 */
using UnityEngine;
using DG.Tweening;

public class WipeEffect : MonoBehaviour
{
	public WipeEffect()
	{
	}

	private void Start()
	{
		origPos = transform.localPosition;
		transform.DOLocalMoveX(endPos, duration);
	}

	private void Update()
	{
		timePassed += Time.deltaTime;
		if (timePassed >= loopTime)
		{
			// Restarting at -duration makes later cycles loopTime+duration long. For example,
			// duration 1 and loopTime 2 give 3 s.
			timePassed = -duration;
			transform.localPosition = origPos;
			transform.DOLocalMoveX(endPos, duration);
		}
	}


	public float duration;
	public float endPos;
	public float loopTime;

	private Vector3 origPos;
	private float timePassed;
}
