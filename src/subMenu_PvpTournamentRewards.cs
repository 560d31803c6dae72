/*
 * Shows the PvP tournament reward table for one league tier, with arrow buttons to step up and
 * down between tiers. ShowTournamentRewards rebuilds the whole display each time: it fills one row
 * per rank band and updates the tier name and trophy range. It also loads a 3D model of the first
 * hero found in the lowest-ranked reward band. AddHeroReward is passed as a callback while that
 * band's items are flattened, and it can add the week's bonus hero from the cached brawl in front
 * of the first item. OnEnable starts the display at the player's current brawl tier, or tier 1
 * when there is none.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class subMenu_PvpTournamentRewards : SubMenu
{

    [SerializeField] RarityBanner m_RarityBanner;

	[SerializeField]
	ScrollBox listRewards;

	[SerializeField]
	Text txtTournyName;

	[SerializeField]
	Text txtTrophyRange;

	[SerializeField]
	Button buttArrowUp;

	[SerializeField]
	Button buttArrowDown;

	[SerializeField]
	SpriteSwapper m_LeagueHeader;

	/// <summary>
	/// The tier on screen. The arrow buttons change it and then rebuild through
	/// ShowTournamentRewards.
	/// </summary>
	int displayedTier;

	public Text characterName;
    [SerializeField]
    Text m_CharacterRarity;

	public GameObject star1;
	public GameObject star2;
	public GameObject star3;
	public GameObject star4;
	public GameObject star5;

	/// <summary>
	/// The class ID of the loaded hero model, kept so it can be unloaded before the next load and
	/// in OnMenuClose.
	/// </summary>
	int displayedClassID;
	[SerializeField]
	SpriteSwapper m_RarityGem;

	[SerializeField]
	RectTransform m_RewardsBox;

	List<GameObject> stars;

	bool m_Loading;

	/// <summary>
	/// Reset for each rebuild, so AddHeroReward can add the weekly hero at most once per displayed
	/// tier.
	/// </summary>
	bool weeklyHeroRewardAdded;

	void ShowTournamentRewards(int tournyTier)
	{

		stars= new List<GameObject> {star1, star2, star3, star4, star5};
		displayedTier = tournyTier;
		listRewards.Clear();

		weeklyHeroRewardAdded = false;
		// Down stops at tier 1. Up is enabled only if the database defines the next tier, so the
		// buttons keep displayedTier within the defined range.
		buttArrowDown.interactable = (displayedTier <= 1 ? false : true);
		buttArrowUp.interactable = (DB.PvpDB.GetPVPTier(displayedTier + 1) == null ? false : true);         //checks to see if there is an higher tier

		List<DB.PvpDB.pvpTournyReward> rewards = DB.PvpDB.GetTournamentRewards(tournyTier);

		DB.PvpDB.pvpTier currentTier = DB.PvpDB.GetPVPTier(tournyTier);

		m_LeagueHeader.SetSprite(DB.PvpDB.GetLeagueAccountBanner(tournyTier));


		if(currentTier != null)
		{
			LocUtil.LocalizeAndAssignText(txtTournyName, I2.Loc.Localize.TermModification.ToUpper, "TXT_SCRIPTS_League_TierLeague", currentTier.localizedName);

			// Tier ID 7 shows an open-ended range such as "3000+". Every other tier shows "min -
			// max".
			if(currentTier.ID == 7)
			{
				txtTrophyRange.text = currentTier.minTrophy + "+";
			}
			else
			{
				txtTrophyRange.text = currentTier.minTrophy + " - " + currentTier.maxTrophy;
			}
		}


		bool everyOther = false;
		foreach(DB.PvpDB.pvpTournyReward reward in rewards)
		{
			bool currentRank = false;
			listRewards.AddItem(listItem_PvpTournyWeekReward.Instantiate(reward.rankMin, reward.rankMax, reward.rewards, currentRank, everyOther, displayedTier).gameObject.GetComponent<RectTransform>());
			// Alternates the flag between rows, giving the first row false, the second true, and
			// so on.
			everyOther = !everyOther;
		}

		// Moves the right hero anchor to follow the rewards box horizontally. It is parented under
		// the box to pick up that layout, then reparented beside the main anchor while keeping its
		// world position. Its original world y and z are then restored, with only the new x kept.
		Vector3 offset = VillageManager.Instance.m_HeroModelAnchorRight.transform.position;
		VillageManager.Instance.m_HeroModelAnchorRight.transform.SetParent(m_RewardsBox.transform, false);
		VillageManager.Instance.m_HeroModelAnchorRight.transform.SetParent(VillageManager.Instance.m_HeroModelAnchor.parent.transform, true);
		VillageManager.Instance.m_HeroModelAnchorRight.localScale = Vector3.one;
        offset.x = VillageManager.Instance.m_HeroModelAnchorRight.transform.position.x;
        VillageManager.Instance.m_HeroModelAnchorRight.transform.position = offset;

        // Picks the band with the smallest rankMin, meaning the top-ranked band. Aggregate throws
        // if the tier has no reward bands.
        DB.PvpDB.pvpTournyReward lowestAllRewards = rewards.Aggregate((x, y) => x.rankMin < y.rankMin ? x : y);

        List<GSItem> itemList = new List<GSItem>();

        foreach (DB.PvpDB.pvpTournyRewardItem rewardInfo in lowestAllRewards.rewards)
        {
            // AddHeroReward returns a list for each flattened item. On the first call of this
            // rebuild, that list can also include the week's hero.
            itemList.AddRange(DB.CraftingDB.FlattenItem(rewardInfo.itemID, AddHeroReward));
        }

        foreach (var item in itemList)
        {
            // Only the first Hero-category item is used, because of the break below. If the weekly
            // hero was added, it comes first and is the one displayed.
            if (item.category == (int)ItemCategory.Hero)
            {
                // The hero's class ID is read from val1 of the item's first attribute.
                int heroID = DB.ItemDB.GetItemAttributes(item.ID)[0].val1;
                GSCharacter character = GSCharacter.ByClassID(heroID);
                if (character != null)
                {
                    Vector3 modelOffset = new Vector3(0.0f, 0.8f, 0.0f);
                    float modelScale = 0.8f;

                    characterName.text = character.localizedDisplayName.ToUpper() + " " + character.localizedName.ToUpper();
                    m_CharacterRarity.text = character.rarityName.ToUpper();
                    m_CharacterRarity.color = ColorConstants.RarityColor(character.rarity);
                    m_RarityGem.SetSprite("Gem_Big_0" + character.rarity);
                    if (m_RarityBanner != null)
                    {
                        m_RarityBanner.Initialize(character);
                    }

                    for (int i = 0; i < stars.Count; ++i)
                    {
                        // Shows one star for each rarity level; rarity 3 turns on stars 0 to 2 and
                        // hides the other two.
                        stars[i].SetActive((i < character.rarity));
                    }

                    foreach (Transform child in VillageManager.Instance.m_HeroModelAnchor.transform)
                    {
                        Destroy(child.gameObject);
                    }

                    foreach (Transform child in VillageManager.Instance.m_HeroModelAnchorRight.transform)
                    {
                        Destroy(child.gameObject);
                    }

                    // Both anchors are cleared and the previous model is unloaded before the new
                    // one loads, so stepping between tiers doesn't stack models.
                    MenuModelLoader.Unload3DModel(displayedClassID);
                    displayedClassID = heroID;
                    MenuModelLoader.Load3DModel(displayedClassID, VillageManager.Instance.m_HeroModelAnchorRight.transform, modelOffset, Quaternion.Euler(0.0f, -30.0f, 0.0f), modelScale, GetComponentInParent<Canvas>().worldCamera, this.gameObject, (GameObject go) =>
                    {
                        // The load may finish after the menu has been destroyed, so the result is
                        // only renamed and clamped if the model and this menu still exist.
                        if (go != null && this.gameObject != null)
                        {
                            go.name = "PVPTourny hero";
                            MenuModelLoader.ClampHeight(go, modelScale, 5.0f);
                        }
                    }, true);
                }
                
                break;
            }
        }

        DB.StoryDB.DoTutorialStoryIfNotDone("PvP Rewards");
        
    }

    /// <summary>
    /// The flag is set before any check, so only the first item flattened during a rebuild can
    /// carry the weekly hero, even if the brawl cache is empty at that moment. It returns the
    /// weekly hero's item followed by itemToCheck when the brawl has an entry for displayedTier
    /// whose value differs from Core.Str.EMPTY. Otherwise it returns just itemToCheck.
    /// </summary>
    public List<GSItem> AddHeroReward(GSItem itemToCheck)
    {
        if (!weeklyHeroRewardAdded)
        {
            weeklyHeroRewardAdded = true;
            Brawl brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
            if (brawl != null && itemToCheck != null && brawl.parentResponse != null && brawl.parentResponse.weekHeroRewardIDs != null)
            {
                foreach (KeyValuePair<int, string> pair in brawl.parentResponse.weekHeroRewardIDs)
                {
                    if (pair.Value != Core.Str.EMPTY && displayedTier == pair.Key)
                    {
                        return new List<GSItem>() { DB.ItemDB.GetItem(GSStaticData<GSCharacter>.ByID(pair.Value).itemID), itemToCheck };
                    }
                }
            }
        }
        return new List<GSItem>() { itemToCheck };
    }

    /// <summary>
    /// There is no bounds check here; the tier arrows' interactable state keeps displayedTier
    /// within the defined tiers.
    /// </summary>
    public void Button_ShowNextUp()
    {
        displayedTier += 1;
        ShowTournamentRewards(displayedTier);
    }
    
    public void Button_ShowNextDown()
    {
        displayedTier -= 1;
        ShowTournamentRewards(displayedTier);
    }

	protected override void OnEnable()
	{
		base.OnEnable();
        // The brawl arrives through a callback, so the reward list is built once it is available
        // rather than in this frame.
        Singleton<BrawlManager>.Instance.GetBrawl((Brawl brawl) =>
        {
            ShowTournamentRewards(brawl != null ? brawl.tier : 1);
        });
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Clears the rows and destroys any hero models still under either anchor. Unloading the
		// model itself is handled by OnMenuClose.
		listRewards.Clear();

		foreach (Transform child in VillageManager.Instance.m_HeroModelAnchor.transform)
		{
			Destroy(child.gameObject);
		}

		foreach (Transform child in VillageManager.Instance.m_HeroModelAnchorRight.transform)
		{
			Destroy(child.gameObject);
		}
	}

	public void HideMenu()
	{
		gameObject.SetActive(false);
	}

	public override void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
			{
				// Passes false for all ten flags of the top bar, hiding each of its elements while
				// this menu is open.
				VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false);
			}
	}

    public override void OnMenuClose()
    {
        MenuModelLoader.Unload3DModel(displayedClassID);
    }
}
