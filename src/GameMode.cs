/// <summary>
/// The kind of battle being played. Values above None are PvE and values below None are PvP
/// (BattleInitData.isPvE/isPvP compare against None).
/// </summary>
public enum GameMode
{
	Tournament = -2,
	Arena = -1,
	None = 0,
	Story = 1,
	ChallangeEvent = 2,
	DraftDungeon = 3
}
