/*
 * Shows a two-tab menu of the current user's daily goals and achievements, switching the visible
 * sub-menu, the header text and the tab styling when a tab button is pressed. Setup loads both
 * lists from QuestManager unless the intro tutorial is running. SetupForTutorial instead locks the
 * tab and close buttons and shows only the tutorial goal. Quests are marked seen for one category
 * as each tab opens, and with no category when the menu closes.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class menu_DailyGoalsAndAchievements : GameMenu, IGameMenu
{
	[SerializeField]
	private Text m_HeaderText;

	[SerializeField]
	private submenu_DailyGoals m_DailyGoalsMenu;

	[SerializeField]
	private submenu_Achievements m_AchievementsMenu;

	[SerializeField]
	private Button m_DailyGoalsTabButton;

	[SerializeField]
	private Button m_AchievementsTabButton;

	[SerializeField]
	private RectTransform m_ActiveTabParent;

	[SerializeField]
	private RectTransform m_InactiveTabParent;

	[SerializeField]
	private Button[] m_CloseButtons;

	private Image m_DailyGoalsTabImage;

	private Image m_AchievementsTabImage;

	private void Awake()
	{
		m_DailyGoalsTabButton.onClick.AddListener(OnDailyGoalsTabButtonClicked);
		m_AchievementsTabButton.onClick.AddListener(OnAchievementsTabButtonClicked);
		m_DailyGoalsTabImage = m_DailyGoalsTabButton.GetComponentInChildren<Image>();
		m_AchievementsTabImage = m_AchievementsTabButton.GetComponentInChildren<Image>();
		// Entries in the close button array may be unassigned, so only assigned buttons get the
		// listener.
		foreach (Button button in m_CloseButtons)
		{
			if ((Object)button != (Object)null)
			{
				button.onClick.AddListener(OnCloseButtonClicked);
			}
		}
	}

	public override void OnMenuClose()
	{
		base.OnMenuClose();
		QuestManager.Instance.MarkQuestsSeen();
	}

	public void Setup()
	{
		// During the tutorial both lists are left for SetupForTutorial to fill.
		if (!IntroTutorialManager.isTutorial)
		{
			ActiveQuest[] dailyGoals = QuestManager.Instance.GetVisibleQuests().ToArray();
			ActiveQuest[] achievements = QuestManager.Instance.GetVisibleAchievements().ToArray();
			m_DailyGoalsMenu.Setup(dailyGoals);
			m_AchievementsMenu.Setup(achievements);
			ActivateDailyGoalsTab();
		}
	}

	public void SetupForTutorial()
	{
		m_DailyGoalsTabButton.interactable = false;
		m_AchievementsTabButton.interactable = false;
		foreach (Button button in m_CloseButtons)
		{
			if ((Object)button != (Object)null)
			{
				button.interactable = false;
			}
		}
		ActivateDailyGoalsTab();
		// Shows only the user's active quest whose ID matches the configured tutorial goal; if
		// none match, the goal list is empty.
		int tutorialQuestID = GSProperties.ByIdAsInt("tutorial goal id");
		ActiveQuest[] dailyGoals = (from match in BlitzHelper.currentUser.activeQuests
			where match.questID == tutorialQuestID
			select match).ToArray();
		m_DailyGoalsMenu.Setup(dailyGoals);
	}

	private void ActivateDailyGoalsTab()
	{
		m_HeaderText.text = LocUtil.Localize("TXT_UI_DailyGoals_Title");
		m_DailyGoalsMenu.Activate();
		m_AchievementsMenu.Deactivate();
		// The selected tab moves under the active parent and is tinted white, while the other goes
		// under the inactive parent in grey; ActivateAchievementsTab mirrors this.
		m_DailyGoalsTabButton.transform.SetParent(m_ActiveTabParent);
		m_AchievementsTabButton.transform.SetParent(m_InactiveTabParent);
		m_DailyGoalsTabImage.color = Color.white;
		m_AchievementsTabImage.color = Color.grey;
		// Opening a tab clears only that tab's alert category.
		QuestManager.Instance.MarkQuestsSeen(AlertManager.AlertCategory.DailyGoal);
	}

	private void ActivateAchievementsTab()
	{
		m_HeaderText.text = LocUtil.Localize("TXT_UI_Achievements_Title");
		m_DailyGoalsMenu.Deactivate();
		m_AchievementsMenu.Activate();
		m_DailyGoalsTabButton.transform.SetParent(m_InactiveTabParent);
		m_AchievementsTabButton.transform.SetParent(m_ActiveTabParent);
		m_DailyGoalsTabImage.color = Color.grey;
		m_AchievementsTabImage.color = Color.white;
		QuestManager.Instance.MarkQuestsSeen(AlertManager.AlertCategory.Achievement);
	}

	private void OnDailyGoalsTabButtonClicked()
	{
		ActivateDailyGoalsTab();
	}

	private void OnAchievementsTabButtonClicked()
	{
		ActivateAchievementsTab();
	}

	private void OnCloseButtonClicked()
	{
		CloseMenu();
	}

	public void ChangeTopConfig()
	{
		if ((Object)VillageManager.Instance != (Object)null)
		{
		}
	}
}
