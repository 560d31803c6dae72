/*
 * Shows one row of a guild member list and handles its selection. Initialize fills the avatar,
 * name, level, rank, contribution figure and online status from a GuildMember. The contribution
 * area shows event points when an override leaderboard event or a current tournament exists, and
 * donated guild points otherwise. OnPointerUp toggles the selected row through the shared
 * menu_GuildMembers.currentSelected and reports the change through clickCallback. SetRanking and
 * UpdatePointsText restyle a row after it has been initialized.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;

public class GuildMemberItem : MonoBehaviour, IPointerUpHandler
{
    /// <summary>
    /// Receives the modifyAnchor position, with true when this row becomes selected and false when
    /// it is deselected.
    /// </summary>
    public Action<Vector3, bool> clickCallback;

    public Text nameText;
    public Text levelText;
    public Text rankText;
    public GameObject donationPanel;
    public Text donatedText;
	public GameObject eventPanel;
	[SerializeField]
	private SpriteSwapper m_RankOrderFrame;
	[SerializeField]
	private SpriteSwapper m_EventPointsImage;
	[SerializeField]
	private TooltipButton m_EventPointsTooltip;
    public Text eventScore;
    public Text activeTimeText;
	[SerializeField]
	private RectTransform m_PlayerAvatarContainer;

    private GuildMember guildMember;
    public SpriteSwapper onlineStatusImage;
    public Transform modifyAnchor;

    GSLeaderboardEvent m_OverrideEvent = null;

    public GuildMember GetMember()
    {
        return guildMember;
    }

    /// <summary>
    /// Static, so one IgnoreNextMouseUp call suppresses the next pointer-up on whichever row
    /// receives it first.
    /// </summary>
    static bool sIgnoreNextMouseUp = false;
    /// <summary>
    /// Hack until the guildMemberItems are pooled up to the menu instead of being held as seperate prefabs 
    /// </summary>
    /// <param name="ignore"></param>
    public static void IgnoreNextMouseUp(bool ignore)
    {
        sIgnoreNextMouseUp = ignore;
    }

    public void Initialize(GuildMember member, GSLeaderboardEvent overrideEvent)
    {
        m_OverrideEvent = overrideEvent;
        guildMember = member;
		PlayerAvatar avatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);

		if( avatar != null )
		{
			if (guildMember.PlayerID == BlitzHelper.currentUser.ID)
			{
				avatar.SetupForLocalUser(true);
			}
			else
			{
				avatar.SetupForRemoteUser(member.avatarId, member.Level, 0, null);
			}
		}

        if (nameText != null)
        {
            nameText.text = GameUtil.DecodeNonAsciiString(member.Username);
        }

        if (donatedText != null)
        {
            donationPanel.SetActive(true);
            var menu = VillageManager.Instance.GetMenu<menu_Guild>();
            if (menu != null)
            {
                int donated = 0;

                // For the local user, the menu's cachedDonationPoints are added to the server
                // figure; for example, 120 donated plus 30 cached shows 150.
                if (member.PlayerID == BlitzHelper.currentUser.ID)
                {
                    donated = member.guildPointsDonated + menu.cachedDonationPoints;
                }
                else
                {
                    donated = member.guildPointsDonated;
                }
                donatedText.text = donated.ToString();
            }
            else
            {
                donatedText.text = member.guildPointsDonated.ToString();
            }
        }

        //guild tournament
        if (m_OverrideEvent != null)
        {
            // An override event takes priority over the current tournament. Both cases hide the
            // donation panel, whatever the donatedText branch above did.
            donationPanel.SetActive(false);
            eventPanel.SetActive(true);
            eventScore.text = LeaderboardEvent.GetEventPointsForUser(m_OverrideEvent.id, member.PlayerID).ToString();
			if( m_EventPointsImage != null )
			{
                m_EventPointsImage.SetSprite(m_OverrideEvent.pointsImage);
			}

			if( m_EventPointsTooltip != null )
			{
                m_EventPointsTooltip.SetTooltip(m_OverrideEvent.pointsTooltip);
			}
            
        }
        else
        {
            if (TournamentEvent.currentEvent != null)
            {
                donationPanel.SetActive(false);
                eventPanel.SetActive(true);
                eventScore.text = member.eventScore.ToString();
            }
            else
            {
                donationPanel.SetActive(true);
                eventPanel.SetActive(false);
            }
        }

        if (levelText != null)
        {
            levelText.text = member.Level.ToString();
        }

        if (rankText != null)
        {
            rankText.text = menu_Guild.GetRankStringForRank(member.MemberRank);
        }

        if (onlineStatusImage != null)
        {
            // Under 1800 seconds since last activity shows online, under 7200 shows yellow, and
            // anything longer shows offline; for example, 2700 seconds gives yellow.
            float secondsSinceActive = DBTimeHelper.GetCurrentDBTimestamp() - member.lastActiveTime;

            if (secondsSinceActive < 1800.0f)
            { //green, online
                onlineStatusImage.SetSprite("guild-member-online");
            }
            else if (secondsSinceActive < 7200.0f)
            {//yellow
                onlineStatusImage.SetSprite("guild-member-yellow");
            }
            else
            { //gray
                onlineStatusImage.SetSprite("guild-member-offline");
            }
            
        }

        if (activeTimeText != null)
        {
            activeTimeText.text = string.Format(ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_LastOnline,
                TimeStringConverter.SecToString((int)(DBTimeHelper.GetCurrentDBTimestamp() - member.lastActiveTime), TimeStringConverter.timeFormat.dayHourMinSec_Letters));
        }
    }

	public void OnPointerUp(PointerEventData eventData)
	{
		// A pending ignore swallows exactly this pointer-up and then clears itself.
		if (sIgnoreNextMouseUp)
		{
			sIgnoreNextMouseUp = false;
			return;
		}

		// Clicking a different row selects it; clicking the selected row again deselects it.
		if (menu_GuildMembers.currentSelected == null || menu_GuildMembers.currentSelected != this)
		{
            menu_GuildMembers.currentSelected = this;

            if (clickCallback != null)
			    clickCallback(modifyAnchor.position, true);
		}
		else
		{
            menu_GuildMembers.currentSelected = null;

            if (clickCallback != null)
			    clickCallback(modifyAnchor.position, false);
		}
	}

    public void ButtonOnline()
    {
        Tooltip.Get().OpenTooltip("PlayerOnline");
    }

    public void UpdatePointsText(int points)
    {
        // The points argument is unused; the score is re-read from LeaderboardEvent, which needs
        // the override event passed to Initialize.
        eventScore.text = LeaderboardEvent.GetEventPointsForUser(m_OverrideEvent.id, guildMember.PlayerID).ToString();
    }

    public int GetUserID()
    {
        // Returns 0 before Initialize has set a member.
        return guildMember != null ? guildMember.PlayerID : 0;
    }

    public void SetRanking(int rank)
    {
        // Ranks 1 to 3 get their own frame (rank 2 uses icon-02), and any other rank, including 0,
        // uses icon-04. The rank number also replaces the level shown in levelText.
        if (rank > 0 && rank < 4)
        {
            string spriteName = string.Format("guild-member-rank-list-icon-0{0}", rank);
            m_RankOrderFrame.SetSprite(spriteName);
        }
        else
        {
            m_RankOrderFrame.SetSprite("guild-member-rank-list-icon-04");
        }
        levelText.text = rank.ToString();
    }
}
