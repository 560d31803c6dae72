/*
 * Holds the icon, title and duration views of one help entry. Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusEffectsHelpItem : MonoBehaviour 
{
	public SpriteSwapper	icon;
	public Text 			title;
	public Text 			duration;

	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}
}
