using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The rank legend of the guild members screen: one text per rank, highest rank first.
/// </summary>
public class GuildRankInfo : MonoBehaviour
{
	public Text[] rankNames;

	public void Initialize()
	{
		for (int i = 0; rankNames != null && i < rankNames.Length; i++)
		{
			if (rankNames[i] != null)
				rankNames[i].text = menu_Guild.GetRankStringForRank(Guild.GetIntToRank((int)GuildRank.GuildLeader - i));
		}
	}
}
