using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The context menu over a tapped player: profile for anyone, and for a member of the viewer's own
/// guild promote, demote and kick. Promote and demote first open the rank selector; picking a rank
/// there runs the menu owner's callback, which reads the pick through GetSelectedRank.
/// </summary>
public class GuildMemberModify : MonoBehaviour
{
	public GameObject modifyGO;
	public RectTransform m_RectTransform;
	public Text m_Playername;
	public GameObject promoteButton;
	public GameObject demoteButton;
	public GameObject kickButton;
	public GameObject rankSelector;

	private Action m_OnProfile;
	private Action m_OnDemote;
	private Action m_OnKick;
	private Action m_OnPromote;
	private Action m_OnRankPicked;
	private GuildRank m_SelectedRank;

	/// <summary>Promote shows while the next rank up stays below the viewer's, demote and kick while the member ranks below the viewer.</summary>
	public void InitializeGuildMember(GuildMember member, Action onProfile, Action onDemote, Action onKick, Action onPromote)
	{
		Setup(onProfile, onDemote, onKick, onPromote);
		GuildMember viewer = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
		bool below = viewer != null && member.PlayerID != viewer.PlayerID && member.MemberRank < viewer.MemberRank;
		m_SelectedRank = member.MemberRank;
		promoteButton.SetActive(below && Guild.GetNextHigherRank(member.MemberRank) < viewer.MemberRank);
		demoteButton.SetActive(below && member.MemberRank != GuildRank.Goblin);
		kickButton.SetActive(below);
	}

	public void InitializeNonMember(Action onProfile)
	{
		Setup(onProfile, null, null, null);
	}

	public void InitializeDraftLeaderboard(ServerObjects.DungeonPlayer player, Action onProfile)
	{
		Setup(onProfile, null, null, null);
	}

	private void Setup(Action onProfile, Action onDemote, Action onKick, Action onPromote)
	{
		m_OnProfile = onProfile;
		m_OnDemote = onDemote;
		m_OnKick = onKick;
		m_OnPromote = onPromote;
		promoteButton.SetActive(false);
		demoteButton.SetActive(false);
		kickButton.SetActive(false);
		CloseRankSelector();
	}

	public void SetPosition(Vector3 position)
	{
		m_RectTransform.position = position;
	}

	public GuildRank GetSelectedRank()
	{
		return m_SelectedRank;
	}

	public void CloseRankSelector()
	{
		m_OnRankPicked = null;
		rankSelector.SetActive(false);
	}

	public void ButtonProfile()
	{
		if (m_OnProfile != null)
			m_OnProfile();
	}

	public void ButtonKick()
	{
		if (m_OnKick != null)
			m_OnKick();
	}

	public void ButtonPromote()
	{
		OpenRankSelector(Guild.GetNextHigherRank(m_SelectedRank), m_OnPromote);
	}

	public void ButtonDemote()
	{
		OpenRankSelector(Guild.GetNextLowerRank(m_SelectedRank), m_OnDemote);
	}

	private void OpenRankSelector(GuildRank preselected, Action onPicked)
	{
		m_SelectedRank = preselected;
		m_OnRankPicked = onPicked;
		rankSelector.SetActive(true);
	}

	/// <summary>A rank button of the selector: records the pick and runs the pending promote or demote.</summary>
	public void ButtonSelectRank(int rank)
	{
		m_SelectedRank = Guild.GetIntToRank(rank);
		if (m_OnRankPicked != null)
			m_OnRankPicked();
	}
}
