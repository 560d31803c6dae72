/*
 * Keeps a local copy of the player's guild data (activity log, chat messages, join requests and
 * unopened chests) and passes guild actions on to ServerManager. Each Set method replaces its
 * dictionary wholesale. SetChatMessages and SetActivityLogs then call RebuildChatStack, which
 * merges all three dictionaries into one list ordered by timestamp and updates the guild chat
 * alert count. GetNextTickerMessage walks that list one entry per call, keeping its position in
 * m_LastSeen and saving the last shown timestamp in PlayerPrefs so the ticker can resume later. A
 * coroutine started in Start re-requests activity log and chat from the server at a fixed
 * interval.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
using Newtonsoft.Json;

public class GuildManager : Singleton<GuildManager>
{
	/// <summary>
	/// One row of the merged chat stack. m_id is the key into m_GuildActivityLog, m_Messages or
	/// m_JoinRequests, depending on m_ChatType. m_ts is the sort timestamp, and m_UserId is the
	/// author, or 0 when it is unknown.
	/// </summary>
	public class ChatEntry
	{
		public ChatType m_ChatType;
		public int m_id;
		public long m_ts;
		public int m_UserId;
	}

	/// <summary>
	/// Set once the ticker has shown the last stack entry; RebuildChatStack clears it and advances
	/// m_LastSeen when new entries arrive.
	/// </summary>
	private bool m_EndReached;
	private bool m_LeadershipTransferAvailable;
	private bool m_GotMessages;
	/// <summary>
	/// One-shot flag raised by RebuildChatStack when the stack grew; it is read and cleared by
	/// ChatRefreshed.
	/// </summary>
	private bool m_RefreshedChat;

	/// <summary>
	/// Created once in Start and reused by every CycleRefresh pass.
	/// </summary>
	private WaitForSeconds m_UpdateDelay;

	public Dictionary<int, GuildActivityLog> m_GuildActivityLog = new Dictionary<int, GuildActivityLog>();
	public Dictionary<int, JoinRequest> m_JoinRequests = new Dictionary<int, JoinRequest>();
	public Dictionary<int, GuildChatMessage> m_Messages = new Dictionary<int, GuildChatMessage>();
	List<ChatEntry> m_ChatStack = new List<ChatEntry>();

	/// <summary>
	/// Index into m_ChatStack of the next entry the ticker will show. -1 means the index must be
	/// found from the stored LastChatSeenTime on the next ticker call; Leave resets it to -1.
	/// </summary>
	private int m_LastSeen = -1;

	public bool IsLeadershipTransferAvailable()
	{
		return m_LeadershipTransferAvailable;
	}

	public void SetLeadershipTransfer(bool available)
	{
		m_LeadershipTransferAvailable = available;
	}

	public void Start()
	{
		// Uses 300 seconds when there is no current user; otherwise the user's guildChatUpdateTime
		// sets the interval.
		float refreshInterval = 300.0f;
		if (BlitzHelper.currentUser != null)
		{
			refreshInterval = BlitzHelper.currentUser.guildChatUpdateTime;
		}
		m_UpdateDelay = new WaitForSeconds(refreshInterval);
		StartCoroutine(CycleRefresh());
	}

	public bool GotMessages
	{
		get { return m_GotMessages; }
	}

	public void GetBasicGuildInfo()
	{
		// Requests only the activity log and chat, with a callback that ignores the response.
		GetLocalGuildInfo(true, false, true, false, delegate (ServerObj_Response resp)
		{
		});
	}

	/// <summary>
	/// Replaces all chat messages with ones parsed from JSON strings, keyed by msgNum. Null or
	/// unparsable strings are skipped, and parse failures are logged. A duplicate msgNum makes
	/// Dictionary.Add throw before the stack is rebuilt.
	/// </summary>
	public void SetChatMessages(string[] messages)
	{
		m_Messages.Clear();
		GuildChatMessage msg = null;
		for (int i = 0; i < messages.Length; ++i)
		{
			msg = null;
			if (messages[i] != null)
			{
				try
				{
					msg = JsonConvert.DeserializeObject<GuildChatMessage>(messages[i]);
				}
				catch (Exception e)
				{
					Debug.LogError("<color=green>[GUILD]<-- </color> could not parse chat message: " + messages[i] +
						"\nerror: " + e);
				}
				if (msg != null)
				{
					m_Messages.Add(msg.msgNum, msg);
				}
			}
		}
		RebuildChatStack();
	}

	/// <summary>
	/// Replaces the join requests, keyed by requestID, and throws on a duplicate id. Unlike the
	/// other setters it does not rebuild the chat stack, so new requests reach the ticker only at
	/// the next RebuildChatStack.
	/// </summary>
	public void SetJoinRequests(JoinRequest[] requests)
	{
		m_JoinRequests.Clear();
		for (int i = 0; i < requests.Length; ++i)
		{
			m_JoinRequests.Add(requests[i].requestID, requests[i]);
		}
	}

	/// <summary>
	/// Replaces the activity log keyed by id, where a duplicate id throws, then rebuilds the merged
	/// stack.
	/// </summary>
	public void SetActivityLogs(GuildActivityLog[] logs)
	{
		m_GuildActivityLog.Clear();
		for (int i = 0; i < logs.Length; ++i)
		{
			m_GuildActivityLog.Add(logs[i].id, logs[i]);
		}
		RebuildChatStack();
	}

	/// <summary>
	/// Fills the three Text fields with the next entry that can be displayed, and returns true
	/// while entries remain after it. rolledBack marks a retry that stepped back one entry; in that
	/// mode the position does not advance. Entries from the current user, donations and join
	/// requests are skipped by recursing to the following entry.
	/// </summary>
	public bool GetNextTickerMessage(Text name, Text rank, Text message, bool rolledBack = false)
	{
		if (m_ChatStack == null)
		{
			return false;
		}

		// Hides all three fields when the stack is empty, when the position is more than one past
		// the end, or when a rollback stepped before the first entry.
		if (m_ChatStack.Count == 0 || (m_LastSeen >= 0 && m_LastSeen > m_ChatStack.Count)
			|| (m_LastSeen < 0 && rolledBack))
		{
			name.gameObject.SetActive(false);
			rank.gameObject.SetActive(false);
			message.gameObject.SetActive(false);
			return false;
		}

		// On the first call after a reset, starts at the oldest entry whose timestamp is at or
		// after the stored LastChatSeenTime. Example: a stored 500 with stack timestamps 100, 480
		// and 520 gives index 2. If no entry qualifies, the index stays -1 and is handled below.
		if (m_LastSeen < 0)
		{
			long lastSeenTs = Convert.ToInt64(PlayerPrefs.GetString("LastChatSeenTime", "0"));
			for (int i = 0; i < m_ChatStack.Count; ++i)
			{
				if (m_ChatStack[i].m_ts >= lastSeenTs)
				{
					m_LastSeen = i;
					break;
				}
			}
		}

		// Reached when m_LastSeen equals Count, which the strict check above lets through; the
		// index is clamped to the last entry.
		if (m_LastSeen >= m_ChatStack.Count)
		{
			Debug.LogWarning("GuildManager: Not sure how this happened but the last seen index is greater than the stacks count");
			if (m_ChatStack.Count > 0)
			{
				m_LastSeen = m_ChatStack.Count - 1;
			}
			else
			{
				name.gameObject.SetActive(false);
				rank.gameObject.SetActive(false);
				message.gameObject.SetActive(false);
				return false;
			}
		}

		// Every stack entry is older than the stored time, so the newest entry is shown and the
		// stored time is reset to "0".
		if (m_LastSeen < 0)
		{
			m_LastSeen = m_ChatStack.Count - 1;
			PlayerPrefs.SetString("LastChatSeenTime", "0");
		}

		ChatEntry chat = m_ChatStack[m_LastSeen];

		// Advances for the next call unless this is the last entry or a rollback; otherwise it
		// marks the end, so the method returns false.
		if (m_LastSeen < m_ChatStack.Count - 1 && !rolledBack)
		{
			m_LastSeen++;
		}
		else
		{
			m_EndReached = true;
		}


		name.gameObject.SetActive(true);
		message.gameObject.SetActive(true);
		GuildMember member = null;
		string nameText = "EMPTY";
		switch (chat.m_ChatType)
		{
			case ChatType.activity:
			{
				// Skips the user's own activity. If the end is reached and nothing has been shown
				// yet (empty name text), it steps back one and shows the previous entry as a
				// rollback; otherwise it recurses forward, or returns false at the end. Example:
				// with stack [A from another user, B own], m_LastSeen at 1 and an empty name, B
				// sets m_EndReached and is skipped, m_LastSeen becomes 0, and the rollback call
				// shows A and returns false.
				if (m_GuildActivityLog[chat.m_id].val1 == BlitzHelper.currentUser.ID.ToString())
				{
					if (string.IsNullOrEmpty(name.text) && m_EndReached)
					{
						--m_LastSeen;
						return GetNextTickerMessage(name, rank, message, true);
					}
					return m_EndReached ? false : GetNextTickerMessage(name, rank, message, false);
				}
				member = BlitzHelper.currentUser.guild.GetGuildMemberByID(Convert.ToInt32(m_GuildActivityLog[chat.m_id].val1));

				// nameText stays "EMPTY" when val2 is empty.
				if (!string.IsNullOrEmpty(m_GuildActivityLog[chat.m_id].val2))
				{
					nameText = m_GuildActivityLog[chat.m_id].val2;
				}

				string msgText = string.Empty;
				switch ((ActivityLogType)m_GuildActivityLog[chat.m_id].activityType)
				{
					case ActivityLogType.GUILD_CREATED:
					{
						msgText = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_CreatedGuild;
					}
					break;
					case ActivityLogType.USER_JOINED:
					{
						msgText = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerJoinedGuild;
					}
					break;
					case ActivityLogType.USER_ADDED:
					{
						msgText = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerJoinedGuild;
					}
					break;
					case ActivityLogType.USER_LEFT:
					{
						msgText = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerLeftGuild;
					}
					break;
					case ActivityLogType.USER_RANK_CHANGE:
					{
						int oldRank = 0;
						int newRank = 0;
						// val5 and val6 hold the old and new rank. If either fails to parse, the
						// message stays empty; equal ranks count as a demotion.
						if (Int32.TryParse(m_GuildActivityLog[chat.m_id].val5, out oldRank) &&
							Int32.TryParse(m_GuildActivityLog[chat.m_id].val6, out newRank))
						{
							if (oldRank < newRank)
							{ //they got promoted
								msgText = string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PromotedPlayer, GuildActivityLogItem.GetSafeName(m_GuildActivityLog[chat.m_id].val4),
										  Guild.GetRankNameForRank(newRank));
							}
							else
							{
								msgText = string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_DemotedPlayer, GuildActivityLogItem.GetSafeName(m_GuildActivityLog[chat.m_id].val4),
										  Guild.GetRankNameForRank(newRank));
							}
						}
					}
					break;
					case ActivityLogType.USER_DONATE:
					{
						if (string.IsNullOrEmpty(name.text) && m_EndReached)
						{
							--m_LastSeen;
							return GetNextTickerMessage(name, rank, message, true);
						}
						return m_EndReached ? false : GetNextTickerMessage(name, rank, message, false);
					}
					// No message text is set here, so the ticker shows the name with an empty
					// message.
					case ActivityLogType.USER_MESSAGE:
					{
					}
					break;
					case ActivityLogType.USER_KICKED:
					{
						msgText = string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerKicked, string.Empty, m_GuildActivityLog[chat.m_id].val4);
					}
					break;
					case ActivityLogType.TITAN_LEVELUP:
					{
						// Titan events have no acting member, so the name is blank and the rank
						// label is hidden.
						member = null;
						nameText = string.Empty;
						msgText = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_TitanLevelledUp;
					}
					break;
					case ActivityLogType.TITAN_CHANGE:
					{
						member = null;
						nameText = string.Empty;
						msgText = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_TitanWasChanged;
					}
					break;
					case ActivityLogType.GUILD_GIFT:
						{
						GSItem item = GSItem.ByNameId(m_GuildActivityLog[chat.m_id].val3);
						msgText = LocUtil.Localize("TXT_UI_Gift_Header", new object[]{item.localizedDisplayName});
					}
						break;
					case ActivityLogType.LEVEL_REACHED:
						{
						msgText = LocUtil.Localize("TXT_Activiy_Level", new object[]{m_GuildActivityLog[chat.m_id].val3});
						}
						break;
					case ActivityLogType.HERO_SUMMONED:
						{
						GSCharacter hero = GSCharacter.ByClassID(Convert.ToInt32(m_GuildActivityLog[chat.m_id].val3));
						msgText = LocUtil.Localize("TXT_Activity_Hero", 
                            new object[]{hero.localizedRarityName, hero.localizedDisplayName + " " + hero.localizedName, "#" + ColorUtility.ToHtmlStringRGBA(hero.rarityColor) });
						}
						break;
					 case ActivityLogType.SHARED_EVENT:
						{
						// val4 serves as the localization key and val3 as its single argument.
						msgText = LocUtil.Localize(m_GuildActivityLog[chat.m_id].val4, new object[]{m_GuildActivityLog[chat.m_id].val3});
						}
						break;
				}

				message.text = msgText;
				name.text = GameUtil.DecodeNonAsciiString(nameText);
				break;
			}
			case ChatType.join_request:
			{
				if (string.IsNullOrEmpty(name.text) && m_EndReached)
				{
					--m_LastSeen;
					return GetNextTickerMessage(name, rank, message, true);
				}
				return m_EndReached ? false : GetNextTickerMessage(name, rank, message, false);
			}
			case ChatType.message:
			{
				// Skips the user's own messages, using the same rollback rule as own activity.
				if (m_Messages[chat.m_id].userID == BlitzHelper.currentUser.ID)
				{
					if (string.IsNullOrEmpty(name.text) && m_EndReached)
					{
						--m_LastSeen;
						return GetNextTickerMessage(name, rank, message, true);
					}
					return m_EndReached ? false : GetNextTickerMessage(name, rank, message, false);
				}
				if (!string.IsNullOrEmpty(m_Messages[chat.m_id].username))
				{
					nameText = m_Messages[chat.m_id].username;
				}
				name.text = GameUtil.DecodeNonAsciiString(nameText);
				message.text = m_Messages[chat.m_id].msg;
				member = BlitzHelper.currentUser.guild.GetGuildMemberByID(Convert.ToInt32(m_Messages[chat.m_id].userID));
			}
			break;
		}

		// The rank label gets text for any known member but is visible only for a guild leader or
		// vice leader.
		if (member != null && message != null)
		{
			rank.text = menu_Guild.GetRankStringForRank(member.MemberRank);
			rank.gameObject.SetActive(member.MemberRank == GuildRank.GuildLeader || member.MemberRank == GuildRank.ViceLeader);
		}
		else
		{
			rank.gameObject.SetActive(false);
		}

		// Saves the shown entry's timestamp so that a later reset of m_LastSeen resumes from here;
		// in a recursive chain only the call that displays an entry reaches this line.
		PlayerPrefs.SetString("LastChatSeenTime", chat.m_ts.ToString());
		return !m_EndReached;
	}

	/// <summary>
	/// Reports whether the stack grew since the last call and clears the flag, so each growth is
	/// reported once.
	/// </summary>
	public bool ChatRefreshed()
	{
		bool b = m_RefreshedChat;
		m_RefreshedChat = false;
		return b;
	}

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for an unknown id; the same holds for
	/// GetRequests and GetMessage.
	/// </summary>
	public GuildActivityLog GetLog(int id)
	{
		return m_GuildActivityLog[id];
	}

	public JoinRequest GetRequests(int id)
	{
		return m_JoinRequests[id];
	}

	public GuildChatMessage GetMessage(int id)
	{
		return m_Messages[id];
	}

	public List<ChatEntry> ChatStack
	{
		get { return m_ChatStack; }
	}

	/// <summary>
	/// Rebuilds the merged stack from the three dictionaries and sorts it oldest first.
	/// m_GotMessages is set even when every source is empty.
	/// </summary>
	public void RebuildChatStack()
	{
		int tempStackSize = m_ChatStack.Count;
		m_ChatStack.Clear();
		m_GotMessages = true;

		//Build stack of chats, activity logs to string
		foreach (KeyValuePair<int, GuildActivityLog> entry in m_GuildActivityLog)
		{
			ChatEntry chatEntry = new ChatEntry();
			chatEntry.m_ChatType = ChatType.activity;
			chatEntry.m_id = entry.Key;
			chatEntry.m_ts = entry.Value.ts;
			// A val1 that is not an integer leaves m_UserId at 0, which keeps the entry out of the
			// notification count.
			int.TryParse(entry.Value.val1, out chatEntry.m_UserId);
			m_ChatStack.Add(chatEntry);
		}

		foreach (KeyValuePair<int, GuildChatMessage> entry in m_Messages)
		{
			ChatEntry chatEntry = new ChatEntry();

			chatEntry.m_ChatType = ChatType.message;
			chatEntry.m_id = entry.Key;
			chatEntry.m_ts = entry.Value.ts;
			chatEntry.m_UserId = entry.Value.userID;

			m_ChatStack.Add(chatEntry);
		}

		foreach (KeyValuePair<int, JoinRequest> entry in m_JoinRequests)
		{
			ChatEntry chatEntry = new ChatEntry();
			chatEntry.m_ChatType = ChatType.join_request;
			chatEntry.m_id = entry.Key;
			//elapsedTime is seconds since the creation of the request... the timestamps are in different fomats so converting it here
			chatEntry.m_ts = DBTimeHelper.GetCurrentDBTimestamp() - entry.Value.elapsedTime;
			chatEntry.m_UserId = entry.Value.userID;
			m_ChatStack.Add(chatEntry);
		}

		// List.Sort is not stable, so entries with equal timestamps may come out in any order.
		m_ChatStack.Sort((x, y) => { return x.m_ts.CompareTo(y.m_ts); });

		// Reads the LastSeenChat key through BlitzPlayerPrefs, a different key from the ticker's
		// LastChatSeenTime. A value that is not numeric makes Convert.ToInt64 throw.
		string lastSeenValue = BlitzPlayerPrefs.GetString("LastSeenChat", "0");
		long time = 0;
		if (!string.IsNullOrEmpty(lastSeenValue))
		{
			time = Convert.ToInt64(lastSeenValue);
		}

		// Growth is judged by count alone. Example: going from 5 to 7 entries with the ticker
		// ended at index 4 clears m_EndReached and moves m_LastSeen to 5, the first new entry. A
		// refresh with the same count but different entries raises no flag.
		if (tempStackSize < m_ChatStack.Count)
		{
			m_RefreshedChat = true;
			if (m_EndReached)
			{
				m_EndReached = false;
				++m_LastSeen;
			}
		}

		int notificationCounter = 0;
		// Counts entries newer than the stored time that have a known author other than the
		// current user.
		for (int i = 0; i < m_ChatStack.Count; ++i)
		{
			if (time < m_ChatStack[i].m_ts && m_ChatStack[i].m_UserId > 0
				   && m_ChatStack[i].m_UserId != BlitzHelper.currentUser.ID)
			{
				++notificationCounter;
			}
		}
		// Removes the old alert and re-adds it with the new count; when the count is zero, any
		// existing alert is left as it is.
		if (notificationCounter > 0)
		{
			AlertManager.Unnotify( AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildChatMessage );
			AlertManager.Notify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, notificationCounter,
								AlertManager.AlertType.New, AlertManager.AlertCategory.GuildChatMessage);
		}
	}

	#region guild chests
	List<GuildUnopenedChest> m_GuildChests = new List<GuildUnopenedChest>();

	/// <summary>
	/// Replaces the queue with a new list copied from the array; chests are kept in the array's
	/// order.
	/// </summary>
	public void SetChests(GuildUnopenedChest[] chests)
	{
		m_GuildChests.Clear();
		m_GuildChests = new List<GuildUnopenedChest>(chests);
	}

	public void AddChest(GuildUnopenedChest chest)
	{
		m_GuildChests.Add(chest);
	}

	/// <summary>
	/// Returns the front of the chest queue, or null when it is empty. ConsumeChest removes that
	/// same front entry and does nothing on an empty queue.
	/// </summary>
	public GuildUnopenedChest NextChest
	{
		get
		{
			if (m_GuildChests.Count > 0)
			{
				return m_GuildChests[0];
			}
			return null;
		}
	}

	public int ChestCount
	{
		get { return m_GuildChests.Count; }
	}

	public void ConsumeChest()
	{
		if (m_GuildChests.Count > 0)
		{
			m_GuildChests.RemoveAt(0);
		}
	}
	#endregion

	/// <summary>
	/// Loops for the object's lifetime. Each cycle waits frame by frame until VillageManager
	/// exists, then waits the refresh interval and requests guild info.
	/// </summary>
	private IEnumerator CycleRefresh()
	{
		while (true)
		{
			while (VillageManager.Instance == null)
			{
				yield return null;
			}
			yield return m_UpdateDelay;
			GetBasicGuildInfo();
		}
	}

    #region outgoing
    /// <summary>
    /// Creates the guild on the sever.
    /// </summary>
    public void Create(Guild guild, Action<ServerObj_Response> resp)
    {
		// When guild is null, nothing is sent and resp is never invoked. Create and Join send the
		// same server message.
		if (guild != null )
        {
            ServerManager.Instance.SendMSG_GuildCreateOrJoin(guild, resp);
        }
    }

	/// <summary>
	/// Edit the specified Guild parameter values. Etc. emblem id
	/// </summary>
	/// <param name="guild">Guild.</param>
	/// <param name="resp">Resp.</param>
	public void Edit(Guild guild, System.Action<ServerObj_Response> resp)
	{
		if( guild != null )
		{
			ServerManager.Instance.SendMSG_GuildEdit(guild, resp);
		}
	}

    /// <summary>
    /// Join the specified guild.
    /// Only sent if the guild is open.
    /// </summary>
    /// <param name="guild">Guild.</param>
    /// <param name="resp">Resp.</param>
    public void Join(Guild guild, Action<ServerObj_Response> resp)
    {
		// Sends only for a guild whose type is Open; otherwise resp is never invoked.
		if (guild != null && guild.guildInfo != null && guild.guildInfo.guildType == (int)GuildType.Open)
        {
            ServerManager.Instance.SendMSG_GuildCreateOrJoin(guild, resp);
        }
    }

    /// <summary>
    /// Leave the current guild
    /// </summary>
    /// <param name="resp">Resp.</param>

    public void Leave(Action<ServerObj_Response> resp)
    {
        // Resets the local ticker state right after sending, without waiting for the server's
        // answer.
        ServerManager.Instance.SendMSG_GuildLeave(resp);
		
		PlayerPrefs.SetString("LastChatSeenTime", "0");
		ChatStack.Clear();
		m_LastSeen = -1;
    }


    /// <summary>
    /// Requests the current guild's activity log, members, chat and gifts.
    /// </summary>

    public void GetLocalGuildInfo(bool getActivityLog, bool getMembers, bool getChat, bool getGifts, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildGetInfo(getActivityLog, getMembers, getChat, getGifts, resp);
    }

    /// <summary>
    /// Gets the guild info.
    /// </summary>
    /// <param name="guildID">Guild ID</param>
    /// <param name="resp">Resp.</param>
    public void GetGuildInfo(int guildID, bool getMembers, Action<ServerObj_Response> resp)
    {
		ServerManager.Instance.SendMSG_GuildGetOtherGuildInfo(guildID, getMembers, resp);
    }

    /// <summary>
    /// Gets the guild activity logs.
    /// </summary>
    /// <param name="resp">Resp.</param>
    public void GetActivityLogs(Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildGetActivityLogs(resp);
    }

    /// <summary>
    /// Adjusts the rank.
    /// </summary>
    /// <param name="userID">User I.</param>
    /// <param name="newRank">New rank.</param>
    /// <param name="resp">Resp.</param>
    public void AdjustRank(int userID, int newRank, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildAdjustRank(userID, newRank, resp);
    }

    /// <summary>
    /// Transfers the leadership.
    /// </summary>
    /// <param name="resp">Resp.</param>
    public void TransferLeadership(Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_TransferLeadership(resp);
    }

    /// <summary>
    /// Rejects the join request.
    /// </summary>
    /// <param name="requestID">Request ID.</param>
    /// <param name="resp">Resp.</param>
	public void RejectJoinRequest(long requestID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildRejectJoinRequest(requestID, resp);
    }

    /// <summary>
    /// Accepts the join request.
    /// </summary>
    /// <param name="requestID">Request ID.</param>
    /// <param name="resp">Resp.</param>
	public void AcceptJoinRequest(long requestID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildAcceptJoinRequest(requestID, resp);
    }

    /// <summary>
    /// Requests to join the guild.
    /// </summary>
    /// <param name="guildID">Guild I.</param>
    /// <param name="resp">Resp.</param>
    public void GuildJoinRequest(int guildID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildJoinRequest(guildID, resp);
    }

    /// <summary>
    /// Joins an open guild.
    /// </summary>
    /// <param name="guildID">Guild I.</param>
    /// <param name="resp">Resp.</param>
    public void GuildJoinOpen(int guildID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildJoinOpenGuild(guildID, resp);
    }

    /// <summary>
    /// Kicks the member from the guild.
    /// </summary>
    /// <param name="memberID">Member I.</param>
    /// <param name="resp">Resp.</param>
    public void KickMember(int memberID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildKickUser(memberID, resp);
    }

    /// <summary>
    /// Browse the Guilds.
    /// </summary>
    /// <param name="resp">Resp.</param>
    public void Browse(Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildBrowse(resp);
    }

    /// <summary>
    /// Token donation is not supported; does nothing.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="qty">Qty.</param>
    /// <param name="resp">Resp.</param>
    public void DonateToken(int id, int qty, Action<ServerObj_Response> resp)
    {
    }

	public void UnlockTitan(int id, Action<ServerObj_Response> resp)
	{
		ServerManager.Instance.SendMSG_GuildUnlockTitan(id, resp);
	}

    /// <summary>
    /// Chat the specified message.
    /// </summary>
    /// <param name="message">Message.</param>
    public void SendChatMessage(string message, Action<ServerObj_Response> resp)
    {
		ServerManager.Instance.SendMSG_GuildSendChat(message, resp);
    }

	public void GetLatestChatMessages(int lastID, Action<ServerObj_Response> resp)
	{
		// Needs the current user to be in a guild, because the guild id is read from
		// BlitzHelper.currentUser.guild.guildInfo.
		ServerManager.Instance.SendMSG_GuildGetLatestChat(lastID, BlitzHelper.currentUser.guild.guildInfo.guildID, resp);
	}

	public void SearchForGuild(string name, Action<ServerObj_Response> resp)
	{
		ServerManager.Instance.SendMSG_GuildSearch(name, resp);
	}

	public void OpenChest(int titanExp, int titanID, Action<ServerObj_Response> resp)
	{
		ServerManager.Instance.SendMSG_GuildOpenChest(titanExp, titanID, resp);
    }

    #endregion

}
