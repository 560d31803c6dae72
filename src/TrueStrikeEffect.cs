/*
 * Adds no behavior beyond the base Effect class.
 */
using UnityEngine;

public class TrueStrikeEffect : Effect
{
	public TrueStrikeEffect() : base()
	{
	}
}
