using System.Collections.Generic;
using ServerObjects;

/// <summary>
/// A guild as the client holds it: the server's GuildInfo and the member records built from it.
/// </summary>
public class Guild
{
	public GuildInfo guildInfo;
	public List<GuildMember> Members;

	/// <summary>The guild's titan: the character of the titan class last set; none for 0.</summary>
	public GSCharacter Titan { get; private set; }

	public void RefreshTitanData(int titanID)
	{
		Titan = titanID > 0 ? GSCharacter.ByClassID(titanID) : null;
	}

	/// <summary>
	/// The titan follows the info; members are rebuilt only when it carries a member list.
	/// </summary>
	public void PopulateFromGuildInfo(GuildInfo info)
	{
		guildInfo = info;
		RefreshTitanData(info != null ? info.guildTitanID : 0);
		if (info != null && info.guildMembers != null)
			SetMembers(info.guildMembers);
	}

	public void SetMembers(IEnumerable<GuildMemberEntry> entries)
	{
		Members = new List<GuildMember>();
		foreach (GuildMemberEntry entry in entries)
		{
			GuildMember member = new GuildMember();
			member.Populate(entry);
			Members.Add(member);
		}
	}

	public GuildMember GetGuildMemberByID(int playerID)
	{
		return Members == null ? null : Members.Find(m => m.PlayerID == playerID);
	}

	/// <summary>Drops the player from the members and from the info's member entries.</summary>
	public void RemoveGuildMemberByID(int playerID)
	{
		if (Members != null)
			Members.RemoveAll(m => m.PlayerID == playerID);
		if (guildInfo != null && guildInfo.guildMembers != null)
			guildInfo.guildMembers.RemoveAll(e => e.userID == playerID);
	}

	public static GuildRank GetIntToRank(int rank)
	{
		if (rank < (int)GuildRank.Goblin) return GuildRank.Goblin;
		if (rank > (int)GuildRank.GuildLeader) return GuildRank.GuildLeader;
		return (GuildRank)rank;
	}

	public static GuildRank GetNextHigherRank(GuildRank rank)
	{
		return GetIntToRank((int)rank + 1);
	}

	public static GuildRank GetNextLowerRank(GuildRank rank)
	{
		return GetIntToRank((int)rank - 1);
	}

	public static string GetRankNameForRank(int rank)
	{
		return menu_Guild.GetRankStringForRank(GetIntToRank(rank));
	}
}
