// Stand-in for the game's server: the one player's record it keeps in memory.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>What the server knows of its one player; commands read it and write it back, nothing more.</summary>
	public class PlayerRecord
	{
		public int userID;
		public string pass;
		public string username;
		public long exp;
		public long creationTimestamp;
		public int avatarClassID;
		public int strongestHeroClassID;
		public Dictionary<int, long> currency = new Dictionary<int, long> { { (int)LocalUser.CurrencyEnum.crowns, 0 }, { (int)LocalUser.CurrencyEnum.coins, 0 } };
		public Dictionary<int, int> items = new Dictionary<int, int>();
		public Dictionary<int, int> keys = new Dictionary<int, int>();
		public Dictionary<int, JObject> units = new Dictionary<int, JObject>();
		public Dictionary<int, JObject> pets = new Dictionary<int, JObject>();
		public Dictionary<int, long> resetTimers = new Dictionary<int, long>();
		public List<JObject> mail = new List<JObject>();
		/// <summary>The event schedule (GSSchedule rows by id) that the login answer carries.</summary>
		public JObject schedule = new JObject();
		public List<JObject> mailsEx = new List<JObject>();
		/// <summary>Friendship between hero classes, { classID1, classID2, exp } rows, grown by battle.battleOver.</summary>
		public List<JObject> friends = new List<JObject>();
		/// <summary>The shop's daily heroes (a DailyShopHero's fields), null when the server offers none.</summary>
		public JObject dailyShopHero;
		/// <summary>Seconds between the client's guild chat and activity log polls.</summary>
		public int guildChatUpdateTime = 10, guildActivityLogUpdateTime = 60;
		/// <summary>The player's guild (its GuildInfo fields), null when in none; its members and its chat, each message a JSON string.</summary>
		public JObject guild;
		public JArray guildMembers = new JArray();
		public List<string> guildChat = new List<string>();
		/// <summary>The other guilds the server holds (their GuildInfo fields): listed by browsing, joined when open.</summary>
		public JArray otherGuilds = new JArray();
		/// <summary>The player's PvP tournament of the week (a Brawl's fields), null when the server has none to send.</summary>
		public JObject brawl;
		/// <summary>The player's draft dungeon state (a DungeonInfo) that the dungeon commands answer with.</summary>
		public JObject dungeonInfo;
		/// <summary>The player's side quests (UserSideQuest rows).</summary>
		public List<JObject> sideQuests = new List<JObject>();
		/// <summary>The prizes pulled from the gacha boxes: per gacha list row's id, a GachaItem ({ quantity }).</summary>
		public JObject gachaItems = new JObject();
		/// <summary>The player's points on each leaderboard event (by the event's id); points put the player, and the player's guild, on that board.</summary>
		public Dictionary<string, int> eventPoints = new Dictionary<string, int>();
		/// <summary>What the server decided for the next run of a command (by cmd), e.g. the units a summon gives: merged into that answer (user.login's too), then dropped; a refusal (success false) is the whole answer and changes nothing.</summary>
		public Dictionary<string, JObject> pending = new Dictionary<string, JObject>();
	}
}
