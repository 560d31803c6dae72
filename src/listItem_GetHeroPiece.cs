/*
 * A component with empty Start and Update methods and no state.
 */
using UnityEngine;
public class listItem_GetHeroPiece : MonoBehaviour 
{
	void Start ()
	{
	}
	
	void Update ()
	{
	}
}
