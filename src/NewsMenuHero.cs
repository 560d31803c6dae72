using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Prefab for the hero news item type shown in the news menu.
/// </summary>
public class NewsMenuHero : NewsMenuContent {

	[SerializeField] Text m_HeroNameTop;
	[SerializeField] Text m_HeroNameBottom;

	[SerializeField] Image m_RarityBanner;
	[SerializeField] Text m_RarityText;
	[SerializeField] SpriteSwapper m_HeroAffinity;
	[SerializeField] List<listItem_HeroInfoSkill> m_SkillIcons;
	[SerializeField] Button m_InfoButton;

	[SerializeField] GameObject m_ButtonObject;
	[SerializeField] Button m_ShopButton;

	// The hero that this view should display
	GSCharacter m_Hero;

	// The event's ScheduleID that would indicate where this button should go in
	// the menu. The schedule manager can be looked at to get a Schedulable from
	// this ID and call OnBadgeClicked to trigger that navigation. If this is
	// null or empty, this menu item will be desaturated and lead to no where
	string m_ScheduleID;

	/// <summary>
	/// Initialize the view with the news item.
	/// </summary>
	/// <param name="content"></param>
	public override void Initialize(ServerObjects.News content) {
		if(content == null) {
			return;
		}
		base.Initialize(content);

		if(m_InfoButton) {
			m_InfoButton.gameObject.SetActive(true);
		}

		m_Hero = GSStaticData<GSCharacter>.ByID(content.heroID);
		// With no matching hero the view is left hidden and m_ScheduleID is not updated.
		if(m_Hero == null) {
			return;
		}

		Character hero = Character.FromCharacter (m_Hero, 0, 0, -1, null);

		// Set up the GSCharacter here
		m_HeroNameTop.text = hero.localizedDisplayName.ToUpper();
		m_HeroNameBottom.text = hero.localizedName.ToUpper();
		m_HeroAffinity.SetSprite(m_Hero.affinityImage, false);
		m_HeroAffinity.GetComponent<TooltipButton>().SetTooltip(m_Hero.affinity);

		// Set up the rarity banner
		m_RarityBanner.color = hero.rarityColor;
		m_RarityText.text = hero.localizedRarityName.ToUpper();
		int i = 0;
		// Each skill set is sorted by awaken level ascending so FindLast returns the highest level
		// the hero has reached.
		foreach (var skillSet in hero.rawSkills.Values) {
			skillSet.Sort(delegate(GSSkill x, GSSkill y) {
				return x.awakenLevel.CompareTo(y.awakenLevel);
			});

			var staticSkill = skillSet.FindLast(x => x.awakenLevel <= hero.awakenedLevel);
			// If no skill is unlocked yet, the lowest awaken level skill is shown; an empty skill
			// set would throw here.
			if(staticSkill == null) {
				staticSkill = skillSet[0];
			}

			Skill skill = Skill.FromStaticSkill(staticSkill, hero);
			m_SkillIcons[i].Setup(hero, skill);
			i++;
			// Stops once every icon slot is filled, so extra skill sets are ignored.
			if(i >= m_SkillIcons.Count) {
				break;
			}
		}

		// The destination of the Event News will be set up on the schedulable
		m_ScheduleID = content.EventScheduleID;
		var scheduleItem = GSSchedule.ByScheduleItemID(m_ScheduleID);
		// A null or empty ID and an unknown schedule item both grey out the shop button.
		if(string.IsNullOrEmpty(m_ScheduleID) || scheduleItem == null) {
			UIDesaturater.SetDesaturated(m_ButtonObject, true);
		} else {
			UIDesaturater.SetDesaturated(m_ButtonObject, false);
		}
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Unlike the event and shop views, this does not close the mail menu after navigating.
	/// </summary>
	public void OnShopButtonClicked() {
		if(string.IsNullOrEmpty(m_ScheduleID)) {
			return;
		}

		var scheduleItem = GSSchedule.ByScheduleItemID(m_ScheduleID);
		if(scheduleItem != null) {
			GSSchedule.GetSchedulable(scheduleItem).BadgeClicked();
		}
	}

	public void OnInfoClicked() {
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) => {
			menu.SetupFromStatic(m_Hero, true);
		});
	}
}
