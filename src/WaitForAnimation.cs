using UnityEngine;

/// <summary>
/// Put on an object whose animation the battle must wait for (a boss entrance, a wave banner):
/// while any such component is enabled, waiting is true and the battle holds its next step.
/// </summary>
public class WaitForAnimation : MonoBehaviour
{
	private static int s_Count;

	public static bool waiting
	{
		get { return s_Count > 0; }
	}

	private void OnEnable()
	{
		++s_Count;
	}

	private void OnDisable()
	{
		--s_Count;
	}
}
