/*
 * Builds one row of an event leaderboard's reward list: a rank-range label, background styling, an
 * optional rank banner and a horizontal strip of reward icons. The static Instantiate loads the
 * row prefab from Resources and immediately calls Setup, which does all the work in one pass.
 * Setup turns the rank range into text, picks the banner sprite from the top rank of the range,
 * then looks up the reward item and expands it into its contents. How those contents are listed
 * and capped depends on the item's category.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

using DB;
using Core;

public class listItem_EventRewards : MonoBehaviour
{
	[SerializeField, FormerlySerializedAs("txtRankRange")]
	private Text m_TextRankRange;
	[SerializeField, FormerlySerializedAs("horizontalRewardsParent")]
	private Transform m_HorizontalRewardsParent;
	[SerializeField, FormerlySerializedAs("playerBG")]
	private GameObject m_PlayerBG;
	[SerializeField, FormerlySerializedAs("imgBG")]
	private SpriteSwapper m_ImgBG;
	[SerializeField]
	private SpriteSwapper m_RankBG;
	[SerializeField]
	private string[] m_Banners;

	public static listItem_EventRewards Instantiate(int minRank, int maxRank, GSLeaderboardEventReward reward, bool isPlayersRank, bool lightenBG)
	{
		listItem_EventRewards listItem = Instantiate(Resources.Load<listItem_EventRewards>(ResourcePaths.LISTITEM_EVENTREWARD_RESOURCES_PATH));
		listItem.Setup(minRank, maxRank, reward, isPlayersRank, lightenBG);
		return listItem;
	}

	public void Setup(int minRank, int maxRank, GSLeaderboardEventReward reward, bool isPlayersRank, bool lightenBG)
	{
		// Text
		if (minRank == maxRank)
		{
			m_TextRankRange.text = minRank.ToString();
		}
		else
		{
			if (maxRank < 1000)
			{
				m_TextRankRange.text = minRank.ToString() + "-" + maxRank.ToString();
			}
			else
			{
				m_TextRankRange.text = minRank.ToString() + "-\n" + maxRank.ToString();
			}
		}

		// Background
		m_PlayerBG.SetActive(isPlayersRank);

		// lightenBG true gives the "Dark" sprite with a white tint; false gives the "Light" sprite
		// tinted with the fixed blue hex colour.
		m_ImgBG.SetSprite("Bg_RoundedPanel_" + (lightenBG ? "Dark" : "Light"));
		m_ImgBG.myImg.color = !lightenBG ? ColorConstants.FromHex("#5D79B7FF") : Color.white;

		// rank banner
		if (m_RankBG != null)
		{
			//If we have banners for this rank then set them.
			if (m_Banners.Length >= maxRank)
			{
				m_RankBG.gameObject.SetActive(true);
				m_RankBG.SetSprite(m_Banners[maxRank - 1]);
			}
			else
			{
				m_RankBG.gameObject.SetActive(false);
			}
		}

		// Reward
		int rewardQty = 0;
		// Static item lookup is keyed by the string form of the reward's item ID.
		GSItem gsitem = GSStaticData<GSItem>.ByID(reward.itemID.ToString());
		switch (gsitem.category)
		{
		case (int)ItemCategory.ItemCollection:
			// Collections are flattened into their contents, and each content shows its minimum
			// quantity; at most four icons are added.
			foreach (CraftingDB.QuantityChanceItem qci in CraftingDB.FlattenItemQC(gsitem.ID))
			{
				if (rewardQty >= 4)
				{
					break;
				}

				int quantity = qci.minQuantity;
				listItem_HorizontalReward horizontalReward = listItem_HorizontalReward.InstantiateAsItem(qci.item, quantity);
				horizontalReward.transform.SetParent(m_HorizontalRewardsParent, false);
				// Scale and position are reset after reparenting so each icon sits in the parent's
				// layout at its normal size.
				horizontalReward.GetComponent<RectTransform>().localScale = Vector3.one;						
				horizontalReward.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

				++rewardQty;
			}
			break;

		case (int)ItemCategory.Multipurpose:
			// Multipurpose items are flattened by name id and capped at three icons.
			List<CraftingDB.QuantityChanceItem> rewards = CraftingDB.FlattenMultipurposeQC(gsitem.name_id);
			foreach (CraftingDB.QuantityChanceItem qci in rewards)
			{
				if (rewardQty >= 3)
				{
					break;
				}

				int quantity = qci.minQuantity;

				listItem_HorizontalReward horizontalReward;

				// Entries with a non-zero currency type use the currency's sprite through the
				// generic icon; other entries use the item's own icon.
				if (qci.currencyType != 0)
				{
					horizontalReward = listItem_HorizontalReward.InstantiateAsGeneric(DB.ItemDB.CurrencySpritePath(qci.currencyType), quantity, qci.item);
				}
				else
				{
					horizontalReward = listItem_HorizontalReward.InstantiateAsItem(qci.item, quantity);
				}

				horizontalReward.transform.SetParent(m_HorizontalRewardsParent, false);
				horizontalReward.GetComponent<RectTransform>().localScale = Vector3.one;						
				horizontalReward.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

				++rewardQty;
			}
			break;


		default:
		{
			// Other categories are flattened by the numeric item ID; the counter advances for
			// every entry seen, so at most four entries are examined, and entries with quantity
			// zero or less add no icon.
			foreach (CraftingDB.QuantityChanceItem qci in CraftingDB.FlattenItemQC(reward.itemID))
			{
				if (rewardQty >= 4)
				{
					break;
				}

				int quantity = qci.minQuantity;
				GSItem item = qci.item;
				
				if (gsitem != null && quantity > 0)
				{
					listItem_HorizontalReward horizontalReward = listItem_HorizontalReward.InstantiateAsItem(gsitem, quantity);
					horizontalReward.transform.SetParent(m_HorizontalRewardsParent, false);
					horizontalReward.transform.localScale = Vector3.one;
					horizontalReward.transform.rotation = Quaternion.identity;
				}

				++rewardQty;
			}
			break;
		}
		}
	}
}
