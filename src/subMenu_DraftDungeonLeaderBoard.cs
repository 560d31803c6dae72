/*
 * Lists draft dungeon rankings in a scroll box under the player's league badge. Last week's ranks
 * are shown at once. Current ranks are requested and drawn the next time the manager's
 * dungeon-changed callback fires while a request is pending. Clicking a ranking panel opens a
 * shared context menu at the tap, with a profile option, and any other release hides it. Update
 * also shows the top and bottom fade gradients only when there is more list to scroll in that
 * direction.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class subMenu_DraftDungeonLeaderBoard : GameMenu, IGameMenu
{
	public GameObject ddlp_Original;
	public SpriteSwapper m_LeagueIcon;

	public Transform m_ContextMenuParent;
	public GuildMemberModify guildMemberModifyPrefab;
	private GuildMemberModify guildMemberModify;
	private GameObject gmm_guildMemberModifyGO;
	private RectTransform gmm_guildMemberRect;
	private Text gmm_modifyNameText;

	private bool m_tappedthisframe = false;
	public ListItem_DDLeaderboardPanel currentSelected = null;
	public GameObject m_GradientTop;
	public GameObject m_GradientBot;


	private List<ListItem_DDLeaderboardPanel> m_Panels = new List<ListItem_DDLeaderboardPanel>();

	public ScrollBox2 scroller;
	private ScrollRect scrollRect;
	private RectTransform scrolltransform;
	private bool m_WaitingOnRankings;

	public void SetUp (bool lastWeek)
	{
		m_LeagueIcon.SetSprite(DB.PvpDB.GetLeagueAccountBadge(Singleton<DraftDungeonManager>.Instance.GetPvPTier()), false);

		scroller.Clear();
		if (lastWeek)
		{
			SetUpInteneral(Singleton<DraftDungeonManager>.Instance.GetLastWeeksRanks());
		}
		else
		{
			Singleton<DraftDungeonManager>.Instance.UpdateRankings();
			m_WaitingOnRankings = true;
		}
	}

	private void OnEnable ()
	{
		Singleton<DraftDungeonManager>.Instance.AddDungeonChangedAction(OnDungeonChanged);
	}

	private void OnDisable ()
	{
		Singleton<DraftDungeonManager>.Instance.RemoveDungeonChangedAction(OnDungeonChanged);
	}

	/// <summary>
	/// Subscribed only while enabled, so if rankings arrive while the menu is disabled, they are
	/// drawn only by a later callback after the menu is enabled again.
	/// </summary>
	private void OnDungeonChanged ()
	{
		if (m_WaitingOnRankings)
		{
			m_WaitingOnRankings = false;
			SetUpInteneral(Singleton<DraftDungeonManager>.Instance.GetRanks());
		}
	}

	private void SetUpInteneral (List<DraftDungeonManager.RankList> ranks)
	{
		foreach (Transform t in scroller.transform)
		{
			((RectTransform)t).anchoredPosition = Vector2.zero;
		}

		List<DraftDungeonPlayerRanking> panels = new List<DraftDungeonPlayerRanking>();
		foreach (DraftDungeonManager.RankList r in ranks)
		{
			foreach (ServerObjects.DungeonPlayer p in r.m_Players)
			{
				// Players on a zero-score rank are skipped, except the current user, who is always
				// listed.
				if (r.m_Score == 0 && p.userID != BlitzHelper.currentUser.ID)
				{
					continue;
				}
				DraftDungeonPlayerRanking newPanel = new DraftDungeonPlayerRanking();
				newPanel.rank = r;
				newPanel.user = p;
				newPanel.DDBRef = this;
				newPanel.clickCallback = OnPlayerClicked;
				panels.Add(newPanel);
			}
		}

		scroller.AddItems(panels, ddlp_Original, true);

		SetUpContextMenu();
		scrollRect = scroller.GetComponent<ScrollRect>();
		scrolltransform = scroller.GetComponent<RectTransform>();

	}

	private void SetUpContextMenu()
	{
		// The context menu is built once and reused, and it stays inactive until a panel click
		// shows it.
		if (guildMemberModify == null)
		{
			guildMemberModify = Instantiate<GuildMemberModify>(guildMemberModifyPrefab);
			guildMemberModify.transform.SetParent(m_ContextMenuParent, false);
			guildMemberModify.gameObject.SetActive(true);
			gmm_guildMemberModifyGO = guildMemberModify.modifyGO;
			gmm_guildMemberRect = guildMemberModify.m_RectTransform;
			gmm_modifyNameText = guildMemberModify.m_Playername;
			guildMemberModify.gameObject.SetActive(false);
		}
	}

	public void OnPlayerClicked(Vector3 position, bool enable)
	{
		if (enable)
		{
			// Marks the tap so that Update, if it runs later in the same frame, does not treat
			// this release as a tap outside and hide the menu.
			m_tappedthisframe = true;
			guildMemberModify.gameObject.SetActive(false);
			ZoopAnimation.StartZoop(guildMemberModify.gameObject, true, null);
			// Relies on currentSelected already pointing at the clicked panel.
			guildMemberModify.InitializeDraftLeaderboard(currentSelected.m_Player, OnProfileClicked);
			guildMemberModify.SetPosition(position);
			if (gmm_modifyNameText != null)
			{
				gmm_modifyNameText.text = GameUtil.DecodeNonAsciiString(currentSelected.m_Player.username);
			}
		}
		else
		{
			ZoopAnimation.StartZoop(guildMemberModify.gameObject, false, null);
		}
	}

	public void OnProfileClicked()
	{
		VillageManager.Instance.OpenPlayerProfile(currentSelected.m_Player.userID);
	}

	public void ButtonBack()
	{
		CloseMenu();
	}

	public void Update()
	{
		// Any release not handled by a panel this frame clears the selection and hides the menu
		// once guildMemberModify exists.
		if (Input.GetMouseButtonUp(0) && !m_tappedthisframe)
		{
			currentSelected = null;
			if (guildMemberModify != null)
			{
				ZoopAnimation.StartZoop(guildMemberModify.gameObject, false, null);
			}
		}
		
		m_tappedthisframe = false;

		if(scrollRect != null)
		{
			// When the viewport is taller than the content, nothing can scroll, so both gradients
			// stay hidden. Otherwise normalized y runs from 1 at the top to 0 at the bottom. The
			// bottom gradient shows until the list reaches its end, and the top one shows once it
			// leaves the start.
			if(scrolltransform.rect.height > scroller.contentBoxSize.y)
			{
				m_GradientBot.gameObject.SetActive(false);
				m_GradientTop.gameObject.SetActive(false);
			}
			else
			{
				m_GradientBot.gameObject.SetActive(scrollRect.normalizedPosition.y > Core.Util.SUPER_LOW_PRECISION_EPSILON);
				m_GradientTop.gameObject.SetActive(scrollRect.normalizedPosition.y < 1f - Core.Util.SUPER_LOW_PRECISION_EPSILON);
			}
		}
	}

	public void ChangeTopConfig()
	{
	}
}
