/*
 * Copies a battle character's team (0 for the hero team, 1 otherwise), team index and boss flag,
 * and keeps a reference to the character.
 */
using UnityEngine;

public class TurnOrderData
{
	public int teamID;
	public int teamIndex;
	public bool isBoss;

	public BattleCharacter battleCharacter;

	public TurnOrderData( BattleCharacter battleCharacter )
	{
		this.teamID = battleCharacter.isHeroTeam? 0 : 1;
		this.teamIndex = battleCharacter.teamIndex;
		this.isBoss = battleCharacter.character.isBoss;
		this.battleCharacter = battleCharacter;
	}
}
