using System.Collections.Generic;

/// <summary>
/// The extra rewards a battle reply grants on top of the normal ones (an event bonus): amounts by
/// currency type and by item ID.
/// </summary>
public class BonusRewards
{
	public Dictionary<int, int> m_Currencies;
	public Dictionary<int, int> m_Items;
}
