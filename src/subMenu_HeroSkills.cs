/*
 * Shows one list item per skill group of a hero, picking for each group the highest version the
 * hero's awakening level has reached, and opens a shared info popup when an item is clicked. Setup
 * stores the character in a static field that the click listeners added in Awake read when they
 * run, so a click acts on the most recently set up hero. The class also desaturates skill items
 * during a tutorial and closes the popup whenever the object is disabled.
 */
using System;
using UnityEngine;

public class subMenu_HeroSkills : MonoBehaviour
{
	[SerializeField] private listItem_Skill[] m_SkillListItems = new listItem_Skill[0];
	[SerializeField] private SkillInfoPopup m_SkillInfoPopup;

	private static Character m_Character = null;

	public void Setup(Character character)
	{
		m_Character = character;

		SetupSkillListItems();

		if (!IntroTutorialManager.isTutorial)
		{
			DB.StoryDB.DoTutorialStoryIfNotDone("Hero Skills", () =>
			{
				if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("hero awakening"))
					DB.StoryDB.DoTutorialStoryIfNotDone("Awakening", null);
			});
		}

		// Refreshes an already open popup only when it shows this same hero and no upgrade
		// sequence is playing, so the popup picks up the new character data without cutting into
		// an upgrade.
		if (m_SkillInfoPopup.gameObject.activeSelf && !m_SkillInfoPopup.m_PlayingUpgradeSequence && character.unitID == m_SkillInfoPopup.m_Character.unitID)
		{
			m_SkillInfoPopup.OpenPopup(character, m_SkillInfoPopup.m_Skill);
		}

		gameObject.SetActive(true);
	}

	//actions
	private void Awake()
	{
		for (int i = 0; i < m_SkillListItems.Length; i++)
		{
			// Copies the loop index so each listener captures its own value rather than the shared
			// loop variable.
			int safe_i = i;
			m_SkillListItems[safe_i].m_Button.onClick.AddListener(() =>
			{
				m_SkillInfoPopup.OpenPopup(m_Character, m_SkillListItems[safe_i].m_Skill);

				for (int j = 0; j < m_SkillListItems.Length; j++)
				{
					m_SkillListItems[j].SetHighlightState(false);
				}
				m_SkillListItems[safe_i].SetHighlightState(true);
			});
		}
	}

	public listItem_Skill GetLevelableSkillListItem()
	{
		if (m_SkillListItems == null)
			return null;

		// Returns the first available item in array order, or null when none is available.
		foreach (var s in m_SkillListItems)
		{
			if (s.IsAvailable)
			{
				return s;
			}
		}

		return null;
	}

	public void TutorialUnlockSpecificSkill(string skillIDException)
	{
		for(int i=0; i<m_SkillListItems.Length; i++)
		{
			//   This listItem_Skill DOES NOT upgrade our skill
			if(m_SkillListItems[i].m_Skill == null || m_SkillListItems[i].m_Skill.skillID != skillIDException)
			{
				//disallow tutorial UI:
				m_SkillListItems[i].GetComponent<UITutorialStateHandler>().SetUIType(UITutorialType.UNSET);

				//desaturate:
				UIDesaturater.SetDesaturated( m_SkillListItems[i].gameObject, true );
			}
			//   Else if this DOES upgrade our skill then enable it
			else
			{
				//Undo desaturation:
				UIDesaturater.SetDesaturated( m_SkillListItems[i].gameObject, false );
			}
		}
	}

	public void ResetSkillTutorialStates()
	{
		for(int i=0; i<m_SkillListItems.Length; i++)
		{
			//allow tutorial UI again:
			m_SkillListItems[i].GetComponent<UITutorialStateHandler>().SetUIType(UITutorialType.HeroMenu_SkillListItem);
		}
	}

	private void OnDisable()
	{
		m_SkillInfoPopup.ButtonClosePopup();
	}

	private void SetupSkillListItems()
	{
		int itemIndex = 0;

		foreach (var skillListFromAwakenLevel in m_Character.rawSkills.Values)
		{
			if (itemIndex >= m_SkillListItems.Length)
			{
				break;
			}

			// Sorts the character's list in place by ascending awaken level so FindLast picks the
			// highest version not above the hero's level. For example, versions 0, 2 and 4 with
			// the hero at 3 pick 2. If every version is above the hero's level, the lowest is
			// used.
			skillListFromAwakenLevel.Sort(new System.Comparison<GSSkill>((GSSkill x, GSSkill y) =>
			{
				return x.awakenLevel.CompareTo(y.awakenLevel);
			}));
			GSSkill staticSkill = skillListFromAwakenLevel.FindLast(x => x.awakenLevel <= m_Character.awakenedLevel);
			if (staticSkill == null)
				staticSkill = skillListFromAwakenLevel[0];

			Skill skill = Skill.FromStaticSkill(staticSkill, m_Character);
			m_SkillListItems[itemIndex].Setup(m_Character, skill);
			itemIndex++;
		}

		// Items past the number of skill groups are set up with a null character and skill.
		for (int index = itemIndex; index < m_SkillListItems.Length; index++)
		{
			m_SkillListItems[index].Setup(null, null);
		}
	}
}
