/*
 * Collects every field any reply might carry in one flat class, grouped roughly by area: call
 * status and server time, currencies, items and units, pets, stamina, daily rewards and timers,
 * PvP, brawls and tournaments, events and rankings, guilds, quests, news and mail, dungeons,
 * gacha, account conflicts and profile data. Small payloads that have no class of their own are
 * nested at the end.
 */
using System.Collections.Generic;

namespace ServerObjects
{
	/// <summary>
	/// One server reply, as ServerManager parses it (nulls ignored, so absent fields keep these defaults).
	/// Stamina fields default to -1, which the handler reads as "not sent".
	/// </summary>
	public class ServerObj_Response
	{
		/// <summary>
		/// These are the outcome fields; errorCode can hold the ServerError codes.
		/// </summary>
		public bool success;
		public string rawJson;
		public string error;
		public int errorCode;
		public bool loggedOut;
		public long DBTime;

		/// <summary>
		/// cur and currency are separate maps from an int key to a long amount, while curAdded
		/// lists gains as currencyType and amount pairs.
		/// </summary>
		public Dictionary<int, long> cur;
		public Dictionary<int, long> currency;
		public currAddedObj[] curAdded;
		public itemsAddedObj[] itemsAdded;
		public itemsRemovedObj[] removedItems;
		public int[] keysAdded;
		public UnitKeyAdded[] unitKeysAdded;
		public Dictionary<int, Unit> unitsAdded;
		public int[] unitsRemoved;
		public Dictionary<int, Unit> unitData;
		public Dictionary<string, GSSchedule> schedule;
		public Unit[] unitExp;
		public int[] userExpAdded;
		public Dictionary<int, float> xpMultipliersApplied;
		public int unitID;
		public int battleID;
		public string battleOverKey;
		public BonusRewards bonusRewards;
		public Dictionary<string, invasion> invasion;
		public Dictionary<int, int> stealTokenCounts;
		public bool stealTokenResult;

		public Pet[] petAdded;
		public int[] petsRemoved;
		public Pet petUpgraded;
		public Pet petEquipped;
		public PetUnequippedObj[] petsUnequipped;

		/// <summary>
		/// A real stamina can be 0, which is why -1 marks an unsent value; test for a negative
		/// value, not for zero.
		/// </summary>
		public float stamina = -1;
		public long staminaTimestamp = -1;
		public float quickLootStamina = -1;
		public long quickLootStaminaTimestamp = -1;

		public DailyHeroPiece dailyHeroPieces;
		public DailyHeroPieceNew[] dailyHeroPiecesNew;
		public DailyShopHero dailyShopHero;
		public string dailyRewardJson;
		public int remainingSecsUntilNextDay;
		public int totalDays;
		public int totalLimitSecs;
		public ResetTimerManager.ResetTime[] resetTimers;

		public int numTrophies;
		public int pvpDayKills;
		public long pvpChestResetTS;
		public int pvpID;
		public int pvpTier;
		public int refreshCount;
		public pvpOppData[] oppData;
		public DB.PvpDB.BattleLog[] PVPLogs;
		public Brawl brawl;
		/// <summary>
		/// brawl and endedBrawl are separate fields, so one reply can carry both.
		/// </summary>
		public Brawl endedBrawl;
		public Dictionary<int, string> weekHeroRewardIDs;
		public BrawlSeason season;
		public int week;
		public TournamentEventState tournamentEvent;

		public EventProgress eventProgress;
		public ProgressionEventProgress progressionEventProgress;
		public Dictionary<string, ProgressionEventProgress> allProgressionEventProgress;
		public Dictionary<string, GSSchedule> personalEventSchedule;
		public LeaderboardUser userRanking;
		public LeaderboardGuild guildRanking;
		public List<LeaderboardUser> users;

		public string[] msgs;
		public GuildActivityLog[] guildActivityLog;
		public JoinRequest[] joinRequests;
		public GuildUnopenedChest[] unopenedChests;
		public List<GuildGift> gGifts;
		public GuildInfo guildInfo;
		public GuildInfo[] guildList;
		public GuildMemberEntry[] guildMembers;
		public int guildID;
		public int joinedGuildID;
		public bool leadershipTransferAvailable;

		public ActiveQuest[] activeQuests;
		/// <summary>
		/// SideQuestManager copies userSideQuests only when the reply succeeds and the array is not
		/// null.
		/// </summary>
		public UserSideQuest[] userSideQuests;
		public News[] news;
		public Mail[] mail;
		public MailEx[] mails;
		public DungeonInfo dungeonInfo;
		public GachaState gacha;
		public Dictionary<string, GachaItem> gachaItems;
		public List<int> positions;
		public int num_completed;
		public bool event_reset;

		public AccountConflictObj accountConflicts;
		public bool conflict;
		public int conflictType;
		public ExistingUser existingUser;

		/// <summary>
		/// PlayerProfile.IsFound is false when username is null or empty, and its constructor keeps
		/// pets as the shared pet list, with null becoming an empty one.
		/// </summary>
		public string username;
		public List<Pet> pets;

		/// <summary>
		/// Each nested class is the type of one field above: unitKeysAdded, gacha, gachaItems and
		/// existingUser.
		/// </summary>
		public class UnitKeyAdded
		{
			public int unitID;
			public int keyID;
			public int quantity;
		}

		public class GachaState
		{
			public string gachaItemListID;
			public int gachaItemsLeft;
		}

		public class GachaItem
		{
			public int quantity;
		}

		public class ExistingUser
		{
			public int id;
			public string username;
			public int level;
		}
	}
}
