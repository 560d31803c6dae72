/*
 * Lists the player's side quests and takes each one through accepting, hurrying and collecting by
 * server request. Setup stores the open board in the static s_Instance, hides the template and the
 * popups, hooks the team select's fight button to StartQuest and asks SideQuestManager for the
 * quests, which arrive in Fill. QuestClicked picks the action from the quest's units and end time.
 * Each server reply calls Refresh, which fetches the quests and rebuilds the list again while the
 * board is shown. The static helpers read s_Instance, so they return false or do nothing until
 * Setup has run.
 */
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The side quest board: one row per quest the player holds. A quest not started opens the team
/// select, a running one can be hurried for crowns, a finished one is collected.
/// </summary>
public class menu_SideQuests : GameMenu, IGameMenu
{
    [SerializeField] Transform m_QuestList;
    [SerializeField] GameObject m_QuestRowTemplate;
    [SerializeField] submenu_sideQuestTeamSelect m_TeamSelect;
    [SerializeField] GameObject m_RewardPopup;
    [SerializeField] Text m_RewardPopupText;

    static menu_SideQuests s_Instance;
    List<UserSideQuest> m_Quests = new List<UserSideQuest>();

    public void Setup()
    {
        // Stored so the static helpers can reach the team select and the reward popup of the open
        // board.
        s_Instance = this;
        m_QuestRowTemplate.SetActive(false);
        m_TeamSelect.gameObject.SetActive(false);
        m_RewardPopup.SetActive(false);
        // Assigned rather than added, so calling Setup again still leaves a single handler.
        m_TeamSelect.fightButtonCb = StartQuest;
        Singleton<SideQuestManager>.Instance.GetSideQuests(Fill);
    }

    void Fill(List<UserSideQuest> quests)
    {
        // The board may have been closed before the answer came.
        if (this == null)
            return;
        foreach (Transform row in m_QuestList)
        {
            // The template is a child of the list too, and it must survive to be cloned again.
            if (row.gameObject != m_QuestRowTemplate)
                Destroy(row.gameObject);
        }
        // Quests with no definition are dropped, so the name lookup below always finds one;
        // m_Quests keeps this filtered order.
        m_Quests = quests.Where(q => q != null && DB.SideQuestDB.GetSideQuestById(q.sideQuestID) != null).ToList();
        foreach (UserSideQuest quest in m_Quests)
        {
            GameObject row = Instantiate(m_QuestRowTemplate, m_QuestList);
            row.SetActive(true);
            row.GetComponentInChildren<Text>().text = DB.SideQuestDB.GetSideQuestById(quest.sideQuestID).localizedName;
            UserSideQuest q = quest;
            row.GetComponentInChildren<Button>().onClick.AddListener(() => QuestClicked(q));
        }
    }

    void QuestClicked(UserSideQuest quest)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // No assigned units means the quest has not started, so the team select opens.
        if (quest.units == null || quest.units.Length == 0)
        {
            m_TeamSelect.gameObject.SetActive(true);
            m_TeamSelect.Initialize(quest);
            return;
        }

        // Time left above zero means the quest is still running; zero or less means it can be
        // collected.
        long secondsLeft = quest.endTS - DBTimeHelper.GetCurrentDBTimestamp();
        if (secondsLeft > 0)
        {
            int cost = SideQuestManager.sideQuestHurryCost(secondsLeft);
            // The hurry request is sent only if the player can pay the price; the board refreshes
            // when the reply comes.
            if (BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, cost, true))
                ServerManager.Instance.SendMSG_hurrySideQuest(quest.userSideQuestID, resp => Refresh());
            return;
        }

        ServerManager.Instance.SendMSG_completeSideQuest(quest.userSideQuestID, resp =>
        {
            menu_ShowRewards.ShowRewards(resp);
            Refresh();
        });
    }

    void StartQuest(UserSideQuest quest)
    {
        List<int> ids = m_TeamSelect.GetHeroIDsForQuest();
        // Without a selection, or with a requirement not met, nothing is sent.
        if (ids == null || !HasRequiredCharactersForTeamSelect(quest))
            return;
        // Team power is the sum of each picked hero's display power, looked up by ID in the user's
        // units.
        float power = ids.Sum(id => BlitzHelper.currentUser.units[id].displayPower);
        // The quest's position in the filtered list is sent along with the heroes and the power.
        ServerManager.Instance.SendMSG_acceptSideQuest(quest.userSideQuestID, ids.ToArray(), power, m_Quests.IndexOf(quest), resp =>
        {
            m_TeamSelect.gameObject.SetActive(false);
            Refresh();
        });
    }

    void Refresh()
    {
        // The null check covers a board destroyed before the reply came; an inactive board does
        // not fetch.
        if (this != null && gameObject.activeInHierarchy)
            Singleton<SideQuestManager>.Instance.GetSideQuests(Fill);
    }

    /// <summary>
    /// True when the heroes picked in the open team select meet every requirement of the quest,
    /// each requirement by a different hero.
    /// </summary>
    public static bool HasRequiredCharactersForTeamSelect(UserSideQuest quest)
    {
        DB.SideQuestDB.SideQuest data = quest != null ? DB.SideQuestDB.GetSideQuestById(quest.sideQuestID) : null;
        if (data == null || s_Instance == null)
            return false;
        List<int> ids = s_Instance.m_TeamSelect.GetHeroIDsForQuest();
        List<Character> team = ids == null ? new List<Character>() : ids.Select(id => BlitzHelper.currentUser.units[id]).ToList();
        foreach (DB.SideQuestDB.SideQuestRequirements req in data.reqs)
        {
            // A requirement of type classID needs that class; any other type compares the hero's
            // affinity with the requirement's string value.
            Character match = team.FirstOrDefault(c => req.type == "classID" ? c.classID == req.valueAsInt : c.affinity == req.valueAsString);
            if (match == null)
                return false;
            // Removing the match stops one hero from meeting two requirements, so two requirements
            // for the same affinity need two such heroes.
            team.Remove(match);
        }
        return true;
    }

    public static void RewardChestClicked(DB.SideQuestDB.SideQuest quest)
    {
        if (s_Instance == null || quest == null)
            return;
        s_Instance.m_RewardPopupText.text = quest.localizedDescription;
        ZoopAnimation.StartZoop(s_Instance.m_RewardPopup, true);
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetBottomVisible(false);
            VillageManager.Instance.SetTopVisible(false);
        }
    }
}
