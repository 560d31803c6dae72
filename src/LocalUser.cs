/*
 * Holds one player's account state: currencies, items, units, keys, stamina records, PvP data,
 * quests, event progress, guild membership, guild gifts and class friendship experience. The
 * constructor stores the collections it is given. It also drops quests unknown to QuestDB, sorts
 * the rest by progress, fills in missing default keys and builds the guild from guild info. Later
 * calls replace or merge event progress, guild gifts and friendship experience. Lookups such as
 * GetFriendExp and GetItemCategoryCount combine stored counts with static data from the DB tables.
 * UserHasResources checks a currency entry or asks the StaminaManager or QuickLootStaminaManager
 * singleton, and can open an out-of-resources menu when the check fails.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

//loosely represents the player

public class LocalUser
{
    /// <summary>
    /// The numeric values double as keys of the currency dictionary; UserHasResources reads crowns
    /// at key 1 and coins at key 2.
    /// </summary>
    public enum CurrencyEnum { none = 0, crowns = 1, coins = 2 }
    /// <summary>
    /// The constructor replaces this with its ustamina argument. UserHasResources only checks that
    /// it holds key 1 before asking a stamina manager for the live amount.
    /// </summary>
    public Dictionary<int, DataUsedStamina> m_stamina = new Dictionary<int, DataUsedStamina>();
    /// <summary>
    /// Maps key ID to count, and HasKey treats a count of zero as not held. After construction it
    /// also holds every default key from NewUserKeyDB.
    /// </summary>
    public Dictionary<int, int> keys;
    public Dictionary<int, Character> units;
    public Dictionary<int, long> currency;
    public Dictionary<int, int> items;
    public Dictionary<int, int> buildingLevels;
    public DailyHeroPiece dailyHeroPieces;
    public DailyHeroPieceNew[] dailyHeroPiecesNew;
    public Dictionary<int, Pet> pets;

    public int[] pvpDefenders;
    public int pvpTrophies;

    /// <summary>
    /// The values are not in declaration order: gold is 1 and coins 2, matching the crowns and
    /// coins entries of CurrencyEnum that UserHasResources reads for them.
    /// </summary>
    public enum UserResoureType
    {
        none = 0,
        coins = 2,
        gold = 1,
        staminaPVE = 4,
        kitsune = 5
    }

    /// <summary>
    /// Maps a class ID to a map of other class ID to friendship experience, and only AddFriendShip
    /// fills it. A pair can be stored under either ordering, and GetFriendExp looks up both.
    /// </summary>
    public Dictionary<int, Dictionary<int, int>> classFriendships;

    public long exp;

    public int ID;
    public int pvpDailyKills;
    public long pvpChestResetTS;
    private string username;
    private ServerObjects.profileStatsObj playerStats;

    public string password;
    public long goldCollectionTime;
    /// <summary>
    /// Holds the entry that UpdateProgressionEventProgress last replaced, one per event ID.
    /// </summary>
    public Dictionary<string, ProgressionEventProgress> previousProgressionEventProgress = new Dictionary<string, ProgressionEventProgress>();
    public Dictionary<string, ProgressionEventProgress> progressionEventProgress = new Dictionary<string, ProgressionEventProgress>();
    Dictionary<string, ChallengeEventProgress> challengeEventProgress = new Dictionary<string, ChallengeEventProgress>();
    Dictionary<string, StoreEventProgress> storeEventProgress = new Dictionary<string, StoreEventProgress>();

    public ActiveQuest[] activeQuests;
    public DailyShopHero dailyShopHero;
    int[] ABGroups;

    /// <summary>
    /// Every GetLevel call overwrites this from exp, so a value set by SetLevel lasts only until
    /// the next GetLevel.
    /// </summary>
    int level = 1;
    public long creationTimestamp;

    public int guildId;
    public Guild guild;

    List<ServerObjects.GuildGift> guildGifts = new List<ServerObjects.GuildGift>();
    public float guildChatUpdateTime;
    public float guildActivityLogUpdateTime;

    /// <summary>
    /// The constructor replaces this initializer with its argument, so the field holds whatever
    /// dictionary, or null, the caller passed.
    /// </summary>
    public Dictionary<string, ServerObjects.TieredGachaProgress> m_TieredGachaProgress = new Dictionary<string, ServerObjects.TieredGachaProgress>();

    public LocalUser(int ID, string username, string password, long exp, Dictionary<int, long> currency, Dictionary<int, int> items, Dictionary<int, Character> units,
		Dictionary<int, int> keys,Dictionary<int, DataUsedStamina> ustamina, Dictionary<int, Pet> pets,
        int[] pvpDefenders, int pvpTrophies, int pvpDailyKills, long pvpChestResetTS,
        ActiveQuest[] activeQuests, DailyShopHero dailyShopHero, DailyHeroPiece dailyHeroPieces, DailyHeroPieceNew[] dailyHeroPiecesNew, int[] ABGroups,
        long creationTimestamp, Dictionary<string, ProgressionEventProgress> allProgressionEventProgress,
        ServerObjects.GuildInfo guildInfo, int guildChatUpdate, int guildLogUpdate, ServerObjects.profileStatsObj stats,
        Dictionary<string, ServerObjects.TieredGachaProgress> tieredGachas,
        List<ServerObjects.GuildGift> gGifts)
    {
        this.ID = ID;
        this.username = username;
        this.password = password;
        this.items = items;
        this.units = units;
        this.currency = currency;
        playerStats = stats;
        this.keys = keys;
        this.pvpDefenders = pvpDefenders;
        this.pvpTrophies = pvpTrophies;
        this.exp = exp;
        this.pvpDailyKills = pvpDailyKills;
        this.pvpChestResetTS = pvpChestResetTS;
        this.activeQuests = activeQuests;
        // Quests whose IDs are not in QuestDB are dropped, and the rest are sorted by progress,
        // highest first: progresses 3, 7, 1 come out as 7, 3, 1. A null or empty array is kept as
        // given.
        if (this.activeQuests != null && this.activeQuests.Length > 0)
        {
            var knownQuests = from quest in this.activeQuests
                    where DB.QuestDB.QuestExists(quest.questID)
                    select quest;
            var sortedQuests = knownQuests.ToList();
            sortedQuests.Sort((ActiveQuest x, ActiveQuest y) => y.progress.CompareTo(x.progress));
            this.activeQuests = sortedQuests.ToArray();
        }
        this.dailyShopHero = dailyShopHero;
        this.dailyHeroPieces = dailyHeroPieces;
        this.dailyHeroPiecesNew = dailyHeroPiecesNew;
        this.ABGroups = ABGroups;
        this.creationTimestamp = creationTimestamp;

        // Both the parameter and the field are reassigned, so the default-key loop below writes
        // into the same dictionary that this.keys holds.
        if (keys == null)
        {
            keys = new Dictionary<int, int>();
            this.keys = keys;
        }
        Dictionary<int, int> defaultKeys = DB.NewUserKeyDB.GetDefaultKeys();
        if (defaultKeys != null)
        {
            // Defaults only fill IDs that are absent; an existing count, including zero, is kept.
            foreach (int i in defaultKeys.Keys)
            {
                if (!keys.ContainsKey(i))
                    keys.Add(i, defaultKeys[i]);
            }
        }
        m_stamina = ustamina;
        this.pets = pets;
        buildingLevels = new Dictionary<int, int>();
        classFriendships = new Dictionary<int, Dictionary<int, int>>();

        m_TieredGachaProgress = tieredGachas;

        // Entries are copied into this instance's own dictionary rather than keeping the
        // argument's dictionary.
        if (allProgressionEventProgress != null)
        {
            foreach (KeyValuePair<string, ProgressionEventProgress> kvp in allProgressionEventProgress)
            {
                if (!progressionEventProgress.ContainsKey(kvp.Key))
                {
                    progressionEventProgress.Add(kvp.Key, kvp.Value);
                }
                else
                {
                    Debug.LogError("LocalUser.Constructor: Multiple progression event progress objects with the same ID " + kvp.Key + ".");
                }
            }
        }

        if (gGifts != null)
        {
            // Duplicates are judged by List.Contains and so by the gift type's equality; each one
            // is logged and the first copy is kept.
            foreach (var gift in gGifts)
            {
                if (!guildGifts.Contains(gift))
                    guildGifts.Add(gift);
                else
                    Debug.LogError("LocalUser.Constructor: Multiple guild gifts objects with the same ID " + gift.guildGiftId + ".");
            }
        }

        // Without guild info, guild stays null and guildId keeps its default of 0.
        if (guildInfo != null)
        {
            guild = new Guild();
            guild.PopulateFromGuildInfo(guildInfo);
            guildId = guild.guildInfo.guildID;
        }
        guildChatUpdateTime = guildChatUpdate;
        guildActivityLogUpdateTime = guildLogUpdate;
    }

    public ServerObjects.profileStatsObj Stats
    {
        get
        {
            return playerStats;
        }
    }

    public void RemoveGift(ServerObjects.GuildGift gift)
    {
        guildGifts.Remove(gift);
    }

    /// <summary>
    /// Removes every gift whose giftId equals name_id. The index is stepped back after each removal
    /// so the element shifted into that slot is also checked.
    /// </summary>
    public void RemoveGifts(string name_id)
    {
        for (int i = 0; i < guildGifts.Count; i++)
        {
            if (name_id == guildGifts[i].giftId)
            {
                guildGifts.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Yields from the live list by index, so changes made to the list during enumeration affect
    /// what is yielded.
    /// </summary>
    public IEnumerable<ServerObjects.GuildGift> GuildGifts
    {
        get
        {
            for (int i = 0; i < guildGifts.Count; i++)
            {
                yield return guildGifts[i];
            }
        }
    }

    public int GuildGiftsCount()
    {
        return guildGifts.Count;
    }

    /// <summary>
    /// Stores the caller's list reference itself, so later changes made through either reference
    /// are seen by both.
    /// </summary>
    public void SetGuildGifts(List<ServerObjects.GuildGift> gifts)
    {
        guildGifts = gifts;
    }

    /// <summary>
    /// Reads the key counts through BlitzHelper.currentUser. An ID counts as held only when it is
    /// present with a count above zero.
    /// </summary>
    public bool HasKey(int keyID)
    {
        return BlitzHelper.currentUser.keys.ContainsKey(keyID) && BlitzHelper.currentUser.keys[keyID] > 0;
    }

    /// <summary>
    /// Before overwriting, the current entry for the event is moved into
    /// previousProgressionEventProgress, which keeps one earlier snapshot per event. The first
    /// update for an event leaves no previous entry.
    /// </summary>
    public void UpdateProgressionEventProgress(ProgressionEventProgress progress)
    {
        if (progressionEventProgress.ContainsKey(progress.EventID))
        {
            if (previousProgressionEventProgress.ContainsKey(progress.EventID))
            {
                previousProgressionEventProgress[progress.EventID] = progressionEventProgress[progress.EventID];
            }
            else
            {
                previousProgressionEventProgress.Add(progress.EventID, progressionEventProgress[progress.EventID]);
            }
        }
        progressionEventProgress[progress.EventID] = progress;
    }

    /// <summary>
    /// Returns null for an unknown event ID, while the challenge and store getters create an entry
    /// instead.
    /// </summary>
    public ProgressionEventProgress GetProgressionEventProgress(string id)
    {
        ProgressionEventProgress progress = null;
        progressionEventProgress.TryGetValue(id, out progress);
        return progress;
    }

    public ProgressionEventProgress GetPreviousProgressionEventProgress(string id)
    {
        ProgressionEventProgress progress = null;
        previousProgressionEventProgress.TryGetValue(id, out progress);
        return progress;
    }

    /// <summary>
    /// Adds or replaces entries by challengeEventID; events not in the list are left untouched.
    /// </summary>
    public void UpdateChallengeEventProgress(List<ChallengeEventProgress> progress)
    {
        foreach (ChallengeEventProgress cep in progress)
        {
            if (challengeEventProgress.ContainsKey(cep.challengeEventID))
            {
                challengeEventProgress[cep.challengeEventID] = cep;
            }
            else
            {
                challengeEventProgress.Add(cep.challengeEventID, cep);
            }
        }
    }

    /// <summary>
    /// Never returns null. An unknown ID gets a new, empty progress object that is stored, so later
    /// lookups return the same instance.
    /// </summary>
    public ChallengeEventProgress GetChallengeEventProgress(string id)
    {
        ChallengeEventProgress cep = null;
        if (!challengeEventProgress.TryGetValue(id, out cep))
        {
            cep = new ChallengeEventProgress();
            cep.challengeEventID = id;
            challengeEventProgress.Add(id, cep);
        }
        return cep;
    }

    /// <summary>
    /// Adds or replaces entries keyed by scheduleID, leaving other schedules untouched; the list
    /// must not be null.
    /// </summary>
    public void UpdateStoreEventProgress(List<StoreEventProgress> progress)
    {
        foreach (StoreEventProgress sep in progress)
        {
            if (storeEventProgress.ContainsKey(sep.scheduleID))
            {
                storeEventProgress[sep.scheduleID] = sep;
            }
            else
            {
                storeEventProgress.Add(sep.scheduleID, sep);
            }
        }
    }

    /// <summary>
    /// As in GetChallengeEventProgress, an unknown scheduleID gets a new progress object that is
    /// stored and returned.
    /// </summary>
    public StoreEventProgress GetStoreEventProgress(string scheduleID)
    {
        StoreEventProgress sep = null;
        if (!storeEventProgress.TryGetValue(scheduleID, out sep))
        {
            sep = new StoreEventProgress();
            sep.scheduleID = scheduleID;
            storeEventProgress.Add(scheduleID, sep);
        }
        return sep;
    }

    /// <summary>
    /// An item counts as available only if its id appears in availableItemIDs of the progress for
    /// the event's schedule.
    /// </summary>
    public bool IsStoreEventItemAvailable(StoreEvent storeEvent, GSStoreEventItem storeEventItem)
    {
        StoreEventProgress sep = GetStoreEventProgress(storeEvent.schedule.id);
        if (sep == null)
        {
            Debug.LogWarning(Core.Str.Build("LocalUser.IsStoreEventItemAvailable() No progress for event ", storeEvent.schedule.id));
            return true;
        }

        return sep.availableItemIDs.Contains(storeEventItem.id);
    }

    public char GetABTutorialGroup()
    {
        if (ABGroups != null && ABGroups.ToList().Contains(3))
            return 'A';
        return 'A';
    }

    /// <summary>
    /// Returns 'A' when ABGroups contains 1, otherwise 'B', including when ABGroups is null.
    /// </summary>
    public char GetABGeneralGroup()
    {
        if (ABGroups != null && ABGroups.ToList().Contains(1))
            return 'A';
        return 'B';
    }

    /// <summary>
    /// Sums the held quantities of every item whose ItemDB category equals itemCat, skipping item
    /// IDs missing from ItemDB. Returns 0 when items is null.
    /// </summary>
    public int GetItemCategoryCount(int itemCat)
    {
        int count = 0;

        if (items != null)
        {
            foreach (int itemID in items.Keys)
            {
                GSItem item = DB.ItemDB.GetItem(itemID);
                if (item != null && item.category == itemCat)
                {
                    count += items[itemID];
                }
            }
        }

        return count;
    }

    public void DebugPrintout()
    {
    }

    /// <summary>
    /// Converts the combined pair experience from GetFriendExp into a level through FriendshipDB.
    /// </summary>
    public int GetFriendshipLevel(int class1, int class2)
    {
        return DB.FriendshipDB.GetFriendshipLevel(GetFriendExp(class1, class2));
    }

    /// <summary>
    /// Example: 10 stored under class1→class2 and 25 under class2→class1 gives 25, because the
    /// second lookup replaces the first. Then the base exp is added from each class's friendBase
    /// entries that name the other class, e.g. 5 + 5, for 35.
    /// </summary>
    public int GetFriendExp(int class1, int class2)
    {
        int friendExp = 0;


        if (classFriendships.ContainsKey(class1) && classFriendships[class1].ContainsKey(class2))
        {
            friendExp = classFriendships[class1][class2];
        }
        if (classFriendships.ContainsKey(class2) && classFriendships[class2].ContainsKey(class1))
        {
            friendExp = classFriendships[class2][class1];
        }

        //add in base friendship if exists
        DB.ClassDB.UnitClass c = DB.ClassDB.getUnitClass(class1);
        if (c != null && c.friendBase != null)
        {
            for (int i = 0; i < c.friendBase.Length; i++)
            {
                if (c.friendBase[i].classID2 == class2)
                {
                    friendExp += c.friendBase[i].exp;
                }
            }
        }

        //check from the other way if base  exists
        c = DB.ClassDB.getUnitClass(class2);
        if (c != null && c.friendBase != null)
        {
            for (int i = 0; i < c.friendBase.Length; i++)
            {
                if (c.friendBase[i].classID2 == class1)
                {
                    friendExp += c.friendBase[i].exp;
                }
            }
        }

        return friendExp;
    }

    /// <summary>
    /// Divides total pair experience by the experience FriendshipDB lists for the next level: 150
    /// exp with 200 needed gives 0.75.
    /// </summary>
    public float GetFriendshipPctToNext(int class1, int class2)
    {
        int currentLevel = GetFriendshipLevel(class1, class2);
        int expToNext = DB.FriendshipDB.GetFriendshipExpNeeded(currentLevel + 1);

        int currentExp = GetFriendExp(class1, class2);

        return (float)currentExp / (float)expToNext;
    }

    /// <summary>
    /// Every ID in itemsCheck must be held with at least the requested count. A null or empty
    /// inventory returns false even when itemsCheck is empty.
    /// </summary>
    public bool HasItems(Dictionary<int, int> itemsCheck)
    {
        if (items == null || items.Keys.Count <= 0)
            return false;

        foreach (int id in itemsCheck.Keys)
        {
            if (!items.ContainsKey(id))
                return false;

            if (items.ContainsKey(id) && items[id] < itemsCheck[id])
                return false;

        }
        return true;
    }

    /// <summary>
    /// Returns the first unit with that class in dictionary enumeration order, or null when none
    /// matches or units is null.
    /// </summary>
    public Character GetUnitByClassID(int classID)
    {
        if (units != null)
        {
            foreach (Character c in units.Values)
            {
                if (c.classID == classID)
                {
                    return c;
                }
            }
        }
        return null;
    }

    public int GetLevel()
    {
        level = DB.AccountLevelDB.GetAccountLevel(exp);
        return level;
    }

    public void SetLevel(int aLvl)
    {
        level = aLvl;
    }

    /// <summary>
    /// Falls back to "UnknownUser" when the name is null or empty; otherwise the stored name is
    /// passed through GameUtil.DecodeNonAsciiString.
    /// </summary>
    public string GetUsername()
    {
        return string.IsNullOrEmpty(username) ? "UnknownUser" : GameUtil.DecodeNonAsciiString(username);
    }

    public void SetUsername(string aName)
    {
        username = aName;
    }

    /// <summary>
    /// Scans the defender unit IDs in order; a null array means no defenders.
    /// </summary>
    public bool HasDefender(int unitID)
    {
        if (pvpDefenders == null)
            return false;

        for (int i = 0; i < pvpDefenders.Length; i++)
        {
            if (pvpDefenders[i] == unitID)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Casts the int straight to the enum. A value with no enum member, such as 3, matches no
    /// branch and returns false.
    /// </summary>
    public bool UserHasResources(int rType, int q, bool OORMenuOnFalse = false)
    {
        return UserHasResources((UserResoureType)rType, q, OORMenuOnFalse);
    }

    //return true if user has enough resources
    public bool UserHasResources(UserResoureType rType, int q, bool OORMenuOnFalse = false)
    {
        // Gold reads the crowns currency entry and coins reads the coins entry. staminaPVE asks
        // StaminaManager for the live amount and kitsune asks QuickLootStaminaManager. Both
        // stamina checks also need m_stamina to hold key 1, and a missing currency key counts as
        // not enough.
        bool hasResources = false;
        if (rType == UserResoureType.coins && currency.ContainsKey((int)CurrencyEnum.coins) && currency[(int)CurrencyEnum.coins] >= q)
        {
            hasResources = true;
        }

        if (rType == UserResoureType.gold && currency.ContainsKey((int)CurrencyEnum.crowns) && currency[(int)CurrencyEnum.crowns] >= q)
        {
            hasResources = true;
        }

        if (rType == UserResoureType.staminaPVE && m_stamina.ContainsKey(1) && Singleton<StaminaManager>.Instance.GetStamina() >= q)
        {
            hasResources = true;
        }

        if(rType == UserResoureType.kitsune && m_stamina.ContainsKey(1) && Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina() >= q)
        {
            hasResources = true;
        }

        // A menu opens only when the check fails and OORMenuOnFalse is set. The coin, crown and
        // kitsune menus receive the required quantity q; the PVE stamina menu does not.
        if (hasResources == false && OORMenuOnFalse)
        {
            if (rType == UserResoureType.staminaPVE)
                VillageManager.Instance.OpenMenu<menu_OutOfPVEStamina>(VillageManager.MenuType.Menu_OutOfPVEStamina, delegate (menu_OutOfPVEStamina menu)
                {
                    menu.Setup();
                });
            else if (rType == UserResoureType.coins)
            {
                VillageManager.Instance.OpenMenu<menu_OutOfCoins>(VillageManager.MenuType.Menu_OutOfCoins, delegate (menu_OutOfCoins menu)
                {
                    menu.Setup(q);
                });
            }
            else if (rType == UserResoureType.gold)
            {
                VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns, delegate (menu_OutOfCrowns menu)
                {
                    menu.Setup(q);
                });
            }
            else if (rType == UserResoureType.kitsune)
            {
                VillageManager.Instance.OpenMenu<menu_OutOfKitsuneChips>(VillageManager.MenuType.Menu_OutOfKitsuneChips, delegate (menu_OutOfKitsuneChips menu)
                {
                    menu.Setup(q);
                });
            }
        }
        return hasResources;
    }

    /// <summary>
    /// Adds each entry's exp to the total stored under its classID1→classID2 ordering, creating
    /// entries as needed: (1,2,10) followed by (1,2,5) stores 15. The reverse ordering is kept
    /// separately.
    /// </summary>
    public void AddFriendShip(List<ServerObjects.FriendshipObj> uFriendList)
    {
        for (int i = 0; i < uFriendList.Count; i++)
        {
            int classID1 = uFriendList[i].classID1;
            int classID2 = uFriendList[i].classID2;
            int friendExp = uFriendList[i].exp;
            if (classFriendships.ContainsKey(classID1))
            {
                if (classFriendships[classID1].ContainsKey(classID2))
                {
                    classFriendships[classID1][classID2] += friendExp;
                }
                else
                {
                    classFriendships[classID1][classID2] = friendExp;
                }
            }
            else
            {
                classFriendships.Add(classID1, new Dictionary<int, int> { { classID2, friendExp } });
            }
        }
    }

    /// <summary>
    /// Works like GetUnitByClassID but reports only whether a match exists; units must not be null
    /// here.
    /// </summary>
    public bool UserHasClassID(int classID)
    {
        foreach (Character c in units.Values)
        {
            if (c.classID == classID)
            {
                return true;
            }
        }

        return false;
    }
}
