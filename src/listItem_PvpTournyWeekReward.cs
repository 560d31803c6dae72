/*
 * Builds one rank bracket row of the weekly tournament rewards. It sets the rank range text, the
 * player highlight, an alternating background, and an optional banner chosen by maxRank. It then
 * creates one listItem_HorizontalReward child for each reward, expanding packs through
 * CraftingDB.FlattenItem. AddHeroReward is passed to FlattenItem as a callback and can add the
 * weekly hero item once, only on the row whose bracket starts at rank 1, and only when the row's
 * tier matches.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DB;

public class listItem_PvpTournyWeekReward : MonoBehaviour
{
	public Text txtRankRange;
	public Transform horizontalRewardsParent;
    public GameObject playerBG;
	public SpriteSwapper imgBG;
    [SerializeField]
    private SpriteSwapper m_RankBG;
    [SerializeField]
    private string[] m_Banners;

    private int m_Tier;
    private bool weeklyHeroRewardAdded;

    public static listItem_PvpTournyWeekReward Instantiate(int minRank, int maxRank, DB.PvpDB.pvpTournyRewardItem[] rewardItems, bool isPlayersRank, bool lightenBG, int tier)
	{
		listItem_PvpTournyWeekReward prefab = Resources.Load<listItem_PvpTournyWeekReward>(ResourcePaths.LISTITEM_PVPTOURNYREWARD_RESOURCES_PATH);
		listItem_PvpTournyWeekReward newPiece = GameObject.Instantiate(prefab);
		// Update the UI
		newPiece.Setup(minRank, maxRank, rewardItems, isPlayersRank, lightenBG, tier);
		return newPiece;
	}
	public void Setup(int minRank, int maxRank, DB.PvpDB.pvpTournyRewardItem[] rewardItems, bool isPlayersRank, bool lightenBG, int tier)
	{
        // Starts true, meaning nothing more should be added, unless the bracket starts at rank 1.
        // This limits the weekly hero reward to that row.
        weeklyHeroRewardAdded = minRank != 1;

        // A bracket of 1 to 1 reads "1"; a bracket of 4 to 10 reads "4-10".
        if (minRank == maxRank)
		{
			txtRankRange.text = minRank.ToString();
		}
		else
		{
			txtRankRange.text = minRank + "-" + maxRank;		
		}
		playerBG.SetActive(isPlayersRank);

        m_Tier = tier;
		// When lightenBG is true, this picks the "Dark" sprite with a white tint; when false, it
		// picks the "Light" sprite with a blue hex tint.
		imgBG.SetSprite("Bg_RoundedPanel_"+ (lightenBG ? "Dark" : "Light"));
		imgBG.myImg.color = (!lightenBG ? ColorConstants.FromHex("#5D79B7FF") : Color.white); 
        if(m_RankBG != null)
        {
            // Banners are indexed by maxRank - 1. With five banners, maxRank 3 uses m_Banners[2],
            // while maxRank 8 hides the banner.
            if(m_Banners.Length >= maxRank)
            {
                m_RankBG.gameObject.SetActive(true);
                m_RankBG.SetSprite(m_Banners[maxRank - 1]);
            }
            else
            {
                m_RankBG.gameObject.SetActive(false);
            }
        }

		// Create reward items and parent them under the HorizontalLayout
		if(rewardItems != null)
		{
			List<GSItem> itemsReward = new List<GSItem>();
			for(int i = 0; i < rewardItems.Length; ++i)
			{
				GSItem item = DB.ItemDB.GetItem(rewardItems[i].itemID);
				if((ItemCategory)item.category == ItemCategory.Pack)
				{
                    // AddHeroReward is passed as a callback, so the weekly hero item can be added
                    // alongside the pack's contents.
                    List<GSItem> items = DB.CraftingDB.FlattenItem(item.ID, AddHeroReward);
                    if (items != null)
                    {
                        foreach (GSItem flattenedItem in items)
                        {
                            // Every flattened item is given the bracket entry's quantity.
                            listItem_HorizontalReward reward = listItem_HorizontalReward.InstantiateAsItem(flattenedItem, rewardItems[i].quantity);
                            reward.transform.SetParent(horizontalRewardsParent, false);
                            reward.transform.localScale = Vector3.one;
                            reward.transform.rotation = Quaternion.identity;
                        }
                    }
				}
				else
				{
					var reward = listItem_HorizontalReward.InstantiateAsItem(item, rewardItems[i].quantity);
					reward.transform.SetParent(horizontalRewardsParent, false);
					reward.transform.localScale = Vector3.one;
					reward.transform.rotation = Quaternion.identity;
				}
			}
		}
	}

    /// <summary>
    /// On the first call only, this looks up the week hero IDs for the entry whose key equals
    /// m_Tier and whose value is non-empty. If found, it returns that hero's item followed by
    /// itemToCheck; otherwise it returns a list containing only itemToCheck.
    /// </summary>
    public List<GSItem> AddHeroReward(GSItem itemToCheck)
    {
        if (weeklyHeroRewardAdded == false)
        {
            // The flag is set before any checks, so a failed lookup still uses up the row's single
            // chance to add the hero.
            weeklyHeroRewardAdded = true;
            //check to see if we need to add a Weekly Hero Reward
            Brawl brawlCache = Singleton<BrawlManager>.Instance.GetBrawlCache();
            if (brawlCache != null && 
                itemToCheck != null && 
               (brawlCache.parentResponse != null) && 
               (brawlCache.parentResponse.weekHeroRewardIDs != null))
            {
                foreach (KeyValuePair<int, string> tierID in brawlCache.parentResponse.weekHeroRewardIDs)
                {
                    if (tierID.Value != Core.Str.EMPTY)
                    {
                        if (m_Tier == tierID.Key)
                        {
                            // The string value is a character ID; it maps to the character's
                            // itemID and then to the GSItem that is shown.
                            return new List<GSItem> { DB.ItemDB.GetItem(GSStaticData<GSCharacter>.ByID(tierID.Value).itemID), itemToCheck };
                        }
                    }
                }
            }
        }

        return new List<GSItem> { itemToCheck };
    }
}
