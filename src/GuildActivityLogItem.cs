/*
 * Turns one guild log entry (a server activity record, a pending join request or a chat message)
 * into a row of the guild activity UI. Each Initialize overload turns on its own panel (header,
 * message or requestJoin) and fills its texts, with most activity types going through SetHeader.
 * Donations by the same player can be folded into one row: the caller tests IsDonationMatch, then
 * calls CombineDonationLog, which adds to running totals. Clicks toggle a selection shared through
 * menu_Guild.currentSelectedUserID and report it through clickCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class GuildActivityLogItem : MonoBehaviour
{
	/// <summary>
	/// Category of the row, set by whichever Initialize ran; OnItemClicked uses it to keep join
	/// request rows from being selected.
	/// </summary>
	public GuildLogItemType Itemtype;
	
	public GameObject header;
	public GameObject message;
	public GameObject requestJoin;
	
	public Text headerPlayerNameText;
	public Text headerMessageText;
	public Text headerElaspedTimeText;
	
	public Text messagePlayerNameText;
	public Text messagePlayerRankText;
	public Text messageText;
	public Text messageElapsedTimeText;
	
	public Text requestNameText;
	public Text requestQuestionText;
	
	public Button buttonAccept;
	public Button buttonReject;
	
	/// <summary>
	/// Receives the anchor position, the selected user id, that user's display name and whether the
	/// row is now selected; a deselection always sends 0, null and false.
	/// </summary>
	public Action <Vector3, int, string, bool> clickCallback;
	public Transform modifyAnchor;
	
	public enum GuildLogItemType 
	{ 
		Default,
		Activity,
		Donation,
		Chat,
		JoinRequest,
		GuildGift
	}
	
	/// <summary>
	/// Becomes true only in the USER_DONATE case, so IsDonationMatch rejects every other row.
	/// </summary>
	private bool isDonation;
	/// <summary>
	/// Zero means no usable player id, and OnItemClicked will not select such a row.
	/// </summary>
	private int userID = 0;
	private string userName;
	/// <summary>
	/// Stays -1 until Initialize(JoinRequest) stores the server request id that the accept and
	/// reject handlers send.
	/// </summary>
	private long requestID = -1;
	/// <summary>
	/// Running totals for a donation row, seeded in Initialize and increased by CombineDonationLog.
	/// </summary>
	private int tokenCount;
	private int earnedXP;
	
	public int GetUserID()
	{
		return userID;
	}
		
	void Awake()
	{
		
	}
	
	public void Initialize(ServerObjects.GuildActivityLog log)
	{
		ActivityLogType type = (ActivityLogType) log.activityType;
		// val1 is read as the acting player's id for every log type; a non-numeric value leaves
		// userID at 0, which makes the row unselectable.
		if (!int.TryParse(log.val1,out userID))
		{
			userID = 0;
		}
		
		switch (type)
		{
			case ActivityLogType.GUILD_CREATED:
				Itemtype = GuildLogItemType.Activity;
				SetHeader(
					log.val2,
					ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_CreatedGuild,
					log.elapsedTime,
					Color.white
				);
				break;
			case ActivityLogType.USER_JOINED:
				Itemtype = GuildLogItemType.Activity;
				SetHeader(
					log.val2,
					ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerJoinedGuild,
					log.elapsedTime,
					new Color(0.54f,1,0.39f)
				);
				break;
			case ActivityLogType.USER_ADDED:
				Itemtype = GuildLogItemType.Activity;
				SetHeader(
					log.val2,
					ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerJoinedGuild,
					log.elapsedTime,
					new Color(0.54f,1,0.39f)
				);
				break;
			case ActivityLogType.USER_LEFT:
				Itemtype = GuildLogItemType.Activity;
				SetHeader(
					log.val2,
					ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerLeftGuild,
					log.elapsedTime,
					new Color(1,0.4f,0.4f)
				);
				break;
			case ActivityLogType.USER_RANK_CHANGE:
				Itemtype = GuildLogItemType.Activity;
				int oldRankInt = 0;
				int newRankInt = 0;
				// When either rank string fails to parse, SetHeader is never called, so this row
				// gets no header text.
				if (int.TryParse(log.val5,out oldRankInt) && int.TryParse(log.val6,out newRankInt))
				{
					string msg = string.Empty;
					
					// A higher new rank number counts as a promotion and an equal or lower one
					// uses the demotion text; for example val5 "3" and val6 "1" give the demoted
					// message. Both texts name the target player from val4 and show the new rank's
					// name.
					if (oldRankInt < newRankInt)
					{
						msg = string.Format(ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PromotedPlayer, GetSafeName (log.val4), Guild.GetRankNameForRank(newRankInt));
					}
					else
					{
						msg = string.Format(ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_DemotedPlayer, GetSafeName (log.val4), Guild.GetRankNameForRank(newRankInt));
					}
				
					string player = log.val2;
					
					SetHeader(
						player,
						msg,
						log.elapsedTime,
						Color.white
					);		
				}

				break;
			case ActivityLogType.USER_DONATE:
				Itemtype = GuildLogItemType.Donation;
				isDonation = true;
				// A failed parse sets the total to 0. This first header shows the raw val5 and
				// val3 strings, while later merges show the summed numbers.
				int.TryParse(log.val3, out earnedXP);
				int.TryParse(log.val5, out tokenCount);
				int.TryParse(log.val1, out userID);
			
				SetHeader(
					log.val2,
					String.Format(ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_DonatedTokens, log.val5, log.val3),
					log.elapsedTime,
					Color.white
				);
				break;
			case ActivityLogType.USER_MESSAGE:
				Itemtype = GuildLogItemType.Chat;
				// Only makes the message panel visible; none of its texts are filled from the log
				// entry.
				SetMessage();
				break;
			case ActivityLogType.USER_KICKED:
				Itemtype = GuildLogItemType.Activity;
			
				SetHeader(
					log.val2,
					string.Format(ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerKicked, string.Empty, GetSafeName(log.val4)),
					log.elapsedTime,
					Color.red
				);
				break;
			case ActivityLogType.TITAN_LEVELUP:
				Itemtype = GuildLogItemType.Activity;
			
				SetHeader(
					string.Empty,
					ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_TitanLevelledUp,
					log.elapsedTime,
					Color.white
				);
				break;
			case ActivityLogType.TITAN_CHANGE:
				Itemtype = GuildLogItemType.Activity;
			
				SetHeader(
					string.Empty,
					ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_TitanWasChanged,
					log.elapsedTime,
					Color.white
				);
				break;
			case ActivityLogType.GUILD_GIFT:
				Itemtype = GuildLogItemType.GuildGift;
				
				// val3 holds the gift item's name id, looked up to get its localized display name.
				GSItem gift = GSItem.ByNameId(log.val3);
				SetHeader(log.val2,
					LocUtil.Localize("TXT_UI_Gift_Header", gift.localizedDisplayName),
					log.elapsedTime,
					Color.white);
				break;
			case ActivityLogType.LEVEL_REACHED:
				Itemtype = GuildLogItemType.Activity;
				
				SetHeader(log.val2,
					LocUtil.Localize("TXT_Activiy_Level", log.val3),
					log.elapsedTime,
					Color.white);				
				break;
			case ActivityLogType.HERO_SUMMONED:
				Itemtype = GuildLogItemType.Activity;
				
				// Convert.ToInt32 throws FormatException for a non-numeric val3, unlike the
				// TryParse calls used elsewhere. The rarity colour goes into the text as a "#"
				// plus RGBA hex string.
				GSCharacter hero = GSCharacter.ByClassID(Convert.ToInt32(log.val3));
				SetHeader(log.val2,
					LocUtil.Localize("TXT_Activity_Hero", hero.localizedRarityName,  hero.localizedDisplayName+" "+hero.localizedName, "#"+ColorUtility.ToHtmlStringRGBA(hero.rarityColor)),
					log.elapsedTime,
					Color.white);				
				break;
			case ActivityLogType.SHARED_EVENT:
				// val4 is used as the localization key itself, with val3 as its argument; this
				// case does not set Itemtype.
				SetHeader(log.val2,
					LocUtil.Localize(log.val4, log.val3),
					log.elapsedTime,
					Color.white);				
				break;

		}
	}
	
	public void Initialize(ServerObjects.JoinRequest request)
	{
		requestJoin.SetActive(true);
		userID = request.userID;
		Itemtype = GuildLogItemType.JoinRequest;
		requestNameText.text = GetSafeName(request.username);
		userName = requestNameText.text;
		requestID = request.requestID;
		requestQuestionText.text = ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_JoinRequest;
		
		// The accept and reject buttons look active only when the current user's rank value is at
		// least SECOND_IN_COMMAND, and a user not found in the guild sees them greyed. The click
		// handlers repeat the same check before sending anything.
		GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
		if (member != null)
		{
			GuildRank rank = member.MemberRank;
			if ((int)rank >= (int)GuildRank.SECOND_IN_COMMAND)
			{
				UIDesaturater.SetDesaturated(buttonAccept.gameObject, false);
				UIDesaturater.SetDesaturated(buttonReject.gameObject, false);
			}
			else
			{
				UIDesaturater.SetDesaturated(buttonAccept.gameObject, true);
				UIDesaturater.SetDesaturated(buttonReject.gameObject, true);
			}
		}
		else
		{
			UIDesaturater.SetDesaturated(buttonAccept.gameObject, true);
			UIDesaturater.SetDesaturated(buttonReject.gameObject, true);
		}
	}
	
	public void Initialize(GuildChatMessage msg)
	{
		Itemtype = GuildLogItemType.Chat;
		// The age in seconds is the current DB time minus the message timestamp; for example now
		// 1000060 and ts 1000000 give 60, formatted as day/hour/min/sec letters.
		string timeAgo = TimeStringConverter.SecToString((int)(DBTimeHelper.GetCurrentDBTimestamp() - msg.ts),TimeStringConverter.timeFormat.dayHourMinSec_Letters);
		userID = msg.userID;
		// Your own messages show the localized "You" label in upper case instead of the stored
		// username.
		if (msg.userID == BlitzHelper.currentUser.ID)
		{
			//this is your text
			messagePlayerNameText.text = ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_You.ToUpper();
			GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(msg.userID);
			
			// messagePlayerRankText may be unassigned, so each write to it checks for null.
			if (member != null && messagePlayerRankText != null)
			{
				messagePlayerRankText.text = menu_Guild.GetRankStringForRank(member.MemberRank);
			}
		}
		else
		{
			messagePlayerNameText.text = GetSafeName(msg.username);
			userName = messagePlayerNameText.text;
			GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(msg.userID);
			if (member != null && messagePlayerRankText != null)
			{
				messagePlayerRankText.text = menu_Guild.GetRankStringForRank(member.MemberRank);
			}
			else if (messagePlayerRankText != null)
			{
				messagePlayerRankText.text = string.Empty;
			}
		}
		message.SetActive (true);
		messageText.text = msg.msg;
		messageElapsedTimeText.text = timeAgo;
	}
	
	/// <summary>
	/// Shared by all activity rows: shows the header panel, decodes the name and colours the
	/// message. It also stores the decoded name as userName, which OnItemClicked passes to
	/// clickCallback.
	/// </summary>
	public void SetHeader(string playerName, string message, long elapsed, Color messageColor)
	{
		header.SetActive(true);
		headerPlayerNameText.text = GetSafeName (playerName);
		headerMessageText.text = message;
		headerMessageText.color = messageColor;
		// The long elapsed value is cast to int seconds before formatting.
		headerElaspedTimeText.text = TimeStringConverter.SecToString((int)elapsed, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
		userName = GetSafeName (playerName);
	}
	
	public void SetMessage()
	{
		this.message.SetActive(true);
	}


	/// <summary>
	/// True only when this row is a donation row, the log is also a donation, and the player id
	/// parsed from the log's val1 equals this row's userID; an unparsable val1 compares as 0.
	/// </summary>
	public bool IsDonationMatch(ServerObjects.GuildActivityLog log)
	{
		if (isDonation &&  log.activityType == (int)ActivityLogType.USER_DONATE)
		{
			int playerID = 0;
			int.TryParse(log.val1, out playerID);
			
			if (userID == playerID)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Adds the log's XP (val3) and tokens (val5) to the totals and rewrites the header with the
	/// new log's name and elapsed time. For example, a row holding 10 tokens and 20 XP, merged with
	/// val5 "5" and val3 "8", shows 15 tokens and 28 XP. Unparsable values add 0.
	/// </summary>
	public void CombineDonationLog(ServerObjects.GuildActivityLog log)
	{
		int xp;
		int tokens = 0;
		
		int.TryParse(log.val3, out xp);
		int.TryParse(log.val5, out tokens);
		
		earnedXP += xp;
		tokenCount += tokens;
		
		SetHeader(
			log.val2,
			String.Format(ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_DonatedTokens, tokenCount.ToString(), earnedXP.ToString()),
			log.elapsedTime,
			Color.white
		);
	}
	
	/// <summary>
	/// Null or empty input returns an empty string, so DecodeNonAsciiString is only called with
	/// text.
	/// </summary>
	public static string GetSafeName(string rawName)
	{
		if (string.IsNullOrEmpty(rawName))
		{
			return string.Empty;
		}
		else
		{
			return GameUtil.DecodeNonAsciiString(rawName);
		}		
	}
	
	/// <summary>
	/// Clears the selection through the callback and the shared id first, then opens the profile
	/// for this row's userID.
	/// </summary>
	public void ProfileButtonClicked()
	{
		clickCallback(modifyAnchor.position, 0, null, false);
		menu_Guild.currentSelectedUserID = 0;
		VillageManager.Instance.OpenPlayerProfile(userID);
	}
	
	/// <summary>
	/// Acts only for a member whose rank value is at least SECOND_IN_COMMAND; the row is hidden on
	/// a successful response and stays visible otherwise.
	/// </summary>
	public void RejectButtonClicked()
	{
		GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
		if (member != null)
		{
			GuildRank rank = member.MemberRank;
			if ((int)rank >= (int)GuildRank.SECOND_IN_COMMAND)
			{
				Singleton<GuildManager>.Instance.RejectJoinRequest(requestID,(response) => {
					if (response.success)
					{
						this.gameObject.SetActive(false);
					}
				});
			}
		}
	}
	
	/// <summary>
	/// Uses the same rank check as the reject handler; a successful accept hides the row and
	/// records a guild join in analytics.
	/// </summary>
	public void JoinButtonClicked()
	{
		GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
		if (member != null)
		{
			GuildRank rank = member.MemberRank;
			if ((int)rank >= (int)GuildRank.SECOND_IN_COMMAND)
			{
				Singleton<GuildManager>.Instance.AcceptJoinRequest(requestID,(response)=>{
					if (response.success)
					{
						this.gameObject.SetActive(false);
						Singleton<AnalyticsManager>.Instance.GuildJoined(true);
					}				
				});
			}
		}
	}
	
	/// <summary>
	/// Works as a toggle. A non-request row with a non-zero userID becomes selected unless it is
	/// already the selected one, and any other case clears the selection. For example, a first
	/// click on user 42 stores 42 and sends (42, name, true); a second click finds 42 stored and
	/// sends (0, null, false).
	/// </summary>
	public void OnItemClicked()
	{
		if (this.Itemtype != GuildLogItemType.JoinRequest &&
		    this.userID != 0 &&
		    (menu_Guild.currentSelectedUserID != userID || menu_Guild.currentSelectedUserID == 0))
		{
			menu_Guild.currentSelectedUserID = userID;
			clickCallback(modifyAnchor.position, userID, userName, true);
		}
		else
		{
			menu_Guild.currentSelectedUserID = 0;
			clickCallback(modifyAnchor.position, 0, null, false);
		}
	}
	

}
