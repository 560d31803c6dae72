/*
 * Logs the player in when the scene starts. If a user id is already stored, it sends a login
 * request with the stored password. If not, it asks the server to create a user, stores the
 * credentials that come back and then logs in with them. Each request is a flat string dictionary
 * serialized to JSON and sent through ServerManager with a callback, and social platform
 * identifiers are merged in when social authentication has succeeded. The login callback reads the
 * reply into the nested private classes, gives default values to any missing sections, builds the
 * LocalUser held in BlitzHelper.currentUser, then starts the dungeon, analytics and quest systems
 * and loads the start scene. Failures show a popup whose button restarts the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using ca.melvario.analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class LoginManager : MonoBehaviour
{
    /// <summary>
    /// Set to true only after a successful login reply has been fully applied; this class never
    /// sets it back to false.
    /// </summary>
    public static bool loggedIn = false;
    public Text m_TxtUserName;
    public ProgressBarBehaviour m_ProgressBar;
    public menu_AccountError3 m_MenuAccountError3;

    /// <summary>
    /// Preference key that holds the guild id seen at the last successful login, or 0 when there
    /// was no guild. The next login compares against it to detect a change from no guild to a
    /// guild.
    /// </summary>
    public static string GUILD_ID_FOR_JOIN_NOTIFICATION = "GUILD_ID_FOR_JOIN_NOTIFICATION";

    /// <summary>
    /// Set only when a user was created during this run, so the following successful login reports
    /// the install analytics event.
    /// </summary>
    private bool newInstall = false;
    /// <summary>
    /// Set only when Start finds no stored user id; it makes the login request that follows
    /// creation carry the firstLogin field.
    /// </summary>
    private bool firstLogin = false;

    public void DevStart()
    {
        SceneManager.LoadScene("TestBattleSetup");
    }

    void Start()
    {

        // The "login" timer is ended in Response_Login only on the success path.
        ELog.startTimer("login");

        m_ProgressBar.SetCurrentFill(0f);

        // With a stored id the login goes out at once; otherwise creation runs first, and its
        // reply handler calls StartLoginProcess after storing the new credentials.
        if (BlitzPlayerPrefs.HasKey("userID"))
        {
            this.StartLoginProcess();
        }
        else
        {
            firstLogin = true;
            CreateNewUser();
        }
    }
    /// <summary>
    /// Sends nothing when no user id is stored, so calling it before a created user's credentials
    /// are saved has no effect.
    /// </summary>
    public void StartLoginProcess()
    {
        if (BlitzPlayerPrefs.HasKey("userID"))
        {
            AttemptLogin(BlitzPlayerPrefs.GetInt("userID"), BlitzPlayerPrefs.GetString("userPass"));
        }
    }
    /// <summary>
    /// Builds the login request from the given id and password plus version and bundle identifiers;
    /// resolveConflict is true only when called from AccountConflictResolved.
    /// </summary>
    void AttemptLogin(int userID, string pass, bool resolveConflict = false)
    {
        Dictionary<string, string> sendObj = new Dictionary<string, string>();
        sendObj.Add("cmd", "user.login");
        sendObj.Add("userID", "" + userID);
        if (firstLogin)
        {
            // The key is added only when the flag is true, and "" + true produces the string
            // "True".
            sendObj.Add("firstLogin", "" + firstLogin);
        }
        sendObj.Add("pass", pass);
        sendObj.Add("gameVersion", Application.version);
        sendObj.Add("bundleId", Application.identifier);
        if (resolveConflict)
        {
            sendObj.Add("resolveConflict", "1");
        }

        // Social fields are merged with the indexer rather than Add because GetSocialData also
        // holds gameVersion and bundleId; Add would throw on those duplicate keys, while the
        // indexer overwrites them with the same values.
        if (!DevCheats.ignoreSocialLinks)
        {
            GetSocialData().ToList().ForEach(x => { sendObj[x.Key] = x.Value; });
        }

        string msg = JsonConvert.SerializeObject(sendObj, Formatting.Indented);

        // Response_Login runs when the reply arrives and treats a null reply text as a connection
        // failure.
        ServerManager.Instance.SendWWWMessage(
            "json", msg, "login", Response_Login);
    }
    /// <summary>
    /// The create request carries only the command and any social identifiers; no id or password
    /// exists yet.
    /// </summary>
    public void CreateNewUser()
    {
        Dictionary<string, string> sendObj = new Dictionary<string, string>();
        sendObj.Add("cmd", "user.create");

        if (!DevCheats.ignoreSocialLinks)
        {
            GetSocialData().ToList().ForEach(x => { sendObj[x.Key] = x.Value; });
        }

        string msg = JsonConvert.SerializeObject(sendObj);

        ServerManager.Instance.SendWWWMessage(
            "json", msg, "createUser", Response_CreateNewUser);

    }

    /// <summary>
    /// Returns an empty dictionary unless social authentication succeeded, so callers then merge
    /// nothing. playerId is included only when the platform id is non-empty.
    /// </summary>
    private Dictionary<string, string> GetSocialData()
    {
        Dictionary<string, string> socialData = new Dictionary<string, string>();
        if (SocialManager.Instance.authenticationSuccessful)
        {
            socialData.Add("googlePlayID", Social.localUser.id);
            socialData.Add("googlePlayName", Social.localUser.userName);
            socialData["gameVersion"] = Application.version;
            socialData.Add("bundleId", Application.identifier);

            if (!String.IsNullOrEmpty(SocialManager.Instance.PlatformID()))
            {
                socialData.Add("playerId", SocialManager.Instance.PlatformID());
            }
        }
        return socialData;
    }

    private void Response_CreateNewUser(string text)
    {
        // A missing reply or a refused creation stores nothing and offers the same restart as a
        // failed login.
        newUserLoginObj newUser = text == null ? null : JsonConvert.DeserializeObject<newUserLoginObj>(text);
        if (newUser == null || !newUser.success) {
            PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Issue, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_CouldNotConnect, () => StartSceneManager.RestartGame());
            return;
        }
        // Credentials are written before StartLoginProcess because that method reads userID and
        // userPass back from preferences rather than taking them as arguments.
        BlitzPlayerPrefs.SetInt("userID", newUser.userID);
        ELog.setUserID(newUser.userID);
        BlitzPlayerPrefs.SetString("userPass", newUser.pass);
        BlitzPlayerPrefs.SetString("flarePlatformUserID", newUser.flarePlatformUserID);
        BlitzPlayerPrefs.SetString("flarePass", newUser.flarePass);
        BlitzPlayerPrefs.SetString("abTest", newUser.abTest);
        newInstall = true;

        // A rating-statistics file left in persistent storage is deleted when a new account is
        // created, so its saved counts do not carry over to that account.
        string rateBoxPath = Application.persistentDataPath + "/com.paperplanetools.ratebox.RateBoxStatistics.xml";
        Debug.Log(rateBoxPath);
        if (System.IO.File.Exists(rateBoxPath))
        {
            System.IO.File.Delete(rateBoxPath);
        }

        // firstLogin is still true here when Start took the creation branch, so this login request
        // includes firstLogin.
        StartLoginProcess();
    }

    /// <summary>
    /// Handles the login reply. A null reply shows the restart popup. Otherwise there are three
    /// paths: success builds the local user, a flare-exception code parses the error text, and any
    /// other failure shows a popup.
    /// </summary>
    void Response_Login(string text)
    {
        if (text == null) {
            PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Issue, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_CouldNotConnect, () => StartSceneManager.RestartGame());
        } else {
            this.m_ProgressBar.SetCurrentFill(0.8f);
            string json = text;
            Debug.Log("login response received");
            // Every "[]" in the text becomes null, so an empty JSON array in a field typed as a
            // dictionary or object reads as null instead of failing to convert. The replacement
            // also applies inside string values.
            json = json.Replace("[]", "null");
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Ignoring nulls keeps field initializers such as error = String.Empty when the reply
            // sends null.
            settings.NullValueHandling = NullValueHandling.Ignore;
            settings.Converters.Add(new ServerManager.BoolConverter());
            settings.Converters.Add(new StringEnumConverter());
            LoginObj logObj = JsonConvert.DeserializeObject<LoginObj>(json, settings);
            // The session id falls back to "0" when the reply has no flare section, and it is
            // stored whether or not the login succeeded.
            string sessionId = "0";
            if (logObj.flare != null) {
                sessionId = logObj.flare.sessionId;
            }
            BlitzPlayerPrefs.SetString("sessionID", sessionId);
            if (logObj.success) {
                DBTimeHelper.SetLoginTime(logObj.DBTime);
                Dictionary<int, int> bpItems = new Dictionary<int, int>();
                Dictionary<int, Character> bpUnits = new Dictionary<int, Character>();
                Dictionary<int, long> bpCurrencies = new Dictionary<int, long>();
                Dictionary<int, int> bpKeys = new Dictionary<int, int>();
                Dictionary<int, Pet> bpPets = new Dictionary<int, Pet>();
                DailyHeroPiece bpDailyHeroes = null;
                DailyHeroPieceNew[] bpDailyHeroPiecesNew = null;
                ServerObjects.GuildInfo bpGuild = null;
                // Default stamina has entries for keys 1 and 2 with zeroed values; it is used only
                // when the reply has no stamina section.
                Dictionary<int, DataUsedStamina> bpStamina = new Dictionary<int, DataUsedStamina>() { { 1, new DataUsedStamina(1, 0, 0) }, { 2, new DataUsedStamina(2, 0, 0) } };

                DailyShopHero bpDailyShopHero = null;
                int[] bpPvPDefendingUnits = new int[0];
                int[] bpAbGroups = new int[0];
                int bpPvPNumTrophies = 0;
                int bpPvPDailyKills = 0;
                long bpPvPChestResetTS = 0L;
                ServerObjects.profileStatsObj bpStats = null;
                Dictionary<string, ServerObjects.TieredGachaProgress> bpTieredGachaData = new Dictionary<string, ServerObjects.TieredGachaProgress>();

                ActiveQuest[] bpQuests = new ActiveQuest[0];
                long bpExp = 0;
                long bpCreationTime = 0;

                friendsObj[] bpFriends = null;

                // Each section below replaces its default only when the reply has it; missing
                // sections keep the empty collections, nulls or zeros declared above.
                if (logObj.userData.exp != 0) {
                    bpExp = logObj.userData.exp;
                }
                if (logObj.userData.friends != null) {
                    bpFriends = logObj.userData.friends;
                }
                if (logObj.userData.items != null) {
                    bpItems = logObj.userData.items;
                }
                // Server units are turned into Character objects by looking up their classID.
                // Units with an unknown classID are logged and dropped, so bpUnits can end up with
                // fewer entries than the reply.
                if (logObj.userData.units != null) {
                    bpUnits = new Dictionary<int, Character>(logObj.userData.units.Count);
                    foreach (var item in logObj.userData.units) {
                        Unit serverUnit = item.Value;
                        int unitId = item.Key;

                        var gsCharacter = GSCharacter.ByClassID(serverUnit.classID);

                        if (gsCharacter == null) {
                            Debug.LogError($"The server says the player has classID {serverUnit.classID}, but there's no character with that classID in GSCharacter!");
                            continue;
                        }

                        //Note: Healt/magic/ etc values are not updated when passing exp/rank. These values are not retained when serializing the character because the formulae already account for it.
                        Character character = Character.FromCharacter(gsCharacter, serverUnit.exp, serverUnit.rank, unitId, serverUnit.unitKeys);

                        bpUnits[unitId] = character;
                    }
                }
                if (logObj.userData.currency != null) {
                    bpCurrencies = logObj.userData.currency;
                }
                if (logObj.userData.keys != null) {
                    bpKeys = logObj.userData.keys;
                }
                if (logObj.userData.pets != null) {
                    foreach (var pet in logObj.userData.pets) {
                        // Pets for which FromServer returns null are left out of bpPets.
                        Pet petObj = Pet.FromServer(pet.Value);
                        if (petObj != null) {
                            bpPets[pet.Key] = petObj;
                        }
                    }
                }
                if (logObj.userData.pvpDefenders != null) {
                    bpPvPDefendingUnits = logObj.userData.pvpDefenders;
                }
                if (logObj.userData.numTrophies != 0) {
                    bpPvPNumTrophies = logObj.userData.numTrophies;
                }
                // Negative daily kills or chest timestamps leave the default of 0.
                if (logObj.userData.pvpDailyKills > 0) {
                    bpPvPDailyKills = logObj.userData.pvpDailyKills;
                }
                if (logObj.userData.pvpChestResetTS > 0) {
                    bpPvPChestResetTS = logObj.userData.pvpChestResetTS;
                }
                if (logObj.userData.stamina != null) {
                    bpStamina = logObj.userData.stamina;
                }
                if (logObj.userData.activeQuests != null) {
                    bpQuests = logObj.userData.activeQuests;
                }
                if (logObj.userData.dailyShopHero != null) {
                    bpDailyShopHero = logObj.userData.dailyShopHero;
                }
                if (logObj.userData.dailyHeroPieces != null) {
                    bpDailyHeroes = logObj.userData.dailyHeroPieces;
                }
                if (logObj.userData.dailyHeroPiecesNew != null) {
                    bpDailyHeroPiecesNew = logObj.userData.dailyHeroPiecesNew;
                }
                if (logObj.userData.ABGroups != null) {
                    bpAbGroups = logObj.userData.ABGroups;
                }
                if (logObj.userData.creationTimestamp != 0) {
                    bpCreationTime = logObj.userData.creationTimestamp;
                }
                if (logObj.guildInfo != null) {
                    bpGuild = logObj.guildInfo;
                }
                if (logObj.stats != null) {
                    bpStats = logObj.stats;
                }
                if(logObj.userData.tiered_gacahs != null) {
                    bpTieredGachaData = logObj.userData.tiered_gacahs;
                }


                // Event data is passed on as received, including when the reply has none.
                DataManager.OverrideEventData(logObj.eventData);

                // Locally stored tutorial progress n adds the checkpoint keys at indexes 1 through
                // n with value 1, unless the server already has them. For example, progress 3 adds
                // checkpointKeys[1], [2] and [3]; index 0 is never added. The value is read from
                // PlayerPrefs, not BlitzPlayerPrefs.
                if (PlayerPrefs.GetInt("TUTORIAL_PROGRESS_KEY", 0) > 0) {
                    for (int i = 1; i <= PlayerPrefs.GetInt("TUTORIAL_PROGRESS_KEY", 0); i++) {
                        //achievement add that you completed the tutorial
                        if (!bpKeys.ContainsKey(IntroTutorialManager.checkpointKeys[i])) {
                            bpKeys.Add(IntroTutorialManager.checkpointKeys[i], 1);
                        }
                    }
                }

                string userName = logObj.userData.username;

                // The user id and password come from stored preferences, not from the reply; only
                // the username and the sections gathered above come from the server.
                BlitzHelper.currentUser = new LocalUser(
                    BlitzPlayerPrefs.GetInt("userID"), userName, BlitzPlayerPrefs.GetString("userPass"),
                    bpExp, bpCurrencies, bpItems, bpUnits, bpKeys,
                    bpStamina, bpPets, bpPvPDefendingUnits, bpPvPNumTrophies, bpPvPDailyKills, bpPvPChestResetTS, bpQuests,
                    bpDailyShopHero, bpDailyHeroes, bpDailyHeroPiecesNew, bpAbGroups, bpCreationTime, logObj.allProgressionEventProgress, bpGuild,
                    logObj.guild_chat_update_time, logObj.guild_activity_log_update_time, bpStats, bpTieredGachaData, logObj.gGifts);
                ELog.setUserID(BlitzHelper.currentUser.ID);

                // Friendship exp is grouped by classID1 and then classID2, and duplicate pairs are
                // summed. For example, entries (4,7,10) and (4,7,5) give 15 for [4][7], while
                // (7,4) is kept under a separate key.
                if (bpFriends != null) {
                    for (int f = 0; f < bpFriends.Length; f++) {
                        int classID1 = bpFriends[f].classID1;
                        int classID2 = bpFriends[f].classID2;
                        int exp = bpFriends[f].exp;
                        if (BlitzHelper.currentUser.classFriendships.ContainsKey(classID1)) {
                            if (BlitzHelper.currentUser.classFriendships[classID1].ContainsKey(classID2)) {
                                BlitzHelper.currentUser.classFriendships[classID1][classID2] += exp;
                            } else {
                                BlitzHelper.currentUser.classFriendships[classID1][classID2] = exp;
                            }
                        } else {
                            BlitzHelper.currentUser.classFriendships.Add(classID1, new Dictionary<int, int>() { { classID2, exp } });
                        }
                    }
                }
                ELog.endTimer("login");

                // loggedIn becomes true before the analytics, dungeon and quest setup below and
                // before the start scene loads.
                loggedIn = true;
                if (newInstall) {
                    AnalyticsManager.Instance.DoInstall();
                }

                DraftDungeonManager.Instance.Initialize(logObj.dungeonInfo);
                AnalyticsManager.Instance.DoSessionStart();
                QuestManager.Instance.Init();
                // The start scene is loaded only if it has not already run; otherwise the current
                // scene stays.
                if (!BlitzHelper.startSceneRan) {
                    SceneManager.LoadScene("StartScene");
                }
                // A join is reported only when the stored id is 0 or less and the reply shows a
                // guild. Having a stored positive id, even for a different guild, sends nothing.
                // The current id is then stored, and having no guild stores 0, so a later join is
                // reported again.
                if (bpGuild != null && bpGuild.guildID > 0) {

                    //check if we recently just joined a guild and we should do the related hook//
                    int lastGuildId = BlitzPlayerPrefs.GetInt(GUILD_ID_FOR_JOIN_NOTIFICATION, 0);
                    if (lastGuildId <= 0)
                    {
                        if (lastGuildId != bpGuild.guildID)
                        {
                            //we went from no guild to now having a guild - send a notification and quest updates!
                            QuestManager.Instance.OnGuildJoinedOrCreated();
                            AlertManager.Notify(AlertManager.NOTIFICATION_ID_FOR_GUILD_JOINED, AlertManager.Alert.DEFAULT_UNIQUE_ID, AlertManager.Alert.DEFAULT_QUANTITY,
                                AlertManager.AlertType.New, AlertManager.AlertCategory.GuildJoined);
                        }
                    }

                    BlitzPlayerPrefs.SetInt(GUILD_ID_FOR_JOIN_NOTIFICATION, bpGuild.guildID);
                }
                else
                {
                    BlitzPlayerPrefs.SetInt(GUILD_ID_FOR_JOIN_NOTIFICATION, 0);
                }
                // Purchases queued before login are processed last, after currentUser and the
                // other systems have been set up.
                ECGIAP.IAPPurchaser.Instance.ProcessQueuedPurchasesFromBeforeLogin();
            }
            else if (!logObj.success && logObj.code == (int)ServerObjects.ServerError.FLARE_EXCEPTION) {
                // If Flare Exception
                json = logObj.error.Replace("//", string.Empty);
                JsonSerializerSettings tempSettings = new JsonSerializerSettings();
                tempSettings.NullValueHandling = NullValueHandling.Ignore;
                flareErrorData parsedJson = JsonConvert.DeserializeObject<flareErrorData>(json, tempSettings);
            } else {
                // A suspended account gets two buttons. Okay restarts the game. Contact opens a
                // support email carrying the user id, username and the account level derived from
                // exp, and then restarts.
                if (!logObj.success && logObj.errorCode == (int)ServerObjects.ServerError.ACCOUNT_SUSPENDED) {
                    PopupManager.Instance().NewConfirmationPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Issue, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Banned,
                    I2.Loc.ScriptLocalization.TXT_UI_Generic_OKAY, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Contact, () => StartSceneManager.RestartGame(), () => {
                        menu_Options02.CSEmail("Dark Moon Feedback - Account suspended", logObj.userData.userID, logObj.userData.username, DB.AccountLevelDB.GetAccountLevel(logObj.userData.exp));
                        StartSceneManager.RestartGame();
                    }, ColorConstants.buttonBlue, ColorConstants.buttonGreen);
                } else {
                    PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Issue, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_CouldNotConnect, () => StartSceneManager.RestartGame());
                }
            }
        }
    }

    private void Contact(int userID) {
    }

    //after the player has resolved a conflict between which flare account to use, they call this function, which should attempt login with the chosen account
    public void AccountConflictResolved(flareUser chosenUser)
    {
        BlitzPlayerPrefs.SetString("flarePlatformUserID", chosenUser.platformUserId);
        BlitzPlayerPrefs.SetString("flarePass", chosenUser.password);

        this.AttemptLogin(BlitzPlayerPrefs.GetInt("userID"), BlitzPlayerPrefs.GetString("userPass"), true);

    }

    /// <summary>
    /// Shape of the create-user reply; every field except loginType is read in
    /// Response_CreateNewUser.
    /// </summary>
    private class newUserLoginObj
    {
        public bool success;
        public int loginType;
        public int userID;
        public string pass;
        public string flarePlatformUserID;
        public string flarePass;
        public string abTest;
    }
    /// <summary>
    /// Flare section of the login reply; Response_Login reads only its sessionId.
    /// </summary>
    private class flareLoginResponse
    {
        public bool success;
        public int statusCode;
        public string platformUserId;
        public string password;
        public string status;
        public string sessionId;
        public string countryFromIp;
    }
    private class flareErrorData
    {
        public bool success;
        public flareLoginData flare;
    }
    private class flareLoginData
    {
        public string status;
        public string sessionId;
        public string countryFromIp;
        public flareUser user;
        public flareUser conflictingUser;
    }
    /// <summary>
    /// Public because AccountConflictResolved, which is public, takes it as its parameter.
    /// </summary>
    public class flareUser
    {
        public string platformUserId;
        public string password;
    }
    /// <summary>
    /// Login reply shape, matched to JSON keys by field name. errorCode is checked for suspension,
    /// and code is checked for the flare exception.
    /// </summary>
    class LoginObj
    {
        public bool success;
        /// <summary>
        /// The empty-string default, kept because nulls are ignored when reading the reply, gives
        /// the flare-exception branch a string to call Replace on when error is missing or null.
        /// </summary>
        public string error = String.Empty;
        public aUser userData;
        public flareLoginResponse flare;
        public int errorCode;
        public int errorNum;
        public int code;
        public long DBTime;
        public int guild_chat_update_time;
        public int guild_activity_log_update_time;
        public ServerObjects.EventData eventData;
        public ServerObjects.DungeonInfo dungeonInfo;
        public ServerObjects.profileStatsObj stats;
        public ServerObjects.GuildInfo guildInfo;
        /// <summary>
        /// Not read in this class; tiered gacha data is taken from the user section's tiered_gacahs
        /// field instead.
        /// </summary>
        public Dictionary<string, ServerObjects.TieredGachaProgress> tiered_gachas;
        public Dictionary<string, ProgressionEventProgress> allProgressionEventProgress;
        public List<ServerObjects.GuildGift> gGifts;
    }

    /// <summary>
    /// User section of the login reply; a field is filled only when the JSON has a key with exactly
    /// the same name.
    /// </summary>
    class aUser
    {
        public int userID;
        public string username;
        public long exp;
        public Dictionary<int, int> keys;
        public Dictionary<int, Unit> units;
        public Dictionary<int, int> items;
        public Dictionary<int, long> currency;
        public Dictionary<int, Pet> pets;
        public DailyHeroPiece dailyHeroPieces;
        public DailyHeroPieceNew[] dailyHeroPiecesNew;
        public Dictionary<int, DataUsedStamina> stamina;
        public friendsObj[] friends;
        public int[] pvpDefenders;
        public int numTrophies;
        public int pvpDailyKills;
        public long pvpChestResetTS;
        public ActiveQuest[] activeQuests;
        public int[] ABGroups;
        public DailyShopHero dailyShopHero;
        public long creationTimestamp;
        public List<string> challengeEventBattleIDsCollected;
        public int guildId;
        public Dictionary<string, ServerObjects.TieredGachaProgress> tiered_gacahs;


    }

    class loginGuildInfo
    {
        public bool success;
        public ServerObjects.GuildInfo guildInfo;
    }

    /// <summary>
    /// One friendship record between two character classes, with the exp to add for that pair.
    /// </summary>
    class friendsObj {
        public int classID1;
        public int classID2;
        public int exp;
    }
}
