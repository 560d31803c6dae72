using UnityEngine;

public class TestActionSceneManager : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
		// Starts the assigned action once when the scene starts (as a coroutine on the action); it does nothing if none is set.
		if (ac != null)
		{
			ac.StartCoroutine(ac.startAction());
		}
	}

	[SerializeField] private ActionController ac;
}
