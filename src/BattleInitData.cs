/*
 * Holds the setup for the next battle as static fields, so values written before a battle loads
 * can be read from anywhere while it runs. BattleInitChar carries one combatant's stats, skills
 * and effects, with its boss kind cast from an int. BattleInitData holds the game mode, the pvp
 * and raid ids, the map, heroes and enemy waves, opponent data and flags, and its properties
 * derive mode checks and the map id from these. Reset clears the per-battle values and leaves the
 * ones its summary lists carried over.
 */
using System.Collections.Generic;


public class BattleInitChar
{
    public string name;
    public int classID;
    public int maxHP;
    public int speed;
    public int attack = 10;
    public int defence = 1;
    public float crit = 0.25f;
    public float critDmg = 1.30f;
    public float special;
    public float penetration;
    public int[] skillIDs;
    public int id;
    public int[] EffectIDs;
    public BossType bossType;
    public int level;

    /// <summary>
    /// Both id arrays are stored by reference, so later changes by the caller show up here. isBoss
    /// is cast straight to BossType: 0 is NotBoss, 1 Boss, 2 MiniBoss and 3 IntroBoss. Any other
    /// int gives an unnamed enum value rather than an error.
    /// </summary>
    public BattleInitChar(string name, int classID, int maxHP, int speed, int attack, int defence, float crit, float critDmg , float special, float penetration, int[] skillIDs, int id, int[] EffectIDs, int isBoss, int level)
    {
        this.name = name;
        this.classID = classID;
        this.maxHP = maxHP;
        this.speed = speed;
        this.attack = attack;
        this.defence = defence;
        this.crit = crit;
        this.critDmg = critDmg;
        this.special = special;
        this.penetration = penetration;
        this.skillIDs = skillIDs;
        this.id = id;
        this.EffectIDs = EffectIDs;
        this.bossType = (BossType)isBoss;
        this.level = level;
    }

    public enum BossType
    {
        NotBoss,
        Boss,
        MiniBoss,
        IntroBoss
    }
}

public class BattleInitData
{
    private static int lastBattleID = 0;
    private static int battleID = 0;

    public static int difficulty = 0;
    public static int pvpID = 0;
    public static bool pvpFaked = false;
    public static int raidID = 0;
    public static DB.MapDB.MapItem map = null;
    public static string areaName;
    public static string levelName;
    public static int zoneID = 0;
    public static DB.QuestDB.BattleType battleType = DB.QuestDB.BattleType.Any;
    public static List<Character> heroes = null;
    public static List<Character[]> enemies = null;
    public static ServerObjects.pvpOppData pvpOpponentData = null;
    public static int playerTrophies = 0;
    public static int playerBrawlRank = 0;
    public static int opponentBrawlRank = 0;

    public static bool returnToVillageHome = false;

    public static bool battleHasBeenBeatenBefore = false;

    public static bool lastBattleWon = false;

    public static bool isBattleTest = false;
    public static bool fullAIOverride = false;
    public static string battleOverKey = null;
    public static bool battleCanceled = false;
    public static int friendshipCombosDone = 0;
    public static List<ServerObjects.pvpOppData> potentialOpponentsData = null;
    public static ServerObjects.pvpGuildTitanInfo opponentGuildTitanInfo = null;
    public static ServerObjects.GuildInfo playerGuildTitanInfo = null;

    public static GameMode gameMode = GameMode.None;

    public static bool draftDungeon { get { return gameMode == GameMode.DraftDungeon; } }

    public static bool tournament { get { return gameMode == GameMode.Tournament; } }

    /// <summary>
    /// Modes ordered above None count as PvE and modes below it as PvP. None itself is neither, so
    /// the enum's order decides which side each mode is on.
    /// </summary>
    public static bool isPvE { get { return gameMode > GameMode.None; } }

    public static bool isPvP { get { return gameMode < GameMode.None; } }

    /// <summary>
    /// Gives -1 when no map is set, as after Reset.
    /// </summary>
    public static int mapID { get { return map == null ? -1 : map.ID; } }

    public static int pvpOppenentRank = -1;

    public static Dictionary<int, int> stealTokenCounts = null;

    /// <summary>
    /// Writes both ids together. Reset is the only other code that changes them, and it sets both
    /// to 0.
    /// </summary>
    public static void SetBattleID(int i) { battleID = i; lastBattleID = i; }
    public static int GetBattleID() { return battleID; }
    public static int GetLastBattleID() { return lastBattleID; }
    /// <summary>
    /// Leaves difficulty, area, zone, battle type, trophies, ranks and eventStories
    /// untouched, so those carry over between battles.
    /// </summary>
    public static void Reset() { lastBattleID = 0; battleID = 0; pvpID = 0; pvpFaked = false; raidID = 0; map = null; heroes = null; enemies = null; lastBattleWon = false; pvpOpponentData = null; isBattleTest = false; fullAIOverride = false; battleOverKey = null; battleCanceled = false; friendshipCombosDone = 0; potentialOpponentsData = null; pvpOppenentRank = -1; gameMode = GameMode.None; stealTokenCounts = null; opponentGuildTitanInfo = null; playerGuildTitanInfo = null; waveHasEventBanner = new List<bool>(){ false, false, false }; eventID = null; returnToVillageHome = false; }

    /// <summary>
    /// Holds one entry per wave, three by default. Reset builds a new list of three false values
    /// rather than clearing this one.
    /// </summary>
    public static List<bool> waveHasEventBanner = new List<bool>() { false, false, false };

    public static Dictionary<int, ServerObjects.InvasionStoryPoint> eventStories = new Dictionary<int, ServerObjects.InvasionStoryPoint>();

    public static string eventID = null;
}
